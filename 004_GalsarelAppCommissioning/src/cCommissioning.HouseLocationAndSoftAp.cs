/*
 * Runs three steps of commissioning. First, it fills the house-selection page with the user's
 * plants, a reverse-geocoded address and the stored geolocation consent. Second, it updates that
 * consent from the location-services page after a REST user-info check, one re-login retry and a
 * confirmation alert. Third, it joins the thermostat's Wi-Fi access point and connects to the
 * device with up to three timed attempts. Network and device work runs on a thread, the thread
 * pool or awaited calls, while most page updates are posted through
 * Device.BeginInvokeOnMainThread. The handlers share instance state with the rest of the partial
 * class, such as _position, _plantAddress, newAutosoftApCheck, lcTimeoutObject and
 * lcConnectionDratarelStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;

using RESTsrv.Client;

using Xamarin.Forms;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;

namespace Galsarel.App.Commissioning
{
    // <summary>
    // Commissioning operations
    // </summary>
    public partial class cCommissioning
    {
        /// <summary>
        /// Does all its work on a new thread, so the GPS read, the plant request and the blocking
        /// .Result calls keep the UI thread free. The method returns at once. The page is filled
        /// later, or, when plants can't be loaded and no forced logout is under way, an error is
        /// shown and commissioning data is reset.
        /// </summary>
        internal void MyPage_ActRequest(cCommissioningSelectHouse _page)
        {
            bool res = false;

            new Thread(() =>
            {
                // The position is kept on the instance for later steps. A null position skips the
                // address lookup below.
                this._position = (new GpsUtils()).GetGpsCoordinates(false);

                List<cUserPlant> plants = new List<cUserPlant>();
                // GetUserPlants fills the list through ref, and its bool return decides between
                // the two branches that follow.
                res = GetUserPlants(ref plants);

                if (res)
                {
                    // * Handling plant address (if any)
                    if (this._position != null && plants?.Count == 0)
                    {
                        try
                        {
                            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.GET_USER_PLANTS_NO_PLANT);

                            // .Result blocks only this worker thread. Line breaks in the returned
                            // address become comma separators, so "Line1\nLine2" becomes "Line1,
                            // Line2". A failure here is logged as Info, and the page is still
                            // filled.
                            this._plantAddress = cUtils.GetAddressForPositionHttp(this._position.Latitude, this._position.Longitude, cAppData.Instance.CurrentCulture).Result.Replace("\n", ", ");
                        }
                        catch (Exception ex)
                        {
                            this.TraceIt("MyPage_ActRequest", "Unable to retrieve address from coordinates.", cLogger.enLoggingType.Info, ex);
                        }
                    }

                    // Starts as false, so a failed or non-Ok user-info request is treated as no
                    // consent.
                    bool privacyGeolocalization = false;
                    try
                    {
                        // The same project name, token and culture are set again as explicit
                        // header parameters before GetUserInfo is called.
                        cClientREST clientRest = this.InitClientRest("CRO", cAppData.Instance.Token, cAppData.Instance.CurrentCulture);

                        // Bind methods to REST service
                        Dictionary<string, object> lcHeaderParam = new Dictionary<string, object>()
                        {
                            { "prj_name", "CRO" },
                            { "auth_token", cAppData.Instance.Token },
                            { "Accept-Language", cAppData.Instance.CurrentCulture }
                        };
                        clientRest.SetHeaderParam(lcHeaderParam);

                        // Let's reload user data
                        var userInfo = clientRest.GetUserInfo().Result;
                        // Unlike MyPage_GeolocalizationRequest, this path has no re-login retry.
                        // Any code other than Ok leaves consent false.
                        if (userInfo.ResultCode.Equals(cGetUserInfoResult.enResultCode.Ok))
                        {
                            // Consent is stored as an integer, and only the value 1 counts as
                            // given. For example, 0 or 2 both give false.
                            privacyGeolocalization = userInfo.UserData.PrivacyGeolocalization == 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.TraceIt("MyPage_ActRequest", "Unable to get PrivacyGeolocalization.", cLogger.enLoggingType.Info, ex);
                    }

                    // Page updates have to run on the UI thread. If the privacy request
                    // throws, consent stays false and the page is still filled.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // An empty or null address leaves the page's current address field
                        // untouched.
                        if (!string.IsNullOrEmpty(this._plantAddress))
                        {
                            _page.SetPlantAddress(this._plantAddress);
                        }
                        _page.PrivacyGeolocalization = privacyGeolocalization;
                        _page.LoadPlantList(plants);
                        _page.SetNextEnable(true);
                        _page.SetNextVisible(true, false);
                    });
                }
                else if (!this._forcedLogout)
                {
                    this.TraceIt("MyPage_ActRequest", "Unable to retrieve plants for the user! Abort commissioning.", cLogger.enLoggingType.Error, null);
                    _page.ShowError(AppResources.GETUSERPLANTS_ERROR, 2000);

                    // The reset runs on the UI thread with an empty completion callback.
                    Device.BeginInvokeOnMainThread(() => ExceptionResetData(false, () => { }));
                }
            }).Start();
        }

        /// <summary>
        /// Passes the cached address to the page as it is, with no empty check, unlike the path in
        /// MyPage_ActRequest.
        /// </summary>
        private void SetSelectHousePlantAddress(cCommissioningSelectHouse _page)
        {
            _page.SetPlantAddress(this._plantAddress);
        }

        private void SignalCoordinatesForPlant(Task<bool> task, ManualResetEvent mreGetCoordinatesForPlant)
        {
            // Set is posted to the UI thread, so whoever waits on the event resumes only after UI
            // work queued ahead of it has run.
            Device.BeginInvokeOnMainThread(() => mreGetCoordinatesForPlant.Set());
        }

        private async void ShowLoginFailedAlert(cLoginResult loginRes)
        {
            // Unauthorized gets the portal-unauthorized text, and every other result code gets the
            // password-changed text. Only after the alert is dismissed is the ForcedLogout message
            // sent, asking for the login page.
            await new SyncFusionAlert(string.Empty, loginRes.ResultCode.Equals(cLoginResult.enResultCode.Unauthorized) ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED, AppResources.OK, null).ShowAsync();
            Xamarin.Forms.MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ForcedLogout.ToString(), enPagesType.LOGIN);
        }

        /// <summary>
        /// Location services toggled, check and update the user geolocalization consent.
        /// </summary>
        /// <param name="page">Location services page.</param>
        private async Task MyPage_GeolocalizationRequest(cLocationServices page)
        {
            // Starts as false, so every early exit turns the switch back off.
            bool privacyGeolocalization = false;

            // With no connection, the switch is reset to off and an error is shown for 3000 ms
            // before the method returns.
            if (!await _checkConnectivity.CheckConnection())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    page.SetLocationService_Toggled(privacyGeolocalization);
                    page.StopSpinningOperation();
                    page.ShowError(AppResources.COMMISSIONING_ERROR_CONNECTION_UNAVAILABLE, 3000);
                });
                return;
            }

            try
            {
                // Refresh data user
                cClientREST clientRest = this.InitClientRest("CRO", cAppData.Instance.Token, cAppData.Instance.CurrentCulture);

                // Bind methods to REST service
                Dictionary<string, object> lcHeaderParam = new Dictionary<string, object>()
                {
                    { "prj_name", "CRO" },
                    { "auth_token", cAppData.Instance.Token },
                    { "Accept-Language", cAppData.Instance.CurrentCulture }
                };
                clientRest.SetHeaderParam(lcHeaderParam);

                var userInfo = await clientRest.GetUserInfo();

                // One recovery attempt: log in with the stored credentials and push token, then
                // ask for user info once more. If the login isn't Ok, the first failed result is
                // kept and ends in the error branch below.
                if (!userInfo.ResultCode.Equals(cGetUserInfoResult.enResultCode.Ok))
                {
                    // Login again and retry
                    var loginResult = await clientRest.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppData.Instance.CurrentPushToken);
                    if (loginResult.ResultCode == cLoginResult.enResultCode.Ok)
                    {
                        userInfo = await clientRest.GetUserInfo();
                    }
                }

                if (userInfo.ResultCode.Equals(cGetUserInfoResult.enResultCode.Ok))
                {
                    // Only the value 1 counts as consent already given.
                    privacyGeolocalization = userInfo.UserData.PrivacyGeolocalization == 1;
                }
                else
                {
                    // User data retrieve failed
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        page.SetLocationService_Toggled(privacyGeolocalization);
                        page.StopSpinningOperation();
                        page.ShowError(AppResources.OPERATION_FAILED, 2000);
                    });
                    return;
                }

                // With no consent yet, the user is asked. If they accept, the flag is saved on the
                // server.
                if (!privacyGeolocalization)
                {
                    bool consentOk = false;
                    // Everything after this point runs inside a UI-thread async lambda. The outer
                    // method returns before the user answers, and the outer catch doesn't see
                    // exceptions raised in here.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await page.StopSpinningOperationAsync();

                        consentOk = await new SyncFusionAlert(AppResources.ALERT_WARNING, AppResources.ALERT_GIVE_GEOLOCALIZATION_CONSENT_NO_CONTRACT, AppResources.YES, AppResources.NO).ShowAsync();
                        if (consentOk)
                        {
                            try
                            {
                                (this.lcCurrentPage as cPageMasterTypeContent).ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
                                // Sets the flag on the user data just fetched and sends the whole
                                // object back through ModifyUser.
                                userInfo.UserData.PrivacyGeolocalization = 1;
                                cClientREST.enUpdateDataUserResult resultCode2 = await clientRest.ModifyUser(userInfo.UserData);
                                if (resultCode2.Equals(cClientREST.enUpdateDataUserResult.Ok))
                                {
                                    this.TraceIt("MyPage_ActRequest", "User consent updated successfully!", cLogger.enLoggingType.Info, null);
                                    privacyGeolocalization = true;
                                }
                                else
                                {
                                    this.TraceIt("MyPage_ActRequest", "Failed to update user consent: " + resultCode2.ToString(), cLogger.enLoggingType.Error, null);
                                    // Show error to USER
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        page.SetLocationService_Toggled(privacyGeolocalization);
                                        page.StopSpinningOperation();
                                        page.ShowError(AppResources.OPERATION_FAILED, 2000);
                                    });

                                    // Leaves the lambda, so the switch update at the end of it is
                                    // skipped and the error post above is the only UI update.
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception is logged, and flow falls through to the final
                                // switch update. privacyGeolocalization stays false unless
                                // ModifyUser had already succeeded.
                                this.TraceIt("MyPage_ActRequest", ex.Message, cLogger.enLoggingType.Error, ex);
                            }
                        }

                        // Reached when the user declines (switch off), when the update succeeds
                        // (switch on) or after a caught exception.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            page.SetLocationService_Toggled(privacyGeolocalization);
                            page.StopSpinningOperation();
                        });
                    });
                }
                else
                {
                    // Consent was already given on the server, so the switch is set on with no
                    // prompt.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        page.SetLocationService_Toggled(privacyGeolocalization);
                        page.StopSpinningOperation();
                    });
                }
            }
            catch (Exception _e)
            {
                this.TraceIt("MyPage_ActRequest", _e.Message, cLogger.enLoggingType.Error, _e);
                // Exceptions from the awaited REST calls end here, and the switch state is left as
                // it was.
                page.StopSpinningOperation();
            }
        }

        /// <summary>
        /// Search wifi icon toggled, connect to the thermostat access point.
        /// </summary>
        /// <param name="carouselPage">Version pick page.</param>
        /// <param name="Params">Page function parameters.</param>
        private void MyPage_AutoSoftAPRequested(cVersionPick carouselPage, Dictionary<string, object> Params)
        {
            // Check if wifi is off or mobile data on
            string wifiNetworkName = DependencyService.Get<IWifiMan>().WaitForNetwork("WiFi thermostat");
            bool lcWifiOK = false;
            // An empty name skips SetNetworkSsid and leaves lcWifiOK false. The network is joined
            // with an empty password string.
            if (!string.IsNullOrEmpty(wifiNetworkName))
                lcWifiOK = DependencyService.Get<IWifiMan>().SetNetworkSsid(wifiNetworkName, "");

            if (!lcWifiOK)
            {
                // A failed Wi-Fi join clears the auto-SoftAP flag, and the page gets ShowAlertDone
                // with its own parameters back.
                this.newAutosoftApCheck = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await carouselPage.StopSpinningOperationAsync();
                    carouselPage.SetFunctionResult(enPageFunctionResult.ShowAlertDone, Params);
                });
                return;
            }

            // be it that data mobile is deactivated, LimitReached popup takes priority
            if (_checkConnectivity.isRoamingConnected())
            {
                // While roaming is reported, no local connection is tried. The user is told to
                // turn off mobile data, and newAutosoftApCheck keeps its previous value.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        carouselPage.StopSpinningOperation();
                        this.TraceIt("MyPage_ActRequest", "Can't have a local connection without disabling data mobile", cLogger.enLoggingType.Info, null);
                        carouselPage.SetlblOpe("CHECK_MOBILE_DATA_NO_SOFTAP", "");
                        await new SyncFusionAlert(AppResources.GENERIC_ERROR, AppResources.CHECK_MOBILE_DATA_NO_SOFTAP, AppResources.OK, null).ShowAsync();
                    }
                    catch (Exception ex)
                    {
                        this.TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Error, ex);
                    }
                });
                return;
            }

            //Start commissioning by connection by SoftAP
            this.newAutosoftApCheck = true;

            Page myPage = null;

            // GetPage fills myPage by ref. If the page isn't found or isn't a cManaualRequestData,
            // nothing else happens after newAutosoftApCheck was set.
            if (this.GetPage(enPagesType.MANUAL_REQUEST_DATA, ref myPage))
            {
                cManaualRequestData manualRequestDataPage = myPage as cManaualRequestData;

                if (manualRequestDataPage != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Makes the manual-request page the main page and replaces its spinner
                        // text with the connecting message.
                        Application.Current.MainPage = myPage;
                        ((cPageMasterTypeContent)manualRequestDataPage).StopSpinningOperation();
                        ((cPageMasterTypeContent)manualRequestDataPage).ShowSpinningOperation(AppResources.CONNECTING_TO_DEVICE);
                    });

                    if (!this.lcDeviceManagerThermostat.StatusConnection)
                    {
                        // Runs up to three connection attempts on the thread pool, each waiting up
                        // to lccTimeOutAnswer for an answer.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            for (int i = 1; i <= 3; i++)
                            {
                                this.lcConnectionDratarelStatus = false;
                                this.lcStatusCommissioning = enStatusCommissioning.Unknown;
                                // The flags and the wait event are reset before each Connect, so
                                // WaitOne waits for a signal from this attempt and not one left
                                // over from an earlier one.
                                this.lcTimeoutObject.Reset();
                                // When isWiFiChange is set, the device password stored in app data
                                // is used; otherwise lccSoftAP_RemotePwd is used.
                                this.lcDeviceManagerThermostat.Connect(lccSoftAP_RemoteHost, this.isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd, lccSoftAP_RemotePort, false);

                                // Waits at most lccTimeOutAnswer for lcTimeoutObject to be
                                // signalled; the attempt counts as a success only if
                                // lcConnectionDratarelStatus was set to true while waiting.
                                this.lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                                if (this.lcConnectionDratarelStatus)
                                {
                                    break;
                                }
                                this.lcStatusCommissioning = enStatusCommissioning.Unknown;
                                this.lcConnectionDratarelStatus = false;
                                // Disconnects after a failed attempt, so the next Connect starts
                                // from a closed connection.
                                this.lcDeviceManagerThermostat.Disconnect();
                                // On the third failure the error is shown here and the loop ends.
                                // The check after the loop also sees lcConnectionDratarelStatus false
                                // and posts the same error a second time.
                                if (i >= 3)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        try
                                        {
                                            ((cPageMasterTypeContent)manualRequestDataPage).StopSpinningOperation();
                                            this.TraceIt("MyPage_ActRequest", string.Format("Impossible to find Device IP:{0}", lccSoftAP_RemoteHost), cLogger.enLoggingType.Info, null);
                                            manualRequestDataPage.SetlblOpe("COMMISSIONING_NO_SERVER", string.Empty);
                                            manualRequestDataPage.SetActionInError();
                                        }
                                        catch (Exception ex)
                                        {
                                            this.TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Error, ex);
                                        }
                                    });

                                    break;
                                }
                            }
                            // After a successful break the flag is true, so this block is skipped.
                            if (!this.lcConnectionDratarelStatus)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        ((cPageMasterTypeContent)manualRequestDataPage).StopSpinningOperation();
                                        this.TraceIt("MyPage_ActRequest", string.Format("Impossible to find Device IP:{0}", lccSoftAP_RemoteHost), cLogger.enLoggingType.Info, null);
                                        manualRequestDataPage.SetlblOpe("COMMISSIONING_NO_SERVER", "");
                                        manualRequestDataPage.SetActionInError();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Error, ex);
                                    }
                                });
                            }
                        });
                    }
                    else
                    {
                        // The device is already connected, so only the MAC address is requested.
                        // The event is reset first, so a later WaitOne on it won't return because
                        // of an earlier signal.
                        this.lcTimeoutObject.Reset();
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            this.lcDeviceManagerThermostat.GetMACAddress();
                        });
                    }
                }
            }
        }
    }
}
