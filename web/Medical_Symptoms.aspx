<%@ Page Language="C#" Inherits="Medical_Symptoms" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Symptoms</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Symptoms</h1>
    </form>
</body>
</html>
