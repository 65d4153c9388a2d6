<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="Community Discussion Wall" %>
<%@ Register Assembly="GARVEREN.WebParts" Namespace="GARVEREN.WebParts" TagPrefix="wp" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <wp:CommunityDiscussionWall ID="Part1" runat="server" Title="Community Discussion Wall" />
</asp:Content>
