<%@ Page Language="C#" Inherits="Medical_Diagnosis" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Diagnosis</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Diagnosis</h1>
    </form>
</body>
</html>
