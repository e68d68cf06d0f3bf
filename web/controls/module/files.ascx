<%@ Control Language="C#" Inherits="controls_module_files" %>
<asp:Repeater ID="rptFiles" runat="server">
    <HeaderTemplate><div class="list-group"></HeaderTemplate>
    <ItemTemplate>
        <a class="list-group-item" target="_blank" href="<%# HttpUtility.HtmlAttributeEncode(FileUrl((oAttachment)Container.DataItem)) %>"><%# HttpUtility.HtmlEncode(Eval("display")) %></a>
    </ItemTemplate>
    <FooterTemplate></div></FooterTemplate>
</asp:Repeater>
<asp:Label ID="lblNoFiles" runat="server" Text="No files." Visible="false" />
