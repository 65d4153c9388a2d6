namespace GARVEREN.WebParts.WeatherWidget
{
    public partial class WeatherWidgetUserControl {
        protected global::System.Web.UI.UpdatePanel upnlWeather;
        protected global::System.Web.UI.WebControls.Panel pnlWeatherSummary;
        protected global::System.Web.UI.WebControls.LinkButton OBDERIOWeatherIIDetailsButton;
        protected global::System.Web.UI.WebControls.Panel OBDERIOWeatherIIpnlWeatherDetails;
        protected global::System.Web.UI.WebControls.Button OBDERIOWeatherWidgetIIlnkBtnCloseColHelp;
        protected global::System.Web.UI.WebControls.Panel pnlTwoLinks;
        protected global::System.Web.UI.WebControls.LinkButton Fahrenheit;
        protected global::System.Web.UI.WebControls.LinkButton Celsius;
        protected global::System.Web.UI.WebControls.LinkButton LblChangeWeather;
        protected global::System.Web.UI.WebControls.Panel pnlChangeLocation;
        protected global::System.Web.UI.WebControls.TextBox TxtWeather;
        protected global::System.Web.UI.WebControls.ImageButton BtnFind;
        protected global::System.Web.UI.WebControls.ImageButton BtnCancel;
        protected global::System.Web.UI.WebControls.DropDownList ddlLocationList;
        protected global::System.Web.UI.WebControls.ImageButton BtnGo;
        protected global::AjaxControlToolkit.AnimationExtender AnimationExtender1;
        protected global::AjaxControlToolkit.AnimationExtender AnimationExtender2;
        protected global::System.Web.UI.UpdateProgress updWeatherProgress;
    }
}
