<%@ Page Language="C#" Inherits="Admin_Campaigns" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Campaigns</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Campaigns</h1>
    </form>
</body>
</html>
