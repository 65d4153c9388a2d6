<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="Home" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <ul>
    <li><a href="QuickPoll.aspx">Quick Poll</a></li>
    <li><a href="Weather.aspx">Weather</a></li>
    <li><a href="DiscussionWall.aspx">Community Discussion Wall</a></li>
    <li><a href="Calendar.aspx">Event Roll-Up Calendar</a></li>
    <li><a href="CalendarMissingList.aspx">Event Roll-Up Calendar of a list that does not exist</a></li>
    <li><a href="TorvavoDiscussionWall.aspx">TORVAVO Discussion Wall</a></li>
    <li><a href="TorvavoCalendar.aspx">TORVAVO Company Calendar</a></li>
    <li><a href="StockTickerService/StockService.svc">Stock ticker service</a></li>
  </ul>
</asp:Content>
