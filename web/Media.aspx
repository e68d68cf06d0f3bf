<%@ Page Language="C#" Inherits="Media" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Media</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Media</h1>
    </form>
</body>
</html>
