<%@ Control Language="C#" AutoEventWireup="true" Inherits="GARVEREN.WebParts.CommunityDiscussionWallUserControl" %>
<script type="text/javascript">
  function ValidateReply(txtReplyId, lblResultId) {
    var reply = document.getElementById(txtReplyId);
    if (reply.value.replace(/^\s+|\s+$/g, '') == '') {
      document.getElementById(lblResultId).innerHTML = 'Please enter a reply.';
      return false;
    }
    return true;
  }
  function ShowHideReplySection(lnkReplyId, imgReplyId, divReplyId, txtReplyId, lblResultId) {
    var section = document.getElementById(divReplyId);
    section.style.display = section.style.display == 'none' ? 'block' : 'none';
    document.getElementById(lblResultId).innerHTML = '';
    if (section.style.display == 'block') document.getElementById(txtReplyId).focus();
    return false;
  }
  function ShowHideAllReplies(link, divRepliesId) {
    var replies = document.getElementById(divRepliesId);
    replies.style.display = replies.style.display == 'none' ? 'block' : 'none';
    return false;
  }
</script>
<asp:UpdatePanel ID="upDiscussionWall" runat="server">
  <ContentTemplate>
    <div class="discussionWall">
      <asp:TextBox ID="txtDiscussionBody" runat="server" TextMode="MultiLine" Rows="3" Columns="50" />
      <asp:ImageButton ID="btnPostDiscussion" runat="server" AlternateText="Post" ImageUrl="/_layouts/images/GARVEREN/Wall/post.gif" OnClick="btnPostDiscussion_Click" />
      <asp:Label ID="lblError" runat="server" CssClass="ms-error" />
      <asp:Repeater ID="repDiscussions" runat="server" OnItemDataBound="repDiscussions_ItemDataBound" OnItemCommand="repDiscussions_ItemCommand">
        <ItemTemplate>
          <table cellpadding="2" cellspacing="0" width="100%" border="0" class="discussionTable">
            <tr>
              <td valign="top" class="mediumPic" rowspan="3">
                <asp:HyperLink ID="lnkAuthorPicture" runat="server" NavigateUrl='<%# Eval("MySiteURL") %>' ImageUrl='<%# Eval("MyImageURL") %>' />
              </td>
              <td class="discussionDetails" valign="top">
                <asp:HyperLink ID="lnkAuthor" runat="server" CssClass="author" NavigateUrl='<%# Eval("MySiteURL") %>' Text='<%# Eval("Author") %>' />
                <asp:Label ID="lblBody" runat="server" CssClass="body" Text='<%# Eval("Body") %>' />
                <asp:HyperLink ID="viewDetails" runat="server" Text="View Details" NavigateUrl='<%# Eval("ItemURL") %>' />
                <asp:TextBox ID="txtDiscussionID" runat="server" style="display:none;" Text='<%# Eval("ID") %>' />
                <asp:TextBox ID="txtDiscussionGUID" runat="server" style="display:none;" Text='<%# Eval("UniqueID") %>' />
              </td>
            </tr>
            <tr>
              <td class="dateTime" valign="top">
                <asp:Label ID="lblCreated" runat="server" Text='<%# Eval("CreatedDateTime") %>' />
                <asp:ImageButton ID="imgReply" runat="server" AlternateText="Reply" ImageUrl="/_layouts/images/GARVEREN/Wall/reply.gif" />
                <asp:LinkButton ID="lnkReply" runat="server" Text="Reply" />
                <asp:LinkButton ID="lnkViewReplies" runat="server" ToolTip='<%# Eval("ItemChildCount") %>' Text='<%# "Replies (" + Eval("ItemChildCount") + ")" %>' />
                <asp:Label ID="lblNoReplies" runat="server" Text="No replies yet." />
              </td>
            </tr>
            <tr>
              <td>
                <div id="divReplySection" runat="server" style="display:none;">
                  <asp:TextBox ID="txtReply" runat="server" TextMode="MultiLine" Rows="2" Columns="40" />
                  <asp:ImageButton ID="btnSubmitReply" runat="server" AlternateText="Submit Reply" ImageUrl="/_layouts/images/GARVEREN/Wall/submit.gif" CommandName="SubmitReply" />
                </div>
                <asp:Label ID="lblReplyResult" runat="server" />
                <div id="divAllReplies" runat="server" style="display:none;">
                  <asp:Repeater ID="repReplies" runat="server">
                    <ItemTemplate>
                      <table cellpadding="2" cellspacing="0" width="100%" border="0" class="replyTable">
                        <tr>
                          <td valign="top" class="smallPic" rowspan="2">
                            <asp:HyperLink ID="lnkReplyAuthorPicture" runat="server" NavigateUrl='<%# Eval("RepliesMySiteURL") %>' ImageUrl='<%# Eval("RepliesMyImageURL") %>' />
                          </td>
                          <td class="replyDetails" valign="top">
                            <asp:HyperLink ID="lnkReplyAuthor" runat="server" CssClass="author" NavigateUrl='<%# Eval("RepliesMySiteURL") %>' Text='<%# Eval("RepliesAuthor") %>' />
                            <asp:Label ID="lblBody" runat="server" CssClass="body" Text='<%# Eval("RepliesBody") %>' />
                            <asp:HyperLink ID="viewDetails" runat="server" Text="View Details" NavigateUrl='<%# Eval("RepliesItemURL") %>' />
                          </td>
                        </tr>
                        <tr><td class="dateTime" valign="top"><%# Eval("RepliesCreated") %></td></tr>
                      </table>
                    </ItemTemplate>
                  </asp:Repeater>
                </div>
              </td>
            </tr>
          </table>
        </ItemTemplate>
      </asp:Repeater>
      <div class="wallPaging">
        <asp:LinkButton ID="lbtnPrevious" runat="server" Text="&laquo; Previous" OnClick="lbtnPrevious_Click" />
        <asp:LinkButton ID="lbtnNext" runat="server" Text="Next &raquo;" OnClick="lbtnNext_Click" />
      </div>
    </div>
  </ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="updWallProgress" runat="server" AssociatedUpdatePanelID="upDiscussionWall">
  <ProgressTemplate>Loading...</ProgressTemplate>
</asp:UpdateProgress>
