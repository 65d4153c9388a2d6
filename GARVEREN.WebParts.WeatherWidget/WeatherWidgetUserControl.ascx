<%@ Control Language="C#" AutoEventWireup="true" Inherits="GARVEREN.WebParts.WeatherWidget.WeatherWidgetUserControl" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:UpdatePanel ID="upnlWeather" runat="server">
  <ContentTemplate>
    <div class="OBDERIO-WeatherWidget">
      <asp:Panel ID="pnlWeatherSummary" runat="server" CssClass="OBDERIO-WeatherSummary" />
      <asp:LinkButton ID="OBDERIOWeatherIIDetailsButton" runat="server" Text="Details"
        OnClientClick="document.getElementById(this.id.replace('OBDERIOWeatherIIDetailsButton', 'OBDERIOWeatherIIpnlWeatherDetails')).style.display = 'block'; return false;" />
      <asp:Panel ID="OBDERIOWeatherIIpnlWeatherDetails" runat="server" CssClass="OBDERIO-WeatherDetails" style="display:none;">
        <asp:Button ID="OBDERIOWeatherWidgetIIlnkBtnCloseColHelp" runat="server" Text="Close"
          OnClientClick="document.getElementById(this.id.replace('OBDERIOWeatherWidgetIIlnkBtnCloseColHelp', 'OBDERIOWeatherIIpnlWeatherDetails')).style.display = 'none'; return false;" />
      </asp:Panel>
      <asp:Panel ID="pnlTwoLinks" runat="server" CssClass="OBDERIO-WeatherLinks">
        <asp:LinkButton ID="Fahrenheit" runat="server" Text="&deg;F" OnClick="Fahrenheit_Click" /> |
        <asp:LinkButton ID="Celsius" runat="server" Text="&deg;C" OnClick="Celsius_Click" /> |
        <asp:LinkButton ID="LblChangeWeather" runat="server" Text="Change location" OnClick="LblChangeWeather_Click" />
      </asp:Panel>
      <asp:Panel ID="pnlChangeLocation" runat="server" Visible="false" CssClass="OBDERIO-WeatherChangeLocation">
        <asp:TextBox ID="TxtWeather" runat="server" />
        <asp:ImageButton ID="BtnFind" runat="server" AlternateText="Find" ImageUrl="/_layouts/images/GARVEREN/Weather/find.gif" OnClick="BtnFind_Click" />
        <asp:ImageButton ID="BtnCancel" runat="server" AlternateText="Cancel" ImageUrl="/_layouts/images/GARVEREN/Weather/cancel.gif" OnClick="BtnCancel_Click" />
        <br />
        <asp:DropDownList ID="ddlLocationList" runat="server" Visible="false" />
        <asp:ImageButton ID="BtnGo" runat="server" AlternateText="Go" ImageUrl="/_layouts/images/GARVEREN/Weather/go.gif" Visible="false" OnClick="BtnGo_Click" />
      </asp:Panel>
      <ajaxToolkit:AnimationExtender ID="AnimationExtender1" runat="server" TargetControlID="OBDERIOWeatherIIDetailsButton" />
      <ajaxToolkit:AnimationExtender ID="AnimationExtender2" runat="server" TargetControlID="OBDERIOWeatherWidgetIIlnkBtnCloseColHelp" />
    </div>
  </ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="updWeatherProgress" runat="server" AssociatedUpdatePanelID="upnlWeather">
  <ProgressTemplate>Loading...</ProgressTemplate>
</asp:UpdateProgress>
