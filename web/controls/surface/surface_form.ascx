<%@ Control Language="C#" Inherits="controls_surface_surface_form" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Src="~/controls/module/surfacenotes.ascx" TagName="surfacenotes" TagPrefix="uc" %>
<%@ Register Src="~/controls/module/userLink.ascx" TagName="userLink" TagPrefix="uc" %>
<%@ Register Src="~/controls/module/communication.ascx" TagName="communication" TagPrefix="uc" %>
<%@ Register Src="~/controls/module/files.ascx" TagName="files" TagPrefix="uc" %>
<%@ Register Src="~/controls/module/mediswitchMSV.ascx" TagName="mediswitchMSV" TagPrefix="uc" %>
<%@ Register Src="~/controls/surface/surfaceLookups.ascx" TagName="surfaceLookups" TagPrefix="uc" %>
<%@ Register Src="~/controls/surface/surfaceGrids.ascx" TagName="surfaceGrids" TagPrefix="uc" %>
<%-- The surface form and the template of the generated surface controls: surfaceHandler.BuildSurfaceAppTemplate
     copies it to ~/controls/surface/{app}.ascx and {app}_form.ascx and puts the app's tabs, fields and grid
     in place of the surface: comments below. --%>
<script src="/Scripts/surface.js"></script>
<%-- the notes the form lists are Bootstrap 3 panels: the first open (collapse in), each with its toggle --%>
<style>.surface .collapse.in { display: block; } .surface .glyphicon-resize-vertical::before { content: "\2195"; }</style>
<div class="surface">
<asp:UpdatePanel ID="upHeading" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="surface-heading">
        <h2 class="surface-title"><%: SurfaceApp == null ? "" : SurfaceApp.surface %></h2>
        <asp:LinkButton ID="btnNew" runat="server" CssClass="btn btn-primary" Text="New" OnClick="btnNew_Click" CausesValidation="false" />
        <asp:LinkButton ID="btnBulkUpdate" runat="server" CssClass="btn btn-default" Text="Bulk update" OnClick="btnBulkUpdate_Click" CausesValidation="false" Visible="false" />
    </div>
</ContentTemplate></asp:UpdatePanel>

