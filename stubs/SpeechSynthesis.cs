// Stand-in for System.Speech.Synthesis (Windows speech; Mono has none). A plain stand-in: one voice, and
// SpeakAsync keeps the text it was given instead of speaking it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Speech.Synthesis
{
    public class VoiceInfo
    {
        public string Name { get; internal set; }
    }

    public class InstalledVoice
    {
        public VoiceInfo VoiceInfo { get; internal set; }
    }

    public class SpeechSynthesizer : IDisposable
    {
        private static readonly InstalledVoice[] mVoices = { new InstalledVoice { VoiceInfo = new VoiceInfo { Name = "Stand-in Voice" } } };

        public VoiceInfo Voice { get; private set; } = mVoices[0].VoiceInfo;

        /// <summary>
        /// What was given to speak, oldest first.
        /// </summary>
        public List<string> Spoken { get; } = new List<string>();

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            return new ReadOnlyCollection<InstalledVoice>(mVoices);
        }

        public void SelectVoice(string name)
        {
            foreach (InstalledVoice voice in mVoices)
            {
                if (voice.VoiceInfo.Name == name)
                {
                    Voice = voice.VoiceInfo;
                    return;
                }
            }
            throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", nameof(name));
        }

        public void SetOutputToDefaultAudioDevice()
        {
        }

        public void SpeakAsync(string textToSpeak)
        {
            lock (Spoken)
                Spoken.Add(textToSpeak);
        }

        public void Dispose()
        {
        }
    }
}
