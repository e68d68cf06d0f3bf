<%@ Page Language="C#" Inherits="Admin_LoyaltyStores" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Loyalty stores</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Loyalty stores</h1>
    </form>
</body>
</html>
