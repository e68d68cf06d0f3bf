<%@ Page Language="C#" Inherits="Admin_Releases" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Releases</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Releases</h1>
    </form>
</body>
</html>
