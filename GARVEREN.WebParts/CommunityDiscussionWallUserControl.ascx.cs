/*
 * Renders a discussion wall from a SharePoint discussion list, lets users post new threads and
 * reply to existing ones, and pages through the threads. LoadDiscussions runs on the first request
 * and after every post, reply or page change: it queries the list newest first, adds link, profile
 * and date columns to each row, and binds one page of rows to the repeater. As each thread row
 * binds, its client script hooks are wired, and its replies, found by matching "Parent Folder Id",
 * are bound into a nested repeater. Author names, profile links and pictures all come from
 * GetUserProfileDetails as one caret-joined string that callers split by position. The page index
 * is kept in view state across postbacks, and every handler reports failures through the shared
 * error label.
 */
using System;
using System.Web.UI;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using System.Text;
using System.Xml;
using System.Web;
using System.Collections;
using System.Diagnostics;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.Office.Server;

namespace GARVEREN.WebParts
{
    /// <summary>
    /// DiscussionListName and PageSize must be set before the control loads, because every query
    /// indexes the web's lists by that name and paging converts PageSize to an int.
    /// </summary>
    public class CommunityDiscussionWallUserControl : UserControl
    {
        protected UpdatePanel upDiscussionWall;
        protected TextBox txtDiscussionBody;
        protected ImageButton btnPostDiscussion;
        protected Label lblError;
        protected Repeater repDiscussions;
        protected UpdateProgress updWallProgress;
        protected LinkButton lbtnPrevious;
        protected LinkButton lbtnNext;
        /// <summary>
        /// Rebuilt on every LoadDiscussions call and not kept across requests; only the page index
        /// survives, through view state.
        /// </summary>
        PagedDataSource pDSDiscussion = null;
        /// <summary>
        /// Fallback of zero, returned only until the page index is first written to view state.
        /// </summary>
        private int _currentPageNumber = 0;
        public string DiscussionListName { get; set; }
        /// <summary>
        /// Held as text and converted with Convert.ToInt32 on each bind; a non-numeric value throws
        /// inside LoadDiscussions and ends up in the error label.
        /// </summary>
        public string PageSize { get; set; }
        public string WPTitle { get; set; }
        /// <summary>
        /// Zero-based index of the shown page, stored in ViewState["CurrentPage"] so that it
        /// round-trips with the page. The Previous and Next handlers move it by one, and
        /// LoadDiscussions passes it to the PagedDataSource.
        /// </summary>
        public int CurrentPageNumber
        {
            get
            {
                if (this.ViewState["CurrentPage"] != null)
                    return Convert.ToInt32(this.ViewState["CurrentPage"]);
                else
                    return _currentPageNumber;
            }
            set
            {
                this.ViewState["CurrentPage"] = value;
            }
        }
        /// <summary>
        /// Query fragment of the form "&amp;Source=&lt;encoded raw URL&gt;", appended to item links
        /// so that the list forms they open can return to this page.
        /// </summary>
        string urlFormatStringAmp = string.Empty;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Built before the IsPostBack check so that it is also current on postbacks, when
                // the event handlers rebuild links through LoadDiscussions and GetReplies.
                urlFormatStringAmp = "&Source=" + SPEncode.UrlEncode(this.Page.Request.RawUrl);
                // Only the first request binds here; on postbacks the handlers that change data or
                // the page call LoadDiscussions themselves.
                if (!IsPostBack)
                {
                    lblError.Visible = false;
                    SPUser user = SPContext.Current.Web.CurrentUser;
                    string userDetails = GetUserProfileDetails(user, "Medium");
                    string[] arrUserDetails = userDetails.Split('^');
                    LoadDiscussions(SPContext.Current.Web.Url);
                }
            }
            catch (Exception ex)
            {
                // lblError renders this text as HTML, so the <br /> tags split the message from
                // the stack trace.
                HandleException("Exception: <br />Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs once for each bound thread row; header, footer and separator templates fail the
        /// item-type check and are left alone. It wires client script using the generated ClientIDs
        /// of the row's controls, which exist only after the item is created, then binds the row's
        /// replies and shortens long bodies.
        /// </summary>
        protected void repDiscussions_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    TextBox txtDiscussionID = (TextBox)e.Item.FindControl("txtDiscussionID");
                    LinkButton lnkViewReplies = (LinkButton)e.Item.FindControl("lnkViewReplies");
                    ImageButton imgReply = (ImageButton)e.Item.FindControl("imgReply");
                    TextBox txtReply = (TextBox)e.Item.FindControl("txtReply");
                    ImageButton btnSubmitReply = (ImageButton)e.Item.FindControl("btnSubmitReply");

                    Label lblReplyResult = (Label)e.Item.FindControl("lblReplyResult");
                    LinkButton lnkReply = (LinkButton)e.Item.FindControl("lnkReply");

                    Label lblBody = (Label)e.Item.FindControl("lblBody");


                    Repeater repReplies = (Repeater)e.Item.FindControl("repReplies");

                    Label lblNoReplies = (Label)e.Item.FindControl("lblNoReplies");
                    // Returning the script's result from onclick lets ValidateReply cancel the
                    // postback when the reply box fails its check.
                    btnSubmitReply.Attributes.Add("onclick", "return ValidateReply('" + txtReply.ClientID + "','" + lblReplyResult.ClientID + "')");

                    // The reply image here and the reply link below call the same toggle with
                    // identical arguments, so either one opens or closes the same reply section.
                    imgReply.Attributes.Add("onclick", "return ShowHideReplySection('" + lnkReply.ClientID + "','" + imgReply.ClientID + "','" + e.Item.FindControl("divReplySection").ClientID + "','" + txtReply.ClientID + "','" + lblReplyResult.ClientID + "');");

                    lnkReply.Attributes.Add("onclick", "return ShowHideReplySection('" + lnkReply.ClientID + "','" + imgReply.ClientID + "','" + e.Item.FindControl("divReplySection").ClientID + "','" + txtReply.ClientID + "','" + lblReplyResult.ClientID + "');");


                    // The reply count is read from the link's ToolTip, which the template must
                    // fill with a number; an empty or non-numeric tooltip throws here, and the row
                    // is reported through the error label instead of binding its replies.
                    int repliesCount = Convert.ToInt32(lnkViewReplies.ToolTip);
                    if (repliesCount != 0)
                    {
                        lnkViewReplies.Attributes.Add("onclick", "return ShowHideAllReplies(this,'" + e.Item.FindControl("divAllReplies").ClientID + "');");
                        // Called once per row that has replies, so a page with N such threads
                        // makes N full scans of the list in GetReplies.
                        DataTable dtReplies = GetReplies(Convert.ToInt32(txtDiscussionID.Text));
                        // Attached before DataBind so that the reply rows are shortened by
                        // repReplies_ItemDataBound as they bind.
                        repReplies.ItemDataBound += new RepeaterItemEventHandler(repReplies_ItemDataBound);
                        repReplies.DataSource = dtReplies;
                        repReplies.DataBind();
                        lblNoReplies.Visible = false;
                    }
                    else
                    {
                        // With no replies, the link's click is cancelled in the browser and the
                        // "no replies" label is shown instead.
                        lnkViewReplies.Attributes.Add("onclick","return false;");
                        lblNoReplies.Visible = true;
                    }
                    // Bodies longer than 250 characters are cut to their first 249 and the
                    // "viewDetails" control is shown; for example, a 300-character body shows 249
                    // characters plus the link, while one of exactly 250 is left whole with the
                    // link hidden.
                    if (lblBody.Text.Length > 250)
                    {
                        lblBody.Text = lblBody.Text.Substring(0, 249);
                        e.Item.FindControl("viewDetails").Visible = true;
                    }
                    else
                    {
                        e.Item.FindControl("viewDetails").Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC repDiscussions_ItemDataBound: <br />Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies the same 250/249 truncation rule to each reply row, toggling that row's own
        /// "viewDetails" control.
        /// </summary>
        protected void repReplies_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    Label lblBody = (Label)e.Item.FindControl("lblBody");
                    if (lblBody.Text.Length > 250)
                    {
                        lblBody.Text = lblBody.Text.Substring(0, 249);
                        e.Item.FindControl("viewDetails").Visible = true;
                    }
                    else
                    {
                        e.Item.FindControl("viewDetails").Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC repDiscussions_ItemDataBound: <br />Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds a table of the replies to one thread by walking every item in the list and
        /// keeping those whose "Parent Folder Id" equals discussionID. Each row carries the
        /// author's name, profile URL and picture (the "Small" variant), a display date, the raw
        /// date, the body and a display-form link. Failures are shown and then rethrown, so the
        /// calling ItemDataBound also reports them.
        /// </summary>
        private DataTable GetReplies(int discussionID)
        {
            try
            {
                DataTable dtReplies = new DataTable();
                //Elevated privilege to fetch the data
                SPSecurity.CodeToRunElevated el = null;
                using (SPSite objSite = new SPSite(SPContext.Current.Web.Url))
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SPUser user = objWeb.CurrentUser;
                    // The delegate only fills dtReplies, which was created outside it; nothing is
                    // read from the table until RunWithElevatedPrivileges has run it below.
                    el = new SPSecurity.CodeToRunElevated(delegate()
                    {
                        using (SPWeb oWeb = objWeb)
                        {
                            SPList oList = oWeb.Lists[DiscussionListName];
                            dtReplies.Columns.Add("RepliesItemURL", Type.GetType("System.String"));
                            dtReplies.Columns.Add("RepliesMySiteURL", Type.GetType("System.String"));
                            dtReplies.Columns.Add("RepliesMyImageURL", Type.GetType("System.String"));
                            dtReplies.Columns.Add("RepliesAuthor", Type.GetType("System.String"));
                            dtReplies.Columns.Add("RepliesBody", Type.GetType("System.String"));
                            dtReplies.Columns.Add("RepliesCreated", Type.GetType("System.String"));
                            dtReplies.Columns.Add("RepliesCreatedDate", Type.GetType("System.DateTime"));
                            foreach (SPListItem item in oList.Items)
                            {
                                // The parent id is read as field text and converted, so every item
                                // in the list must have a numeric value in this field for the scan
                                // to get past it.
                                int Parent_Folder_Id = Convert.ToInt32(item.Fields["Parent Folder Id"].GetFieldValueAsText(item["Parent Folder Id"]));
                                if (Parent_Folder_Id.Equals(discussionID))
                                {
                                    DataRow dr = dtReplies.NewRow();
                                    string[] userArray = null;
                                    string author = string.Empty;
                                    if (item["Created By"] != null)
                                    {
                                        SPFieldUser authorField = (SPFieldUser)item.Fields["Created By"];
                                        SPFieldUserValue authorFieldValue = (SPFieldUserValue)authorField.GetFieldValue(item["Created By"].ToString());
                                        SPUser spUser = authorFieldValue.User;

                                        // Returns "name^profileURL^imageURL", so after the split,
                                        // index 0 is the name, 1 the profile URL and 2 the picture
                                        // URL.
                                        string userDetails = GetUserProfileDetails(spUser, "Small");
                                        userArray = userDetails.Split('^');
                                        author = userArray[0];
                                    }
                                    string created = string.Empty;
                                    if (item["Created"] != null)
                                    {
                                        DateTime createdDate = DateTime.Parse(item["Created"].ToString());
                                        // Display format is a two-digit day, abbreviated month,
                                        // comma, four-digit year, then 12-hour time with an AM/PM
                                        // marker.
                                        created = string.Format("{0:dd MMM, yyyy hh:mm tt}", createdDate);
                                        // The raw DateTime is stored in its own column so that
                                        // sorting is chronological; the display string would sort
                                        // by day number first.
                                        dr["RepliesCreatedDate"] = createdDate;
                                    }
                                    string body = string.Empty;
                                    if (item["Body"] != null)
                                    {
                                        body = item["Body"].ToString();
                                    }
                                    // Takes the profile URL and picture from the caret-split
                                    // author details, in the positions GetUserProfileDetails
                                    // writes them.
                                    dr["RepliesMyImageURL"] = userArray[2];
                                    dr["RepliesMySiteURL"] = userArray[1];
                                    dr["RepliesAuthor"] = author;
                                    dr["RepliesBody"] = body;
                                    dr["RepliesCreated"] = created;
                                    // Turns the list's default view URL into a display-form link,
                                    // for example ".../AllItems.aspx" becomes
                                    // ".../DispForm.aspx?ID=7&Source=...". The Source fragment can
                                    // start with "&" because the "?ID=" is already present.
                                    dr["RepliesItemURL"] = item.ParentList.DefaultViewUrl.Replace("AllItems.aspx", "DispForm.aspx?ID=") + item.ID.ToString() + urlFormatStringAmp;
                                    dtReplies.Rows.Add(dr);
                                    // Binding a DataTable goes through its DefaultView, so the
                                    // nested repeater shows replies oldest first; only the last
                                    // assignment of the sort matters.
                                    dtReplies.DefaultView.Sort = "RepliesCreatedDate ASC";
                                }
                            }
                        }
                    });
                    // The table is filled here, while the SPSite and SPWeb opened above are still
                    // in scope.
                    SPSecurity.RunWithElevatedPrivileges(el);
                }
                return dtReplies;
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC GetReplies:-- <br />Message: " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
                // Rethrows after filling the label, so the caller's catch also runs.
                throw;
            }
        }
        private string LoadReplies(int discussionID, Panel pnlReplySection)
        {
            try
            {
                StringBuilder strAllReplies = new StringBuilder(string.Empty);
                //Elevated privilege to fetch the data
                SPSecurity.CodeToRunElevated el = null;
                using (SPSite objSite = new SPSite(SPContext.Current.Web.Url))
                using (SPWeb objWeb = objSite.OpenWeb())
                {
                    SPUser user = objWeb.CurrentUser;
                    el = new SPSecurity.CodeToRunElevated(delegate()
                    {
                        using (SPWeb oWeb = objWeb)
                        {
                            SPList oList = oWeb.Lists[DiscussionListName];
                           strAllReplies.Append("<ul>");
                            foreach (SPListItem item in oList.Items)
                            {
                                int Parent_Folder_Id = Convert.ToInt32(item.Fields["Parent Folder Id"].GetFieldValueAsText(item["Parent Folder Id"]));
                                if (Parent_Folder_Id.Equals(discussionID))
                                {
                                    string[] userArray = null;
                                    string author = string.Empty;
                                    if (item["Created By"] != null)
                                    {
                                        SPFieldUser authorField = (SPFieldUser)item.Fields["Created By"];
                                        SPFieldUserValue authorFieldValue = (SPFieldUserValue)authorField.GetFieldValue(item["Created By"].ToString());
                                        SPUser spUser = authorFieldValue.User;

                                        string userDetails = GetUserProfileDetails(spUser, "Small");
                                        userArray = userDetails.Split('^');
                                        author = userArray[0];
                                    }
                                    HyperLink hypImage = new HyperLink();
                                    hypImage.NavigateUrl = userArray[1];
                                    hypImage.ImageUrl = userArray[2];
                                    hypImage.ToolTip = userArray[0];
                                    hypImage.Width = Unit.Parse("32");
                                    hypImage.Height = Unit.Parse("32");
                                    string created = string.Empty;
                                    if (item["Created"] != null)
                                    {
                                        DateTime createdDate = DateTime.Parse(item["Created"].ToString());
                                        created = string.Format("{0:dd MMM, yyyy hh:mm tt}", createdDate);
                                    }
                                    string body = string.Empty;
                                    if (item["Body"] != null)
                                    {
                                        body = item["Body"].ToString();
                                    }
                                    pnlReplySection.Controls.Add(new LiteralControl("<table cellpadding='2' cellspacing='0' width='100%' border='0' class='discussionTable'>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("<tbody>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("<tr>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("<td></td><td valign='top' class='smallPic' rowspan='2'>"));
                                    pnlReplySection.Controls.Add(hypImage);
                                    pnlReplySection.Controls.Add(new LiteralControl("</td>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("<td class='replyDetails' valign='top'>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("<strong>" + author + "</strong>" + body));
                                    pnlReplySection.Controls.Add(new LiteralControl("</td>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("</tr>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("<tr><td></td><td colspan='2' valign='top' class='dateTime'>" +created + "</td></tr>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("</tbody>"));
                                    pnlReplySection.Controls.Add(new LiteralControl("</table>"));
                                }
                            }
                        }
                    });
                    SPSecurity.RunWithElevatedPrivileges(el);
                }
                return strAllReplies.ToString();
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC LoadReplies:-- <br />Message: " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
                throw;
            }
        }
        /// <summary>
        /// Queries and binds the threads of the list at strCommunityURL inside one elevated
        /// delegate. When it finishes, the repeater shows the page at CurrentPageNumber and the
        /// Previous and Next links are enabled according to that page's position.
        /// </summary>
        private void LoadDiscussions(String strCommunityURL)
        {
            //Elevated privilege to fetch the data
            SPSecurity.CodeToRunElevated el = null;
            try
            {
                
            el = new SPSecurity.CodeToRunElevated(delegate()
            {
                SPUser loggedInUser = null;
                DataTable dtDiscussionThreads = null;
                string rootSiteURL = SPContext.Current.Site.Url;
                using (SPSite objSite = new SPSite(strCommunityURL))
                using (SPWeb objWeb = objSite.OpenWeb())
                {

                    loggedInUser = SPContext.Current.Web.CurrentUser;
                    dtDiscussionThreads = new DataTable("DiscussionThreads");
                    // The list is looked up by its folder under /Lists/ first; if that folder is
                    // missing, the delegate returns before any binding, and the repeater keeps
                    // whatever it already showed.
                    SPFolder folder = objWeb.GetFolder(objWeb.Url + "/Lists/" + DiscussionListName);
                    if (!folder.Exists)
                    {
                        return;
                    }
                    SPQuery query = new SPQuery();
                    SPList oList = objWeb.Lists[DiscussionListName];
                    // Newest threads first, so a freshly posted thread appears at the top of page
                    // zero.
                    query.Query = "<OrderBy><FieldRef Name='Created' Ascending='False' /></OrderBy>";
                    // Limits the returned columns; ID is required, because each row is fetched
                    // again by it below.
                    query.ViewFields = "<FieldRef Name=\"Title\" Nullable='TRUE' /><FieldRef Name=\"Body\" Nullable='TRUE' /><FieldRef Name=\"DiscussionLastUpdated\" Nullable='TRUE' /><FieldRef Name=\"Created\" Nullable='TRUE' /><FieldRef Name=\"Author\" Nullable='TRUE' /><FieldRef Name=\"ItemChildCount\" Nullable='TRUE' /><FieldRef Name=\"ID\" Nullable='TRUE' />";
                    // GetDataTable yields null for an empty result, which the checks below handle
                    // by binding nothing.
                    dtDiscussionThreads = oList.GetItems(query).GetDataTable();
                    if (dtDiscussionThreads != null && dtDiscussionThreads.Rows != null)
                    {
                        dtDiscussionThreads.Columns.Add("ItemURL", Type.GetType("System.String"));
                        dtDiscussionThreads.Columns.Add("MySiteURL", Type.GetType("System.String"));
                        dtDiscussionThreads.Columns.Add("MyImageURL", Type.GetType("System.String"));
                        // The item's GUID is stored as text in its own column, next to the list
                        // ID.
                        dtDiscussionThreads.Columns.Add("UniqueID", Type.GetType("System.String"));
                        dtDiscussionThreads.Columns.Add("CreatedDateTime", Type.GetType("System.String"));
                        for (int i = 0; i < dtDiscussionThreads.Rows.Count; i++)
                        {
                            string id = dtDiscussionThreads.Rows[i]["ID"].ToString();
                            // Each row re-reads its list item by ID to get its URL, creation time
                            // and author, which are not taken from the query table.
                            SPListItem item = oList.GetItemById(Convert.ToInt32(id));
                            string url = objWeb.Url + "/" + item.Url;
                            // Joins the Source fragment correctly in either case: for example
                            // ".../Topic" becomes ".../Topic?Source=..." and ".../Topic?x=1"
                            // becomes ".../Topic?x=1&Source=...". Replace affects only the leading
                            // "&", because the encoded URL carries "%26" rather than a literal
                            // ampersand.
                            if (url.Contains("?"))
                            {
                                url = url + urlFormatStringAmp;
                            }
                            else
                            {
                                url = url + urlFormatStringAmp.Replace("&", "?");
                            }
                            dtDiscussionThreads.Rows[i]["ItemURL"] = url;
                            dtDiscussionThreads.Rows[i]["CreatedDateTime"] = string.Format("{0:dd MMM, yyyy hh:mm tt}", DateTime.Parse(item["Created"].ToString()));
                            // The author is read through the built-in Author field id rather than
                            // a display name.
                            SPFieldUser authorField = (SPFieldUser)oList.Fields[SPBuiltInFieldId.Author];
                            SPFieldUserValue authorFieldValue = (SPFieldUserValue)authorField.GetFieldValue(item[SPBuiltInFieldId.Author].ToString());
                            SPUser spUser = authorFieldValue.User;
                            // Only the profile URL (index 1) and picture (index 2) are stored; the
                            // name at index 0 is not used here.
                            string userDetails = GetUserProfileDetails(spUser, "Medium");
                            string[] arrUserDetails = userDetails.Split('^');
                            dtDiscussionThreads.Rows[i]["MySiteURL"] = arrUserDetails[1];
                            dtDiscussionThreads.Rows[i]["MyImageURL"] = arrUserDetails[2];
                            dtDiscussionThreads.Rows[i]["UniqueID"] = item.UniqueId;
                        }
                    }
                }
                // Null here only when GetDataTable returned null; the repeater is then left as it
                // was.
                if (dtDiscussionThreads != null)
                {
                    repDiscussions.Visible = true;
                    DataView dv = new DataView(dtDiscussionThreads);
                    pDSDiscussion = new PagedDataSource();
                    pDSDiscussion.DataSource = dv;
                    pDSDiscussion.AllowPaging = true;
                    pDSDiscussion.PageSize = Convert.ToInt32(PageSize);
                    pDSDiscussion.CurrentPageIndex = CurrentPageNumber;
                    // PageCount is zero when there are no rows, in which case the repeater is
                    // hidden instead of bound.
                    if (pDSDiscussion.PageCount > 0)
                    {
                        repDiscussions.DataSource = pDSDiscussion;
                        repDiscussions.DataBind();

                        // Previous is disabled on page zero, so the UI never moves the index below
                        // zero.
                        if (CurrentPageNumber == 0)
                        {
                            lbtnPrevious.Enabled = false;
                        }
                        else
                        {
                            lbtnPrevious.Enabled = true;
                        }

                        // Next is disabled on the last page; for example, 23 threads with PageSize
                        // 10 give 3 pages, so at index 2 the count equals 2 + 1 and Next is
                        // disabled.
                        if ((pDSDiscussion.PageCount) == (CurrentPageNumber + 1))
                        {
                            lbtnNext.Enabled = false;
                        }
                        else
                        {
                            lbtnNext.Enabled = true;
                        }

                    }
                    else
                    {
                        repDiscussions.Visible = false;
                    }
                }
            });
            // The whole query and bind run here; errors raised inside the delegate reach the catch
            // below.
            SPSecurity.RunWithElevatedPrivileges(el);
                
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC LoadDiscussion: <br />Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Shows the message in lblError and swallows any error from doing so, so the catch blocks
        /// that call it never throw a second time.
        /// </summary>
        private void HandleException(string strError)
        {
            try
            {
                lblError.Text = strError;
                lblError.Visible = true;
            }
            catch (Exception)
            { }

        }
        /// <summary>
        /// Posts a new discussion thread from txtDiscussionBody, then rebinds the wall so that the
        /// thread shows at the top.
        /// </summary>
        protected void btnPostDiscussion_Click(Object sender, EventArgs e)
        {
            try
            {
                using (SPSite ospSite = new SPSite(SPContext.Current.Web.Url))
                using (SPWeb ospWeb = ospSite.OpenWeb())
                {
                    // The posting user is read from the web opened before elevation and later
                    // written into "Created By".
                    SPUser loggedInUser = ospWeb.CurrentUser;
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        using (SPWeb oWeb = ospWeb)
                        {
                            // Allows list writes from this postback; it is set back to false once
                            // the update is done.
                            oWeb.AllowUnsafeUpdates = true;

                            string strTitle = txtDiscussionBody.Text.Trim();
                            // Trimmed text longer than 14 characters becomes a 15-character title;
                            // for example, 40 characters give the first 15, while 15 or fewer are
                            // kept whole.
                            if (strTitle.Length > 14)
                            {
                                strTitle = strTitle.Substring(0, 15);
                            }

                            SPListItemCollection listItems = oWeb.Lists[DiscussionListName].Items;
                            // Creates the thread item in the list with the shortened title; the
                            // full text goes into Body below.
                            SPListItem discussion = SPUtility.CreateNewDiscussion(listItems, strTitle);
                            //// If anything needs to be set on the discussion, it needs to be set before the .Update() call at the end of the Using block
                            discussion["Body"] = txtDiscussionBody.Text.Trim();
                            discussion["Created By"] = loggedInUser;
                            discussion.Update();
                            oWeb.AllowUnsafeUpdates = false;
                        }
                    });
                    // Rebinds at the current page index; since threads are sorted newest first,
                    // the new post appears at the top of page zero.
                    LoadDiscussions(SPContext.Current.Web.Url);
                }
                // Resets the box to its prompt text after a successful post; on failure the typed
                // text is left in place.
                txtDiscussionBody.Text = "Post Another Discussion Here...";
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC btnPostDiscussion_Click:-- <br />Message: " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles the "SubmitReply" command from a thread row. It reads that row's reply text and
        /// thread ID, finds the item to reply under, creates the reply through SPUtility, and then
        /// rebinds the wall so that the new reply appears.
        /// </summary>
        protected void repDiscussions_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "SubmitReply")
                {
                    // repDiscussions.Items indexed by e.Item.ItemIndex is the same row that raised
                    // the command.
                    TextBox txtReply = (TextBox)repDiscussions.Items[e.Item.ItemIndex].FindControl("txtReply");
                    TextBox txtID = (TextBox)repDiscussions.Items[e.Item.ItemIndex].FindControl("txtDiscussionID");

                    TextBox txtGUID = (TextBox)repDiscussions.Items[e.Item.ItemIndex].FindControl("txtDiscussionGUID");
                    Label lblReplyResult = (Label)repDiscussions.Items[e.Item.ItemIndex].FindControl("lblReplyResult");

                    SPUser loggedInUser = null;
                    // The reply is written with the user's own rights, and SharePoint checks the
                    // page's form digest on the update.
                    using (SPSite site = new SPSite(SPContext.Current.Web.Url))
                    using (SPWeb web = site.OpenWeb())
                    {
                        loggedInUser = web.CurrentUser;
                        SPList list = web.Lists[DiscussionListName];
                        // Starts with the item with the thread's ID, which is kept if the scan
                        // below matches nothing.
                        SPListItem postToReply = list.GetItemById(Convert.ToInt32(txtID.Text.Trim()));
                        Guid uniqueId = new Guid(txtGUID.Text.Trim());
                        int discussionID = Convert.ToInt32(txtID.Text.Trim());
                        // Walks the list in its own order and stops at the first item that is
                        // either a reply under this thread (its parent id matches) or the thread
                        // itself (its ID matches), whichever comes first; the reply is created
                        // under that item.
                        foreach (SPListItem item in list.Items)
                        {
                            int Parent_Folder_Id = Convert.ToInt32(item.Fields["Parent Folder Id"].GetFieldValueAsText(item["Parent Folder Id"]));
                            if (Parent_Folder_Id.Equals(discussionID))
                            {
                                postToReply = item;
                                break;
                            }
                            if (item.ID.Equals(discussionID))
                            {
                                postToReply = item;
                                break;
                            }
                        }


                        string strTitle = txtReply.Text.Trim();
                        // Same title rule as a new thread: more than 14 characters keeps only the
                        // first 15.
                        if (strTitle.Length > 14)
                        {
                            strTitle = strTitle.Substring(0, 15);
                        }
                        SPListItem newReply = SPUtility.CreateNewDiscussionReply(postToReply);
                        newReply[SPBuiltInFieldId.Body] = txtReply.Text.Trim();
                        newReply[SPBuiltInFieldId.Title] = strTitle;
                        newReply["Created By"] = loggedInUser;
                        newReply.Update();

                    }
                    LoadDiscussions(SPContext.Current.Web.Url);
                    // The rebinding made new controls for the item; the result goes to them.
                    txtReply = (TextBox)repDiscussions.Items[e.Item.ItemIndex].FindControl("txtReply");
                    lblReplyResult = (Label)repDiscussions.Items[e.Item.ItemIndex].FindControl("lblReplyResult");
                    // Sets the prompt and success text on the row as rebuilt by LoadDiscussions,
                    // so the user sees the result under the same thread.
                    txtReply.Text = "Enter Another Reply Here...";
                    lblReplyResult.Text = "Reply Post Successfully! Post Another Reply";
                }
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC repDiscussions_ItemCommand: <br />Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Returns "displayName^profileURL^imageURL"; callers split on '^' and read fields 0, 1 and
        /// 2 by position. The three fallbacks all use the placeholder picture: one when the user
        /// has no profile, one when the profile lookup throws, and one when the whole elevated
        /// block fails.
        /// </summary>
        private string GetUserProfileDetails(SPUser user, string type)
        {
            try
            {
                string strUserDetails = string.Empty;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(SPContext.Current.Site.Url))
                    using (SPWeb web = site.OpenWeb())
                    {
                        string name = string.Empty;
                        string profileURL = string.Empty;
                        string imageURL = string.Empty;

                        // Profile lookups go through the server context of the current site
                        // collection.
                        ServerContext portalContext = ServerContext.GetContext(SPContext.Current.Site);
                        UserProfileManager profileManager = new UserProfileManager(portalContext);
                        UserProfile userProfile = null;

                        // Puts the root web and the server context into the request items only
                        // when these are absent, so values set earlier in the request are kept.
                        if (System.Web.HttpContext.Current != null)
                        {
                            if (System.Web.HttpContext.Current.Items["HttpHandlerSPWeb"] == null)
                                System.Web.HttpContext.Current.Items["HttpHandlerSPWeb"] = SPContext.Current.Site.RootWeb;
                            if (System.Web.HttpContext.Current.Items["Microsoft.Office.ServerContext"] == null)
                                System.Web.HttpContext.Current.Items["Microsoft.Office.ServerContext"] = portalContext;
                        }
                        try
                        {
                            // When a profile exists, the name and link come from it; otherwise the
                            // SharePoint user's name and a Person.aspx link are used.
                            if (profileManager.UserExists(user.LoginName))
                            {
                                userProfile = profileManager.GetUserProfile(user.LoginName);
                                name = userProfile.DisplayName;
                                profileURL = userProfile.PublicUrl.ToString();

                                if (userProfile["PictureURL"].Value != null)
                                {
                                    // The picture URL is lowercased, and for "small" (matched
                                    // without regard to case or surrounding spaces) "mthumb" is
                                    // replaced with "SThumb"; for example, ".../user_mthumb.jpg"
                                    // becomes ".../user_SThumb.jpg".
                                    string strImage = userProfile["PictureURL"].Value.ToString().ToLower();
                                    if (type.ToLower().Trim() == "small")
                                    {
                                        strImage = strImage.Replace("mthumb", "SThumb");
                                    }

                                    imageURL = strImage;
                                    using (SPSite oMySite = new SPSite(profileManager.MySiteHostUrl))
                                    using (SPWeb oMySiteWeb = oMySite.OpenWeb())
                                    {
                                        // Checks the picture file on the My Site host by stripping
                                        // the host URL to get a relative path; when the file does
                                        // not exist, the placeholder image is used.
                                        SPFile oFile = oMySiteWeb.GetFile(strImage.Replace(profileManager.MySiteHostUrl, ""));
                                        if (oFile.Exists)
                                        {
                                            imageURL = strImage;
                                        }
                                        else
                                        {
                                            imageURL = "/_layouts/images/o14_person_placeholder_32.png";
                                        }
                                    }
                                }
                                else
                                {
                                    imageURL = "/_layouts/images/o14_person_placeholder_32.png";
                                }
                            }
                            else
                            {
                                name = user.Name;
                                // Fallback link to the account's Person.aspx page on the My Site
                                // host, built from the login name.
                                profileURL = profileManager.MySiteHostUrl + "Person.aspx?accountname=" + user.LoginName;
                                imageURL = "/_layouts/images/o14_person_placeholder_32.png";
                            }
                        }
                        catch
                        {
                            name = user.Name;
                            profileURL = profileManager.MySiteHostUrl + "Person.aspx?accountname=" + user.LoginName;
                            imageURL = "/_layouts/images/o14_person_placeholder_32.png";
                        }
                        // Joined in the fixed order that every caller's split depends on.
                        strUserDetails = name + "^" + profileURL + "^" + imageURL;
                    }
                });
                return strUserDetails;
            }
            catch (Exception ex)
            {
                // Outer fallback when the elevated block itself fails: the SharePoint name, an
                // empty profile URL and the placeholder picture, with the error also shown in
                // lblError.
                HandleException("AllMembersPicUC BindListview:  <br/>Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
                string name = user.Name;
                string profileURL = "";
                string imageURL = "/_layouts/images/o14_person_placeholder_32.png";
                return name + "^" + profileURL + "^" + imageURL;
            }
        }
        /// <summary>
        /// Moves back one page and rebinds; since Previous is disabled on page zero, the index
        /// stays at zero or above when used through the UI.
        /// </summary>
        protected void lbtnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                CurrentPageNumber -= 1;
                LoadDiscussions(SPContext.Current.Web.Url);
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC lbtnPrevious_Click: <br />Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Moves forward one page and rebinds; Next is disabled on the last page, so through the UI
        /// the index stays below PageCount.
        /// </summary>
        protected void lbtnNext_Click(object sender, EventArgs e)
        {
            try
            {
                CurrentPageNumber += 1;
                LoadDiscussions(SPContext.Current.Web.Url);
            }
            catch (Exception ex)
            {
                HandleException("CommunityWallUC lbtnNext_Click: <br />Message " + ex.Message + "<br/>Stack Trace: " + ex.StackTrace);
            }
        }
    }
}
