<%@ Page Language="C#" Inherits="Admin_Media" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Media library</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Media library</h1>
    </form>
</body>
</html>
