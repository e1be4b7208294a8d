/*
 * Exception types for a network failure and a request timeout, plus a status object holding a
 * reachability type and a captive-network flag.
 */
using System;

namespace RESTsrv.Client { 

	public class cNetworkException : Exception
	{
		public cNetworkException(cNetworkStatus status)
		{
		}
	}

    public class cNetworkStatus
    {
		public enNetworkStatusType NetworkStatusType { get; set; }
		public Boolean IsOnCaptiveNetwork { get; set; }
    }

    class cRequestTimedOutException : Exception
    {
        public cRequestTimedOutException()
        {
        }
    }

}
