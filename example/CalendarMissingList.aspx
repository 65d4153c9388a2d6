<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="Calendar of a missing list" %>
<%@ Register Assembly="GARVEREN.WebParts" Namespace="GARVEREN.WebParts" TagPrefix="wp" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <wp:EventRollUpCalendar ID="Part1" runat="server" Title="Retired Calendar" CalendarListName="Retired Calendar" />
</asp:Content>
