/*
 * Federation POST reply; Status is filled from the HTTP code, not from JSON.
 */
using Newtonsoft.Json;

namespace RESTsrv.Client.Federation.Responses
{
    public class PostFederationResponse
    {
        public int Status { get; set; }
        [JsonProperty(PropertyName = "galsarelMail")]
        public string GalsarelMail { get; set; }
    }
}
