<%@ Page Language="C#" Inherits="Medical_Trauma" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Trauma</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Trauma</h1>
    </form>
</body>
</html>
