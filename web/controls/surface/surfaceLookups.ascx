<%@ Control Language="C#" Inherits="controls_surface_surfaceLookups" %>
<%-- Categories="true": the picklist categories, added and edited here; else the entries of the category chosen here. --%>
<asp:Panel ID="pnlCategories" runat="server">
    <asp:GridView ID="gvCategories" runat="server" AutoGenerateColumns="false" DataKeyNames="recId" CssClass="table table-sm" GridLines="None"
        OnSelectedIndexChanged="gvCategories_SelectedIndexChanged" EmptyDataText="There are no picklist categories.">
        <Columns>
            <asp:BoundField DataField="lookupCategory" HeaderText="Category" />
            <asp:CheckBoxField DataField="isActive" HeaderText="Active" />
            <asp:CommandField ShowSelectButton="true" SelectText="Edit" />
        </Columns>
    </asp:GridView>
    <asp:TextBox ID="txtCategory" runat="server" CssClass="form-control" placeholder="Category" />
    <asp:CheckBox ID="chkCategoryActive" runat="server" Text="Active" Checked="true" />
    <asp:Button ID="btnSaveCategory" runat="server" Text="Save category" CssClass="btn btn-primary btn-sm" OnClick="btnSaveCategory_Click" CausesValidation="false" />
</asp:Panel>
<asp:Panel ID="pnlEntries" runat="server">
    <asp:DropDownList ID="ddCategory" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddCategory_SelectedIndexChanged" />
    <asp:GridView ID="gvSurfaceLookups" runat="server" AutoGenerateColumns="false" DataKeyNames="recId" CssClass="table table-sm" GridLines="None"
        OnSelectedIndexChanged="gvSurfaceLookups_SelectedIndexChanged" EmptyDataText="This picklist has no entries.">
        <Columns>
            <asp:BoundField DataField="display" HeaderText="Entry" />
            <asp:BoundField DataField="sequence" HeaderText="Position" />
            <asp:CheckBoxField DataField="wantsReason" HeaderText="Wants a reason" />
            <asp:CheckBoxField DataField="isActive" HeaderText="Active" />
            <asp:CommandField ShowSelectButton="true" SelectText="Edit" />
        </Columns>
    </asp:GridView>
    <asp:TextBox ID="txtEntry" runat="server" CssClass="form-control" placeholder="Entry" />
    <asp:TextBox ID="txtSequence" runat="server" CssClass="form-control" placeholder="Position" />
    <asp:CheckBox ID="chkWantsReason" runat="server" Text="Wants a reason" />
    <asp:CheckBox ID="chkEntryActive" runat="server" Text="Active" Checked="true" />
    <asp:Button ID="btnSaveEntry" runat="server" Text="Save entry" CssClass="btn btn-primary btn-sm" OnClick="btnSaveEntry_Click" CausesValidation="false" />
</asp:Panel>
