/*
 * Wraps one gateway id so it can be serialized as a GatewayId entry.
 */
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cGatewayList
    {

        public const string TAG_GatewayId = "GatewayId";
        public int GatewayId
        {
            get { return _GatewayId; }
            set { _GatewayId = value; }
        }

        /// <summary>
        /// -1 marks an unset id, and toJSonString still writes it, as "-1".
        /// </summary>
        private int _GatewayId = -1;

        internal Dictionary<string, string> toJSonString()
        {
            return new Dictionary<string, string>()
            {
                {TAG_GatewayId,GatewayId.ToString()},
            };
        }

    }
}
