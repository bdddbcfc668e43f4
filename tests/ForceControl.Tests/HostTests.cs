using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using PlatformCommon;
using Xunit;

namespace ForceControl.Tests
{
    public class HostTests
    {
        public enum SampleSettings
        {
            [SettingsAttributes(DefaultValue = 5)]
            Count,
            [SettingsAttributes(DefaultValue = "30000")]
            Port,
            [SettingsAttributes]
            Window,
        }

        [Fact]
        public void SettingsRoundTripThroughTheirFileAndConvertOnRead()
        {
            SettingsManager.Root = Path.Combine(Path.GetTempPath(), "fc-tests-" + Guid.NewGuid());
            var settings = new SettingsManager();
            settings.GenerateSettings(typeof(SampleSettings));
            settings.AddExtraType(typeof(Rectangle));
            Assert.Null(settings.GetValue(SampleSettings.Window));
            Assert.Equal(30000, settings.GetInt(SampleSettings.Port));

            settings.SetValue(SampleSettings.Count, 7.5m, false);
            settings.SetValue(SampleSettings.Window, new Rectangle(10, 20, 300, 400), false);
            settings.SaveToFile("Modules", "Sample");

            var again = new SettingsManager();
            again.GenerateSettings(typeof(SampleSettings));
            again.AddExtraType(typeof(Rectangle));
            again.LoadFromFile("Modules", "Sample");
            again.VerifySettings();
            Assert.Equal(new Rectangle(10, 20, 300, 400), again.GetValue(SampleSettings.Window));
            Assert.Equal(7.5, again.GetDouble(SampleSettings.Count));

            bool raised = false;
            again.SettingsChanged += () => raised = true;
            again.SetValueDefault(SampleSettings.Count, true);
            Assert.True(raised);
            Assert.Equal(5, again.GetInt(SampleSettings.Count));
        }
    }
}
