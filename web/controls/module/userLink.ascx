<%@ Control Language="C#" Inherits="controls_module_userLink" %>
<%-- its own update panel: the form's grid link (a partial postback elsewhere) reloads it; Link saves with the whole page --%>
<asp:UpdatePanel ID="upUserLink" runat="server" UpdateMode="Conditional"><ContentTemplate>
<asp:Repeater ID="rptUserLinks" runat="server">
    <HeaderTemplate><ul class="list-group"></HeaderTemplate>
    <ItemTemplate><li class="list-group-item"><%# HttpUtility.HtmlEncode(Eval("userDisplay")) %> &lt;<%# HttpUtility.HtmlEncode(Eval("email")) %>&gt;</li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
<asp:Label ID="lblNoUserLink" runat="server" Text="No user is linked to this item." Visible="false" />
<div class="input-group">
    <asp:DropDownList ID="ddUsers" runat="server" CssClass="form-control" DataTextField="email" DataValueField="recId" />
    <asp:Button ID="btnLinkUser" runat="server" Text="Link" CssClass="btn btn-primary" OnClick="btnLinkUser_Click" CausesValidation="false" />
</div>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnLinkUser" /></Triggers></asp:UpdatePanel>
