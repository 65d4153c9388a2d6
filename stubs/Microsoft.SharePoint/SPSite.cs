// Stand-in for SharePoint 2010's server object model (Microsoft.SharePoint.dll), which can't be had
// here: one site collection held in memory for the process's life, with only the members that the
// project calls. See shared/DESIGN.md, "The SharePoint stand-in".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        static readonly SPWeb rootWeb = new SPWeb();

        /// <summary>
        /// The URL is ignored, so no site lookup happens; SharePoint's constructor throws
        /// FileNotFoundException when no site is found at the URL.
        /// </summary>
        public SPSite(string requestUrl) { }

        /// <summary>scheme://host:port of the current request.</summary>
        public string Url { get { return SPWeb.CurrentAuthority(); } }
        public SPWeb RootWeb { get { return rootWeb; } }
        /// <summary>
        /// Always the shared root web, unlike SharePoint, which opens a new SPWeb on each call for
        /// the caller to dispose.
        /// </summary>
        public SPWeb OpenWeb() { return rootWeb; }
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        readonly List<SPUser> users = new List<SPUser>();

        internal SPWeb() { Lists = new SPListCollection(this); }

        internal static string CurrentAuthority()
        {
            HttpContext context = HttpContext.Current;
            return context == null ? "http://localhost" : context.Request.Url.GetLeftPart(UriPartial.Authority);
        }

        public string Url { get { return CurrentAuthority(); } }
        public SPSite Site { get { return new SPSite(Url); } }
        public SPListCollection Lists { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>The request's signed-in user, added to the site's users on first sight.</summary>
        public SPUser CurrentUser
        {
            // With no signed-in name, this gives a SHAREPOINT\system user; SharePoint gives null
            // for an anonymous user.
            get
            {
                HttpContext context = HttpContext.Current;
                return EnsureUser(context != null && context.User != null && !string.IsNullOrEmpty(context.User.Identity.Name)
                    ? context.User.Identity.Name : @"SHAREPOINT\system");
            }
        }

        public SPUser EnsureUser(string login)
        {
            lock (users)
            {
                SPUser user = users.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    user = new SPUser(users.Count + 1, login);
                    users.Add(user);
                }
                return user;
            }
        }

        internal SPUser GetUserById(int id)
        {
            lock (users) return users.FirstOrDefault(u => u.ID == id);
        }

        public IEnumerable<SPList> GetListsOfType(SPBaseType baseType)
        {
            return Lists.Cast<SPList>().Where(l => l.BaseType == baseType).ToList();
        }

        public SPFolder GetFolder(string url)
        {
            string path = Relative(url);
            return new SPFolder(Lists.Cast<SPList>().Any(l => l.RootFolderUrl.Equals(path, StringComparison.OrdinalIgnoreCase)
                || l.AllItems.Any(i => i.IsFolder && i.Url.Equals(path, StringComparison.OrdinalIgnoreCase))));
        }

        public SPFile GetFile(string url)
        {
            string path = Relative(url);
            return new SPFile(Lists.Cast<SPList>().Any(l => l.AllItems.Any(i => !i.IsFolder && i.Url.Equals(path, StringComparison.OrdinalIgnoreCase))));
        }

        string Relative(string url)
        {
            if (url.StartsWith(Url, StringComparison.OrdinalIgnoreCase)) url = url.Substring(Url.Length);
            return url.Trim('/');
        }

        public void Dispose() { }
    }

    public class SPUser
    {
        internal SPUser(int id, string login)
        {
            ID = id;
            LoginName = login;
            Name = login.Substring(login.LastIndexOf('\\') + 1);
        }

        public int ID { get; private set; }
        public string LoginName { get; private set; }
        public string Name { get; private set; }
    }

    public class SPFolder
    {
        internal SPFolder(bool exists) { Exists = exists; }
        public bool Exists { get; private set; }
    }

    public class SPFile
    {
        internal SPFile(bool exists) { Exists = exists; }
        public bool Exists { get; private set; }
    }

    /// <summary>The context of the current request; null outside one.</summary>
    public class SPContext
    {
        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : new SPContext(); }
        }

        public SPSite Site { get { return new SPSite(SPWeb.CurrentAuthority()); } }
        public SPWeb Web { get { return Site.RootWeb; } }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// Runs the code under the caller's own identity; SharePoint runs it as the application
        /// pool account.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }

    /// <summary>Made by the host when it activates a feature.</summary>
    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public class SPFeature
    {
        /// <summary>The SPSite of a site-collection feature.</summary>
        public object Parent { get; set; }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public static class SPControl
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPEncode
    {
        public static string HtmlEncode(string text) { return HttpUtility.HtmlEncode(text); }
        public static string UrlEncode(string text) { return HttpUtility.UrlEncode(text); }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string text) { return HttpUtility.HtmlEncode(text); }
    }

    public static class SPUtility
    {
        /// <summary>An unsaved topic: a folder in the board's root.</summary>
        public static SPListItem CreateNewDiscussion(SPListItemCollection items, string title)
        {
            SPListItem topic = new SPListItem(items.List, null, true);
            topic["Title"] = title;
            topic["FileLeafRef"] = title;
            return topic;
        }

        /// <summary>An unsaved reply in the topic of the given item.</summary>
        public static SPListItem CreateNewDiscussionReply(SPListItem item)
        {
            return new SPListItem(item.ParentList, item.IsFolder ? item : item.Folder, false);
        }
    }
}
