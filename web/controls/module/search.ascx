<%@ Control Language="C#" Inherits="controls_module_search" %>
<div class="search">
    <asp:TextBox ID="txbSearch" runat="server" />
    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
    <h2><asp:Label ID="lblSearchResults" runat="server" /></h2>
    <h3>Pages (<asp:Label ID="lblPageCount" runat="server" Text="0" />)</h3>
    <ul>
        <asp:Repeater ID="rptPageResults" runat="server">
            <ItemTemplate><li class="page"><a href="<%# HttpUtility.HtmlAttributeEncode((string)Eval("link")) %>"><%# HttpUtility.HtmlEncode((string)Eval("title")) %></a></li></ItemTemplate>
        </asp:Repeater>
    </ul>
    <h3>Products (<asp:Label ID="lblProductCount" runat="server" Text="0" />)</h3>
    <ul>
        <asp:Repeater ID="rptProductResults" runat="server">
            <ItemTemplate><li class="product"><%# HttpUtility.HtmlEncode((string)Eval("name")) %></li></ItemTemplate>
        </asp:Repeater>
    </ul>
</div>
