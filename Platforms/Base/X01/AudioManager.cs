/*
 * Speaks fixed or caller-supplied prompts through one shared speech synthesizer, and loops a
 * door-ajar sound through one shared sound player. Every method swallows any exception, so a
 * failing audio device never reaches the caller. Two stopwatches record when the latest voice
 * prompt and the current door-ajar loop began. A flag tracks whether the loop is believed to be
 * playing; some voice prompts clear that flag without stopping the player.
 */
using PlatformCommon;
using System;
using System.Media;
using System.Speech.Synthesis;

namespace Platforms.Base.X01
{
    static public class AudioManager
    {
        #region Audio Commands
        static public void PlaySpeak(string message)
        {
            try
            {
                // Restarting before speaking makes VoiceWatch the time since this prompt was
                // requested; SpeakAsync returns at once, so the watch does not measure when speech
                // ends.
                VoiceWatch.Restart();
                synth.SetOutputToDefaultAudioDevice();
                synth.SpeakAsync(message);
                IsDoorAjarPlaying = false;
            }
            catch (Exception)
            {

            }
        }

        static public void PlaySeatBeltDoor()
        {
            try
            {
                VoiceWatch.Restart();
                synth.SetOutputToDefaultAudioDevice();
                synth.SpeakAsync("Check seatbelt and door.");
                IsDoorAjarPlaying = false;
            }
            catch (Exception)
            {

            }
        }

        static public void PlayEmergencyStop()
        {
            try
            {
                VoiceWatch.Restart();
                synth.SetOutputToDefaultAudioDevice();
                synth.SpeakAsync("Check Emergency Stop switch.");
                IsDoorAjarPlaying = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Unlike the three prompts above, this one and PlayOutOfTime leave IsDoorAjarPlaying
        /// unchanged.
        /// </summary>
        static public void PlaySessionEnd()
        {
            try
            {
                VoiceWatch.Restart();
                synth.SetOutputToDefaultAudioDevice();
                synth.SpeakAsync("Session ended. Stand Clear.");
            }
            catch (Exception)
            {

            }
        }
        static public void PlayOutOfTime()
        {
            try
            {
                VoiceWatch.Restart();
                synth.SetOutputToDefaultAudioDevice();
                synth.SpeakAsync("Out of time. Stand Clear.");
            }
            catch (Exception)
            {

            }
        }

        static public void PlayDoorAjarLoop()
        {
            try
            {
                DoorAjarWatch.Restart();
                // Assigning Stream replaces whatever the shared player held; PlayLooping then
                // repeats it until StopDoorAjarLoop calls Stop.
                soundplayer.Stream = Platforms.Base.X01.Resource.car_door_ajar;
                soundplayer.PlayLooping();
                IsDoorAjarPlaying = true;
            }
            catch (Exception)
            {

            }
        }
        static public void StopDoorAjarLoop()
        {
            try
            {
                // Reset both stops and zeroes the watch, so its elapsed time stays 0 until the
                // next loop starts.
                DoorAjarWatch.Reset();
                soundplayer.Stop();
                IsDoorAjarPlaying = false;
            }
            catch (Exception)
            {

            }
        }
        #endregion

        public static SpeechSynthesizer synth = new SpeechSynthesizer();
        public static SoundPlayer soundplayer = new SoundPlayer();
        public static bool IsDoorAjarPlaying = false;
        /// <summary>
        /// Started at construction so its elapsed time counts from load even before any prompt;
        /// DoorAjarWatch starts stopped at zero.
        /// </summary>
        public static System.Diagnostics.Stopwatch VoiceWatch = System.Diagnostics.Stopwatch.StartNew();
        public static System.Diagnostics.Stopwatch DoorAjarWatch = new System.Diagnostics.Stopwatch();
    }
}
