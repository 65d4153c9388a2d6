<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="TORVAVO Company Calendar" %>
<%@ Register Assembly="Velbero.TORVAVO.WebParts" Namespace="Velbero.TORVAVO.WebParts" TagPrefix="wp" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <wp:EventRollUpCalendar ID="Part1" runat="server" Title="TORVAVO Company Calendar" />
</asp:Content>
