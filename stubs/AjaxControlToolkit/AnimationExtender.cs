// Stand-in for the AJAX Control Toolkit's AnimationExtender (AjaxControlToolkit.dll), which NuGet
// does not serve here: a plain control that names its target and renders nothing, so no animation
// plays.
using System.Web.UI;

namespace AjaxControlToolkit
{
    [ParseChildren(false), PersistChildren(false)]
    public class AnimationExtender : Control
    {
        public string TargetControlID { get; set; }

        protected override void AddParsedSubObject(object obj) { }

        protected override void Render(HtmlTextWriter writer) { }
    }
}
