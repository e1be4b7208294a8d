using System.IO;
using System.Xml.Serialization;
using Galsarel.App.Common;
using Galsarel.App.Thermostat.Helpers;
using Xunit;

namespace Galsarel.Tests
{
    public class CommonTests : JobTest
    {
        static T Saved<T>(string path) => (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(new FileUtils().LoadSettings(path)));

        // A start with the saved login keeps, for the next start, the home it opened (settings.xml) and the login it
        // made again (login.xml), as the app reads them back.
        [Fact]
        public void AStartSavesItsHomeAndItsLogin()
        {
            StartLoggedIn();
            var files = new FileUtils();
            WaitFor(() => Saved<cAppData>(files.GetSettingsPath()) is cAppData home && home.House_Name == "Home" && home.Dev_IP == "127.0.0.1");
            WaitFor(() => Saved<cAppDataLogin>(files.GetLoginPath()).LastValidUser == "user@example.com");
        }
    }
}
