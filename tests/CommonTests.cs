using System.IO;
using System.Xml.Serialization;
using Galsarel.App.Common;
using Galsarel.App.Thermostat.Helpers;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    public class CommonTests : FormsTest
    {
        public CommonTests()
        {
        }

        [Fact]
        public void AppDataIsSavedAndTheSavedLoginIsLoadedBack()
        {
            Assert.True(cAppDataLogin.SaveAppData(new cAppDataLogin { LastValidUser = "anna@example.com", RememberLogin = 1 }));
            cAppDataLogin.Instance.LastValidUser = null;

            var data = cAppData.Instance;
            data.Dev_IP = "127.0.0.1";
            data.House_Name = "Home";
            Assert.True(cAppData.SaveAppData(data));

            Assert.Equal("anna@example.com", cAppDataLogin.Instance.LastValidUser);
            Assert.Equal(1, cAppDataLogin.Instance.RememberLogin);
            var files = new FileUtils();
            var saved = (cAppData)new XmlSerializer(typeof(cAppData)).Deserialize(new StringReader(files.LoadSettings(files.GetSettingsPath())));
            Assert.Equal("127.0.0.1", saved.Dev_IP);
            Assert.Equal("Home", saved.House_Name);
        }

        [Fact]
        public void LoggerWritesOnlyLinesAtOrAboveItsLevel()
        {
            cLogger.LoggingLevel = cLogger.enLoggingType.Warning;
            cLogger.TraceIt("Test", "quiet", cLogger.enLoggingType.Info);
            cLogger.TraceIt("Test", "loud", cLogger.enLoggingType.Exception);
            cLogger.LoggingLevel = cLogger.enLoggingType.Trace;

            string log = new FileUtils().LoadText(cLogger.LogFileName);
            Assert.DoesNotContain("quiet", log);
            Assert.Contains("loud", log);
        }
    }
}
