<%@ Page Language="C#" Inherits="Admin_Tasks" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Tasks</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Tasks</h1>
    </form>
</body>
</html>
