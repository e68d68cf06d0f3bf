<%@ Page Language="C#" Inherits="Medical_Conditions" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Conditions</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Conditions</h1>
    </form>
</body>
</html>
