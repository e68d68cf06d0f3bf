<%@ Control Language="C#" Inherits="controls_surface_surfaceLookups" %>
<asp:Label ID="lblSurfaceLookups" runat="server" CssClass="font-weight-bold" />
<asp:GridView ID="gvSurfaceLookups" runat="server" AutoGenerateColumns="false" CssClass="table table-sm" GridLines="None"
    EmptyDataText="No field of this surface has a picklist.">
    <Columns>
        <asp:BoundField DataField="lookupCategory" HeaderText="Picklist" />
        <asp:BoundField DataField="display" HeaderText="Entry" />
        <asp:CheckBoxField DataField="wantsReason" HeaderText="Wants a reason" />
    </Columns>
</asp:GridView>
