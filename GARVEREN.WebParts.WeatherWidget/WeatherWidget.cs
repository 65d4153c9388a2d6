using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace GARVEREN.WebParts.WeatherWidget
{
    [ToolboxItem( false )]
    public class WeatherWidget:WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/GARVEREN.WebParts.WeatherWidget/WeatherWidget/WeatherWidgetUserControl.ascx";
        public WeatherWidget() {
        }

        protected override void CreateChildControls() {
            // Loads the user control from the control templates path. The path must match where
            // the .ascx is deployed, or LoadControl throws and the part does not render.
            Control control = Page.LoadControl( _ascxPath );
            Controls.Add( control );
            base.CreateChildControls();
        }

        protected override void
        RenderContents( HtmlTextWriter writer )
        {
            base.RenderContents( writer );
        }
    }
}
