/*
 * JSON shape of the federation GET reply. The two federated flags are ints, so a missing key
 * deserializes as 0.
 */
using Newtonsoft.Json;

namespace RESTsrv.Client.Federation.Responses
{
    public class GetFederationResponse
    {
        [JsonProperty(PropertyName = "galsarelMail")]
        public string GalsarelMail { get; set; }
        [JsonProperty(PropertyName = "bsUserFederated")]
        public int BsUserFederated { get; set; }
        [JsonProperty(PropertyName = "galsarelUserFederated")]
        public int GalsarelUserFederated { get; set; }
    }
}
