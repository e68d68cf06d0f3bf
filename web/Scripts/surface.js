/* The client functions that the surface form's startup scripts and buttons call (jQuery and Bootstrap). */
function ExpandSurfaceGroupAccordian(ids) {
    $.each((ids || '').split(','), function (i, id) { if (id) $('#' + id).addClass('in show'); });
}
/* Deferred: on a full page the startup scripts run before the form's submit and AJAX scripts are ready. */
function forcePostBack(id) { setTimeout(function () { __doPostBack(id, ''); }, 0); }
function CloseAllModals() { $('.modal').modal('hide'); }
function setCurrentTab(index, tabsId) { $((tabsId ? '#' + tabsId : '.surface-tabs') + ' li:eq(' + index + ') a').tab('show'); }
/* After each load and partial update, a wizard's tabs (their panes) show the tab the server names once: the master page's
   hfTabIndex, else the cookie named by the list's id (SetLastTabUsed); with neither and none shown, the first tab not hidden. */
function showSurfaceTabs() {
    $('ul.surface-tabs').has('a[data-toggle="tab"]').each(function () {
        var hf = $('#hfTabIndex'), saved = document.cookie.match('(?:^|; )' + this.id + '=(\\d+)');
        var index = hf.val() || (saved ? saved[1] : '');
        hf.val('');
        document.cookie = this.id + '=; path=/; expires=Thu, 01 Jan 1970 00:00:00 GMT';
        if (index !== '') setCurrentTab(index, this.id);
        else if (!$(this).find('a.active').length)
            $(this).children('li').filter(function () { return this.style.display != 'none'; }).first().find('a').tab('show');
    });
}
if (window.Sys && Sys.Application) Sys.Application.add_load(showSurfaceTabs);
function ActivateNextTab() { $('.surface-tabs li.active, .surface-tabs li:has(a.active)').next('li').find('a').tab('show'); }
function setCurrentTabNoWizard(selector, tabsId) {
    var target = $(selector).first();
    if (target.length) $('html, body').scrollTop(target.offset().top);
}
/* Validates every validator of the form, whatever tab (validation group) it sits in. */
function ValidateSurfaceWizardTabs() {
    if (typeof Page_Validators === 'undefined' || typeof Page_ClientValidate !== 'function') return true;
    var groups = {}, valid = true;
    $.each(Page_Validators, function (i, v) { groups[v.validationGroup || ''] = true; });
    $.each(groups, function (group) { valid = Page_ClientValidate(group || undefined) && valid; });
    return valid;
}
function setChildFocus(cell) { $(cell).find('input, select, textarea').first().focus(); }
function SetDatePicker() { $('.input-group.date input').attr('placeholder', 'dd/mm/yyyy'); }
/* A button that posts files reloads the page: the pop-ups open at its click (but its own, unless it stays) open again. */
function KeepSurfaceModals(button, stay) {
    sessionStorage.setItem('surfaceModals', $('.modal.show').not(stay ? [] : $(button).closest('.modal')).map(function () { return this.id; }).get().join(','));
}
$(function () {
    $.each((sessionStorage.getItem('surfaceModals') || '').split(','), function (i, id) { if (id) $('#' + id).modal(); });
    sessionStorage.removeItem('surfaceModals');
});
$(document).on('show.bs.modal', '#image-preview', function (e) {
    var link = $(e.relatedTarget);
    $(this).find('img').attr('src', link.data('image')); $(this).find('.modal-title').text(link.data('title')); $(this).find('p').text(link.data('caption'));
});
/* A partial update that renders an open pop-up again (the form's, in upSurface) replaces its markup, which leaves it
   hidden behind its backdrop: it is shown again, unless the update's own scripts show or hide it or show another. */
(function () {
    if (!window.Sys || !Sys.WebForms) return;
    var reopen = {}, modal = $.fn.modal, prm = Sys.WebForms.PageRequestManager.getInstance();
    var shown = function () { return $('.modal').filter(function () { var m = $(this).data('bs.modal'); return m && m._isShown; }); };
    $.fn.modal = $.extend(function () { this.each(function () { delete reopen[this.id]; }); return modal.apply(this, arguments); }, modal);
    prm.add_pageLoading(function () { reopen = {}; shown().each(function () { reopen[this.id] = true; }); });
    prm.add_endRequest(function () {
        if (!shown().length)
            $.each(reopen, function (id) { $('.modal-backdrop').remove(); $('#' + id).modal('show'); });
        reopen = {};
        if (!shown().length) { $('.modal-backdrop').remove(); $('body').removeClass('modal-open'); }
    });
})();
