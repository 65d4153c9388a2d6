/*
 * Hosts a user control loaded from a fixed .ascx path inside a web part. Two shared,
 * editor-visible string settings, the list name and the page size, are kept in fields. When child
 * controls are built, those settings and the part's title are copied onto the loaded control, and
 * then the base class finishes creation.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using GARVEREN.WebParts;
namespace Velbero.TORVAVO.WebParts
{
    [ToolboxItem(false)]
    public class CommunityDiscussionWall : WebPart
    {
        /// <summary>
        /// Page.LoadControl resolves this application-relative path, and the cast on the next lines
        /// needs the loaded control to be a CommunityDiscussionWallUserControl.
        /// </summary>
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/Velbero.TORVAVO.WebParts/CommunityDiscussionWall/CommunityDiscussionWallUserControl.ascx";

        public CommunityDiscussionWall()
        {
            // Export includes every property, including the shared personalizable ones.
            this.ExportMode = WebPartExportMode.All;
            
        }
        private string _discussionListName = "Discussion";
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(true)]
        [Category("TORVAVO Properties")]
        [WebDescription("Name of the Discussion List")]
        [WebDisplayName("Discussion ListName")]
        public string DiscussionListName
        {
            get { return _discussionListName; }
            set { _discussionListName = value; }
        }
        /// <summary>
        /// The page size is kept as text, so "2" reaches the control unparsed.
        /// </summary>
        private string _pageSize = "2";
        [WebBrowsable(true)]
        [Category("TORVAVO Properties")]
        [WebDescription("Specifies the number of items to be Shown")]
        [WebDisplayName("Page Size")]
        [Personalizable(PersonalizationScope.Shared)]
        public string PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        protected override void CreateChildControls()
        {
            try
            {
                CommunityDiscussionWallUserControl objWebPartContent = (CommunityDiscussionWallUserControl)this.Page.LoadControl(_ascxPath);
                // These values are copied only once, at creation.
                objWebPartContent.DiscussionListName = _discussionListName;
                objWebPartContent.WPTitle=this.Title;
				objWebPartContent.PageSize = _pageSize;
                this.Controls.Add(objWebPartContent);
            }
            finally
            {
                // The finally block runs base creation even when loading or casting throws, and
                // the exception still propagates.
                base.CreateChildControls();
            }
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }
    }
}
