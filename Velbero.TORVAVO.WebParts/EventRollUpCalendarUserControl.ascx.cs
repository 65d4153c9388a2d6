/*
 * Shows a month calendar for one SharePoint event list. Each day that has events gets up to four
 * bullet images, and below the calendar there are links to the events of the selected day.
 * SaveMonthlyCalendarDates queries the list for the visible month, on first load and on each month
 * change, and keeps the start dates in ViewState. cal_DayRender reads those dates as each cell
 * renders. renderEventList runs on every load and again when the selected day changes. The host
 * must set the list name and title before the control loads, and any error replaces all of the
 * control's content with the message.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using Microsoft.SharePoint;
using System.Globalization;


using System.Resources;
using System.Web.UI.HtmlControls;


namespace Velbero.TORVAVO.WebParts
{
    public class EventRollUpCalendarUserControl : UserControl
    {
        protected System.Web.UI.UpdatePanel CalUpdatePanel;
        protected System.Web.UI.WebControls.Panel pnl1;
        protected System.Web.UI.WebControls.Label lblHeader;
        protected System.Web.UI.WebControls.Calendar cal;
        protected System.Web.UI.WebControls.Panel pnlEvents;
        protected System.Web.UI.UpdateProgress UpdateProgress1;
        protected System.Web.UI.HtmlControls.HtmlAnchor lnkToday;
        protected System.Web.UI.HtmlControls.HtmlAnchor lnkView;

        bool _error = false;
        private string calendarListName;
        private string title;

        /// <summary>
        /// Title of the list to read, used with the web's Lists indexer; a title with no matching
        /// list makes every query path fail into HandleException.
        /// </summary>
        public string _calendarListName
        {
            get
            {
                return this.calendarListName;
            }
            set
            {
                this.calendarListName = value;
            }
        }

        public string _title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // This runs on every request. On a day-click postback the calendar applies the
                // clicked date after Load and raises SelectionChanged, which renders the list
                // again; other postbacks go back to today.
                cal.SelectedDate = DateTime.Today;
                cal.NextMonthText = "<img border='0' src='/_layouts/Images/TORVAVO/Common/icons/rightarrow.gif' style='padding-right:10px;'>";
                cal.PrevMonthText = "<img border='0' src='/_layouts/Images/TORVAVO/Common/icons/leftarrow.gif' style='padding-left:10px;'>";
                cal.TitleStyle.BackColor = System.Drawing.Color.White;
                cal.TitleStyle.Font.Size = FontUnit.Point(12);
                cal.Attributes.Add("style", "background:#fff!important;");
                cal.DayHeaderStyle.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;
                cal.DayHeaderStyle.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(1);
                cal.DayHeaderStyle.BorderColor = System.Drawing.Color.FromName("#9a9a9a");
                cal.DayStyle.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;
                cal.DayStyle.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(1);
                cal.DayStyle.BorderColor = System.Drawing.Color.FromName("#9a9a9a");
                cal.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;

                if (!IsPostBack)
                {
                    // dt1 is the first day of the current month and dt2 is the day before the next
                    // month's first day, for example the 30th in a 30-day month or the 29th in a
                    // leap-year February.
                    DateTime dt1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime dt2 = dt1.AddMonths(1).AddDays(-1);

                    SaveMonthlyCalendarDates(dt1.ToString("yyyy-MM-dd"), dt2.ToString("yyyy-MM-dd"));
                    lblHeader.Text = _title;
                    // The link opens the list's default view at today in day view; the invariant
                    // culture keeps the date in yyyy-MM-dd digits whatever the page culture is.
                    lnkToday.HRef = SPContext.Current.Web.Lists[_calendarListName].DefaultViewUrl + "?CalendarDate=" + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&CalendarPeriod=Day";
                    lnkView.HRef = SPContext.Current.Web.Lists[_calendarListName].DefaultViewUrl;
                }

                // Called outside the IsPostBack check, so the events panel is filled on every
                // request, before any SelectionChanged handler runs.
                renderEventList();
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }
        private void SaveMonthlyCalendarDates(string startDate, string EndDate)
        {
            string viewQuery;
            // Events that overlap the month match: they start on or before its last day and end on
            // or after its first, so events that cross a month boundary are kept.
            viewQuery =
                "<Where><And><Leq><FieldRef Name='EventDate' /><Value Type='DateTime'>" + EndDate + "</Value></Leq><Geq><FieldRef Name='EndDate' /><Value Type='DateTime'>" + startDate + "</Value></Geq></And></Where>";

            string viewFields = "<FieldRef Name=\"EventDate\" /><FieldRef Name=\"Title\" /><FieldRef Name=\"EndDate\" />";

            SPQuery spQuery = null;
            SPList list = null;
            DataTable dtCalendarTable = null;
            ArrayList aldates = null;
            try
            {
                spQuery = new SPQuery();
                spQuery.Query = viewQuery;
                spQuery.ViewFields = viewFields;
                // ExpandRecurrence asks SharePoint to return recurring events as separate
                // occurrences, using CalendarDate, here the month's first day, as the reference
                // date.
                spQuery.ExpandRecurrence = true;
                spQuery.CalendarDate = Convert.ToDateTime(startDate);
                // The current web, as the links and the event list use.
                SPWeb spWeb = SPContext.Current.Web;
                list = spWeb.Lists[_calendarListName];
                // GetDataTable gives null when the query finds no items, so aldates stays empty
                // and no day gets bullets.
                dtCalendarTable = list.GetItems(spQuery).GetDataTable();
                aldates = new ArrayList();
                if (dtCalendarTable != null)
                {
                    if (dtCalendarTable.Rows.Count > 0)
                    {
                        foreach (DataRow drCalendar in dtCalendarTable.Rows)
                        {
                            string strDate = drCalendar["EventDate"].ToString();
                            DateTime d = Convert.ToDateTime(strDate);
                            // One entry is added per event, so a day with three events appears
                            // three times and cal_DayRender can count them. The same yyyy/MM/dd
                            // format is used there, so the strings compare equal even where the
                            // culture swaps in its own date separator for '/'. Only the start date
                            // is kept, so a multi-day event marks only its first day.
                            aldates.Add(d.ToString("yyyy/MM/dd"));
                        }
                    }
                }
                // Kept with this control on this page, apart from other users and other instances,
                // and carried over postbacks.
                ViewState["Calendar"] = aldates;
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                spQuery = null;
                list = null;
                dtCalendarTable = null;
            }
        }
        protected void cal_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                renderEventList();
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }

        protected void cal_DayRender(object sender, DayRenderEventArgs e)
        {
            try
            {
                DateTime currentDate = e.Day.Date;
                // Today always gets "current". After that, weekend, other-month and selected
                // decide the class, and a plain, unselected weekday of the shown month keeps the
                // calendar's own style.
                if (e.Day.IsToday && e.Day.IsSelected)
                {
                    e.Cell.CssClass = "current";

                }
                else if (e.Day.IsToday)
                {
                    e.Cell.CssClass = "current";
                }
                else if (e.Day.IsWeekend)
                {
                    if (e.Day.IsSelected)
                    {
                        e.Cell.CssClass = "weekend selected";
                    }
                    else if (e.Day.IsOtherMonth)
                    {
                        e.Cell.CssClass = "weekend otherMonth";
                    }
                    else
                    {
                        e.Cell.CssClass = "weekend";
                    }
                }
                else if (e.Day.IsOtherMonth)
                {
                    if (e.Day.IsSelected)
                    {
                        e.Cell.CssClass = "otherMonth selected";
                    }
                    else
                    {
                        e.Cell.CssClass = "otherMonth";
                    }
                }
                else if (e.Day.IsSelected)
                {
                    e.Cell.CssClass = "selected";
                }

                // ViewState holds the dates of the month last queried; if no query has saved them
                // yet, for example after an earlier failure, no day gets bullets.
                if (ViewState["Calendar"] != null)
                {
                    ArrayList al = (ArrayList)ViewState["Calendar"];
                    if (al != null)
                    {
                        if (al.Contains(e.Day.Date.ToString("yyyy/MM/dd")))
                        {
                            e.Cell.Controls.Add(new LiteralControl("<div align='right' valign='bottom'>"));

                            // c counts how many of the stored dates fall on this day, and only the
                            // first four get a bullet, so a day with six events shows four
                            // bullets.
                            int c = 0;
                            for (int aCnt = 0; aCnt < al.Count; aCnt++)
                            {
                                if (Convert.ToString(al[aCnt]) == e.Day.Date.ToString("yyyy/MM/dd"))
                                {
                                    if (c < 4)
                                    {
                                        Image img = new Image();
                                        img.ImageUrl = "/_layouts/images/BULLET.GIF";
                                        img.ToolTip = "click on the date for the events";
                                        e.Cell.Controls.Add(img);
                                    }
                                    c++;
                                }
                            }
                            e.Cell.Controls.Add(new LiteralControl("</div>"));
                            e.Cell.Attributes.Add("style", "font-weight:bold;");

                            // Reapplies the classes by the same rules as above, so a day with
                            // events keeps its today and other-month classes.
                            if (e.Day.IsToday)
                            {
                                e.Cell.CssClass = "current";

                            }
                            else if (e.Day.IsWeekend && !e.Day.IsOtherMonth)
                            {
                                if (e.Day.IsSelected)
                                {
                                    e.Cell.CssClass = "weekend selected";
                                }
                                else
                                {
                                    e.Cell.CssClass = "weekend";
                                }
                            }
                            else if (e.Day.IsSelected && !e.Day.IsOtherMonth)
                            {
                                e.Cell.CssClass = "selected";
                            }





                        }
                    }
                    al = null;
                }
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }
        /// <summary>
        /// Clears the panel first because this can run twice in one request, from Page_Load and
        /// again from cal_SelectionChanged, and the second run must replace the first.
        /// </summary>
        private void renderEventList()
        {
            try
            {
                pnlEvents.Controls.Clear();
                SPSite site = SPContext.Current.Site;
                if (site == null) return;
                SPList list = null;
                try
                {
                    list = SPContext.Current.Web.Lists[_calendarListName];
                }
                catch (System.Exception) { HandleException(_calendarListName + " : List Not Found"); }

                if (list == null) { HandleException("List Not Found"); return; }

                SPQuery query = new SPQuery();
                query.ExpandRecurrence = true;
                query.CalendarDate = cal.SelectedDate;
                // Without IncludeTimeValue, SharePoint compares only the date part of EventDate,
                // so this matches the events that start on the selected day; days a multi-day
                // event spans after its start show nothing.
                query.Query = " <Where><Eq><FieldRef Name='EventDate'/><Value Type='DateTime'>" + this.cal.SelectedDate.ToString("yyyy-MM-ddTHH\\:mm\\:ssZ") + "</Value></Eq></Where>";
                SPListItemCollection col = list.GetItems(query);

                pnlEvents.Controls.Add(new LiteralControl("<div >"));
                if (col.Count > 0)
                {
                    pnlEvents.Controls.Add(new LiteralControl("<UL id='EventsList' >"));
                    foreach (SPListItem listItem in col)
                    {
                        string strPath = string.Empty;
                        try
                        {
                            string param = "&Source=" + Microsoft.SharePoint.Utilities.SPEncode.UrlEncode(Page.Request.RawUrl);
                            // Builds the item's display-form address by putting DispForm.aspx?ID=
                            // in place of calendar.aspx in the list's default view URL. The
                            // URL-encoded Source parameter carries the current page address so the
                            // form can return to it.
                            strPath = listItem.ParentList.DefaultViewUrl.Replace("calendar.aspx", "DispForm.aspx?ID=") + listItem.ID.ToString() + param;
                            // The address and title are encoded so that characters in them stay
                            // text inside the link markup.
                            pnlEvents.Controls.Add(new LiteralControl("<li><a href='" + HttpUtility.HtmlAttributeEncode(strPath) + "'>" + HttpUtility.HtmlEncode(listItem.Title) + "</a></li>"));
                        }
                        catch (System.Exception ex) { HandleException(ex); }

                    }
                    pnlEvents.Controls.Add(new LiteralControl("</UL>"));
                }
                else
                {
                    pnlEvents.Controls.Add(new LiteralControl("No Events for the day!"));
                }
                pnlEvents.Controls.Add(new LiteralControl("</div>"));
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }

        protected void cal_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            try
            {
                // e.NewDate lies in the month now shown; the same first-to-last-day range is
                // rebuilt from it, so the bullets drawn in this render come from the new month.
                DateTime dt1 = new DateTime(e.NewDate.Year, e.NewDate.Month, 1);
                DateTime dt2 = dt1.AddMonths(1).AddDays(-1);

                SaveMonthlyCalendarDates(dt1.ToString("yyyy-MM-dd"), dt2.ToString("yyyy-MM-dd"));
            }
            catch (System.Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Both overloads remove every child control, including the calendar and panels, and show
        /// only the message; a later call in the same request replaces an earlier message.
        /// </summary>
        private void HandleException(System.Exception ex)
        {
            _error = true;
            this.Controls.Clear();
            this.Controls.Add(new LiteralControl(ex.Message));
        }

        private void HandleException(string ex)
        {
            _error = true;
            this.Controls.Clear();
            this.Controls.Add(new LiteralControl(ex));

        }

    }
}