<asp:UpdatePanel ID="upSurface" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>

    <div class="surface-grid"><%-- surface:grid --%></div>

    <%-- the form of the item: in a pop-up (opened by New, Edit, ...) when the app is modal --%>
    <div class="<%= SurfaceApp != null && SurfaceApp.isModal ? "modal fade" : "surface-form-inline" %>" id="modSurfaceForm<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <asp:Panel ID="pnlSurfaceForm" runat="server" CssClass="surface-form">
        <div class="surface-tools">
            <asp:Panel ID="pnlToggleLayout" runat="server" CssClass="checkbox-inline">
                <asp:CheckBox ID="chkToggleLayout" runat="server" Text="Edit layout" AutoPostBack="true" Visible="false" OnCheckedChanged="chkToggleLayout_CheckedChanged" />
            </asp:Panel>
            <asp:Button ID="btnNewField" runat="server" Text="New field" OnClick="btnNewField_Click" CausesValidation="false" Visible="false" />
            <asp:Label ID="lblPipe1" runat="server" Text="|" Visible="false" />
            <asp:Button ID="btnManagePicklists" runat="server" Text="Picklists" OnClick="btnManagePicklists_Click" CausesValidation="false" Visible="false" />
            <%-- the designer's buttons show and hide with lblPipe2 (EnableInlineButtons), Save positions with them --%>
            <asp:Label ID="lblPipe2" runat="server" Visible="false">| <asp:LinkButton ID="btnSavePositions" runat="server" Text="Save positions" OnClick="btnSavePositions_Click" CausesValidation="false" /></asp:Label>
            <asp:Button ID="btnLookCat" runat="server" Text="Picklist categories" OnClick="btnLookCat_Click" CausesValidation="false" Visible="false" />
            <asp:Button ID="btnGrid" runat="server" Text="Grid options" OnClick="btnGrid_Click" CausesValidation="false" Visible="false" />
        </div>
        <asp:Panel ID="pnlParentSurfaceOptions" runat="server" Visible="false" CssClass="surface-parent-options">
            <asp:LinkButton ID="lnkGridView" runat="server" Text="Grid" OnClick="lnkGridView_Click" CausesValidation="false" />
            <asp:LinkButton ID="lnkCompareView" runat="server" Text="Compare" OnClick="lnkCompareView_Click" CausesValidation="false" />
        </asp:Panel>
        <asp:Panel ID="pnlSurfaceCompare" runat="server" Visible="false" />

        <%-- the tabs: #fsurfaceTabs in the scripts the form registers, fsurfaceTabs{app} in setCurrentTab and the cookie of the tab to show --%>
        <div id="fsurfaceTabs"><ul class="nav nav-tabs surface-tabs" id="fsurfaceTabs<%= SurfaceApp == null ? "" : SurfaceApp.name %>"><%-- surface:tabs --%></ul></div>
        <div class="surface-fields tab-content"><%-- surface:fields --%></div>

        <asp:UpdatePanel ID="upButtons" runat="server" UpdateMode="Conditional"><ContentTemplate>
            <asp:Panel ID="pnlFormButtons" runat="server" CssClass="surface-buttons">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" OnClientClick="javascript:return ValidateSurfaceWizardTabs();" />
                <asp:Button ID="btnSaveAndNew" runat="server" Text="Save &amp; new" CssClass="btn btn-default" OnClick="btnSave_Click" OnClientClick="javascript:return ValidateSurfaceWizardTabs();" />
                <asp:Button ID="btnSaveBack" runat="server" Text="Save &amp; close" CssClass="btn btn-default" OnClick="btnSave_Click" OnClientClick="javascript:return ValidateSurfaceWizardTabs();" />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-link" OnClick="btnCancel_Click" CausesValidation="false" />
            </asp:Panel>
            <asp:Panel ID="pnlFormButtonsSingleItem" runat="server" Visible="false" CssClass="surface-buttons">
                <asp:Button ID="btnSaveSingle" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" OnClientClick="javascript:return ValidateSurfaceWizardTabs();" />
            </asp:Panel>
            <asp:Panel ID="pnlWizzardButtons" runat="server" Visible="false" CssClass="surface-buttons">
                <asp:Button ID="btnCancelWizzard" runat="server" Text="Cancel" CssClass="btn btn-link" OnClick="btnCancelWizzard_Click" CausesValidation="false" />
                <asp:Button ID="btnPrevious" runat="server" Text="Previous" CssClass="btn btn-default" OnClick="btnPrevious_Click" CausesValidation="false" Visible="false" />
                <asp:Button ID="btnNext" runat="server" Text="Next" CssClass="btn btn-primary" OnClick="btnNext_Click" />
                <asp:Button ID="btnFinish" runat="server" Text="Finish" CssClass="btn btn-primary" OnClick="btnFinish_Click" Visible="false" />
            </asp:Panel>
            <div class="surface-links">
                <asp:LinkButton ID="lnkSave" runat="server" Text="Save" OnClick="btnSave_Click" OnClientClick="javascript:return ValidateSurfaceWizardTabs();" />
                <asp:LinkButton ID="lnkRefresh" runat="server" Text="Refresh" OnClick="lnkRefresh_Click" CausesValidation="false" />
                <asp:LinkButton ID="lnkBack" runat="server" Text="Back" OnClick="btnCancel_Click" CausesValidation="false" />
                <asp:LinkButton ID="btnNotes" runat="server" Text="Notes" OnClick="btnNotes_Click" CausesValidation="false" />
                <asp:LinkButton ID="btnAttachments" runat="server" Text="Files" OnClick="btnAttachments_Click" CausesValidation="false" />
            </div>
        </ContentTemplate><Triggers>
            <%-- a save posts the whole page: the form, the grid and the result all change, and file fields upload --%>
            <asp:PostBackTrigger ControlID="btnSave" /><asp:PostBackTrigger ControlID="btnSaveAndNew" /><asp:PostBackTrigger ControlID="btnSaveBack" />
            <asp:PostBackTrigger ControlID="btnSaveSingle" /><asp:PostBackTrigger ControlID="btnNext" /><asp:PostBackTrigger ControlID="btnFinish" /><asp:PostBackTrigger ControlID="lnkSave" />
        </Triggers></asp:UpdatePanel>
    </asp:Panel>
    </div></div></div></div>
