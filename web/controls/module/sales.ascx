<%@ Control Language="C#" Inherits="controls_module_sales" %>
<div class="sales">
    <h2>Sales</h2>
    <p><asp:Label ID="lblContact" runat="server" /></p>
    <asp:DetailsView ID="dvContact" runat="server" CssClass="table table-sm" />
</div>
