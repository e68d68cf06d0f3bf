<%@ Page Language="C#" Inherits="Admin_ProductBrands" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Product brands</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Product brands</h1>
    </form>
</body>
</html>
