/*
 * Static logger that formats messages and passes them to a single cClientREST through
 * OnLoggingActivity, with the Logging level deciding what gets through. ClientREST must be set
 * before anything is logged at an enabled level, because TraceIt calls it without a null check.
 * Errors pass at every level except NoLogging, and info messages pass only at InfoLogging.
 */
using System;

namespace RESTsrv.Client
{
    internal static class cLogger
    {

        #region Private Variable

        private static cClientREST.enLogging _Logging;
        private static cClientREST _ClientREST;

        #endregion Private Variable

        #region Public Proprierty

        public static cClientREST.enLogging Logging
        {
            get { return _Logging; }
            set { _Logging = value; }
        }

        /// <summary>
        /// This property is write-only, and because the class is static the target is shared by
        /// every caller.
        /// </summary>
        public static cClientREST ClientREST
        {
            set { _ClientREST = value; }
        }

        #endregion Public Proprierty

        #region Logging Methods

        public static void LogError(string Sender, string Message)
        {
            TraceIt(Sender, Message, cClientREST.enLogging.ErrorLogging);
        }

        public static void LogError(string Sender, string Message, Exception e)
        {
            TraceIt(Sender, Message, cClientREST.enLogging.ErrorLogging, e);
        }

        public static void LogInfo(string Sender, string Message)
        {
            TraceIt(Sender, Message, cClientREST.enLogging.InfoLogging);
        }

        #endregion Logging Methods

        #region Private Methods

        /// <summary>
        /// Example: with Logging set to ErrorLogging, LogInfo is dropped and LogError goes through;
        /// with InfoLogging both go through.
        /// </summary>
        private static void TraceIt(string Sender, string Message, cClientREST.enLogging LoggingType, Exception e = null)
        {
            if (_Logging != cClientREST.enLogging.NoLogging)
            {
                bool logging = false;
                // A LoggingType other than these two cases leaves logging false and is never
                // written.
                switch (LoggingType)
                {
                    case cClientREST.enLogging.InfoLogging:
                        if (_Logging == cClientREST.enLogging.InfoLogging)
                        {
                            logging = true;
                        }
                        break;
                    case cClientREST.enLogging.ErrorLogging:
                        logging = true;
                        break;
                }
                if (logging)
                {
                    string buffer = "";
                    if (e != null)
                    {
                        // The line holds the local time as HH:mm:ss:fff, a tab, the sender, a tab
                        // and the message, and the stack trace follows on a new line when an
                        // exception is given.
                        buffer = string.Format("{0:HH:mm:ss:fff} \t{1} \t{2} \n{3}", DateTime.Now, Sender, Message, e.StackTrace);
                    }
                    else
                    {
                        buffer = string.Format("{0:HH:mm:ss:fff} \t{1} \t{2}", DateTime.Now, Sender, Message);
                    }

                    _ClientREST.OnLoggingActivity(LoggingType, buffer);

                }
            }
        }

        #endregion Private Methods
    }

}
