<%@ Control Language="C#" Inherits="controls_module_enquiry" %>
<div class="enquiry">
    <h2>Enquiry</h2>
    <p><asp:Label ID="lblAccount" runat="server" /></p>
    <asp:DetailsView ID="dvAccount" runat="server" CssClass="table table-sm" />
</div>
