namespace Galsarel.App.LibPages
{
    /// <summary>
    /// The parameters commissioning can be started with.
    /// </summary>
    public static class cCommissioningStart
    {
        /// <summary>
        /// The address a discovery probes instead of the phone's network (a test of the discovery).
        /// </summary>
        public const string PagePropUdpTestUri = nameof(PagePropUdpTestUri);
    }
}
