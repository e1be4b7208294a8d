/*
 * Lists eleven rating categories, numbered 0 to 10 in the declared order.
 */
namespace Galsarel.App.Common
{
    public enum RatingCategories
    {
        Installation,
        Stability,
        Design,
        Settings,
        Notifications,
        Programming,
        TemperatureRegulations,
        EnergyLoss,
        RadioSignal,
        Geolocation,
        MissingFeatures
    }
}
