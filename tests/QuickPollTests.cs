/*
 * Votes in a poll part as distinct users, reads back the results chart, and sets the chart's size
 * and type through its editor part. Chart parses the results table into rows keyed by choice. Vote
 * loads the page as a user, finds the radio and Vote button names, and posts them. The assembly
 * attribute stops the whole suite from running tests in parallel, because all the classes share
 * one server and change its settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class QuickPollTests
{
    /// <summary>Voters are new to each run, so the suite can run again against the same server.</summary>
    static readonly string Run = System.Guid.NewGuid().ToString("N").Substring(0, 6);

    /// <summary>Each chart row: choice, label, count.</summary>
    static Dictionary<string, (string label, int count)> Chart(string html)
    {
        return Regex.Matches(html, "<tr><td>([^<]*)</td><td>([^<]*)</td><td>([^<]*)</td></tr>").Cast<Match>()
            .ToDictionary(m => m.Groups[1].Value, m => (m.Groups[2].Value, m.Groups[3].Value == "" ? 0 : int.Parse(m.Groups[3].Value)));
    }

    static string Vote(PageClient page, string user, string choice)
    {
        page.Get("QuickPoll.aspx?user=" + user);
        Assert.Contains("<b>Is SharePoint2010 Exciting</b>", page.Html);
        // Assumes the radio's attributes come in the order type, name, value.
        string radio = Regex.Match(page.Html, "type=\"radio\" name=\"([^\"]*)\" value=\"" + choice + "\"").Groups[1].Value;
        string vote = Regex.Match(page.Html, "name=\"([^\"]*)\" value=\"Vote\"").Groups[1].Value;
        page.Post(new Dictionary<string, string> { { radio, choice }, { vote, "Vote" } });
        return page.Html;
    }

    [Fact]
    public void VotesAreCountedAndTheResultsChartShowsEachChoicesShare()
    {
        string first = Vote(new PageClient(), "poll-ann-" + Run, "Yes");
        // Voting shows the thanks message exactly once.
        Assert.Single(Regex.Matches(first, "Thank You for voting"));
        var before = Chart(first);
        Assert.Equal(new[] { "Yes", "No", "Cannot Say" }, before.Keys);

        var after = Chart(Vote(new PageClient(), "poll-ben-" + Run, "No"));
        // Another user's No vote raises only the No count, by one.
        Assert.Equal(before["Yes"].count, after["Yes"].count);
        Assert.Equal(before["No"].count + 1, after["No"].count);
        int total = after.Values.Sum(v => v.count);
        foreach (var row in after.Values.Where(v => v.count > 0))
            Assert.Equal(decimal.Round((decimal)row.count / total, 2) * 100 + "%", row.label);
    }

    [Fact]
    public void AUserWhoHasVotedSeesTheResultsInsteadOfTheVoteForm()
    {
        PageClient page = new PageClient();
        Vote(page, "poll-cid-" + Run, "Cannot Say");
        // The same client without a user parameter is still known as the voter and sees the
        // results.
        page.Get("QuickPoll.aspx");
        Assert.DoesNotContain("value=\"Vote\"", page.Html);
        Assert.Single(Regex.Matches(page.Html, "Thank You for voting"));
        Assert.Contains("<td>Cannot Say</td>", page.Html);

        // A new user on this client gets the vote form again.
        page.Get("QuickPoll.aspx?user=poll-dee");
        Assert.Contains("value=\"Vote\"", page.Html);
    }

    static PageClient Edit(string width, string height, string chartType)
    {
        PageClient page = new PageClient();
        page.Get("QuickPoll.aspx?edit=1&user=poll-editor");
        // The editor shows the sample survey as the chosen list.
        Assert.Contains("<option selected=\"selected\" value=\"GARVEREN Sample Survey\">", page.Html);
        page.Post(new Dictionary<string, string>
        {
            { page.NameOf("QuickPollToolPart$ctl00"), width }, { page.NameOf("QuickPollToolPart$ctl01"), height },
            { page.NameOf("QuickPollToolPart$ctl02"), chartType }, { page.NameOf("ToolPaneOk"), "OK" },
        });
        return page;
    }

    [Fact]
    public void TheEditorPartSavesChartTypeAndSizeForTheNextRender()
    {
        Edit("333", "222", "Pyramid");
        string html = Vote(new PageClient(), "poll-eve-" + Run, "Yes");
        Assert.Contains("<div class=\"chart\" style=\"height:222px;width:333px;\">", html);
        Assert.Contains("class='chart-Pyramid'", html);
    }

    [Fact]
    public void ANonNumericWidthIsRefusedWithThePartsMessage()
    {
        // Saves known values first so the test can show the refused edit left them alone.
        Edit("310", "210", "Pie");
        PageClient page = Edit("wide", "250", "Doughnut");
        Assert.Contains("ERROR: you must type only numbers in the Width text box.", page.Html);

        page.Get("QuickPoll.aspx?edit=1");
        Assert.Contains("value=\"310\"", page.Html);
        Assert.Contains("value=\"210\"", page.Html);
        // After the refused post, both sizes keep their last saved values while the drop-down
        // shows the posted chart type.
        Assert.Contains("<option selected=\"selected\" value=\"Doughnut\">", page.Html);
    }
}
