using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RESTsrv.Client;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Newtonsoft.Json;
using System.Linq;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {
        #region Public methods

        /*
         * This method accepts an invitation to view plant
         */
        public async Task<cClientREST.enAcceptInvitation> AcceptInvite(cViewUsersInvitation invitation)
        {
            TraceIt("cUserManager.AcceptInvite", "STARTED");

            cClientREST restSrv = null;
            // The enum is cast from numeric codes in the style of HTTP statuses. This value stays
            // only if neither branch below assigns a result.
            cClientREST.enAcceptInvitation result = (cClientREST.enAcceptInvitation)503;

            try
            {
                if (invitation == null)
                {
                    TraceIt("cUserManager.AcceptInvite", "Invitation is null! Returning \"bad request\"");
                    // A null invitation is answered locally without creating a REST client.
                    result = (cClientREST.enAcceptInvitation)400;
                }
                else
                {
                    restSrv = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                    // Blocking on Result means a failing call surfaces as an AggregateException in
                    // the catch below.
                    result = restSrv.AcceptInvitation(invitation.PlantId, invitation.InvitationId).Result;
                    TraceIt("cUserManager.AcceptInvite", "REST result = " + result, cLogger.enLoggingType.General);
                }
            }
            catch (Exception e)
            {
                TraceIt("cUserManager.AcceptInvite", "Exception raised while accepting invitation!", TracingType: cLogger.enLoggingType.Error, e: e);

                throw e;
            }
            finally
            {
                // Runs for a null invitation, a normal reply and an exception alike, so the client
                // is released and the event is always set.
                CleanUpClientRest(ref restSrv);

                //notify mre
                MreOperationInProgress.Set();
            }

            return result;
        }

        /*
         * This method declines an invitation to view plant
         */
        public async Task<cClientREST.enDeclineInvitation> DeclineInvitation(cViewUsersInvitation invitation)
        {
            TraceIt("cUserManager.DeclineInvitation", "STARTED");

            cClientREST restSrv = null;
            // The enum is cast from numeric codes in the style of HTTP statuses. This value stays
            // only if neither branch below assigns a result.
            cClientREST.enDeclineInvitation result = (cClientREST.enDeclineInvitation)503;

            try
            {
                if (invitation == null)
                {
                    TraceIt("cUserManager.DeclineInvitation", "Invitation is null! Returning \"bad request\"");
                    // A null invitation is answered locally without creating a REST client.
                    result = (cClientREST.enDeclineInvitation)400;
                }
                else
                {
                    restSrv = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                    // Blocking on Result means a failing call surfaces as an AggregateException in
                    // the catch below.
                    result = restSrv.DeclineInvitation(invitation.PlantId, invitation.InvitationId).Result;
                    TraceIt("cUserManager.DeclineInvitation", "REST result = " + result, cLogger.enLoggingType.General);
                }
            }
            catch (Exception e)
            {
                TraceIt("cUserManager.DeclineInvitation", "Exception raised while declining invitation!", TracingType: cLogger.enLoggingType.Error, e: e);

                throw e;
            }
            finally
            {
                // Runs for a null invitation, a normal reply and an exception alike, so the client
                // is released and the event is always set.
                CleanUpClientRest(ref restSrv);

                //notify mre
                MreOperationInProgress.Set();
            }

            return result;
        }

        /*
         * This method retrieves the plants and gateways available to the logged in user and
         * then proceeds with a mass retrieval of all available devices' information
         */
        public async Task RetrieveCompleteInfo(bool getInvitations, bool retrieveInBackground)
        {
            // Starts as null so the finally block can clean up even when InitClientRest throws.
            cClientREST cro = null;

            try
            {
                TraceIt("cUserManager.RetrieveCompleteInfo", "STARTED");

                List<PlantGWsInfo> plantsGWs = new List<PlantGWsInfo>();
                DateTime dtStartProcedure = DateTime.Now;

                //
                // Signal that we are actively using the API
                //
                MreOperationInProgress.Reset();

                //
                // Then, create a new REST API object
                //
                cro = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);

                //
                // Refresh the session token
                //
                cLoginResult.enResultCode resultCode = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password);
                switch (resultCode)
                {
                    // Only tokenRenewed replaces the stored token. Any other code keeps the
                    // current token and the load goes on.
                    case cLoginResult.enResultCode.tokenRenewed:
                        cro = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                        break;

                    default:
                        TraceIt("cUserManager.RetrieveCompleteInfo", "Not able to renew Token! Using current one");
                        break;
                }

                //
                // Ok, now we can retieve all plant and gateways info
                //
                cGetPlantsGatewaysResult plantsInfo = await cro.GetUserPlantsGateways();

                //
                // Process result
                //
                switch (plantsInfo.Result)
                {
                    //
                    // Just received an invalid lastUpdated field...
                    // We can handle this error locally by not sending the field.
                    //
                    case cLoginResult.enResultCode.invalidLastUpdate:
                        // Only one retry is made. If it fails too, the load ends and reports
                        // false.
                        TraceIt("cUserManager.RetrieveCompleteInfo", "Invalid LastUpdate field! Retrying without the field", cLogger.enLoggingType.Warn);
                        plantsInfo = await cro.GetUserPlantsGateways();
                        if (plantsInfo.Result != cLoginResult.enResultCode.sucess)
                        {
                            TraceIt("cUserManager.RetrieveCompleteInfo", "Invalid LastUpdate field! retried WITHOUT the field but still failed", cLogger.enLoggingType.Warn);
                            FinishedRetrievingInfoInBackground(false);
                            return;
                        }
                        break;

                    //
                    // Logged in, but no plants nor gateways available
                    //
                    case cLoginResult.enResultCode.loggedInWithNoPlants:
                        // An account with no plants counts as a successful load, and PlantsInfo is
                        // not touched.
                        TraceIt("cUserManager.RetrieveCompleteInfo", "Successfull log in with no GWs nor plants available...");
                        FinishedRetrievingInfoInBackground(true);
                        return;

                    //
                    // Plants and gateways received, go on with the devices
                    //
                    case cLoginResult.enResultCode.sucess:
                        break;

                    //
                    // No information retrieved from RESTsrv... abort!!
                    //
                    default:
                        // Any other result aborts the whole load before any device is queried.
                        TraceIt("cUserManager.RetrieveCompleteInfo", "Could not retrieve plants and GWs info! Result = " + plantsInfo.Result + " - " + cJsonMessage.GetMessageText(plantsInfo));
                        FinishedRetrievingInfoInBackground(false);
                        return;
                }

                //
                // Add plants to list
                //
                foreach (cGetPlantsGateways plantInfo in plantsInfo.PlantsGatewaysData)
                {
                    //
                    // Keep this PlantID for later use
                    //
                    plantsGWs.Add(new PlantGWsInfo(plantInfo, TraceIt, cLogger.enLoggingType.General));
                }

                //
                // Then, retrieve geolocalized data from all plants
                //
                DateTime dtStart = DateTime.Now;
                // With zero plants the loop never runs, result stays errorWithException, and
                // PlantsInfo is left unchanged. Otherwise it is success until a plant's device
                // query or refresh fails; that failure stays the result, whatever the later plants
                // give.
                cClientREST.enResultCode result = plantsGWs.Count > 0 ? cClientREST.enResultCode.sucess : cClientREST.enResultCode.errorWithException;
                TraceIt("cUserManager.RetrieveCompleteInfo", "Plants counter = " + plantsGWs.Count);
                foreach (var item in plantsGWs)
                {
                    TraceIt("cUserManager.RetrieveCompleteInfo", "Retrieving info from " + item.PlantId + "...");
                    cGetDevicesGeolcalizedDataResult data = await cro.GetDevicesGeolocalizedData(item.PlantId);
                    switch (data.Result)
                    {
                        //
                        // Successfully retrieved geolocalized info...
                        // prepare for retrieval of full data
                        //
                        case cLoginResult.enResultCode.sucess:
                            TraceIt("cUserManager.RetrieveCompleteInfo", "GW devices info received");
                            break;

                        //
                        // Not able to retrieve devices info
                        //
                        default:
                            TraceIt("cUserManager.RetrieveCompleteInfo", "Could not retrieve gw devices! Result = " + data.Result + " - " + cJsonMessage.GetMessageText(data));
                            // Skips this plant's device conversion and refresh. The plant keeps
                            // its entry in plantsGWs with no devices added.
                            result = cClientREST.enResultCode.errorWithException;
                            continue;

                    }

                    //
                    // Next stage is to produce a full devices info
                    //
                    List<DEVsInfo> hs = new List<DEVsInfo>();

                    //
                    // Convert all devices to DEVsInfo objetcs
                    //
                    cClientREST.enProvider provider = (cClientREST.enProvider)Enum.Parse(typeof(cClientREST.enProvider), data.Provider);

                    foreach (cDevicesGeolcalizedData device in data.Devices)
                    {
                        //
                        // Stop updating CRVs if:
                        //
                        // we get a exception or 
                        // data is marked wrongly as "not valid" or
                        // deviceId starts is the same as the devId+ the last part (decimal integer)
                        //
                        // Start updating CRVs as soon as we get valid information
                        //

                        //
                        // So condition cObjModelInfo.Exception check to see if we got an exception
                        // and modelErrorCounter is used to trigger the stop of update
                        //
                        bool bShouldUpdateCRVs = true;

                        //
                        // Shall we stop updating CRVs?
                        //
                        string devModel = cObjModelInfo.GetModelFromDevId(device.DevModelId);
                        // A device keeps CRV updates only when all four checks pass: model flagged
                        // valid, model present, DevId not equal to the model plus "xPL", and DevId
                        // not starting with the model. If any check fails, only the Fentezo
                        // thermostat model still gets updates.
                        if (device.FlModelValid &&      // still use the validity check
                            device.DevModel != null &&  // saveguard that model exists
                            device.DevId != device.DevModel + "xPL" &&  // check to see if we got a exception
                            !device.DevId.StartsWith(device.DevModel))  // is deviceId the same as the model?
                        {
                            // ok, do not stop updating
                        }
                        else
                        {
                            // from what we saw, only thermostats where valid the conditions above... so let's make an exception
                            if (cMessageThermostatSchedules.GetModelType(devModel) == cMessageThermostatSchedules.enThermostatModel.Fentezo)
                                bShouldUpdateCRVs = true;
                            else
                                bShouldUpdateCRVs = false;
                        }

                        // Each DEVsInfo is bound to this REST client's methods and to the token
                        // held at this moment, after any refresh done above.
                        hs.Add(new DEVsInfo(design: _lcAppData.CurrentCodigoCSS,
                                            userName: _lcAppData.Email,
                                            token: _lcAppData.Token,
                                            provider: provider,
                                            name: device.Name,
                                            belongsToGw: item.MAC,
                                            culture: _lcAppData.CurrentCulture,
                                            devId: device.DevId,
                                            flValid: device.FlModelValid,
                                            flConnectStat: device.FlConnectionStatus,
                                            devModelId: device.DevModelId,
                                            devModelDescription: device.DevModelDescription,
                                            devLatitude: device.DevLatitude,
                                            devLongitude: device.DevLongitude,
                                            readActivationStatus: cro.ReadActivationStatus,
                                            registerActivation: cro.RegisterActivation,
                                            retrieveCRVs: cro.GetMessageCRVs,
                                            writeCRV: cro.WriteCRV,
                                            refreshData: cro.RefreshDeviceInfo,
                                            traceIt: TraceIt,
                                            loggingLevel: cLogger.enLoggingType.General)
                                        );
                        // Every device gets a DEVsInfo in hs, but only flagged devices join the
                        // plant's DevicesInfo. hs[hs.Count - 1] is the entry just added above.
                        if (bShouldUpdateCRVs)
                            item.DevicesInfo.Add(hs[hs.Count - 1]);
                        else
                        {
                            TraceIt("cUserManager.RetrieveCompleteInfo", " ============= *****************************************");
                            TraceIt("cUserManager.RetrieveCompleteInfo", " ============= Should NOT update CRVs from device " + device.DevId);
                            TraceIt("cUserManager.RetrieveCompleteInfo", " ============= *****************************************");
                        }

                        //
                        // User logged in may have two gateways in plant.
                        // One of them may be down/not responding but the RESTsrv api still sends data
                        //
                        item.RemoveCurrentGWfromDevice(device);
                    }

                    //
                    // Call retrieval of full device data
                    //
                    TraceIt("cUserManager.RetrieveCompleteInfo", "Calling full Ask from " + item.PlantId);
                    // The wait budget scales with hs.Count, which counts every device returned for
                    // the plant, including those left out of DevicesInfo. For example, 5 devices
                    // allow 5 times MAX_TIME_TO_WAIT_FOR_ONE_DEVICE_TO_UPDATE_IN_MS.
                    cClientREST.enResultCode refreshResult = await item.DevicesInfo.AskFullInfoFromAllDevices(
                        cAppData.MAX_TIME_TO_WAIT_FOR_ONE_DEVICE_TO_UPDATE_IN_MS * hs.Count,
                        (enRefreshResult, messagesToSend) =>
                        {
                            // Only SessionTimeout is acted on here. The bEverythingIsFinished
                            // check stops the session-timeout notice once the whole procedure has
                            // finished.
                            switch (enRefreshResult)
                            {
                                //
                                // One of the devices is saying that the session is to be terminated
                                //
                                case cClientREST.enRefreshResult.SessionTimeout:
                                    // very special treatment to make sure that we only log once! 13-07-2017
                                    if (bEverythingIsFinished == false)
                                        NotifySessionTimeout(this,
                                            new cCurrentPlantInfo(item.PlantId, item.GWID), messagesToSend);
                                    break;
                            }
                        });
                    // A failure of an earlier plant stays the result.
                    if (result == cClientREST.enResultCode.sucess)
                        result = refreshResult;

                    //
                    // A complete mess! A big bad error!
                    //
                    TraceIt("cUserManager.RetrieveCompleteInfo", refreshResult + " from AskFullInfo");
                    // The exception stored by the device refresh is rethrown so the outer catch
                    // reports the load as failed.
                    if (refreshResult == cClientREST.enResultCode.errorWithException)
                    {
                        TraceIt("cUserManager.RetrieveCompleteInfo", "Got exception while retrieving all devices full info = " + _operationException.Message);
                        throw _operationException;
                    }

                    //
                    // Get next plant/GW to update all device info
                    //
                }

                //
                // When finished, empty current plant
                //
                _lcAppData.SetCurrentPlantInfo(new cCurrentPlantInfo());

                TraceIt("cUserManager.RetrieveCompleteInfo", "FINAL result = " + result);

                //
                // Determine which object to send back
                //
                switch (result)
                {
                    //
                    // We were able to retrieve all devices info
                    //
                    case cClientREST.enResultCode.sucess:
                        //
                        // Ok, we got the complete list
                        //
                        _lcAppData.PlantsInfo = plantsGWs;
                        break;

                    // On any non-success result, PlantsInfo keeps its previous value. The
                    // background callback below is still told true.
                    default:
                        TraceIt("cUserManager.RetrieveCompleteInfo", result + " returning NULL");
                        break;
                }

                //
                // When we are here, tell the origin screen to display information
                // as it shall to determine if the procedure was a success or not
                //
                FinishedRetrievingInfoInBackground(true);
            }
            catch(Exception _e)
            {
                // Exceptions are not passed on to the caller, who learns of the failure only
                // through the callback receiving false.
                TraceIt("cUserManager.RetrieveCompleteInfo", "Exception while retrieving complete info: " + _e.Message, TracingType: cLogger.enLoggingType.Error, e: _e);
                FinishedRetrievingInfoInBackground(false);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the Reset above is
                // always matched by a Set and waiters are released.
                CleanUpClientRest(ref cro);

                //
                // Signal that we are finished with the operation
                //
                MreOperationInProgress.Set();
            }
        }
        #endregion        
    }
}