</ContentTemplate><Triggers><asp:AsyncPostBackTrigger ControlID="btnNew" EventName="Click" /><asp:AsyncPostBackTrigger ControlID="btnPrevious" EventName="Click" /><asp:AsyncPostBackTrigger ControlID="lnkRefresh" EventName="Click" /></Triggers></asp:UpdatePanel>
<%-- the app's own pop-ups (outside upSurface: a panel inside another is not updated alone) --%>
<%-- surface:modals --%>

<%-- Bulk update of the grid's items --%>
<div class="modal fade" id="modBulkUpdate" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upBulkUpdate" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4 class="modal-title">Bulk update</h4></div>
    <div class="modal-body">
        <asp:Panel ID="pnlBulkUpdate" runat="server" />
        <asp:Panel ID="pnlBulkUpdateResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblBulkUpdateResult" runat="server" /></asp:Panel>
    </div>
    <div class="modal-footer"><asp:Button ID="btnSaveBulkUpdate" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnSaveBulkUpdate_Click" CausesValidation="false" /></div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>

<%-- Notice when no item codes are left --%>
<div class="modal fade" id="modClean<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-header"><h4 class="modal-title"><asp:Label ID="lblModCleanTitle" runat="server" /></h4></div>
    <div class="modal-body"><asp:Literal ID="litModCleanBody" runat="server" /></div>
</div></div></div>

<%-- Users linked to an item (the userLink control links them; ddUserLink is filled only by BindUsersToLink, which nothing calls) --%>
<div class="modal fade" id="modUserLinks<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-body"><uc:userLink ID="userLink" runat="server" /><asp:DropDownList ID="ddUserLink" runat="server" CssClass="form-control" Visible="false" /></div>
</div></div></div>

<%-- Notes and files of an item --%>
<div class="modal fade" id="modNotes<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
    <asp:UpdatePanel ID="upNotes" runat="server" UpdateMode="Conditional"><ContentTemplate><div class="modal-body"><uc:surfacenotes ID="notes" runat="server" /></div></ContentTemplate>
        <Triggers><asp:AsyncPostBackTrigger ControlID="btnNotes" /></Triggers></asp:UpdatePanel>
</div></div></div>
<div class="modal fade" id="modFiles<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
    <asp:UpdatePanel ID="upFiles" runat="server"><ContentTemplate><div class="modal-body"><uc:files ID="files" runat="server" /></div></ContentTemplate></asp:UpdatePanel>
</div></div></div>
<div class="modal fade" id="modAddFile<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upAddFile" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4 class="modal-title">Add a file</h4></div>
    <div class="modal-body">
        <asp:HiddenField ID="hfFieldNameFile" runat="server" />
        <telerik:RadAsyncUpload ID="radUpload" runat="server" OnFileUploaded="radUpload_FileUploaded" />
    </div>
    <div class="modal-footer">
        <asp:Button ID="btnUploadFile" runat="server" Text="Upload" CssClass="btn btn-primary" CausesValidation="false" OnClientClick="KeepSurfaceModals(this, true);" />
        <asp:Button ID="btnCloseFileModal" runat="server" Text="Close" CssClass="btn btn-link" OnClick="btnCloseFileModal_Click" CausesValidation="false" OnClientClick="KeepSurfaceModals(this);" />
    </div>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnUploadFile" /><asp:PostBackTrigger ControlID="btnCloseFileModal" /></Triggers></asp:UpdatePanel>
</div></div></div>
<div class="modal fade" id="modAddNote<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upAddNote" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4 class="modal-title">Add a note</h4></div>
    <div class="modal-body">
        <asp:HiddenField ID="hfFieldNameNote" runat="server" />
        <div id="divNoteCustom" runat="server" visible="false">
            <asp:Label ID="lblNoteTypeCustom" runat="server" />
            <asp:DropDownList ID="ddNoteCustom" runat="server" CssClass="form-control" />
        </div>
        <telerik:RadEditor ID="radNewNote" runat="server" />
        <telerik:RadAsyncUpload ID="radUploadNotes" runat="server" OnFileUploaded="radUploadNotes_FileUploaded" />
    </div>
    <div class="modal-footer">
        <asp:Button ID="btnSaveNote" runat="server" Text="Save note" CssClass="btn btn-primary" OnClick="btnSaveNote_Click" CausesValidation="false" OnClientClick="KeepSurfaceModals(this);" />
        <asp:Button ID="btnCancelNote" runat="server" Text="Cancel" CssClass="btn btn-link" OnClick="btnCancelNote_Click" CausesValidation="false" OnClientClick="$(this).closest('.modal').modal('hide');" />
    </div>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnSaveNote" /></Triggers></asp:UpdatePanel>
