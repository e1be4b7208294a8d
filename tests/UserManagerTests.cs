/*
 * Checks that logging in with an account whose cloud record is disabled until a future time shows
 * the remaining wait and stores no token.
 */
using System;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Xunit;

namespace Galsarel.Tests
{
    // 013's user manager from the start: its login page refusing an account the cloud has disabled.
    public class UserManagerTests : JobTest, IDisposable
    {
        public UserManagerTests()
        {
            // DisabledUntil is 14.5 minutes ahead, so the remaining time is still under 15 minutes
            // when the page reports it.
            cloud.Load("{ \"Users\": [ { \"Email\": \"dario@example.com\", \"Password\": \"pw4\", \"DisabledUntil\": \""
                + DateTime.Now.AddMinutes(14.5).ToString("s") + "\" } ] }");
        }

        public new void Dispose()
        {
            // The field is static, so clearing it keeps this test's disabled mail out of later
            // tests.
            NotManagedFields.disabledUserMail = null;
            base.Dispose();
        }

        [Fact]
        public void TheLoginPageShowsADisabledAccount()
        {
            Launch();
            WaitFor(() => Shown is cLogin);
            LogIn("dario@example.com", "pw4");
            WaitFor(() => Says("User disabled, retry in 15 minutes"));
            // An empty token confirms the refused login stored none.
            Assert.Equal(string.Empty, cAppData.Instance.Token);
        }
    }
}
