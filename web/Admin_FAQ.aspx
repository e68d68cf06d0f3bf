<%@ Page Language="C#" Inherits="Admin_FAQ" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>FAQ</title></head>
<body>
    <form id="form1" runat="server">
        <h1>FAQ</h1>
    </form>
</body>
</html>
