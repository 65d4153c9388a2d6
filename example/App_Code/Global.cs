// The example host's application: SharePoint's sign-in (a stand-in: the user named by a cookie, set
// from ?user=LOGIN, with one default) and the site content that SharePoint would hold, made through
// the object model on the first request.
using System;
using System.Security.Principal;
using System.Web;
using GARVEREN.FeatureReceivers;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace ExampleHost
{
    /// <summary>
    /// The pipeline raises BeginRequest before AuthenticateRequest, so the first request makes the
    /// site content before any user is set for it. The static fields are shared by every request of
    /// the application domain.
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// This login is used when neither the query string nor the cookie names a user.
        /// </summary>
        public const string DefaultUser = "alice";
        static readonly object contentLock = new object();
        /// <summary>
        /// This flag is read and written only under contentLock. It is set only after
        /// MakeSiteContent has returned.
        /// </summary>
        static bool contentMade;

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            // A ?user value wins over the cookie and is stored in a new cookie, so later requests
            // without the parameter keep that user. An empty parameter counts as absent.
            string login = Request.QueryString["user"];
            if (!string.IsNullOrEmpty(login)) Response.Cookies.Add(new HttpCookie("user", login));
            else if (Request.Cookies["user"] != null) login = Request.Cookies["user"].Value;
            // Every principal gets an empty role list, so IsInRole is always false. The
            // authentication type is "Forms" for every user.
            Context.User = new GenericPrincipal(new GenericIdentity(string.IsNullOrEmpty(login) ? DefaultUser : login, "Forms"), new string[0]);
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // The lock makes concurrent first requests wait, so the content is made once. Every
            // later request still takes the lock briefly before it sees contentMade.
            lock (contentLock)
            {
                if (contentMade) return;
                MakeSiteContent();
                contentMade = true;
            }
        }

        static void MakeSiteContent()
        {
            SPSite site = SPContext.Current.Site;
            // This runs AddSamplePoll's activation code directly, with a feature whose Parent is
            // the current site.
            new AddSamplePoll().FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = site } });
            SPWeb web = site.OpenWeb();

            // first is midnight on the first day of the current month. The events are placed
            // relative to it and to today, so the calendars always have items near the current
            // date.
            DateTime first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            foreach (string calendar in new[] { "SammpleCalendar", "TORVAVO Company Calendar" })
            {
                SPList events = web.Lists[web.Lists.Add(calendar, "Events", SPListTemplateType.Events)];
                AddEvent(events, "Team meeting", DateTime.Today.AddHours(10), DateTime.Today.AddHours(11));
                AddEvent(events, "Lunch and learn", DateTime.Today.AddHours(12), DateTime.Today.AddHours(13));
                // Board meeting falls on the 3rd of next month from 9:00 to 12:00. Planning day is
                // the 5th of this month. Sales conference runs from the 10th at 9:00 to the 12th
                // at 17:00. Night launch runs from 20:00 on the last day of next month to 8:00 on
                // the first of the month after, so it crosses a month boundary.
                AddEvent(events, "Board meeting", first.AddMonths(1).AddDays(2).AddHours(9), first.AddMonths(1).AddDays(2).AddHours(12));
                AddEvent(events, "Planning day", first.AddDays(4).AddHours(9), first.AddDays(4).AddHours(17));
                AddEvent(events, "Sales conference", first.AddDays(9).AddHours(9), first.AddDays(11).AddHours(17));
                AddEvent(events, "Night launch", first.AddMonths(2).AddDays(-1).AddHours(20), first.AddMonths(2).AddHours(8));
            }

            UserProfileManager profiles = new UserProfileManager(ServerContext.GetContext(site));
            // These profile properties must exist before AddProfile sets them by name. Only bob
            // gets a weather code.
            foreach (string property in new[] { "PreferredName", "MyWeatherConfiguration", "PictureURL" }) profiles.Properties.Add(property);
            AddProfile(profiles, "alice", "Alice Adams", null);
            AddProfile(profiles, "bob", "Bob Brown", "wc:USWA0395");
            AddProfile(profiles, "carol", "Carol Clark", null);

            SPList board = web.Lists[web.Lists.Add("Discussion", "Discussion board", SPListTemplateType.DiscussionBoard)];
            // welcomeDay is 27 days after the first of the month two months back. The Welcome
            // thread and its first reply are therefore dated well in the past, while the Lunch
            // post is an hour old.
            DateTime welcomeDay = first.AddMonths(-2).AddDays(27);
            // Author and Created are set before Update, so the posts carry these users and times,
            // not the signed-in user or the moment the content was made.
            SPListItem welcome = AddPost(SPUtility.CreateNewDiscussion(board.Items, "Welcome"), web.EnsureUser("bob"), "Welcome to the community wall.", welcomeDay.AddHours(9));
            AddPost(SPUtility.CreateNewDiscussion(board.Items, "Lunch"), web.EnsureUser("carol"), "Who is up for lunch on Friday?", DateTime.Now.AddHours(-1));
            // Replies are created from the Welcome item, so they join that thread. Each needs its
            // Title set here because AddPost sets only Body, Author and Created.
            SPListItem reply = SPUtility.CreateNewDiscussionReply(welcome);
            reply["Title"] = "Thanks";
            AddPost(reply, web.EnsureUser("carol"), "Thanks, glad to be here.", welcomeDay.AddHours(10));
            reply = SPUtility.CreateNewDiscussionReply(welcome);
            reply["Title"] = "You are welcome";
            AddPost(reply, web.EnsureUser("bob"), "You are welcome.", first.AddMonths(-1).AddHours(9));
        }

        static void AddEvent(SPList list, string title, DateTime start, DateTime end)
        {
            SPListItem item = list.Items.Add();
            item["Title"] = title;
            item["EventDate"] = start;
            item["EndDate"] = end;
            item.Update();
        }

        static void AddProfile(UserProfileManager profiles, string login, string name, string weatherCode)
        {
            UserProfile profile = profiles.CreateUserProfile(login);
            profile["PreferredName"].Value = name;
            // Passing null leaves alice and carol without a weather location.
            profile["MyWeatherConfiguration"].Value = weatherCode;
            profile.Commit();
        }

        static SPListItem AddPost(SPListItem post, SPUser author, string body, DateTime created)
        {
            post["Body"] = body;
            post["Author"] = author;
            post["Created"] = created;
            // The item is returned so that a thread's first post can later take replies.
            post.Update();
            return post;
        }
    }
}
