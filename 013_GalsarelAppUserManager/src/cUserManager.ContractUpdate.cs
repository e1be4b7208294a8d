using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.UserManager.View;
using Galsarel.App.LibPages.UserManager.ViewModel;
using Newtonsoft.Json;
using RESTsrv.Client;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {
        #region Private Methods
        /// <summary>
        /// Re-reads the contract's version from the server by calling SendContractVersion with true,
        /// which keeps it as the last contract. The caller continues only after that call completes.
        /// </summary>
        private async Task ForceContractUpdateAsync()
        {
            await SendContractVersion(true);
        }
        #endregion Private Methods

        #region Private Members

        private void AskForUpdateEula()
        {
            // The message name is the text of CommunicationMessage.SetEulaPage. A subscriber must
            // listen on that exact name with sender type object and argument type enPagesType, or
            // the licence agreement page is never opened.
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SetEulaPage.ToString(), enPagesType.EndUserLicenceAgreementPage);
        }

        #endregion Private Members
    }
}
