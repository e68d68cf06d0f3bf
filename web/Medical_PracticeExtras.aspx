<%@ Page Language="C#" Inherits="Medical_PracticeExtras" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Practice extras</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Practice extras</h1>
    </form>
</body>
</html>
