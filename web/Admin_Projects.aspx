<%@ Page Language="C#" Inherits="Admin_Projects" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Projects</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Projects</h1>
    </form>
</body>
</html>
