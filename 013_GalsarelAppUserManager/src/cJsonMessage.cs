using Newtonsoft.Json;

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// A portal answer written out as JSON, for the log.
    /// </summary>
    public static class cJsonMessage
    {
        public static string GetMessageText(object result)
        {
            return JsonConvert.SerializeObject(result);
        }
    }
}
