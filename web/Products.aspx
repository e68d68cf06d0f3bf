<%@ Page Language="C#" Inherits="Products" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Products</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Products</h1>
    </form>
</body>
</html>
