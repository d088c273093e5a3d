/*
 * A plain record of a date, a Celsius temperature and a summary.
 */
using System;

namespace AldeTec
{
    public class WeatherForecast
    {
        public DateTime Date { get; set; }
        public int TemperatureC { get; set; }
        public string Summary { get; set; }
    }
}
