<%@ Page Language="C#" Inherits="Admin_Setup" %>
<%@ Register Src="~/controls/module/setup.ascx" TagPrefix="uc" TagName="setup" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Setup</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Setup</h1>
        <uc:setup ID="setup1" runat="server" />
    </form>
</body>
</html>
