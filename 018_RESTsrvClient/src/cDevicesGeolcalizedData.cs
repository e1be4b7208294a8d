namespace RESTsrv.Client
{
    /// <summary>
    /// A device of a plant as the user manager reads it from the plant's devices query: its id,
    /// model and position and whether it is connected.
    /// </summary>
    public class cDevicesGeolcalizedData
    {
        public string DevId { get; set; }
        public string Name { get; set; }
        public string DevModel { get; set; }
        public string DevModelId { get; set; }
        public string DevModelDescription { get; set; }
        public double DevLatitude { get; set; }
        public double DevLongitude { get; set; }
        public bool FlModelValid { get; set; }
        public bool FlConnectionStatus { get; set; }
    }
}
