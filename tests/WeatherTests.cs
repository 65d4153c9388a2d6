/*
 * Checks a weather part's summary, unit switch and location search through the rendered HTML.
 * Summary joins the temperature and location cells, and DisabledUnit names whichever unit link
 * renders disabled, which is the unit on show. Tests post back the part's link buttons and image
 * buttons by name, using Prefix, and compare the page with fixed readings for each user.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class WeatherTests
{
    const string Prefix = "ctl00$Main$Part1$ctl00$";

    static string Summary(string html)
    {
        // Returns a single space when the summary table is missing.
        Match summary = Regex.Match(html, "WeatherTempratureTD'>([^<]*)</td><td class='OBDERIO-WeatherLocationTD'>([^<]*)<");
        return summary.Groups[1].Value + " " + summary.Groups[2].Value;
    }

    static string DisabledUnit(string html)
    {
        return Regex.Match(html, "<a id=\"[^\"]*_(Fahrenheit|Celsius)\" class=\"aspNetDisabled\"").Groups[1].Value;
    }

    [Fact]
    public void TheSummaryAndDetailsComeFromTheProfileElseTheAppSetting()
    {
        PageClient page = new PageClient();
        page.Get("Weather.aspx?user=bob");
        // Temperatures keep the &deg; entity as raw HTML.
        Assert.Equal("48&deg;F Seattle, WA", Summary(page.Html));
        Assert.Contains("<img src=\"/_layouts/images/GARVEREN/Weather/11.gif\" alt=\"Rain\" width=\"30\" height=\"30\" />", page.Html);
        Assert.Contains("<tr><td>Humidity: 87%</td></tr><tr><td>Wind: 12 mph SW</td></tr><tr><td>Monday: Rain, 41&deg;F - 50&deg;F</td></tr>", page.Html);

        // A user with no stored location gets the default location.
        page.Get("Weather.aspx?user=weather-guest");
        Assert.Equal("41&deg;F New York, NY", Summary(page.Html));
    }

    [Fact]
    public void CelsiusAndFahrenheitSwitchTheUnitShown()
    {
        PageClient page = new PageClient();
        page.Get("Weather.aspx?user=bob");
        Assert.Equal("Fahrenheit", DisabledUnit(page.Html));

        page.PostBack(Prefix + "Celsius", "");
        // 48°F becomes 9°C, because (48 − 32) × 5 / 9 is about 8.9, shown rounded.
        Assert.Equal("9&deg;C Seattle, WA", Summary(page.Html));
        Assert.Equal("Celsius", DisabledUnit(page.Html));

        page.PostBack(Prefix + "Fahrenheit", "");
        Assert.Equal("48&deg;F Seattle, WA", Summary(page.Html));
    }

    [Fact]
    public void ANewLocationIsFoundShownAndKeptInTheProfile()
    {
        PageClient page = new PageClient();
        page.Get("Weather.aspx?user=carol");
        // The change link replaces the summary with the search box.
        page.PostBack(Prefix + "LblChangeWeather", "");
        Assert.DoesNotContain("OBDERIO-WeatherSummaryTable", page.Html);
        page.Post(new Dictionary<string, string> { { Prefix + "TxtWeather", "las vegas" }, { Prefix + "BtnFind.x", "1" }, { Prefix + "BtnFind.y", "1" } });
        // Each found location appears in the drop-down as a code value with a display name.
        Assert.Equal(new[] { "wc:USNV0049 Las Vegas, NV", "wc:USNV0076 North Las Vegas, NV" },
            Regex.Matches(page.Html, "<option[^>]*value=\"([^\"]*)\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));

        page.Post(new Dictionary<string, string> { { Prefix + "ddlLocationList", "wc:USNV0076" }, { Prefix + "BtnGo.x", "1" }, { Prefix + "BtnGo.y", "1" } });
        Assert.Equal("74&deg;F North Las Vegas, NV", Summary(page.Html));
        // A new client for the same user sees the chosen location, so it was saved.
        Assert.Equal("74&deg;F North Las Vegas, NV", Summary(new PageClient().Get("Weather.aspx?user=carol")));
    }

    [Fact]
    public void ASearchWithNoMatchLeavesTheListHiddenAndCancelReturnsToTheSummary()
    {
        PageClient page = new PageClient();
        page.Get("Weather.aspx?user=weather-guest");
        page.PostBack(Prefix + "LblChangeWeather", "");
        page.Post(new Dictionary<string, string> { { Prefix + "TxtWeather", "Atlantis" }, { Prefix + "BtnFind.x", "1" }, { Prefix + "BtnFind.y", "1" } });
        Assert.Contains("value=\"Atlantis\"", page.Html);
        // With no match, both the list and the Go button are hidden while the typed text stays in
        // the box.
        Assert.DoesNotContain("ddlLocationList", page.Html);
        Assert.DoesNotContain("BtnGo", page.Html);

        // Click sends the cancel button with its own value through Post.
        page.Click("BtnCancel");
        Assert.Equal("41&deg;F New York, NY", Summary(page.Html));
        Assert.DoesNotContain("TxtWeather", page.Html);
    }
}