</div></div></div>
<%-- The pictures of the item's picture fields (surfaceImageEdit_Click opens it): the file chosen goes with the form's Save --%>
<div class="modal fade" id="modImageUpload" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-header"><h4 class="modal-title">Picture</h4></div>
    <div class="modal-body"><%-- surface:images --%></div>
    <div class="modal-footer"><button type="button" class="btn btn-primary" data-dismiss="modal">Done</button></div>
</div></div></div>

<%-- A picture of the notes and files lists (their links name it: data-image, data-title, data-caption) --%>
<div class="modal fade" id="image-preview" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-header"><h4 class="modal-title"></h4></div>
    <div class="modal-body"><img class="img-fluid" alt="" /><p class="small"></p></div>
</div></div></div>

<%-- Shown when a user finishes a wizard under SHOU-1 (and is signed out) --%>
<div class="modal fade" id="modCompleteReg" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-body">Thank you: your details are complete.</div>
</div></div></div>

<%-- Mail sent by the form --%>
<uc:communication ID="communication" runat="server" />

<%-- The field designer, picklists and grid options of the app (staff) --%>
<asp:Panel ID="pnlSurfaceFieldModal" runat="server" Visible="false">
<div class="modal fade" id="modField<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog modal-lg"><div class="modal-content">
<asp:UpdatePanel ID="upSurfaceFields" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <div class="modal-header"><h4 class="modal-title">Field</h4></div>
    <div class="modal-body surface-field-form">
        <asp:Panel ID="pnlResultSurfaceField" runat="server" Visible="false" CssClass="alert alert-warning"><asp:Label ID="lblResultSurfaceField" runat="server" /></asp:Panel>
        <div class="form-group"><label>Type</label><asp:DropDownList ID="ddFieldTypes" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddFieldTypes_SelectedIndexChanged" /></div>
        <div class="form-group"><label>Display</label><input type="text" id="txtDisplay" runat="server" class="form-control" /></div>
        <div class="form-group" id="parentGroup" runat="server"><label>Parent</label><asp:DropDownList ID="ddParentFields" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddParentFields_SelectedIndexChanged" /></div>
        <div class="form-group"><label>Position</label><asp:DropDownList ID="ddSequence" runat="server" CssClass="form-control" /></div>
        <div class="form-group" id="lengthGroup" runat="server"><label>Length</label><input type="text" id="txtLength" runat="server" class="form-control" /></div>
        <div class="form-group" id="placeholderGroup" runat="server"><label>Placeholder</label><input type="text" id="txtPlaceholder" runat="server" class="form-control" /></div>
        <div class="form-group" id="lookupGroup" runat="server"><label>Picklist category</label><asp:Label ID="lblLookupCat" runat="server" /><asp:DropDownList ID="ddLookupCategory" runat="server" CssClass="form-control" /></div>
        <div class="form-group" id="moduleLookupGroup" runat="server"><label>Module list</label><asp:DropDownList ID="ddModuleLookup" runat="server" CssClass="form-control" /></div>
        <div class="form-group" id="surfaceApp" runat="server"><label>Surface app</label><asp:DropDownList ID="ddSurfaceApps" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddSurfaceApps_SelectedIndexChanged" /></div>
        <div class="form-group" id="surfaceAppFields" runat="server"><label>Surface app field</label><asp:DropDownList ID="ddSurfaceAppFields" runat="server" CssClass="form-control" /></div>
        <div class="form-group" id="content" runat="server"><label>Content</label><asp:DropDownList ID="ddContent" runat="server" CssClass="form-control" /></div>
        <div class="form-group" id="compositeGroup" runat="server"><label>Composite</label><asp:DropDownList ID="ddComposite" runat="server" CssClass="form-control" /></div>
        <div class="form-group" id="actionTypeGroup" runat="server"><label>Action type</label><asp:DropDownList ID="ddActionTypes" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddActionTypes_SelectedIndexChanged" /></div>
        <div class="form-group" id="actionGroup" runat="server"><label>Action</label><asp:DropDownList ID="ddActions" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddActions_SelectedIndexChanged" /></div>
        <div class="form-group" id="actionSourceGroup" runat="server"><label>Action source</label><asp:DropDownList ID="ddActionSource" runat="server" CssClass="form-control" /></div>
        <div class="form-group" id="controlText" runat="server"><label>Control text</label><input type="text" id="txtControlText" runat="server" class="form-control" /></div>
        <div class="form-group" id="isControlled" runat="server"><asp:CheckBox ID="chkIsControlled" runat="server" Text="Controlled" AutoPostBack="true" OnCheckedChanged="chkIsControlled_CheckedChanged" /></div>
        <div class="form-group" id="controlledValue" runat="server"><label>Controlled value</label><input type="text" id="txtControlledValue" runat="server" class="form-control" /></div>
        <div class="form-group" id="defaultDateCurrent" runat="server"><asp:CheckBox ID="chkDefaultCurrent" runat="server" Text="Default to today" /></div>
        <div class="form-group" id="isAutoPostback" runat="server"><asp:CheckBox ID="chkIsAutoPostback" runat="server" Text="Post back on change" /></div>
        <div class="form-group" id="validationGroup" runat="server"><asp:CheckBox ID="chkRequired" runat="server" Text="Required" /> <asp:CheckBox ID="chkUnique" runat="server" Text="Unique" /></div>
        <div class="form-group">
            <asp:CheckBox ID="chkActiveField" runat="server" Text="Active" />
            <asp:CheckBox ID="chkGridActive" runat="server" Text="In grid" />
            <asp:CheckBox ID="chkFilter" runat="server" Text="Filter" />
            <asp:CheckBox ID="chkHiddenField" runat="server" Text="Hidden" />
            <asp:CheckBox ID="chkHiddenWizzard" runat="server" Text="Hidden from wizard" />
            <asp:CheckBox ID="chkReadOnlyField" runat="server" Text="Read only" />
        </div>
    </div>
    <div class="modal-footer">
        <asp:Button ID="btnSaveSurfaceField" runat="server" Text="Save field" CssClass="btn btn-primary" OnClick="btnSaveSurfaceField_Click" CausesValidation="false" />
        <asp:Button ID="btnCloseField" runat="server" Text="Close" CssClass="btn btn-link" OnClick="btnCloseField_Click" CausesValidation="false" />
    </div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>
