/*
 * Puts a calendar user control on a SharePoint page as a web part and lets editors pick which list
 * it shows. CreateChildControls loads the control from its template path and hands it the list
 * name and the part's title. The list name is chosen through a custom editor part.
 */
namespace Velbero.TORVAVO.WebParts
{
    using Microsoft.SharePoint;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Security.Permissions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Serialization;

    [ToolboxItem(false)]
    public class EventRollUpCalendar : WebPart, IWebEditable
    {
        private string _calendarListName = "TORVAVO Company Calendar";
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/Velbero.TORVAVO.WebParts/EventRollUpCalendar/EventRollUpCalendarUserControl.ascx";

        /// <summary>
        /// Shared scope gives every user the same list, and WebBrowsable(false) keeps the name out
        /// of the generic property pane, so the custom editor part is the way to change it.
        /// </summary>
        [Personalizable(PersonalizationScope.Shared), WebBrowsable(false), Category("Event Calendar")]
        public string CalendarListName
        {
            get
            {
                return this._calendarListName;
            }
            set
            {
                this._calendarListName = value;
            }
        }

        public string AnyExceptions = string.Empty;
        public EventRollUpCalendar()
        {
            this.ExportMode = WebPartExportMode.All;
        }

        protected override void CreateChildControls()
        {
            EventRollUpCalendarUserControl control = (EventRollUpCalendarUserControl)this.Page.LoadControl(_ascxPath);
            // Both values are set before Controls.Add because adding a control catches it up to
            // the page's lifecycle, which can run its Page_Load straight away.
            control._calendarListName = this.CalendarListName;
            control._title = this.Title;
            this.Controls.Add(control);
            base.CreateChildControls();
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
        }


        /// <summary>
        /// Returns the one editor part used to choose the list; WebBrowsableObject returns this
        /// part itself, so the editor part edits it directly.
        /// </summary>
        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            List<EditorPart> EditorPartList = new List<EditorPart>();
            EditorPartList.Add(new EventRollUpCalendarToolPart());
            return new EditorPartCollection(EditorPartList);
        }
        object IWebEditable.WebBrowsableObject
        {
            get { return this; }
        }
    }

}
