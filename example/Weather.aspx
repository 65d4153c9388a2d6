<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="Weather" %>
<%@ Register Assembly="GARVEREN.WebParts.WeatherWidget" Namespace="GARVEREN.WebParts.WeatherWidget" TagPrefix="wp" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <wp:WeatherWidget ID="Part1" runat="server" Title="Weather" />
</asp:Content>
