<%@ Page Language="C#" Inherits="Admin_Users" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Users</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Users</h1>
    </form>
</body>
</html>
