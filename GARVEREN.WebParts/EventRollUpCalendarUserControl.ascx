<%@ Control Language="C#" AutoEventWireup="true" Inherits="GARVEREN.WebParts.EventRollUpCalendarUserControl" %>
<asp:UpdatePanel ID="CalUpdatePanel" runat="server">
  <ContentTemplate>
    <asp:Panel ID="pnl1" runat="server" CssClass="eventRollUpCalendar">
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
