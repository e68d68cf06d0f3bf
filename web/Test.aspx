<%@ Page Language="C#" Inherits="Test" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Test</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Test</h1>
        <asp:Button ID="btnImport" runat="server" Text="Import users" OnClick="btnImport_Click" />
    </form>
</body>
</html>
