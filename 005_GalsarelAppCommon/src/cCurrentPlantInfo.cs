namespace Galsarel.App.Common
{
    /// <summary>
    /// The plant and gateway being worked on; the empty one names none.
    /// </summary>
    public class cCurrentPlantInfo
    {
        public cCurrentPlantInfo()
        {
        }

        public cCurrentPlantInfo(int plantId, int gatewayId)
        {
            PlantId = plantId;
            GatewayId = gatewayId;
        }

        public int PlantId { get; }

        public int GatewayId { get; }
    }
}
