<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="Event Roll-Up Calendar" %>
<%@ Register Assembly="GARVEREN.WebParts" Namespace="GARVEREN.WebParts" TagPrefix="wp" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <wp:EventRollUpCalendar ID="Part1" runat="server" Title="Event Roll-Up Calendar" />
</asp:Content>
