<%@ Page Language="C#" Inherits="Admin_ProductCategories" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Product categories</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Product categories</h1>
    </form>
</body>
</html>
