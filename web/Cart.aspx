<%@ Page Language="C#" Inherits="Cart" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Cart</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Cart</h1>
    </form>
</body>
</html>
