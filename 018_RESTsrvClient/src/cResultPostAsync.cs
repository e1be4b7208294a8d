/*
 * Holds what a POST returned: the raw response message and the body text read from it.
 */
namespace RESTsrv.Client
{
    public class cResultPostAsync
    {

        private System.Net.Http.HttpResponseMessage _HttpResponseMessage;
        
        public System.Net.Http.HttpResponseMessage HttpResponseMessage
            {
                get { return _HttpResponseMessage; }
                set { _HttpResponseMessage = value; }
            }

        /// <summary>
        /// Starts empty, so a failed call that never reads a body leaves an empty string rather
        /// than null.
        /// </summary>
        private string _PostBodyResponse = "";

        public string PostBodyResponse
            {
                get { return _PostBodyResponse; }
                set { _PostBodyResponse = value; }
            }
    }
}
