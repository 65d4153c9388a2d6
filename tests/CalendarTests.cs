/*
 * Checks a month calendar part, shown on two pages over different lists, through the HTML it
 * returns. Each test fetches a page with PageClient, then posts back day or month picks as the
 * Calendar control does. It reads the result with regexes: Cell finds a day's cell by the postback
 * argument from Day, and Events lists the linked event titles. All dates are counted from the
 * first of the current month, so the same assertions apply whichever month the suite runs in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class CalendarTests
{
    /// <summary>
    /// Full unique name of the calendar control. It is the __EVENTTARGET for its postbacks and part
    /// of every day link that Cell matches.
    /// </summary>
    const string Calendar = "ctl00$Main$Part1$ctl00$cal";
    /// <summary>
    /// Midnight on the first of the current month, so AddDays(4) is the 5th and AddDays(9) is the
    /// 10th.
    /// </summary>
    static readonly DateTime First = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

    /// <summary>The Calendar control's postback argument for a day.</summary>
    static string Day(DateTime date)
    {
        // Days elapsed since 1 January 2000, which is the argument the day links carry; for
        // example, 1 February 2000 gives 31. A month switch sends the same number with a V in
        // front.
        return ((date - new DateTime(2000, 1, 1)).Days).ToString();
    }

    /// <summary>The day cell's class and its number of bullets.</summary>
    static (string cssClass, int bullets) Cell(string html, DateTime date)
    {
        // Group 2 is the td's class attribute value, empty when there is none. Group 3 is whatever
        // follows the day number's link inside the cell, where the bullet images sit. The lazy .*?
        // stops at the first closing td, so only this cell is read.
        Match cell = Regex.Match(html, "<td( class=\"([^\"]*)\")?[^>]*><a href=\"javascript:__doPostBack\\('" + Regex.Escape(Calendar) + "','" + Day(date) + "'\\)\"[^>]*>\\d+</a>(.*?)</td>");
        Assert.True(cell.Success, "no cell for " + date);
        // Counts the BULLET.GIF images in the cell. The dot in the pattern matches any character.
        return (cell.Groups[2].Value, Regex.Matches(cell.Groups[3].Value, "BULLET.GIF").Count);
    }

    static string[] Events(string html)
    {
        // Titles of the links to DispForm items, in page order; the array is empty when the day
        // has no events.
        return Regex.Matches(html, "<li><a href='[^']*DispForm.aspx\\?ID=\\d+[^']*'>([^<]*)</a></li>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    static DateTime FreeDay()
    {
        // Days the tests expect to carry events: today and the 5th, 10th, 11th and 12th.
        DateTime[] busy = { DateTime.Today, First.AddDays(4), First.AddDays(9), First.AddDays(10), First.AddDays(11) };
        // Takes the first of the 15th to the 24th that is not in busy. Ten candidates outnumber
        // the five busy days, so First always finds one; for example, if today is the 15th it
        // returns the 16th.
        return Enumerable.Range(14, 10).Select(d => First.AddDays(d)).First(d => !busy.Contains(d));
    }

    [Theory]
    [InlineData("Calendar.aspx", "SammpleCalendar")]
    [InlineData("TorvavoCalendar.aspx", "TORVAVO Company Calendar")]
    public void TheMonthMarksEventDaysAndListsTodaysEvents(string page, string list)
    {
        string html = new PageClient().Get(page + "?user=calendar-user");
        // Today's cell has the current class and two bullets, to match the two titles listed
        // below.
        Assert.Equal(("current", 2), Cell(html, DateTime.Today));
        Assert.True(Cell(html, First.AddDays(4)).bullets >= 1);
        Assert.True(Cell(html, First.AddDays(9)).bullets >= 1);
        Assert.Equal(0, Cell(html, FreeDay()).bullets);
        Assert.Equal(new[] { "Team meeting", "Lunch and learn" }, Events(html));
        Assert.Contains("href=\"/Lists/" + list + "/calendar.aspx?CalendarDate=", html);
        Assert.Contains("href=\"/Lists/" + list + "/calendar.aspx\"", html);
    }

    [Theory]
    [InlineData("Calendar.aspx", true)]
    [InlineData("TorvavoCalendar.aspx", false)]
    public void SelectingADayListsItsEventsAndAnotherMonthIsMarked(string calendar, bool listsMiddleDays)
    {
        PageClient page = new PageClient();
        page.Get(calendar + "?user=calendar-user");
        // Selects the 10th, for which only the sales conference should be listed.
        page.PostBack(Calendar, Day(First.AddDays(9)));
        Assert.Equal(new[] { "Sales conference" }, Events(page.Html));
        page.PostBack(Calendar, Day(First.AddDays(10)));
        // On the 11th, the conference is listed only in the case that passes true.
        Assert.Equal(listsMiddleDays ? new[] { "Sales conference" } : new string[0], Events(page.Html));

        page.PostBack(Calendar, Day(FreeDay()));
        Assert.Empty(Events(page.Html));
        Assert.Contains("No Events for the day!", page.Html);

        // A V-prefixed argument switches the grid to the month that holds that day, here next
        // month.
        page.PostBack(Calendar, "V" + Day(First.AddMonths(1)));
        Assert.Equal(1, Cell(page.Html, First.AddMonths(1).AddDays(2)).bullets);
        // Last day of next month. The assertion after it checks the first day of the month after
        // that, which the grid also shows.
        Assert.Equal(1, Cell(page.Html, First.AddMonths(2).AddDays(-1)).bullets);
        Assert.Equal(listsMiddleDays ? 1 : 0, Cell(page.Html, First.AddMonths(2)).bullets);

        // A request from another user in between must leave this session's view alone: the next
        // day pick still shows next month's bullets.
        new PageClient().Get(calendar + "?user=calendar-other");
        page.PostBack(Calendar, Day(First.AddMonths(1).AddDays(5)));
        Assert.Equal(1, Cell(page.Html, First.AddMonths(1).AddDays(2)).bullets);
    }

    static void PickList(string calendar, string list)
    {
        PageClient page = new PageClient();
        page.Get(calendar + "?edit=1&user=calendar-editor");
        // The editor part's drop-down offers exactly these two lists, in this order.
        Assert.Equal(new[] { "SammpleCalendar", "TORVAVO Company Calendar" },
            Regex.Matches(page.Html, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        // NameOf resolves the generated full names of the list drop-down and the OK button.
        page.Post(new Dictionary<string, string> { { page.NameOf("EventCalendarToolPart$ctl00"), list }, { page.NameOf("ToolPaneOk"), "OK" } });
    }

    [Theory]
    [InlineData("Calendar.aspx", "SammpleCalendar")]
    [InlineData("TorvavoCalendar.aspx", "TORVAVO Company Calendar")]
    public void TheEditorPartOffersTheWebsCalendarsAndSetsThePartsList(string calendar, string list)
    {
        // Switches to the other list first so the check proves the setting changed. The finally
        // block puts back the theory's own list, which later tests depend on.
        string other = list == "SammpleCalendar" ? "TORVAVO Company Calendar" : "SammpleCalendar";
        PickList(calendar, other);
        try
        {
            Assert.Contains("href=\"/Lists/" + other + "/calendar.aspx\"", new PageClient().Get(calendar));
        }
        finally
        {
            PickList(calendar, list);
        }
    }

    [Fact]
    public void AListThatDoesNotExistShowsTheErrorInsteadOfTheCalendar()
    {
        string html = new PageClient().Get("CalendarMissingList.aspx");
        Assert.Contains("List 'Retired Calendar' does not exist", html);
        // The control's name is absent, so no calendar was rendered at all.
        Assert.DoesNotContain(Calendar, html);
    }
}
