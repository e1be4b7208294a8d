/*
 * Enumerates the steps of an exchange with a gateway, from connection through status, profile,
 * configuration and date-time requests with their acknowledgements. It also defines alias names
 * that map onto those steps.
 */
namespace Galsarel.App.Common
{
    public enum GatewayInteractionStatus
    {
        Unknown,
        Connected,

        GetStatus,
        RetStatus,
        SetPortalAss,
        ReqSetPortalAss,
        AnsSetPortalAss,
        CommFinish,
        SetModality,
        SetModalityOK,
        SetModalityKO,
        GetProfile,
        GetProfileOK,
        GetConfiguration,
        GetConfigurationOK,
        GetProgramNumberList,
        GetProgramNumberListOK,
        GetKeepAlive,
        GetKeepAliveOK,

        SendMessageToGateway,
        SendMessageToGatewayOK,
        SendMessageToGatewayKO,
        SendProfile,
        SendProfileOK,
        SetActiveProfile,
        SetActiveProfileOK,
        DeleteProfile,
        DeleteProfileOK,
        SetConfiguration,
        SetConfigurationOK,
        SetDateHour,
        SetDateHourOK,

        // The steps 009's connection service is called with.
        REAL_INTERACTION,
        /// <summary>
        /// Valid takes the next implicit value after REAL_INTERACTION, and inserting a member above
        /// it shifts the numbers of every later implicit member.
        /// </summary>
        Valid,

        // 009's view models' steps
        EraseProfileSetRequestSent = DeleteProfile,
        /// <summary>
        /// Each alias shares its target's value, so a switch cannot list both an alias and its
        /// target. ToString on such a value may return either name.
        /// </summary>
        HandleNackThermostatConfigurationFileSet = SetConfiguration,
        cServerSendRequest = SetConfiguration,
        ShowProfileRequestSent = GetProfile,
        WaitGetResponse = SetModality,

        // 010's steps
        DeleteProgram = DeleteProfile,
        SetConfig = SetConfiguration,
        UpdateProgram = SendProfile,

        // 011's step: none
        NoStatus = Unknown
    }
}
