namespace RESTsrv
{
    /// <summary>
    /// Receives progress while data is transferred.
    /// </summary>
    public interface IServiceProgress
    {
        ///<summary>
        ///Report a progress update.
        ///</summary>
        ///<param name="contentLength">Data length.
        ///<para />Length can be null (as for example when you have StreamContent without specified length).</param>
        ///<param name="offset">Offset of this block of data inside the overall data set.</param>
        /// <param name="percentage">The <see cref="int"/>.</param>
        void Report(long? contentLength, long offset, int percentage);

        ///<summary>
        /// Report total size of the file to track.
        ///</summary>
        ///<param name="contentLength"></param>
        void ReportTotalSize(long? contentLength);
    }
}
