/*
 * Editor part that fills a drop-down with the titles of the current site's event lists and writes
 * the chosen title into the web part's CalendarListName. SyncChanges selects the entry that
 * matches the stored name, and ApplyChanges writes the current selection back. Both call
 * EnsureChildControls first, so the drop-down exists before they touch it. An error while building
 * the controls is kept in toolPartException and handed to the web part's AnyExceptions when
 * changes are applied.
 */
namespace Velbero.TORVAVO.WebParts
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    class EventRollUpCalendarToolPart : EditorPart
    {

        DropDownList ddCalendarLists = null;
        EventRollUpCalendar objWebPart = null;
        string toolPartException = string.Empty;

        public EventRollUpCalendarToolPart()
        {
            this.ID = "EventCalendarToolPart";
            this.Title = "Select Calendar List";
            this.ChromeType = PartChromeType.TitleAndBorder;
        }

        /// <summary>
        /// Takes the lists with the generic-list base type and keeps only those built from the
        /// Events template; a site with no event lists yields an empty list.
        /// </summary>
        private List<SPList> GetAllCalendarLists(SPWeb curWeb)
        {
            List<SPList> lists = new List<SPList>();
            //get only the Generic Lists
            foreach (SPList list in curWeb.GetListsOfType(SPBaseType.GenericList))
            {
                //Calendar List
                if (list.BaseTemplate == SPListTemplateType.Events)
                    lists.Add(list);
            }
            return lists;
        }
        protected override void CreateChildControls()
        {
            try
            {
                toolPartException = string.Empty;
                this.Controls.Add(new LiteralControl("<br /><br />Select Calendar List:<br/>"));
                // The lists come from the web of the current request, so the choices depend on the
                // site where the page is being edited.
                SPWeb spWeb = SPControl.GetContextWeb(Context);
                ddCalendarLists = new DropDownList();
                //Get All Calendar Lists
                List<SPList> calendarLists = GetAllCalendarLists(spWeb);
                //Bind the List to the Dropdown
                if (calendarLists.Count > 0)
                {
                    foreach (SPList list in calendarLists)
                    {
                        // The title is both text and value, so the stored setting is a list title,
                        // which the user control later looks up through the web's Lists collection
                        // by that title.
                        ddCalendarLists.Items.Add(new ListItem(list.Title, list.Title));
                    }
                }
                if (ddCalendarLists != null)
                {
                    this.Controls.Add(ddCalendarLists);

                }
            }
            catch (System.Exception ex)
            {
                //Capture Exception
                toolPartException = ex.Message;
            }
        }
        /// <summary>
        /// Runs when the editor applies its changes; a false return tells the framework the changes
        /// were not applied.
        /// </summary>
        public override bool ApplyChanges()
        {
            EnsureChildControls();
            try
            {
                // WebPartToEdit is null or of another type when this editor part is not editing an
                // EventRollUpCalendar; in that case nothing is written.
                objWebPart = WebPartToEdit as EventRollUpCalendar;
                if (objWebPart != null)
                {
                    //If there is an exception catpure it in ToolPart and Assign it to WebPart
                    if (toolPartException != string.Empty)
                    {
                        objWebPart.AnyExceptions = toolPartException;
                    }
                    // SelectedIndex is -1 only when the drop-down has no items, for example on a
                    // site with no event lists, so the name is cleared instead of reading a null
                    // SelectedItem.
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
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                //Catch the Exception
                toolPartException = ex.Message;
                if (objWebPart != null) objWebPart.AnyExceptions = toolPartException;
            }
            // Still reports success after a caught exception; the message is passed on to the
            // web part's AnyExceptions.
            return true;
        }
        /// <summary>
        /// Runs when the editor opens, to show the web part's current setting in the drop-down.
        /// </summary>
        public override void SyncChanges()
        {
            try
            {
                EnsureChildControls();
                objWebPart = WebPartToEdit as EventRollUpCalendar;
                if (objWebPart != null)
                {
                    string selectedValue = objWebPart.CalendarListName;
                    // If no item matches, for example when the stored title names a list that is
                    // not on this site, nothing is marked and the drop-down shows its first item,
                    // which ApplyChanges would then save.
                    for (int iddListOption = 0; iddListOption < ddCalendarLists.Items.Count; iddListOption++)
                    {
                        if (ddCalendarLists.Items[iddListOption].Value == selectedValue)
                        {
                            ddCalendarLists.Items[iddListOption].Selected = true;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                toolPartException = ex.Message;
            }
        }


    }

}
