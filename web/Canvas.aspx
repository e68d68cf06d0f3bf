<%@ Page Language="C#" Inherits="Canvas" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Page</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="smCanvas" runat="server" />
        <asp:PlaceHolder ID="phModule" runat="server" />
    </form>
</body>
</html>
