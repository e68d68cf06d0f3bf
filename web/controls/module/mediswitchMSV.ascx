<%@ Control Language="C#" Inherits="controls_module_mediswitchMSV" %>
<asp:UpdatePanel ID="upMSV" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <div class="mediswitch">
            <h2><asp:Label ID="globe" runat="server" Text="&#9679;" ToolTip="switch" /> Medical aid member check</h2>
            <asp:DropDownList ID="ddMedicalAids" runat="server" />
            <input type="text" id="txtMemberNo" runat="server" placeholder="member number" />
            <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
            <asp:Label ID="lblNotFound" runat="server" Visible="false" />
            <div id="divImport" runat="server" visible="false">
                <asp:DropDownList ID="ddPatientDetails" runat="server" />
                <p>Main scheme: <asp:Label ID="lblMainMedScheme" runat="server" /></p>
                <p>Validation: <asp:Label ID="lblValidationMethod" runat="server" /></p>
                <p><asp:Label ID="lblDisclaimer" runat="server" /></p>
                <p>Status: <asp:Label ID="lblStatus" runat="server" /> <asp:Label ID="lblTerminationDate" runat="server" /></p>
                <table>
                    <tr><th></th><th>Current</th><th>New</th></tr>
                    <tr><td>Surname</td><td><asp:Label ID="lblCurrentSurname" runat="server" /></td><td><asp:Label ID="lblNewSurname" runat="server" /></td></tr>
                    <tr><td>Full name</td><td><asp:Label ID="lblCurrentFullName" runat="server" /></td><td><asp:Label ID="lblNewFullName" runat="server" /></td></tr>
                    <tr><td>Initials</td><td><asp:Label ID="lblCurrentInitials" runat="server" /></td><td><asp:Label ID="lblNewInitials" runat="server" /></td></tr>
                    <tr><td>Date of birth</td><td><asp:Label ID="lblCurrentDoB" runat="server" /></td><td><asp:Label ID="lblNewDoB" runat="server" /></td></tr>
                    <tr><td>ID</td><td><asp:Label ID="lblCurrentID" runat="server" /></td><td><asp:Label ID="lblNewID" runat="server" /></td></tr>
                    <tr><td>Gender</td><td><asp:Label ID="lblCurrentGender" runat="server" /></td><td><asp:Label ID="lblNewGender" runat="server" /></td></tr>
                    <tr><td>Dependant code</td><td><asp:Label ID="lblCurrentDependantCode" runat="server" /></td><td><asp:Label ID="lblNewDependantCode" runat="server" /></td></tr>
                    <tr><td>Medical aid number</td><td><asp:Label ID="lblCurrentMedAidNo" runat="server" /></td><td><asp:Label ID="lblNewMedAidNo" runat="server" /></td></tr>
                </table>
            </div>
        </div>
    </ContentTemplate>
</asp:UpdatePanel>