<div class="modal fade" id="modLoookups<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upLookups" runat="server"><ContentTemplate>
    <div class="modal-header"><h4 class="modal-title">Picklists</h4></div>
    <div class="modal-body"><uc:surfaceLookups ID="surfaceLookups1" runat="server" /></div>
    <div class="modal-footer"><asp:Button ID="btnClosePicklist" runat="server" Text="Close" CssClass="btn btn-link" OnClick="btnClosePicklist_Click" CausesValidation="false" OnClientClick="$(this).closest('.modal').modal('hide');" /></div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>
<div class="modal fade" id="modLookupCategories<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upLookupCategories" runat="server"><ContentTemplate>
    <div class="modal-header"><h4 class="modal-title">Picklist categories</h4></div>
    <div class="modal-body"><uc:surfaceLookups ID="surfaceLookupCategories" runat="server" Categories="true" /></div>
    <div class="modal-footer"><asp:Button ID="btnCloseCategory" runat="server" Text="Close" CssClass="btn btn-link" OnClick="btnCloseCategory_Click" CausesValidation="false" OnClientClick="$(this).closest('.modal').modal('hide');" /></div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>
<div class="modal fade" id="modGridOptions<%= SurfaceApp == null ? "" : SurfaceApp.name %>" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
<asp:UpdatePanel ID="upGridOptions" runat="server"><ContentTemplate>
    <div class="modal-header"><h4 class="modal-title">Grid options</h4></div>
    <div class="modal-body"><uc:surfaceGrids ID="surfaceGrids1" runat="server" /></div>
    <div class="modal-footer"><asp:Button ID="btnCloseGridOptions" runat="server" Text="Close" CssClass="btn btn-link" OnClick="btnCloseGridOptions_Click" CausesValidation="false" OnClientClick="$(this).closest('.modal').modal('hide');" /></div>
</ContentTemplate></asp:UpdatePanel>
</div></div></div>
</asp:Panel>
</div>
