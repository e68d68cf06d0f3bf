<%@ Page Language="C#" Inherits="Medical_ICD10" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>ICD-10 codes</title></head>
<body>
    <form id="form1" runat="server">
        <h1>ICD-10 codes</h1>
    </form>
</body>
</html>
