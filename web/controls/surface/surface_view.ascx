<%@ Control Language="C#" Inherits="controls_surface_surface_view" %>
<%-- The view of a surface item (?mode=view). Its class extends the surface form, so surfaceHandler.BuildSurfaceAppTemplate
     writes {app}_view.ascx as the app's form under this directive, with the panel below in place of the grid: the item's
     values (PopulateSurfaceView), the compare columns of the app (surface:compare) and the grids of its child fields
     (surface:view). Edit opens the item in the form; the compare panel shows while the link back to the grid does. --%>
<asp:Panel ID="pnlSurfaceView" runat="server" CssClass="surface-view">
    <div class="surface-view-links">
        <asp:LinkButton ID="btnViewEdit" runat="server" Text="Edit" CssClass="btn btn-primary" OnClick="btnViewEdit_Click" CausesValidation="false" />
        <asp:LinkButton ID="lnkViewRefresh" runat="server" Text="Refresh" OnClick="lnkRefresh_Click" CausesValidation="false" />
        <asp:LinkButton ID="lnkCompareView" runat="server" Text="Compare" OnClick="lnkCompareView_Click" CausesValidation="false" />
        <asp:LinkButton ID="lnkGridView" runat="server" Text="Grid" OnClick="lnkGridView_Click" CausesValidation="false" Visible="false" />
        <asp:LinkButton ID="btnViewCancel" runat="server" Text="Cancel" OnClick="btnCancelWizzard_Click" CausesValidation="false" />
    </div>
    <asp:Panel ID="pnlSurfaceCompare" runat="server" CssClass="surface-compare d-flex"><%-- surface:compare --%></asp:Panel>
    <asp:Literal ID="litSurfaceView" runat="server" />
    <%-- surface:view --%>
</asp:Panel>
