<%@ Page Language="C#" Inherits="Medical_Tariffs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Tariffs</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Tariffs</h1>
    </form>
</body>
</html>
