/*
 * Hosts an ASP.NET user control loaded from a fixed ascx path, passing it the web part's saved
 * calendar list name and title, and supplies a custom editor part for picking that list.
 * CalendarListName is shared personalization hidden from the generic property pane, so the editor
 * part returned by CreateEditorParts is the only place here that changes it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace GARVEREN.WebParts
{
  [ToolboxItem(false)]
  public class EventRollUpCalendar : System.Web.UI.WebControls.WebParts.WebPart, IWebEditable
  {
      private const string _ascxPath = @"~/_CONTROLTEMPLATES/GARVEREN.WebParts/EventRollUpCalendar/EventRollUpCalendarUserControl.ascx";
      private string _calendarListName = "SammpleCalendar";

      [Personalizable(PersonalizationScope.Shared), WebBrowsable(false), Category("Event Calendar")]
      public string CalendarListName
      {
          get { return _calendarListName; }
          set { _calendarListName = value; }
      }
      
      public string AnyExceptions = string.Empty;

      public EventRollUpCalendar()
      {
          // All lets every property, CalendarListName included, be written out when the web part
          // is exported.
          this.ExportMode = WebPartExportMode.All;
      }

      protected override void CreateChildControls()
      {
          EventRollUpCalendarUserControl control = (EventRollUpCalendarUserControl)Page.LoadControl(_ascxPath);
          // Both values are copied before Controls.Add, so they are already set when the user
          // control's Page_Load reads them.
          control._calendarListName = this.CalendarListName;
            control._title = this.Title;
          Controls.Add(control);
          base.CreateChildControls();
      }

      protected override void RenderContents(HtmlTextWriter writer)
      {
          base.RenderContents(writer);

      }

    #region IWebEditable Members
      EditorPartCollection IWebEditable.CreateEditorParts()
      {
          List<EditorPart> editors = new List<EditorPart>();

          editors.Add(new EventRollUpCalendarToolPart());

          return new EditorPartCollection(editors);
      }

      object IWebEditable.WebBrowsableObject
      {
          get { return this; }
      }

    #endregion
  }
}
