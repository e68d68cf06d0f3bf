<%@ Page Language="C#" Inherits="Admin_Promotions" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Promotions</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Promotions</h1>
    </form>
</body>
</html>
