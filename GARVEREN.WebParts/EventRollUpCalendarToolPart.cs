/*
 * Editor part that lets a page editor choose which Events list of the current site the calendar
 * web part reads. CreateChildControls fills a drop-down with the titles of the site's Events
 * lists, SyncChanges marks the web part's stored name in it, and ApplyChanges writes the chosen
 * title back to CalendarListName. Errors are caught and kept as a message, which ApplyChanges
 * hands to the web part's AnyExceptions.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace GARVEREN.WebParts
{
    class EventRollUpCalendarToolPart : EditorPart
    {
        DropDownList ddCalendarLists = null;
        EventRollUpCalendar objWebPart = null;
        string toolPartException = string.Empty;
        public EventRollUpCalendarToolPart()
        {
            //set toolpart defaults
            this.ID = "EventCalendarToolPart";
            this.Title = "Select Calendar List";
            this.ChromeType = PartChromeType.TitleAndBorder;
        }

        /// <summary>
        /// Walks the site's generic lists and keeps only those built from the Events template;
        /// returns an empty list, not null, when there are none.
        /// </summary>
        private List<SPList> GetAllCalendarLists(SPWeb curWeb)
        {
            List<SPList> lstLists = new List<SPList>();

            foreach (SPList spList in curWeb.GetListsOfType(SPBaseType.GenericList))
            {
                if (spList.BaseTemplate == SPListTemplateType.Events)
                    lstLists.Add(spList);
            }

            return lstLists;
        }

        protected override void CreateChildControls()
        {
            try
            {
                toolPartException = string.Empty;
                //prompt to select calendar list
                this.Controls.Add(new LiteralControl("<br /><br />Select Calendar List:<br/>"));

                // The site comes from the current request, so the choices are the Events lists of
                // the site the page belongs to.
                SPWeb web = SPControl.GetContextWeb(Context);

                //associate calendar lists with the DropDownList
                ddCalendarLists = new DropDownList();
                List<SPList> ListsFound = this.GetAllCalendarLists(web);
                if (ListsFound.Count > 0)
                {
                    foreach (SPList item in ListsFound)
                    {
                        // The title is both text and value because the web part and its user
                        // control look the list up by title.
                        ddCalendarLists.Items.Add(new ListItem(item.Title, item.Title));
                    }
                }

                //add the calendar list selector to the toolpart user interface
                if (ddCalendarLists != null)
                {
                    this.Controls.Add(ddCalendarLists);
                }
            }
            catch (Exception ex)
            {
                toolPartException = ex.Message;
            }
        }

        public override bool ApplyChanges()
        {
            this.EnsureChildControls();
            try
            {
                //retrieve a reference to the custom web part
                objWebPart = WebPartToEdit as EventRollUpCalendar;
                if (objWebPart != null)
                {
                    if (toolPartException != string.Empty)
                    {
                        objWebPart.AnyExceptions = toolPartException;
                    }

                    // A drop-down that has items always reports an index of 0 or more, so an empty
                    // name is saved only when the site has no Events list.
                    if (ddCalendarLists.SelectedIndex < 0)
                    {
                        objWebPart.CalendarListName = string.Empty;
                    }
                    else
                    {
                        objWebPart.CalendarListName = ddCalendarLists.SelectedItem.Value;
                    }
                }
                else
                {
                    // Returns false when the part being edited is not an EventRollUpCalendar,
                    // reporting that nothing was applied.
                    return false;
                }
            }
            catch (Exception ex)
            {
                toolPartException = ex.Message;
                if (objWebPart != null) objWebPart.AnyExceptions = toolPartException;
            }
            // Returns true even if an exception was caught; its message is passed on to the web
            // part's AnyExceptions.
            return true;
        }

        /// <summary>
        /// If the stored name matches no item, no item is marked, the drop-down shows its first
        /// entry, and a later ApplyChanges saves that entry's title.
        /// </summary>
        public override void SyncChanges()
        {
            try
            {
                this.EnsureChildControls();

                //retrieve a reference to the custom web part
                objWebPart = WebPartToEdit as EventRollUpCalendar;

                if (objWebPart != null)
                {
                    string selectedValue = objWebPart.CalendarListName;

                    //associate the custom web prop settings with the tool part user interface
                    for (int i = 0; i < ddCalendarLists.Items.Count; i++)
                    {
                        if (ddCalendarLists.Items[i].Value == selectedValue)
                        {
                            ddCalendarLists.Items[i].Selected = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                toolPartException = ex.Message;
            }
        }
    }
}
