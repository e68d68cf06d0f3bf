<%@ Page Language="C#" Inherits="Admin_Calendar" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Calendar</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Calendar</h1>
    </form>
</body>
</html>
