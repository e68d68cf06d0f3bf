<%@ Page Language="C#" Inherits="Admin_Customers" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Customers</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Customers</h1>
    </form>
</body>
</html>
