/*
 * Draws a month calendar that marks the days having events in a SharePoint calendar list and lists
 * the events of the selected day beneath it. Page_Load styles the calendar, saves the event dates
 * of the shown month into ViewState, sets two links and fills the event panel.
 * cal_VisibleMonthChanged and cal_SelectionChanged run after Load and redo the month dates or the
 * panel for the new month or day. cal_DayRender runs at render time and reads the saved dates to
 * set each cell's class and bullets. Any caught error goes to HandleException, which replaces the
 * control's whole content with the message text.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using System.Data;
using System.Globalization;

namespace GARVEREN.WebParts
{
    public partial class EventRollUpCalendarUserControl : System.Web.UI.UserControl
    {
        private bool _error = false;
        /// <summary>
        /// Set by the hosting web part before the control is added; every list lookup here uses it
        /// as the list title.
        /// </summary>
        public string _calendarListName { get; set; }
        public string _title { get; set; }

        /// <summary>
        /// Runs on every request, postbacks included, so the selected date is reset to today and
        /// the day list is rebuilt for the month shown each time.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // conifigure control
                // select todays date
                cal.SelectedDate = DateTime.Today;
                cal.NextMonthText = "<img border='0' src='/_layouts/Images/GARVEREN_EventRollUp/rightarrow.gif' style='padding-right:10px;'>";
                cal.PrevMonthText = "<img border='0' src='/_layouts/Images/GARVEREN_EventRollUp/leftarrow.gif' style='padding-left:10px;'>";

                
                cal.TitleStyle.BackColor = Color.White;
                
                cal.TitleStyle.Font.Size = FontUnit.Point(12);

                cal.Attributes.Add("style", "background:#fff!important;");

                cal.DayHeaderStyle.BorderStyle = BorderStyle.Solid;
                cal.DayHeaderStyle.BorderWidth = Unit.Pixel(1);
                cal.DayHeaderStyle.BorderColor = Color.FromName("#9a9a9a");

                cal.DayStyle.BorderStyle = BorderStyle.Solid;
                cal.DayStyle.BorderWidth = Unit.Pixel(1);
                cal.DayStyle.BorderColor = Color.FromName("#9a9a9a");

                cal.BorderStyle = BorderStyle.None;

                

               // Save First and  Last Date of the given Month
                // The month shown: the one the user moved to, else the current one.
                DateTime shownDate = cal.VisibleDate == DateTime.MinValue ? DateTime.Now : cal.VisibleDate;
                // Example: a shownDate of 2012-02-15 gives a first day of 2012-02-01 and a last
                // day of 2012-03-01 minus one day, which is 2012-02-29, so month lengths and leap
                // years need no special case.
                DateTime firstDayOfMonth = new DateTime(shownDate.Year, shownDate.Month, 1);
                DateTime lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
                // cal_VisibleMonthChanged runs after Load and stores the list again for the new
                // month, so the last save is the one cal_DayRender reads.
                SaveMonthlyCalendarDates(firstDayOfMonth.ToString("yyyy-MM-dd"), lastDayOfMonth.ToString("yyyy-MM-dd"));
                // Invariant culture keeps CalendarDate in yyyy-MM-dd digits whatever the page
                // culture; for example, a today of 2010-03-02 yields
                // ?CalendarDate=2010-03-02&CalendarPeriod=Day. If no list has this title, the
                // indexer throws and the catch below replaces the control with the message.
                lnkToday.HRef = SPContext.Current.Web.Lists[_calendarListName].DefaultViewUrl + "?CalendarDate=" + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&CalendarPeriod=Day";
                lnkView.HRef = SPContext.Current.Web.Lists[_calendarListName].DefaultViewUrl;


                // Fills the panel for today, the date set above; on a selection postback
                // cal_SelectionChanged runs later and rebuilds it for the clicked day.
                renderEventList();
            }
            catch (Exception Ex)
            {
                HandleException(Ex);
            }
        }



        /// <summary>
        /// Builds the list of "yyyy/MM/dd" strings for days with events and stores it in this
        /// control's ViewState["Calendar"] for cal_DayRender. Only the month of startDate is used;
        /// EndDate is not read.
        /// </summary>
        private void SaveMonthlyCalendarDates(string startDate,string EndDate)
        {
            
            string query = @"+";

            // Limits the returned fields to the two dates the loop reads and the title.
            string viewFields = @"<FieldRef Name=""EventDate"" /><FieldRef Name=""Title"" /><FieldRef Name=""EndDate"" />";

            SPQuery sQuery = null;
            SPList sList = null;
            ArrayList dateList = null;
            DataTable dTable = null;
            
            try
            {                
                sQuery = new SPQuery();
                sQuery.Query = query;            
                sQuery.ExpandRecurrence = true;
                // With ExpandRecurrence on, recurring series come back as separate occurrences,
                // and CalendarDate, the first of startDate's month, is the date that expansion is
                // based on.
                sQuery.CalendarDate = new DateTime(Convert.ToDateTime(startDate).Year, Convert.ToDateTime(startDate).Month, 1);
                sQuery.ViewFields = viewFields;
                SPWeb oWeb = SPContext.Current.Web;
                sList = oWeb.Lists[_calendarListName];
                SPListItemCollection siCol = sList.GetItems(sQuery);
                dTable = sList.GetItems(sQuery).GetDataTable();
                // A new list on each call, so a month without events stores an empty list rather
                // than null, and cal_DayRender draws no marks.
                dateList = new ArrayList();
                if (siCol.Count > 0)
                {
                    foreach (SPListItem item in siCol)
                    {
                        // An item without EventDate or EndDate throws here; the catch then
                        // replaces the control with the message and ViewState keeps its earlier
                        // value.
                        string stdate = item["EventDate"].ToString();
                        DateTime StartEventDate = Convert.ToDateTime(stdate);
                        string enddate = item["EndDate"].ToString(); ;
                        DateTime EndEventDate = Convert.ToDateTime(enddate);

                        // Counts calendar days. Example: 2010-03-01 09:00 to 2010-03-03 08:00 spans
                        // 2 days, so 03-01, 03-02 and 03-03 are added.
                        TimeSpan span = EndEventDate.Date - StartEventDate.Date;

                        int Numberofdays = 0;
                        // An end on the same day as the start, or before it, gives zero or fewer
                        // days and takes the else branch, adding only the start day.
                        if (span.Days >= 1)
                        {
                            Numberofdays = span.Days;
                            dateList.Add(StartEventDate.ToString("yyyy/MM/dd"));
                            // Starts at 1 because the start day was added just above; each event
                            // adds its own entries, so a day with three events appears three
                            // times.
                            for (int i = 1; i <= Numberofdays; i++)
                            {
                                dateList.Add(StartEventDate.AddDays(i).ToString("yyyy/MM/dd"));
                            }
                        }
                        else
                        {
                            dateList.Add(StartEventDate.ToString("yyyy/MM/dd"));
                        }
                    }
                }
                // Kept with this control on this page, apart from other users and other instances.
                ViewState["Calendar"] = dateList;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                sQuery = null;
                sList = null;
                dTable = null;
            }
        }

        /// <summary>
        /// Runs after Page_Load has already filled the panel for today; Calendar has by now set
        /// SelectedDate to the clicked day, and this rebuilds the panel for it.
        /// </summary>
        protected void cal_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                renderEventList();
            }
            catch (Exception Ex)
            {
                HandleException(Ex);
            }
        }


        /// <summary>
        /// Called once for each visible cell while the calendar renders, after all event handlers,
        /// so it sees the dates stored last in ViewState.
        /// </summary>
        protected void cal_DayRender(object sender, DayRenderEventArgs e)
        {
            try
            {
                // Set Date
                DateTime date = e.Day.Date;
                // Today gets only current, whether or not it is selected, with no weekend or
                // otherMonth class added.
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
                else
                {
                    if (e.Day.IsOtherMonth)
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
                    else
                    {
                        // An unselected weekday of the shown month gets no class and keeps the
                        // calendar's DayStyle.
                        if (e.Day.IsSelected)
                        {
                            e.Cell.CssClass = "selected";
                        }
                    }
                }

                //Get eventList

                if (ViewState["Calendar"] != null)
                {
                    ArrayList eventList = (ArrayList)ViewState["Calendar"];
                    if (eventList != null)
                    {
                        // Keys must be built with the same yyyy/MM/dd format string as
                        // SaveMonthlyCalendarDates, or no day will match.
                        if (eventList.Contains(e.Day.Date.ToString("yyyy/MM/dd")))
                        {
                            e.Cell.Controls.Add(new LiteralControl("<div align='right' valign='bottom'>"));
                            int TotalCount = 0;
                            // Counts the entries for this day; for example four entries draw four
                            // bullets, and six entries still draw four because TotalCount stops at
                            // 4.
                            for (int n = 0; n < eventList.Count; n++)
                            {
                                if (Convert.ToString(eventList[n]) == e.Day.Date.ToString("yyyy/MM/dd"))
                                {
                                    //Providing limitation to show the number of events.
                                    if (TotalCount < 4)
                                    {
                                        System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
                                        img.ImageUrl = "/_layouts/images/GARVEREN_EventRollUp/BULLET.GIF";
                                        img.ToolTip = "click on the date for the events";
                                        e.Cell.Controls.Add(img);
                                        TotalCount++;
                                    }
                                }
                            }
                            e.Cell.Controls.Add(new LiteralControl("</div>"));
                            // Bold goes on any cell whose date is in the list, including days of
                            // the next or previous month shown in the grid.
                            e.Cell.Attributes.Add("style", "font-weight:bold;");
                            // Sets the class for event days by the same rules as above.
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
                            else if (!e.Day.IsOtherMonth)
                            {
                                if (e.Day.IsSelected)
                                {
                                    e.Cell.CssClass = "selected";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleException(Ex);
            }

        }



        /// <summary>
        /// Rebuilds the event panel for cal.SelectedDate from two queries whose results cannot
        /// overlap: query finds events that start or end within the selected day, and query_2 finds
        /// those that start before it and end after it. Example for 2010-03-02: an event from 03-01
        /// to 03-02 comes from query, one from 03-01 to 03-05 from query_2, and one from 09:00 to
        /// 11:00 on 03-02 from query once, since Or returns each item only once.
        /// </summary>
        private void renderEventList()
        {
            // Render Events
            try
            {
                // Clearing first matters because Page_Load and cal_SelectionChanged can both run
                // this in one request.
                pnlEvents.Controls.Clear();
                SPSite site = SPContext.Current.Site;
                if (site == null)
                    return;
                SPList list = null;

                try
                {
                    list = SPContext.Current.Web.Lists[_calendarListName];
                }
                catch (Exception)
                {
                    // When the lookup throws, list stays null, so the check below also runs and
                    // its message is the one left shown.
                    HandleException(_calendarListName + " : List Not Found");
                }
                if (list == null)
                {
                    HandleException("List Not Found");
                    return;
                }
                SPQuery query = new SPQuery();
                query.ExpandRecurrence = true;
                // Day bounds are the selected date with the fixed times 00:00:00 and 23:59:59;
                // IncludeTimeValue makes the times count in the comparison.
                query.Query = @"<Where><Or><And><Geq><FieldRef Name=""EventDate"" /><Value IncludeTimeValue=""TRUE"" Type=""DateTime"">"
                            + cal.SelectedDate.ToString("yyyy-MM-ddT00\\:00\\:00Z")
                            + @"</Value></Geq><Leq><FieldRef Name=""EventDate"" /><Value IncludeTimeValue=""TRUE"" Type=""DateTime"">"
                            + cal.SelectedDate.ToString("yyyy-MM-ddT23\\:59\\:59Z")
                            + @"</Value></Leq></And><And><Geq><FieldRef Name=""EndDate"" /><Value IncludeTimeValue=""TRUE"" Type=""DateTime"">"
                            + cal.SelectedDate.ToString("yyyy-MM-ddT00\\:00\\:00Z")
                            + @"</Value></Geq><Leq><FieldRef Name=""EndDate"" /><Value IncludeTimeValue=""TRUE"" Type=""DateTime"">"
                            + cal.SelectedDate.ToString("yyyy-MM-ddT23\\:59\\:59Z")
                            + @"</Value></Leq></And></Or></Where>";
                
                SPQuery query_2 = new SPQuery();
                query_2.ExpandRecurrence = true;
                // Matches events that start before the selected day and end after it, so multi-day
                // events show on their middle days.
                query_2.Query = @"<Where><And><Lt><FieldRef Name=""EventDate"" /><Value IncludeTimeValue=""TRUE"" Type=""DateTime"">"
                            + cal.SelectedDate.ToString("yyyy-MM-ddT00\\:00\\:00Z")
                            + @"</Value></Lt><Gt><FieldRef Name=""EndDate"" /><Value IncludeTimeValue=""TRUE"" Type=""DateTime"">"
                            + cal.SelectedDate.ToString("yyyy-MM-ddT23\\:59\\:59Z")
                            + @"</Value></Gt></And></Where>";
                
                SPListItemCollection spanningItems = list.GetItems(query_2);
                SPListItemCollection startOrEndItems = list.GetItems(query);
                // Set by either loop, so the empty-day line appears only when both queries return
                // nothing.
                bool records= false;
                pnlEvents.Controls.Add(new LiteralControl("<div >"));
                pnlEvents.Controls.Add(new LiteralControl("<UL id='EventsList' >"));
                if (startOrEndItems.Count > 0)
                {
                    records=true;
                    foreach (SPListItem item in startOrEndItems)
                    {
                        string URL = string.Empty;
                        try
                        {
                            // Source carries the encoded current URL so the display form can send
                            // the user back to this page.
                            string calendarsource = "&Source=" + Microsoft.SharePoint.Utilities.SPEncode.UrlEncode(this.Page.Request.RawUrl);
                            // Example: a view URL of /Lists/Events/calendar.aspx and ID 7 give
                            // /Lists/Events/DispForm.aspx?ID=7&Source=...; if the view URL has no
                            // calendar.aspx, the ID is appended to it unchanged.
                            URL = item.ParentList.DefaultViewUrl.Replace("calendar.aspx", "DispForm.aspx?ID=") + item.ID + calendarsource;
                            pnlEvents.Controls.Add(new LiteralControl("<li><a href='"+URL+"'>"+Microsoft.SharePoint.Utilities.SPHttpUtility.HtmlEncode(item.Title)+"</a></li>"));
                        }
                        catch (Exception ex)
                        {
                            HandleException(ex);
                        }
                    }
                }
                
                // Same link building as above for events that span the whole selected day.
                if (spanningItems.Count > 0)
                {
                    records = true;
                    foreach (SPListItem item in spanningItems)
                    {
                        string URL = string.Empty;
                        try
                        {
                            string calendarsource = "&Source=" + Microsoft.SharePoint.Utilities.SPEncode.UrlEncode(this.Page.Request.RawUrl);
                            URL = item.ParentList.DefaultViewUrl.Replace("calendar.aspx", "DispForm.aspx?ID=") + item.ID + calendarsource;
                            pnlEvents.Controls.Add(new LiteralControl("<li><a href='" + URL + "'>" + Microsoft.SharePoint.Utilities.SPHttpUtility.HtmlEncode(item.Title) + "</a></li>"));
                        }
                        catch (Exception ex)
                        {
                            HandleException(ex);
                        }
                    }
                }

                if (!records)
                {
                    pnlEvents.Controls.Add(new LiteralControl("<li>No Events for the day!</li>"));
                }
                pnlEvents.Controls.Add(new LiteralControl("</UL>"));
                pnlEvents.Controls.Add(new LiteralControl("</div>"));
                
            }
            catch (Exception Ex)
            {
                HandleException(Ex);
            }
        }
        /// <summary>
        /// e.NewDate is in the month the user moved to; the dates stored here replace those
        /// Page_Load saved for the earlier month. SelectedDate stays today, so the panel still
        /// lists today's events.
        /// </summary>
        protected void cal_VisibleMonthChanged(object sender, MonthChangedEventArgs e)
        {
            try
            {
                // Save First and  Last Date of the given Month
                DateTime firstDayOfMonth = new DateTime(e.NewDate.Year, e.NewDate.Month, 1);
                DateTime lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
                SaveMonthlyCalendarDates(firstDayOfMonth.ToString("yyyy-MM-dd"), lastDayOfMonth.ToString("yyyy-MM-dd"));
            }
            catch (Exception Ex)
            {
                HandleException(Ex);
            }

        }
        
        /// <summary>
        /// Clears every child, calendar and panel included, so after any caught error only the
        /// message text is rendered, and each later call replaces the earlier message.
        /// </summary>
        private void HandleException(Exception ex)
        {
            _error = true;
            this.Controls.Clear();
            this.Controls.Add(new LiteralControl(ex.Message));
        }

        /// <summary>
        /// Same as the overload above, for a message built by the caller instead of taken from an
        /// exception.
        /// </summary>
        private void HandleException(string ex)
        {
            _error = true;
            this.Controls.Clear();
            this.Controls.Add(new LiteralControl(ex));
        }
    }
}
