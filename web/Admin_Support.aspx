<%@ Page Language="C#" Inherits="Admin_Support" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Support</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Support</h1>
    </form>
</body>
</html>
