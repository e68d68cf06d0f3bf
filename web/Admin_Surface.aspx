<%@ Page Language="C#" Inherits="Admin_Surface" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Surfaces</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Surfaces</h1>
    </form>
</body>
</html>
