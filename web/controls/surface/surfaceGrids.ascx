<%@ Control Language="C#" Inherits="controls_surface_surfaceGrids" %>
<asp:Label ID="lblSurfaceGrids" runat="server" CssClass="font-weight-bold" />
<asp:DetailsView ID="dvSurfaceGrids" runat="server" AutoGenerateRows="false" CssClass="table table-sm" GridLines="None"
    EmptyDataText="This surface has no grid options.">
    <Fields>
        <asp:BoundField DataField="surfaceGridEditTypeId" HeaderText="Edit type" />
        <asp:CheckBoxField DataField="isTabbed" HeaderText="Tabbed" />
        <asp:CheckBoxField DataField="showAggregate" HeaderText="Show totals" />
        <asp:CheckBoxField DataField="showWizardStatus" HeaderText="Show wizard status" />
        <asp:CheckBoxField DataField="allowView" HeaderText="View" />
        <asp:BoundField DataField="viewAccessType" HeaderText="View from user type" />
        <asp:CheckBoxField DataField="allowEdit" HeaderText="Edit" />
        <asp:BoundField DataField="editAccessType" HeaderText="Edit from user type" />
        <asp:CheckBoxField DataField="allowClone" HeaderText="Clone" />
        <asp:BoundField DataField="cloneAccessType" HeaderText="Clone from user type" />
        <asp:CheckBoxField DataField="allowRemove" HeaderText="Remove" />
        <asp:BoundField DataField="removeAccessType" HeaderText="Remove from user type" />
    </Fields>
</asp:DetailsView>
