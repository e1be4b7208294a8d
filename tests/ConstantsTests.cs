using System;
using Galsarel.App.Common.Thermostat;
using Xunit;

namespace Galsarel.Tests
{
    public class ConstantsTests
    {
        [Fact]
        public void PortalUrlsAreBuiltFromTheConfiguredBaseAddress()
        {
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", null);
            Assert.Equal(Constants.enPortal.Stage, Utils.SetApiUrlsAndConstants("Stage"));
            Assert.Equal("https://api-stage.example/user/login", UrlConstants.URL_LoginUser);

            Environment.SetEnvironmentVariable("GALSAREL_API_URL", "http://127.0.0.1:5555");
            try
            {
                Assert.Equal(Constants.enPortal.Production, Utils.SetApiUrlsAndConstants("np"));
                Assert.Equal("http://127.0.0.1:5555", Constants.ApiUrl);
                Assert.Equal("http://127.0.0.1:5555/plants/7/gateways/9", string.Format(UrlConstants.URL_GetGatewayInfo, 7, 9));
                Assert.Equal("http://127.0.0.1:5555/federation", UrlConstants.URL_Federation);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GALSAREL_API_URL", null);
            }
        }
    }
}
