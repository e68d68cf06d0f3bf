/* The client functions that the surface form's startup scripts and buttons call (jQuery and Bootstrap). */
function ExpandSurfaceGroupAccordian(ids) {
    $.each((ids || '').split(','), function (i, id) { if (id) $('#' + id).addClass('in show'); });
}
function forcePostBack(id) { __doPostBack(id, ''); }
function CloseAllModals() { $('.modal').modal('hide'); }
function setCurrentTab(index) { $('.surface-tabs li:eq(' + index + ') a').tab('show'); }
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
