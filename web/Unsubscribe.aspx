<%@ Page Language="C#" Inherits="Unsubscribe" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Unsubscribe</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Unsubscribe</h1>
    </form>
</body>
</html>
