<%@ Page Language="C#" MasterPageFile="~/Site.master" Inherits="ExampleHost.HostPage" Title="Quick Poll" %>
<%@ Register Assembly="GARVEREN.WebParts.QuickPoll" Namespace="GARVEREN.WebParts.QuickPoll" TagPrefix="wp" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
  <wp:QuickPoll ID="Part1" runat="server" Title="Quick Poll" />
</asp:Content>
