<%@ Control Language="C#" Inherits="controls_module_setup" %>
<asp:Panel ID="general" runat="server">
    <h2>General</h2>
    <p>Code <asp:Label ID="lblCode" runat="server" /></p>
</asp:Panel>
<asp:Panel ID="licence" runat="server">
    <h2>Licence</h2>
    <p>Licence key <asp:Label ID="lblLicenceKey" runat="server" /></p>
</asp:Panel>
<asp:Panel ID="vat" runat="server">
    <h2>VAT</h2>
    <p>VAT rate <asp:Label ID="lblVatRate" runat="server" /></p>
    <p>VAT registered <asp:Label ID="lblVatRegistered" runat="server" /></p>
</asp:Panel>
