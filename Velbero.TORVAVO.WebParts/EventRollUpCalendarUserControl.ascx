<%@ Control Language="C#" AutoEventWireup="true" Inherits="Velbero.TORVAVO.WebParts.EventRollUpCalendarUserControl" %>
<asp:UpdatePanel ID="CalUpdatePanel" runat="server">
  <ContentTemplate>
    <asp:Panel ID="pnl1" runat="server" CssClass="eventRollUpCalendar">
      <asp:Label ID="lblHeader" runat="server" CssClass="ms-WPTitle" />
      <asp:Calendar ID="cal" runat="server" OnSelectionChanged="cal_SelectionChanged" OnDayRender="cal_DayRender" OnVisibleMonthChanged="cal_VisibleMonthChanged" />
      <asp:Panel ID="pnlEvents" runat="server" CssClass="events" />
      <div class="calendarLinks">
        <a id="lnkToday" runat="server">Today</a> |
        <a id="lnkView" runat="server">View Calendar</a>
      </div>
    </asp:Panel>
  </ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="CalUpdatePanel">
  <ProgressTemplate>Loading...</ProgressTemplate>
</asp:UpdateProgress>
