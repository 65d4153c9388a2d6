namespace GARVEREN.Library.Utilities
{
    /// <summary>
    /// One location's weather as the weather widget shows it: the markup is ready to be written out.
    /// </summary>
    public class SummayWeather
    {
        public string imageHtml;
        public string currentTemperature;
        public string locationName;
        public string detailWeather;
    }
}
