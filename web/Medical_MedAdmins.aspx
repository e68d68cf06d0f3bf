<%@ Page Language="C#" Inherits="Medical_MedAdmins" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Medical administrators</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Medical administrators</h1>
    </form>
</body>
</html>
