/*
 * Queries a remote weather service over HTTP and turns its XML replies into text a page can show.
 * GetWeatherSummary builds a SummayWeather whose fields are ready-made HTML fragments, and each
 * value taken from the reply is encoded before it goes in. GetLocations returns the search matches
 * as code^name strings. Both go through Load, which downloads one request synchronously and parses
 * the whole reply. Network and XML errors reach the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace GARVEREN.Library.Utilities
{
    /// <summary>
    /// Reads the weather service that the MSNWeatherLocationCode codes (such as wc:USNV0049) belong to.
    /// </summary>
    public static class WeatherMan
    {
        /// <summary>
        /// Load appends a relative path and query to this base, so it has to end with a slash.
        /// </summary>
        private const string ServiceUrl = "http://weather.service.msn.com/";

        /// <summary>
        /// The current weather and forecast of a location code in the unit "F" or "C"; null when the
        /// service knows no such location.
        /// </summary>
        public static SummayWeather GetWeatherSummary(string locationCode, string temperatureUnit)
        {
            // Both arguments are escaped before they go into the query string. A null argument
            // makes Uri.EscapeDataString throw.
            XmlDocument doc = Load("data.aspx?weadegreetype=" + Uri.EscapeDataString(temperatureUnit) + "&culture=en-US&wealocations=" + Uri.EscapeDataString(locationCode));
            XmlElement weather = doc.DocumentElement["weather"];
            // A reply for an unknown location lacks the weather element or its current child, and
            // that case gives null instead of an exception.
            if (weather == null || weather["current"] == null)
                return null;

            XmlElement current = weather["current"];
            // The unit is upper-cased only for display. For example, unit "f" with temperature 72
            // reads "72&deg;F", which HTML shows as a degree sign.
            string degree = "&deg;" + temperatureUnit.ToUpper();
            SummayWeather summary = new SummayWeather();
            summary.locationName = HttpUtility.HtmlEncode(weather.GetAttribute("weatherlocationname"));
            summary.currentTemperature = HttpUtility.HtmlEncode(current.GetAttribute("temperature")) + degree;
            // The sky code picks an image under the layouts folder and is URL-encoded inside src.
            // The sky text becomes the alt text, attribute-encoded.
            summary.imageHtml = "<img src=\"/_layouts/images/GARVEREN/Weather/" + HttpUtility.UrlEncode(current.GetAttribute("skycode"))
                + ".gif\" alt=\"" + HttpUtility.HtmlAttributeEncode(current.GetAttribute("skytext")) + "\" width=\"52\" height=\"52\" />";

            StringBuilder details = new StringBuilder("<table class='OBDERIO-WeatherDetailsTable'>");
            details.Append("<tr><td>" + HttpUtility.HtmlEncode(current.GetAttribute("skytext")) + "</td></tr>");
            details.Append("<tr><td>Humidity: " + HttpUtility.HtmlEncode(current.GetAttribute("humidity")) + "%</td></tr>");
            details.Append("<tr><td>Wind: " + HttpUtility.HtmlEncode(current.GetAttribute("winddisplay")) + "</td></tr>");
            // Each forecast child adds one row in the reply's order, such as "Monday: Sunny,
            // 50&deg;F - 68&deg;F". With no forecast elements, the table keeps only its three rows
            // about current conditions.
            foreach (XmlElement day in weather.SelectNodes("forecast"))
            {
                details.Append("<tr><td>" + HttpUtility.HtmlEncode(day.GetAttribute("day")) + ": " + HttpUtility.HtmlEncode(day.GetAttribute("skytextday"))
                    + ", " + HttpUtility.HtmlEncode(day.GetAttribute("low")) + degree + " - " + HttpUtility.HtmlEncode(day.GetAttribute("high")) + degree + "</td></tr>");
            }
            details.Append("</table>");
            summary.detailWeather = details.ToString();
            return summary;
        }

        /// <summary>
        /// The locations whose names match the search text, each as "code^name".
        /// </summary>
        public static List<string> GetLocations(string searchText)
        {
            List<string> locations = new List<string>();
            XmlDocument doc = Load("find.aspx?outputview=search&weasearchstr=" + Uri.EscapeDataString(searchText));
            // Each weather element of the reply is one match. When there are none, an empty list
            // is returned, never null.
            foreach (XmlElement weather in doc.DocumentElement.SelectNodes("weather"))
            {
                locations.Add(weather.GetAttribute("weatherlocationcode") + "^" + weather.GetAttribute("weatherlocationname"));
            }
            return locations;
        }

        private static XmlDocument Load(string pathAndQuery)
        {
            XmlDocument doc = new XmlDocument();
            // DownloadString blocks until the whole reply has arrived. An HTTP failure surfaces as
            // a WebException, and a reply that is not XML surfaces as an XmlException from
            // LoadXml.
            using (WebClient client = new WebClient())
            {
                doc.LoadXml(client.DownloadString(ServiceUrl + pathAndQuery));
            }
            return doc;
        }
    }
}
