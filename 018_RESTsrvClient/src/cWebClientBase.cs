/*
 * Base for REST callers that send GET, POST, PUT and DELETE requests through a shared IHttpClient.
 * Relative addresses are resolved against Constants.ApiUrl, bodies are serialised as JSON, and
 * each call is logged. GET streams the response into memory and turns it into bytes, text or a
 * deserialised object, depending on the requested type and the content type header. Each request
 * method runs its work through SafeCall, which checks cancellation first. The POST paths map error
 * statuses to typed exceptions in HandleHttpResponseMessage, while the PUT and DELETE paths return
 * the raw response, or null when sending fails.
 */
using Galsarel.App.Common.Thermostat;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RESTsrv.Client
{
    public abstract class cWebClientBase
    {
        /// <summary>
        /// The POST, PUT and GET paths use this client's headers, timeout and base address; the
        /// DELETE paths copy only its headers.
        /// </summary>
        protected readonly IHttpClient customClient;
		public void SetHeaderParam(Dictionary<string, object> HeaderParam)
        {
            customClient.SetHeaderParam(HeaderParam);
        }

        public cWebClientBase(IHttpClient customClient)
        {
            this.customClient = customClient;
        }

        /// <summary>
        /// Posts content as JSON and returns the response together with its body text, without
        /// throwing for failures. If the send fails, the result comes back empty. If the status is
        /// an error, HandleHttpResponseMessage throws and the catch returns the result with
        /// HttpResponseMessage set and PostBodyResponse still empty.
        /// </summary>
        protected async Task<cResultPostAsync> PostAsync<TSend>(string address, TSend content, CancellationToken? cancelToken = default(CancellationToken?))
        {
            cancelToken = cancelToken ?? CancellationToken.None;

            address = GetFullAddress(address);
            cLogger.LogInfo("PostAsync", "START REST CALL");
            cLogger.LogInfo("PostAsync", string.Format("POST url:{0}", address));
            
            return await SafeCall(async () => {
            
                cResultPostAsync myResultPostAsync = new cResultPostAsync();
            
                try{
                    cLogger.LogInfo("PostAsync", String.Format("POST header:{0}", GetHeaderNames()));
                    // The content is serialised a second time only for the info-level log, with
                    // the pwd value masked.
                    if (cLogger.Logging == cClientREST.enLogging.InfoLogging) {
                        cLogger.LogInfo("PostAsync", string.Format("POST content:{0}", HidePasswordField(GetHttpContentString(content), "pwd")));
                    }
                    // The cancel token is not passed to this send. It is checked only by SafeCall
                    // before the call and by HandleHttpResponseMessage after it.
                    var httpMessage = await customClient.CustomizedHttpClient.PostAsync(address, GetHttpContent(content));
                    cLogger.LogInfo("PostAsync", string.Format("POST Result statusCode:{0} [{1}]", (int)httpMessage.StatusCode, httpMessage.StatusCode.ToString()));
                    myResultPostAsync.HttpResponseMessage = httpMessage;
                    await HandleHttpResponseMessage(httpMessage, cancelToken.Value).ConfigureAwait(false);
                    var body = await httpMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    cLogger.LogInfo("PostAsync", String.Format("POST Response body:{0}", body));
                    myResultPostAsync.PostBodyResponse = body;
                    return myResultPostAsync;
                
                }catch(Exception ex){
                    
                    // Only exceptions that have an inner exception are logged; both branches
                    // return the partly filled result.
                    if(ex.InnerException != null){
                        cLogger.LogError("PostAsync", String.Format("Exception: {0} - InnerException: {1}", ex.Message, ex.InnerException.Message));
                        return myResultPostAsync;
                    }else{
                        return myResultPostAsync;
                    }
                }
            
            }, cancelToken.Value).ConfigureAwait(false);
        }

        /// <summary>
        /// Masks the first password value found in JSON text for logging, keeping two characters at
        /// each end. Example, {"user":"a","pwd":"secret"}: splitting on commas gives two pieces,
        /// and the second, "pwd":"secret"}, holds the key. The text inside the first quotes after
        /// its colon is secret, whose six characters become se**et, and the pieces are then joined
        /// again with commas.
        /// </summary>
        protected string HidePasswordField(string content, string pwdKey = "pwd"){
        
            bool isArrayParam = false;
            int position = -1;
            int keepvisibles = 2;
          
            if(!content.Contains(pwdKey))
                return content;
            
            string res = string.Empty;
           
            string[] content_array = new string[1];
            
            try{
                // With no comma, the whole text becomes the single piece, so the rejoin below
                // still rebuilds it.
                if(content.Contains(",")){
                    content_array = content.Split(',');
                }else{
                    content_array[0] = content;
                }
                // position ends at the index of the first piece that contains the key, and that
                // piece replaces content for the parsing that follows.
                foreach(string cv in content_array){
                    position++;
                    if(cv.Contains(pwdKey)){
                        content = cv;
                        isArrayParam = true;
                        break;
                    }
                }
           
                //Get the field value
                string pwdvalue = content.Split(':')[1].Split('"')[1];
            
                // An empty value, as in "pwd":"", returns this notice instead of the content. A
                // piece with no colon or no quote fails in the splits above and ends in the catch.
                if(string.IsNullOrEmpty(pwdvalue))
                    return "Password came as empty string!"; 

                int N = pwdvalue.Length;
                
                // All but four characters become stars, and the count never goes below zero. A
                // three-character value gets no stars, and its two kept ends overlap, so all of it
                // stays visible. A one-character value makes Substring throw, and the catch
                // answers CONTENT HIDDEN.
                string string_hide_pwd = new string('*', N-4 < 0 ? 0 : N-4);
                string_hide_pwd = pwdvalue.Substring(0,keepvisibles) + string_hide_pwd + pwdvalue.Substring(N-keepvisibles,keepvisibles);
              
                // Every occurrence of the value inside this piece is replaced; other pieces are
                // not touched.
                res = content.Replace(pwdvalue, string_hide_pwd);
                
                if(isArrayParam){
                  content_array[position] = res;
                  res = string.Join(",", content_array);
                }
                
            }catch(Exception ex){
            
                cLogger.LogError("HidePasswordField", "Exception while trying to hide user password!", ex);
                res = "CONTENT HIDDEN";      
            }

            
            return res;
        }

        /// <summary>
        /// Only header names are joined, so header values are left out of the log lines.
        /// </summary>
        string GetHeaderNames()
        {
            return string.Join(",", customClient.CustomizedHttpClient.DefaultRequestHeaders.Select(header => header.Key));
        }

        /// <summary>
        /// Cancellation is checked once, before starting: a token that is already cancelled throws
        /// OperationCanceledException and no request is made. After that the token is not watched
        /// here, and any exception from the call is thrown on to the caller.
        /// </summary>
        protected async Task<T> SafeCall<T>(Func<Task<T>> remoteCall, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            try
            {
                return await remoteCall().ConfigureAwait(false);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Fetches an address as TReceive: bytes for byte[], text for non-JSON content types, and
        /// deserialised JSON otherwise. An empty body, or a failure while reading or converting,
        /// yields null. A failure before the headers arrive propagates. Text is cast to TReceive,
        /// so asking for another type from a non-JSON response throws InvalidCastException.
        /// timeoutForHeaders is in seconds and defaults to 20.
        /// </summary>
        protected async Task<TReceive> GetAsync<TReceive>(string address, CancellationToken? cancelToken = default(CancellationToken?), int? timeoutForHeaders = default(int?))
        {
            cancelToken = cancelToken ?? CancellationToken.None;
            address = GetFullAddress(address);
            
            timeoutForHeaders = timeoutForHeaders ?? 20;

            cLogger.LogInfo("GetAsync", "START REST CALL");
            cLogger.LogInfo("GetAsync", "GET url:" + address);
            cancelToken.Value.ThrowIfCancellationRequested();

            var res = await SafeCall(async () => {
                
                cLogger.LogInfo("GetAsync", string.Format("GET header:{0}", GetHeaderNames()));
                // The internal call returns null on empty or failed reads and throws on request
                // failure.
                return (TReceive)await GetInternalAsync(address, cancelToken.Value, timeoutForHeaders.Value, typeof(TReceive));
                
            }, cancelToken.Value).ConfigureAwait(false);

            // The result is serialised back to JSON only for the info-level log; byte arrays log
            // as an empty string.
            if (cLogger.Logging == cClientREST.enLogging.InfoLogging)
            {
                cLogger.LogInfo("GetAsync", "GET content:" + GetHttpContentString(res));
            }
            return res;
        }

        /// <summary>
        /// Sends DELETE with {} as the body on a separate HttpClient built from the connectivity
        /// handler with its own 30-second timeout. The shared client's default headers are copied
        /// onto the request. No base address applies, so the address must already be absolute. Any
        /// failure returns null, and a received response is returned whatever its status.
        /// </summary>
        protected async Task<HttpResponseMessage> DeleteAsync(string address, CancellationToken? cancelToken = default(CancellationToken?)){
            cancelToken = cancelToken ?? CancellationToken.None;

            address = GetFullAddress(address);
            cLogger.LogInfo("DeleteAsync", "START REST CALL");
            cLogger.LogInfo("DeleteAsync", "DELETE url:" + address);
            cLogger.LogInfo("DeleteAsync", string.Format("DELETE header:{0}", GetHeaderNames()));
            return await SafeCall(async () => {
                HttpResponseMessage httpMessage = null;
                try{
                    HttpRequestMessage request = new HttpRequestMessage
                    {
                        Content = GetHttpContent(new Dictionary<string, string>()),
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(address)

                    };

                    // If Add throws, copying stops at that header; headers copied earlier stay and
                    // the request is still sent.
                    try{
                            foreach (var keyValue in customClient.CustomizedHttpClient.DefaultRequestHeaders){
                                request.Headers.Add(keyValue.Key,keyValue.Value);    
                            }
                        }catch(Exception ex){
                            cLogger.LogInfo("DeleteAsync", "Exception while updating the client header!!!!! " + ex.Message);
                        }

                    var httpclient =  new HttpClient((HttpMessageHandler)DependencyService.Get<CheckConnectivity.cCheckConnectivity>().SetClientHandler()) { Timeout = new TimeSpan(0, 0, 30) };
                    httpMessage = await httpclient.SendAsync(request);

                    cLogger.LogInfo("DelAsync", string.Format("DEL Result statusCode:{0} [{1}]", (int)httpMessage.StatusCode, httpMessage.StatusCode));
                    return httpMessage;
                }
                catch{
                    return httpMessage;
                }
            }, cancelToken.Value).ConfigureAwait(false);
      
        }

		/// <summary>
		/// Works like the DELETE above, but sends content serialised as JSON in the body and logs
		/// that body first.
		/// </summary>
		protected async Task<HttpResponseMessage> DeleteAsync<TSend, TReceive>(string address, TSend content, CancellationToken? cancelToken = default(CancellationToken?)){
            cancelToken = cancelToken ?? CancellationToken.None;

            address = GetFullAddress(address);
            cLogger.LogInfo("DeleteAsync", "START REST CALL");
            cLogger.LogInfo("DeleteAsync", "DELETE url:" + address);
            cLogger.LogInfo("DeleteAsync", string.Format("DELETE header:{0}", GetHeaderNames()));
			return await SafeCall(async () => {
                HttpResponseMessage httpMessage = null;
                try{
                    HttpRequestMessage request = new HttpRequestMessage
                    {
						Content = GetHttpContent(content),
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(address)

                    };

                    try{
                            foreach (var keyValue in customClient.CustomizedHttpClient.DefaultRequestHeaders){
                                request.Headers.Add(keyValue.Key,keyValue.Value);    
                            }
                        }catch(Exception ex){
                            cLogger.LogInfo("DeleteAsync", "Exception while updating the client header!!!!! " + ex.Message);
                        }

                    // The body is read here only for the log; StringContent can still be sent
                    // after being read.
                    var body = await request.Content.ReadAsStringAsync().ConfigureAwait(false);
                    cLogger.LogInfo("DeleteAsync", "DELETE body:" + body);
                    var httpclient = new HttpClient((HttpMessageHandler)DependencyService.Get<CheckConnectivity.cCheckConnectivity>().SetClientHandler()) { Timeout = new TimeSpan(0, 0, 30) };
					httpMessage = await httpclient.SendAsync(request);

                    cLogger.LogInfo("DelAsync", string.Format("DEL Result statusCode:{0} [{1}]", (int)httpMessage.StatusCode, httpMessage.StatusCode));
                    return httpMessage;
                }
                catch{
                    return httpMessage;
                }
            }, cancelToken.Value).ConfigureAwait(false);
      
		}

        /// <summary>
        /// Sends PUT with the JSON body through the shared client and passes the cancel token to
        /// the send. Returns the response whatever its status, or null if sending fails,
        /// cancellation included. The info log masks the value of a Password key instead of pwd.
        /// </summary>
        protected async Task<HttpResponseMessage> PutAsync<TSend, TReceive>(string address, TSend content, CancellationToken? cancelToken = default(CancellationToken?))
        {
            cancelToken = cancelToken ?? CancellationToken.None;

            address = GetFullAddress(address);
            cLogger.LogInfo("PutAsync", "START REST CALL");
            cLogger.LogInfo("PutAsync", "PUT url:" + address);
            cLogger.LogInfo("PutAsync", string.Format("PUT header:{0}", GetHeaderNames()));
            return await SafeCall(async () => {

                HttpResponseMessage httpMessage = null;
                try
                {
                    if (cLogger.Logging == cClientREST.enLogging.InfoLogging)
                    {
                        cLogger.LogInfo("PutAsync", "PUT content:" + HidePasswordField(GetHttpContentString(content),"Password"));
                    }
                    httpMessage = await customClient.CustomizedHttpClient.PutAsync(address, GetHttpContent(content), cancelToken.Value).ConfigureAwait(false);

                    cLogger.LogInfo("PutAsync", string.Format("PUT Result statusCode:{0} [{1}]", (int)httpMessage.StatusCode, httpMessage.StatusCode));
                    return httpMessage;
                }
                catch
                {
                    return httpMessage;
                }
            }, cancelToken.Value).ConfigureAwait(false);
        }

        /// <summary>
        /// Buffers the whole body in memory, then picks the result by requested type and content
        /// type. Example: a body labelled application/json; charset=utf-8 is decoded as UTF-8 and
        /// deserialised to a class type. The same bytes labelled text/plain come back as a string.
        /// A byte[] request skips decoding altogether.
        /// </summary>
        async Task<object> GetInternalAsync(string address, CancellationToken cancelToken, int timeoutForHeaders, Type outputType, IServiceProgress progress = null)
        {
            return await DoWithContentStreamInternalAsync(address, async (httpContentStream, contentLength, headers) =>
            {
                cLogger.LogInfo("DoWithContentStreamInternalAsync", "Manipulating content stream for url:" + address);
                MemoryStream memoryStream = new MemoryStream(100000);

                try
                {
                    await CopyToAsync(httpContentStream, memoryStream, cancelToken, progress, contentLength);
                    cLogger.LogInfo("DoWithContentStreamInternalAsync", "After receiving content for url:" + address);

                    if (memoryStream.Length > 0)
                    {

                        if (outputType == typeof(Byte[]))
                        {
                            cLogger.LogInfo("DoWithContentStreamInternalAsync", "Binary content fully received for url:" + address);
                            return memoryStream.ToArray();
                        }
                        else
                        {

                            MediaTypeHeaderValue mediaType = headers?.ContentType;
                            // Without a charset the bytes are decoded as UTF-8. An unknown charset
                            // name makes GetEncoding throw, and the catch turns that into null.
                            var encoding = mediaType == null || string.IsNullOrWhiteSpace(mediaType.CharSet) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(mediaType.CharSet);
                            var json = encoding.GetString(memoryStream.ToArray(), 0, (int)memoryStream.Length);

                            var mediaTypeName = mediaType == null || string.IsNullOrWhiteSpace(mediaType.MediaType) ? null : mediaType.MediaType.ToLower();

                            // Any media type containing json, such as application/problem+json, is
                            // deserialised; a missing content type returns text.
                            if (mediaTypeName == null || !mediaTypeName.Contains("json"))
                            {
                                cLogger.LogInfo("DoWithContentStreamInternalAsync", "Text content fully received for url:" + address);
                                return json;
                            }
                            else
                            {

                                cLogger.LogInfo("DoWithContentStreamInternalAsync", "JSON content fully received for url:" + address);
                                var content = await ConvertFromStringAsync(json, cancelToken, outputType).ConfigureAwait(false);
                                return content;
                            }

                        }
                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {
                    // Failures while copying, decoding or deserialising are logged and become
                    // null. This includes the cNetworkException from CopyToAsync, which also
                    // covers cancellation during the read.
                    cLogger.LogError("DoWithContentStreamInternalAsync", ex.Message);
                    return null;
                }
                finally
                {
                    // DoWithContentStreamInternalAsync does not dispose the stream, so this
                    // callback must.
                    httpContentStream.Dispose();
                    memoryStream.Dispose();
                }
            }, cancelToken, timeoutForHeaders, progress).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends GET and continues as soon as the headers arrive. It then hands the response
        /// stream, the declared length and the content headers to doWithStream, and returns what
        /// that callback returns. A non-success status is not treated as an error here. Exceptions
        /// are logged and rethrown.
        /// </summary>
        async Task<object> DoWithContentStreamInternalAsync(string address, Func<Stream, long?, HttpContentHeaders, Task<object>> doWithStream, CancellationToken cancelToken, int timeoutForHeaders, IServiceProgress progress = null)
        {
            var timeoutCancelSource = new CancellationTokenSource();
            timeoutCancelSource.CancelAfter(TimeSpan.FromSeconds(timeoutForHeaders));

            // The linked source cancels when either the caller's token or the timer fires, for
            // example after 20 seconds with the default.
            var compoundCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, timeoutCancelSource.Token);

            cLogger.LogInfo("DoWithContentStreamInternalAsync", "Before HTTP query for url:" + address);
            try
            {
                HttpResponseMessage message = await customClient.CustomizedHttpClient.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, compoundCancelSource.Token);

                try
                {
                    cLogger.LogInfo("DoWithContentStreamInternalAsync", string.Format("STATUS CODE:{0} for url:{1}", message.StatusCode, address));
                }
                catch (Exception ex)
                {
                    cLogger.LogError("DoWithContentStreamInternalAsync", ex.Message);
                }

                // The caller's token is checked here, not the linked one, so a timer firing after
                // the headers arrive does not stop the body read.
                cancelToken.ThrowIfCancellationRequested();

                cLogger.LogInfo("DoWithContentStreamInternalAsync", "After receiving HTTP headers for url:" + address);

                var header = message.Content.Headers;
                var contentLength = header?.ContentLength;

                progress?.ReportTotalSize(contentLength);

                cancelToken.ThrowIfCancellationRequested();

                cLogger.LogInfo("DoWithContentStreamInternalAsync", "Before receiving content for url:" + address);

                var httpContentStream = await message.Content.ReadAsStreamAsync().ConfigureAwait(false);

                return await doWithStream(httpContentStream, contentLength, header).ConfigureAwait(false);

            }
            catch (Exception ex){
                cLogger.LogError("DoWithContentStreamInternalAsync", ex.Message, ex);
                // Logs the exception and rethrows it to the caller.
                throw;
            }
        }

        /// <summary>
        /// Copies in 4096-byte chunks until a read returns 0, reporting progress after each chunk
        /// and 100 percent at the end. Example: with a declared length of 10000, the first chunk
        /// reports 4096 bytes and 40 percent (409600 / 10000, truncated). With no length, or a
        /// length of 0, the percentage stays 0 until the final report.
        /// </summary>
        async Task CopyToAsync(Stream streamSource, Stream streamDest, CancellationToken cancelToken, IServiceProgress progress, long? contentLength)
        {
            var buffer = new byte[4096];
            long offset = 0;

            int bytesRead = 0;
            do
            {
                try
                {
                    bytesRead = await streamSource.ReadAsync(buffer, 0, buffer.Length, cancelToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Any read failure, cancellation included, is logged and replaced by a
                    // cNetworkException built with NotReachable status.
                    cLogger.LogError("CopyToAsync", ex.Message, ex);
                    throw new cNetworkException(new cNetworkStatus() { NetworkStatusType = enNetworkStatusType.NotReachable });
                }

                if (bytesRead != 0)
                {
                    await streamDest.WriteAsync(buffer, 0, bytesRead, cancelToken).ConfigureAwait(false);
                    offset += bytesRead;

                    if (progress != null)
                    {
                        int progressPercentage = 0;
                        if (contentLength.HasValue && contentLength.Value != 0)
                            progressPercentage = (int)(offset * 100 / contentLength.Value);

                        progress.Report(contentLength, offset, progressPercentage);
                    }
                }
            }
            while (bytesRead != 0);

            progress?.Report(contentLength, offset, 100);
        }

        string GetFullAddress(string address)
        {
            if (Constants.ApiUrl != null && !(address.StartsWith("http://", StringComparison.Ordinal) || address.StartsWith("https://", StringComparison.Ordinal)))
                address = Constants.ApiUrl + address;

            return address;
        }

        /// <summary>
        /// Byte arrays are sent as raw octet-stream. Everything else is serialised to UTF-8 JSON,
        /// with dates in ISO 8601 form through IsoDateTimeConverter.
        /// </summary>
        protected HttpContent GetHttpContent<T>(T data)
        {
			if (typeof(T) == typeof(Byte[]))
				return new ByteArrayContent((Byte[])(object)data)
				{
					Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") },
				};
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new IsoDateTimeConverter());
            return new StringContent(JsonConvert.SerializeObject(data, settings), System.Text.Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Produces text only for logs: empty for byte arrays and for anything that fails to
        /// serialise, so a logging call does not fail here.
        /// </summary>
        protected string GetHttpContentString<T>(T data)
        {
            if(typeof(T) == typeof(Byte[])){
                return "";
            }
            else{
               try
                {
                    var settings = new JsonSerializerSettings();
                    settings.Converters.Add(new IsoDateTimeConverter());
                    return JsonConvert.SerializeObject(data, settings).ToString();   
                }
                catch{
                    return "";
                }               
            }
        }

        /// <summary>
        /// Shape of string responses from non-external services, which arrive wrapped in an object
        /// with a HoldedString property.
        /// </summary>
        class StringHolder
        {
            public StringHolder() { }
            public StringHolder(string holdedString) { HoldedString = holdedString; }
            public string HoldedString { get; set; }
        }

        /// <summary>
        /// Turns JSON text into outputType. For string output, an external service's text is
        /// returned as received; other services' text is unwrapped from HoldedString. Other types
        /// use Newtonsoft's non-generic deserialisation, and a parse failure is logged with the
        /// full text and rethrown.
        /// </summary>
        public async Task<object> ConvertFromStringAsync(string json, CancellationToken cancelToken, Type outputType)
        {
            cancelToken.ThrowIfCancellationRequested();

            if (outputType == typeof(String))
            {
                if (customClient.IsExternalService)
                {
                    return json;
                }

                return JsonConvert.DeserializeObject<StringHolder>(json).HoldedString;

            }
            try
            {
                object result = new Object();
                result = JsonConvert.DeserializeObject(json, outputType);


                return result;
            }
            catch
            {
                cLogger.LogError("ConvertFromStringAsync", "Unable to deserialize JSON:" + Environment.NewLine + json);
                throw;
            }
        }

        /// <summary>
        /// Streaming GET for callers that handle the body themselves in doWithStream, which must
        /// also dispose the stream; its result is discarded. A token that is already cancelled
        /// throws before the request. Any later failure, including the header timeout and
        /// exceptions from doWithStream, is logged here, so the returned task completes normally
        /// either way.
        /// </summary>
        protected async Task DoWithContentStreamAsync(string address, Func<Stream, long?, HttpContentHeaders, Task<object>> doWithStream, CancellationToken? cancelToken = default(CancellationToken?), int? timeoutForHeaders = default(int?), IServiceProgress progress = null)
        {
            cancelToken = cancelToken ?? CancellationToken.None;
            address = GetFullAddress(address);

            timeoutForHeaders = timeoutForHeaders ?? 20;

            cLogger.LogInfo("DoWithContentStreamAsync", string.Format("GET url:{0}", address));
            cancelToken.Value.ThrowIfCancellationRequested();

            try{
                await SafeCall(async () => {

                        return await DoWithContentStreamInternalAsync(address, doWithStream, cancelToken.Value, timeoutForHeaders.Value, progress);

                }, cancelToken.Value).ConfigureAwait(false);
            }catch(Exception ex){
                cLogger.LogError("DoWithContentStreamAsync", ex.Message);
            }


        }

        /// <summary>
        /// Does nothing for a success status. Otherwise it reads the body, tries to parse it as an
        /// ErrorMessage and throws. The backend type gives cServerException. The authentication
        /// type, or the exchange request type with (401) in its message, gives
        /// AuthenticationException. Any other non-blank message gives HttpRequestException with
        /// that message. Failing all of these, HttpRequestException carries the status name, for
        /// example NotFound for 404.
        /// </summary>
        protected async Task HandleHttpResponseMessage(HttpResponseMessage httpMessage, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();

            if (!httpMessage.IsSuccessStatusCode)
            {
                var errorResult = await httpMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                cancelToken.ThrowIfCancellationRequested();

                ErrorMessage errorMessage = null;
                try
                {
                    // A body that is not JSON, such as an HTML error page, leaves errorMessage
                    // null and leads to the status-name exception.
                    errorMessage = JsonConvert.DeserializeObject<ErrorMessage>(errorResult);
                }
                catch
                {

                }

                if (errorMessage != null)
                {
                    if (errorMessage.ExceptionType == BackendExceptionType)
                    {
                        // The comparison ignores case, so processing_error also counts as a
                        // processing error.
                        bool isProcessingError = errorMessage.ExceptionMessage.ToUpper() == BackendProcessingError.ToUpper();

                        throw new cServerException(errorMessage.ExceptionMessage, errorMessage.ExtraMessages, isProcessingError);
                    }
                    else if (errorMessage.ExceptionType == ExchangeRequestExceptionType && errorMessage.ExceptionMessage.Contains("(401)"))
                    {
                        throw new AuthenticationException(errorMessage.ExceptionMessage);
                    }
                    else if (errorMessage.ExceptionType == AuthenticationExceptionType)
                    {
                        throw new AuthenticationException(errorMessage.ExceptionMessage);
                    }
                    else if (!string.IsNullOrWhiteSpace(errorMessage.ExceptionMessage))
                    {
                        throw new HttpRequestException(errorMessage.ExceptionMessage);
                    }
                }

                throw new HttpRequestException(httpMessage.StatusCode.ToString());
            }
        }

        /// <summary>
        /// Posts JSON and converts the response body to TReceive through ConvertFromStringAsync
        /// without looking at the content type. Error statuses throw from
        /// HandleHttpResponseMessage, and every exception reaches the caller. The response is
        /// disposed once the body has been converted.
        /// </summary>
        protected async Task<TReceive> PostAsync<TSend, TReceive>(string address, TSend content, CancellationToken? cancelToken = default(CancellationToken?))
        {
            cancelToken = cancelToken ?? CancellationToken.None;
            
            address = GetFullAddress(address);
            cLogger.LogInfo("PostAsync", string.Format("POST url:{0}", address));
            
            return (TReceive)await SafeCall(async () => {
                

                using (var httpMessage = await customClient.CustomizedHttpClient.PostAsync(address, GetHttpContent(content), cancelToken.Value).ConfigureAwait(false))
                {


                    await HandleHttpResponseMessage(httpMessage, cancelToken.Value).ConfigureAwait(false);
                    var body = await httpMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return await ConvertFromStringAsync(body, cancelToken.Value, typeof(TReceive)).ConfigureAwait(false);
                }
            }, cancelToken.Value).ConfigureAwait(false);
        }

		public class AuthenticationException : Exception
		{
            public AuthenticationException()
            {}

            public AuthenticationException(string message) : base(message)
            { }
		}

        /// <summary>
        /// Shape of the error bodies that HandleHttpResponseMessage parses; Newtonsoft matches
        /// property names without regard to case by default.
        /// </summary>
        class ErrorMessage
        {
            public string ExceptionMessage { get; set; }
            public string ExceptionType { get; set; }
            public List<string> ExtraMessages { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Full type names that the code compares exactly, case included, with
        /// ErrorMessage.ExceptionType.
        /// </summary>
        private const string AuthenticationExceptionType = "calravia.Models.AuthenticationException";
        private const string BackendExceptionType = "calravia.Models.BackendException";
        private const string BackendProcessingError = "PROCESSING_ERROR";
        private const string ExchangeRequestExceptionType = "Microsoft.Exchange.WebServices.Data.ServiceRequestException";

    }
}
