<%@ Page Language="C#" Inherits="Admin_SurfaceCode" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Surface code</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Surface code</h1>
    </form>
</body>
</html>
