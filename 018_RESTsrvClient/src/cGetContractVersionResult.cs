/*
 * Carries the status of a contract version query and the returned ContractVerion number; _200_OK
 * is another name for Success (200).
 */
using System;

namespace RESTsrv.Client
{
    public class cGetContractVersionResult
    {
        public enum enResultCode
        {
            Success = 200,
            ServiceUnavailable = 503,
            _200_OK = Success
        };

        public cGetContractVersionResult.enResultCode ResultCode { get; set; }

        public Int32 ContractVerion { get; set; }
    }
}
