/*
 * JSON shape of the consent GET reply, mapped from camelCase keys by Newtonsoft attributes. All
 * four values are strings, so version stays as text.
 */
using Newtonsoft.Json;

namespace RESTsrv.Client.Federation.Responses
{
    public class GetConsentResponse
    {
        [JsonProperty(PropertyName = "requiredAction")]
        public string RequiredAction { get; set; }
        [JsonProperty(PropertyName = "extension")]
        public string Extension { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }
}
