<%@ Page Language="C#" Inherits="Canvas" MasterPageFile="~/Canvas.master" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
        <script>
            // Mono's ScriptManager lists among the panels to refresh those inside a panel it sends whole (the form of a
            // child opened in a pop-up): the page has none of them yet, and the client would refuse the whole update
            (function (prm) {
                var split = prm._splitNodeIntoArray;
                prm._splitNodeIntoArray = function (node) {
                    var ids = split.call(this, node);
                    return node && node.type === 'panelsToRefreshIDs' ? ids.filter(function (id) { return document.getElementById(this._uniqueIDToClientID(id)); }, this) : ids;
                };
            })(Sys.WebForms.PageRequestManager.getInstance());
        </script>
        <asp:PlaceHolder ID="phModule" runat="server" />
        <%-- the pop-ups in which a surface form opens the item of a child surface (and the child's child) --%>
        <div class="modal fade" id="modChildApp" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content">
            <asp:UpdatePanel ID="upChildApp" runat="server" UpdateMode="Conditional"><ContentTemplate>
                <div class="modal-header"><h4 class="modal-title"><asp:Label ID="lblChildAppTitle" runat="server" /></h4></div>
                <div class="modal-body"><asp:PlaceHolder ID="plcChildApp" runat="server" /></div>
            </ContentTemplate></asp:UpdatePanel>
        </div></div></div>
        <div class="modal fade" id="modChildAppSub" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content">
            <asp:UpdatePanel ID="upChildAppSub" runat="server" UpdateMode="Conditional"><ContentTemplate>
                <div class="modal-header"><h4 class="modal-title"><asp:Label ID="lblChildAppTitleSub" runat="server" /></h4></div>
                <div class="modal-body"><asp:PlaceHolder ID="plcChildAppSub" runat="server" /></div>
            </ContentTemplate></asp:UpdatePanel>
        </div></div></div>
</asp:Content>
