/*
 * Hosts a user control inside a SharePoint web part and passes it two settings, the discussion
 * list name and the page size. Both settings are shared-personalizable properties set in the
 * browser editor, and they are copied into the control when child controls are created.
 */
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;

namespace GARVEREN.WebParts
{
    [ToolboxItem(false)]
    public class CommunityDiscussionWall : System.Web.UI.WebControls.WebParts.WebPart
    {
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/GARVEREN.WebParts/CommunityDiscussionWall/CommunityDiscussionWallUserControl.ascx";
        private string _discussionListName = "Discussion";
        /// <summary>
        /// The page size is kept as text with a default of "2" and is handed to the control without
        /// being parsed.
        /// </summary>
        private string _pageSize = "2";


        public CommunityDiscussionWall()
        {
            // With export mode set to All, the exported web part includes every property value.
            this.ExportMode = WebPartExportMode.All;
        }
        [WebBrowsable(true),
        WebDisplayName("Discussion ListName"),
        WebDescription("Name of the Discussion List"),
        Personalizable(PersonalizationScope.Shared), Category("GARVEREN Properties")]
        public string DiscussionListName
       {
            get { return _discussionListName; }
            set { _discussionListName = value;}

        }

        [WebBrowsable(true),
        WebDisplayName("Page Size"),
        WebDescription("Specifies the number of items to be Shown"),
        Personalizable(PersonalizationScope.Shared), Category("GARVEREN Properties")]
        public string PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }

        }
        protected override void CreateChildControls()
        {
            try
            {
                // If the loaded control is not a CommunityDiscussionWallUserControl, this cast
                // throws.
                CommunityDiscussionWallUserControl control = (CommunityDiscussionWallUserControl)Page.LoadControl(_ascxPath);
                control.DiscussionListName = _discussionListName;
                // The values are copied here once. Property changes made after child controls
                // exist do not reach the control until the controls are recreated.
                control.PageSize = _pageSize;
                Controls.Add(control);
            }
            finally
            {
                // This runs in a finally block, so the base setup still happens even when loading
                // or casting fails. The exception still propagates.
                base.CreateChildControls();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }
    }
}
