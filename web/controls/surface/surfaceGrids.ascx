<%@ Control Language="C#" Inherits="controls_surface_surfaceGrids" %>
<%-- The grid options of the surface in Session["surface"]: how an item edits, who may edit, view, remove and clone, the totals. --%>
<asp:Label ID="lblSurfaceGrids" runat="server" CssClass="font-weight-bold" />
<table class="table table-sm">
    <tr><td>Edit type</td><td><asp:DropDownList ID="ddEditType" runat="server" CssClass="form-control">
        <asp:ListItem Value="1" Text="The item opens in the form" />
        <asp:ListItem Value="2" Text="One row edits in the grid" />
        <asp:ListItem Value="3" Text="The whole grid edits" />
        <asp:ListItem Value="4" Text="The first row opens with the parent" />
        <asp:ListItem Value="5" Text="Rows saved with the parent" />
    </asp:DropDownList></td></tr>
    <tr><th>Allow</th><th>From user type</th></tr>
    <tr><td><asp:CheckBox ID="chkAllowEdit" runat="server" Text="Edit" /></td><td><asp:DropDownList ID="ddEditAccess" runat="server" CssClass="form-control" /></td></tr>
    <tr><td><asp:CheckBox ID="chkAllowView" runat="server" Text="View" /></td><td><asp:DropDownList ID="ddViewAccess" runat="server" CssClass="form-control" /></td></tr>
    <tr><td><asp:CheckBox ID="chkAllowRemove" runat="server" Text="Remove" /></td><td><asp:DropDownList ID="ddRemoveAccess" runat="server" CssClass="form-control" /></td></tr>
    <tr><td><asp:CheckBox ID="chkAllowClone" runat="server" Text="Clone" /></td><td><asp:DropDownList ID="ddCloneAccess" runat="server" CssClass="form-control" /></td></tr>
    <tr><td><asp:CheckBox ID="chkShowAggregate" runat="server" Text="Show totals of" /></td><td><asp:CheckBoxList ID="cblAggregates" runat="server" RepeatLayout="Flow" /></td></tr>
</table>
<asp:Button ID="btnSaveGridOptions" runat="server" Text="Save grid options" CssClass="btn btn-primary" OnClick="btnSaveGridOptions_Click" CausesValidation="false" />
