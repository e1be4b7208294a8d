// Stand-in for the JsonWebToken class of the old JWT package (not served): decodes a token's
// payload (base64url JSON) with Newtonsoft.Json. It checks no signature: asked to, it refuses.
using System;
using System.Buffers.Text;
using System.Text;
using Newtonsoft.Json;

namespace Jwt
{
    public static class JsonWebToken
    {
        public static T DecodeToObject<T>(string token, string key, bool verify)
        {
            if (verify)
                throw new NotSupportedException("Signature verification is not available.");
            var payload = token.Split('.')[1];
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(payload)));
        }
    }
}
