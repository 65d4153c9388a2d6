<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="TORVAVO Discussion Wall" %>
<%@ Register Assembly="Velbero.TORVAVO.WebParts" Namespace="Velbero.TORVAVO.WebParts" TagPrefix="wp" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <wp:CommunityDiscussionWall ID="Part1" runat="server" Title="TORVAVO Discussion Wall" />
</asp:Content>
