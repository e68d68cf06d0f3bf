<%@ Control Language="C#" Inherits="controls_module_userLink" %>
<asp:Repeater ID="rptUserLinks" runat="server">
    <HeaderTemplate><ul class="list-group"></HeaderTemplate>
    <ItemTemplate><li class="list-group-item"><%# HttpUtility.HtmlEncode(Eval("userDisplay")) %> &lt;<%# HttpUtility.HtmlEncode(Eval("email")) %>&gt;</li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<asp:Label ID="lblNoUserLink" runat="server" Text="No user is linked to this item." Visible="false" />
