/*
 * Exercises a discussion wall part on two pages by posting discussions and replies, paging through
 * them and changing tool pane settings, all through PageClient form posts. Bodies pulls the
 * top-level discussion bodies in page order, and Disabled reports whether a link button is
 * rendered disabled, which marks the ends of the paging. Tests that change shared settings do so
 * inside try/finally and restore them, because every test talks to the same server. Later tests
 * also count on a page size of two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class DiscussionWallTests
{
    /// <summary>
    /// Name prefix of the wall control's form fields. The element ids in the HTML use underscores
    /// where these names use dollar signs.
    /// </summary>
    const string Prefix = "ctl00$Main$Part1$ctl00$";

    static string[] Bodies(string html)
    {
        // Matches only top-level discussion labels. Reply labels have repReplies before lblBody,
        // so they fall outside this pattern and are read separately.
        return Regex.Matches(html, "repDiscussions_ctl\\d\\d_lblBody_\\d+\" class=\"body\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    static bool Disabled(string html, string link)
    {
        // True when the element whose id ends with this link name carries aspNetDisabled, the
        // class ASP.NET gives a disabled control.
        return Regex.IsMatch(html, "id=\"[^\"]*_" + link + "\" class=\"aspNetDisabled\"");
    }

    /// <summary>
    /// Types the body and clicks the image button, which posts its click as .x and .y coordinates
    /// rather than a value.
    /// </summary>
    static string Post(PageClient page, string body)
    {
        return page.Post(new Dictionary<string, string>
        {
            { Prefix + "txtDiscussionBody", body }, { Prefix + "btnPostDiscussion.x", "1" }, { Prefix + "btnPostDiscussion.y", "1" },
        });
    }

    [Theory]
    [InlineData("DiscussionWall.aspx")]
    [InlineData("TorvavoDiscussionWall.aspx")]
    public void APostedDiscussionShowsFirstByItsAuthor(string wall)
    {
        PageClient page = new PageClient();
        page.Get(wall + "?user=wall-poster");
        // The Guid makes the body unique, so finding it first proves that this post, and not one
        // from an earlier run, is the newest.
        string body = "Posted on " + wall + " at " + Guid.NewGuid();
        Post(page, body);
        Assert.Equal(body, Bodies(page.Html)[0]);
        Assert.Contains(">wall-poster</a>", page.Html);
        Assert.Contains("<img src=\"/_layouts/images/o14_person_placeholder_32.png\"", page.Html);
        // A fresh client with no cookies sees the same first body, so the post was stored and not
        // only echoed back.
        Assert.Equal(body, Bodies(new PageClient().Get(wall))[0]);
    }

    [Theory]
    [InlineData("DiscussionWall.aspx")]
    [InlineData("TorvavoDiscussionWall.aspx")]
    public void PagesHoldPageSizeDiscussionsNewestFirstAndStopAtTheEnds(string wall)
    {
        PageClient page = new PageClient();
        page.Get(wall + "?user=wall-pager");
        // The prefix plus 300 x's; the wall shows only the first 249 characters.
        string longBody = "Long " + new string('x', 300);
        Post(page, "Older " + wall);
        Post(page, longBody);
        // The two new posts fill a page of two, newest first.
        Assert.Equal(new[] { longBody.Substring(0, 249), "Older " + wall }, Bodies(page.Html));
        Assert.Matches("repDiscussions_ctl00_viewDetails_0\" href=\"http://127.0.0.1:\\d+/Lists/Discussion/", page.Html);
        Assert.True(Disabled(page.Html, "lbtnPrevious"));

        List<string> seen = new List<string>(Bodies(page.Html));
        // Follows Next until it renders disabled, collecting every page. Each later page has
        // Previous enabled and holds one or two bodies.
        while (!Disabled(page.Html, "lbtnNext"))
        {
            page.PostBack(Prefix + "lbtnNext", "");
            Assert.False(Disabled(page.Html, "lbtnPrevious"));
            Assert.InRange(Bodies(page.Html).Length, 1, 2);
            seen.AddRange(Bodies(page.Html));
        }
        // The oldest discussion ends the last page, and its replies are joined with | in page
        // order.
        Assert.Equal("Welcome to the community wall.", seen.Last());
        string replies = string.Join("|", Regex.Matches(page.Html, "repReplies_\\d+_ctl\\d\\d_lblBody_\\d+\" class=\"body\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
        Assert.Contains("Thanks, glad to be here.|You are welcome.", replies);
        // Going back one page from the end turns Next back on.
        page.PostBack(Prefix + "lbtnPrevious", "");
        Assert.False(Disabled(page.Html, "lbtnNext"));
    }

    [Theory]
    [InlineData("DiscussionWall.aspx")]
    [InlineData("TorvavoDiscussionWall.aspx")]
    public void AReplyJoinsItsThreadAndAnEmptyOneIsRefused(string wall)
    {
        PageClient page = new PageClient();
        page.Get(wall + "?user=wall-replier");
        Post(page, "Thread on " + wall);
        // The reply button runs a script check before posting. Only the script's presence is
        // asserted, because PageClient runs no script.
        Assert.Contains("onclick=\"return ValidateReply(", page.Html);
        Assert.Contains("function ValidateReply(txtReplyId, lblResultId)", page.Html);
        // The title attribute holds the reply count, which is 0 for the new thread.
        Assert.Matches("repDiscussions_ctl00_lnkViewReplies_0\" title=\"0\"", page.Html);

        string reply = "Reply on " + wall;
        // Fills in the reply box of the repeater's first row, which is the thread just posted.
        page.Post(new Dictionary<string, string>
        {
            { Prefix + "repDiscussions$ctl00$txtReply", reply },
            { Prefix + "repDiscussions$ctl00$btnSubmitReply.x", "1" }, { Prefix + "repDiscussions$ctl00$btnSubmitReply.y", "1" },
        });
        // A fresh GET shows the thread still first, with a count of 1 and the reply in its nested
        // repeater.
        page.Get(wall);
        Assert.Equal("Thread on " + wall, Bodies(page.Html)[0]);
        Assert.Matches("repDiscussions_ctl00_lnkViewReplies_0\" title=\"1\"[^>]*>Replies \\(1\\)<", page.Html);
        Assert.Matches("repDiscussions_ctl00_repReplies_0_ctl00_lblBody_0\" class=\"body\">" + reply + "<", page.Html);
    }

    static void SetInTheToolPane(PageClient editor, string wall, string setting, string value)
    {
        // The edit=1 view renders the tool pane whose fields NameOf then finds.
        editor.Get(wall + "?edit=1");
        editor.Post(new Dictionary<string, string> { { editor.NameOf("ToolPane" + setting), value }, { editor.NameOf("ToolPaneOk"), "OK" } });
    }

    [Fact]
    public void PageSizeSetInTheToolPaneHoldsForEveryUser()
    {
        PageClient editor = new PageClient();
        editor.Get("DiscussionWall.aspx?user=wall-editor");
        // Adds a post so there are at least three discussions to fill a page of three.
        Post(editor, "One more discussion " + Guid.NewGuid());
        try
        {
            SetInTheToolPane(editor, "DiscussionWall.aspx", "PageSize", "3");
            Assert.Equal(3, Bodies(new PageClient().Get("DiscussionWall.aspx")).Length);
            // The edit view shows the saved size again in its field.
            Assert.Matches("value=\"3\" name=\"[^\"]*ToolPanePageSize\"", editor.Get("DiscussionWall.aspx?edit=1"));
        }
        finally
        {
            // Restores the page size of two that the paging test expects.
            SetInTheToolPane(editor, "DiscussionWall.aspx", "PageSize", "2");
        }
    }

    [Fact]
    public void APostToAListThatIsNotThereShowsTheWallsError()
    {
        PageClient editor = new PageClient();
        try
        {
            SetInTheToolPane(editor, "TorvavoDiscussionWall.aspx", "DiscussionListName", "NoSuchList");
            // Saving an unknown list name shows no error by itself; the error appears only on the
            // next post.
            Assert.DoesNotContain("lblError", editor.Html);
            Post(editor, "Lost post");
            // The error label holds the handler name followed by the list's message.
            Assert.Matches("_lblError\" class=\"ms-error\">CommunityWallUC btnPostDiscussion_Click:-- <br />Message: List 'NoSuchList' does not exist", editor.Html);
        }
        finally
        {
            // Points the wall back at its Discussion list.
            SetInTheToolPane(editor, "TorvavoDiscussionWall.aspx", "DiscussionListName", "Discussion");
        }
    }
}
