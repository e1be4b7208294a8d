/*
 * Exception that keeps a server error message, its extra messages and a processing-error flag in
 * private fields.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
	public class cServerException : Exception
	{
		string p;
		List<string> list;
		bool isProcessingError;

		public cServerException(string p, List<string> list, bool isProcessingError)
		{
			this.p = p;
			this.list = list;
			this.isProcessingError = isProcessingError;
		}
	}
}
