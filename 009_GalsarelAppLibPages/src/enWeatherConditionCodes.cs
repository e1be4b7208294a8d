/*
 * Lists weather condition codes as named values grouped by hundreds: 2xx thunderstorm, 3xx
 * drizzle, 5xx rain, 6xx snow, 7xx atmosphere, and 8xx clear sky and clouds, with no 4xx group.
 * Casting a code such as 501 gives moderate_rain. A code not listed still casts, but its ToString
 * is then the number rather than a name.
 */
namespace Galsarel.App.LibPages
{
    /// <summary>
    /// The weather service's condition codes (Core.Weather.Id); a code's name is the resource key
    /// of its description.
    /// </summary>
    public enum enWeatherConditionCodes
    {
        // Thunderstorm
        thunderstorm_with_light_rain = 200, thunderstorm_with_rain = 201, thunderstorm_with_heavy_rain = 202,
        /// <summary>
        /// Values are explicit and have gaps, such as 212 to 221, so the codes cannot be walked by
        /// counting up; Enum.GetValues returns only the named ones.
        /// </summary>
        light_thunderstorm = 210, thunderstorm = 211, heavy_thunderstorm = 212, ragged_thunderstorm = 221,
        thunderstorm_with_light_drizzle = 230, thunderstorm_with_drizzle = 231, thunderstorm_with_heavy_drizzle = 232,

        // Drizzle
        light_intensity_drizzle = 300, drizzle = 301, heavy_intensity_drizzle = 302, light_intensity_drizzle_rain = 310,
        drizzle_rain = 311, heavy_intensity_drizzle_rain = 312, shower_rain_and_drizzle = 313,
        heavy_shower_rain_and_drizzle = 314, shower_drizzle = 321,

        // Rain
        light_rain = 500, moderate_rain = 501, heavy_intensity_rain = 502, very_heavy_rain = 503, extreme_rain = 504,
        freezing_rain = 511, light_intensity_shower_rain = 520, shower_rain = 521, heavy_intensity_shower_rain = 522,
        ragged_shower_rain = 531,

        // Snow
        light_snow = 600, snow = 601, heavy_snow = 602, sleet = 611, light_shower_sleet = 612, shower_sleet = 613,
        light_rain_and_snow = 615, rain_and_snow = 616, light_shower_snow = 620, shower_snow = 621, heavy_shower_snow = 622,

        // Atmosphere
        mist = 701, smoke = 711, haze = 721, sand_dust_whirls = 731, fog = 741, sand = 751, dust = 761, volcanic_ash = 762,
        squalls = 771, tornado = 781,

        // Clear and clouds
        clear_sky = 800, few_clouds = 801, scattered_clouds = 802, broken_clouds = 803, overcast_clouds = 804
    }
}
