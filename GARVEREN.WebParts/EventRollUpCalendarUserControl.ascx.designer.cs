namespace GARVEREN.WebParts
{
    public partial class EventRollUpCalendarUserControl
    {
        protected global::System.Web.UI.UpdatePanel CalUpdatePanel;

        protected global::System.Web.UI.WebControls.Panel pnl1;

        protected global::System.Web.UI.WebControls.Calendar cal;

        protected global::System.Web.UI.WebControls.Panel pnlEvents;

        protected global::System.Web.UI.UpdateProgress UpdateProgress1;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkToday;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor lnkView;
    }
}
