<%@ Page Language="C#" Inherits="Admin_LoyaltyGroups" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Loyalty groups</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Loyalty groups</h1>
    </form>
</body>
</html>
