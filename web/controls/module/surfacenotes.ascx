<%@ Control Language="C#" Inherits="controls_module_surfacenotes" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Import Namespace="framework_library" %>
<%-- Save posts the whole page, so that the chosen files go with it. Conditional: a form may hold the control inside its own
     update panels, which Mono cannot render when an always-updating panel sits in one that updates --%>
<asp:UpdatePanel ID="upSurfaceNotes" runat="server" UpdateMode="Conditional">
    <Triggers><asp:PostBackTrigger ControlID="btnSave" /></Triggers>
    <ContentTemplate>
        <div class="d-flex justify-content-between mb-2">
            <asp:Label ID="lblNoteTitle" runat="server" CssClass="font-weight-bold" />
            <asp:LinkButton ID="btnNew" runat="server" CssClass="btn btn-sm btn-primary" Text="New note" CausesValidation="false" OnClick="btnNew_Click" />
        </div>
        <asp:Repeater ID="rptNotes" runat="server" OnItemDataBound="rptNotes_ItemDataBound">
            <ItemTemplate>
                <div class="card mb-2">
                    <div class="card-header">
                        <asp:Label ID="lblNoteId" runat="server" Visible="false" Text='<%# Eval("recId") %>' />
                        <%# HttpUtility.HtmlEncode(Eval("name")) %> (<%# utils.fixDate(Eval("dateSaved")) %>)
                        <asp:Label ID="lblNoteHeaderEdit" runat="server" Visible="false" Text="edited by" />
                        <asp:Label ID="lblEditUser" runat="server" />
                        <asp:LinkButton ID="lnkEdit" runat="server" CssClass="float-right" Text="Edit" CausesValidation="false"
                            CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" />
                    </div>
                    <div class="card-body">
                        <div style="white-space: pre-wrap"><%# HttpUtility.HtmlEncode(Eval("caption")) %></div>
                        <div id="divSurfaceNoteFiles" runat="server"></div>
                    </div>
                </div>
            </ItemTemplate>
        </asp:Repeater>
        <asp:Panel ID="pnlModal" runat="server">
            <div class="modal fade modSurfaceNote" tabindex="-1" role="dialog">
                <div class="modal-dialog" role="document">
                    <div class="modal-content">
                        <div class="modal-header"><h5 class="modal-title">Note</h5></div>
                        <div class="modal-body">
                            <telerik:RadEditor ID="radSurfaceNote" runat="server" CssClass="form-control" Height="160px" />
                            <telerik:RadAsyncUpload ID="radUploadSurfaceNotes" runat="server" CssClass="form-control-file mt-2"
                                OnFileUploaded="radUploadSurfaceNotes_FileUploaded" />
                            <div id="divSurfaceNoteFiles" runat="server"></div>
                        </div>
                        <div class="modal-footer">
                            <asp:Button ID="btnSave" runat="server" CssClass="btn btn-primary" Text="Save" CausesValidation="false" OnClick="btnSave_Click" OnClientClick="KeepSurfaceModals(this);" />
                            <asp:Button ID="btnCancelSurfaceNote" runat="server" CssClass="btn btn-secondary" Text="Cancel" CausesValidation="false"
                                OnClick="btnCancelSurfaceNote_Click" />
                        </div>
                    </div>
                </div>
            </div>
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
<script type="text/javascript">
    // clears the files chosen in the note dialogs before they close
    function TaskFileUploadCancel() { $('.modSurfaceNote input[type=file]').val(''); }
</script>
