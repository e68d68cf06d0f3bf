/*
 * Sets up the surface form on the server. It shows or hides patient-detail fields by the session's
 * patient type, fills the column comparison dropdowns, and drives the form's tabs: restoring the
 * saved tab, stepping forward and back, and showing tabs or arrow links by access level. The tab
 * methods share ActiveTabPanel, SurfaceApp, SurfaceAppItem, the Previous, Next, Finish and Cancel
 * buttons, and a per-app "fsurfaceTabs" cookie. Most of them count a tab as usable only when it is
 * not hidden from the wizard and the user's userType is at least its accessLevel. SetNextTab and
 * SetPreviousTab need ActiveTabPanel to already hold the client ID of the tab on screen, as
 * SetLastTabUsed leaves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using framework_library;
using framework_business;
using Telerik.Web.UI;
using System.Collections;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// Reads Session["PatientType"] as an integer. Type 1 shows the visitor-only controls:
    /// ID/passport, phones, email, children, employer, occupation, the spouse section and the
    /// copy-from-patient/spouse links. Type 2 shows the patient-only controls: age, birth and
    /// current height and weight, the placeholder, the mother and father sections and the
    /// copy-from-mother/father links. Each listed control is set visible for its own type and
    /// hidden for any other.
    /// </summary>
    private void SetCustomVisible()
    {
        // A non-numeric PatientType makes Convert.ToInt32 throw. The catch logs the error and
        // calls Response.Redirect with endResponse false, so the request is not ended at that
        // point.
        try
        {
            // When utils.verifySession reports no PatientType, nothing is changed and the controls
            // keep the visibility they already had.
            if (utils.verifySession("PatientType"))
            {
                // Example: a PatientType of 3 makes isVisitor and isPatient both false, so every
                // control listed below is hidden.
                bool isVisitor = Convert.ToInt32(Session["PatientType"].ToString()) == 1;
                bool isPatient = Convert.ToInt32(Session["PatientType"].ToString()) == 2;
                bool isMedcare = Convert.ToInt32(Session["PatientType"].ToString()) == 3;
                // Each lookup is null-checked, so a control that FindControl cannot find is
                // skipped rather than failing the whole method.
                Control c = FindControl("srtPatientInformation_PatientDetails_IDPassportNumber");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_TelephoneH");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_TelephoneW");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_EmailAddress");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_NumberofChildren");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_AgesofChildren");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_EmployerName");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_Occupation");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PatientDetails_Age");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_PatientDetails_BirthHeightcm");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_PatientDetails_BirthWeightkg");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_PatientDetails_CurrentHeightcm");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_PatientDetails_CurrentWeightkg");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_PatientDetails_Placeholder");
                if (c != null) c.Visible = isPatient;
                c = FindControl("divfPatientInformation_MotherDetails");
                if (c != null) c.Visible = isPatient;
                c = FindControl("divfPatientInformation_FatherDetails");
                if (c != null) c.Visible = isPatient;
                c = FindControl("divfPatientInformation_SpouseDetailsifapplicable");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PersonResponsibleforAccountPayment_CopyFromPatient");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PersonResponsibleforAccountPayment_CopyFromSpouse");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_PersonResponsibleforAccountPayment_CopyFromMother");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_PersonResponsibleforAccountPayment_CopyFromFather");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_EmergencyContact_CopyFromSpouse");
                if (c != null) c.Visible = isVisitor;
                c = FindControl("srtPatientInformation_EmergencyContact_CopyFromMother");
                if (c != null) c.Visible = isPatient;
                c = FindControl("srtPatientInformation_EmergencyContact_CopyFromFather");
                if (c != null) c.Visible = isPatient;
                //refresh sections
                if (FindControl("upPatientInformation_PatientDetails") != null) ((UpdatePanel)FindControl("upPatientInformation_PatientDetails")).Update();
                // As on the line above, Update() is forced on each section's UpdatePanel so a
                // partial postback re-renders the changed visibility; a panel that is not found is
                // skipped.
                if (FindControl("upPatientInformation_SpouseDetailsifapplicable") != null) ((UpdatePanel)FindControl("upPatientInformation_SpouseDetailsifapplicable")).Update();
                if (FindControl("upPatientInformation_FatherDetails") != null) ((UpdatePanel)FindControl("upPatientInformation_FatherDetails")).Update();
                if (FindControl("upPatientInformation_MotherDetails") != null) ((UpdatePanel)FindControl("upPatientInformation_MotherDetails")).Update();
                if (FindControl("upPatientInformation_PersonResponsibleforAccountPayment") != null) ((UpdatePanel)FindControl("upPatientInformation_PersonResponsibleforAccountPayment")).Update();
                if (FindControl("upPatientInformation_EmergencyContact") != null) ((UpdatePanel)FindControl("upPatientInformation_EmergencyContact")).Update();
            }
            
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }

   
    /// <summary>
    /// Fills one comparison dropdown per column, from 1 to surface.columnCount, with the items of a
    /// surface. The text comes from the first field in sequence order that is both a filter and
    /// comparable; if the surface has no such field, nothing is bound. A non-empty parentSurface
    /// selects dropdowns whose IDs carry an extra "__" + parentSurface suffix and switches the data
    /// to child rows of SurfaceAppItem.
    /// </summary>
    protected void BindCompareDropdowns(oSurface surface, string parentSurface = "")
    {
        try
        {
            oSurfaceField f = null;
            // The criteria names and values are matched by position, so
            // "surfaceId,isFilter,isComparable" with recId + ",1,1" asks for this surface with
            // both flags set, ordered by sequence; the loop keeps only the first row returned.
            foreach (oSurfaceField ff in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isFilter,isComparable", surface.recId + ",1,1", "sequence", "pal_", false))
            {
                f = ff;
                break;
            }
            if (f != null)
            {
                // Dropdown IDs follow "ddlCompare_{i}__{recId}". For example, column 2 of surface
                // 15 is "ddlCompare_2__15", or "ddlCompare_2__15__" followed by the parent name
                // when parentSurface is set.
                for (int i = 1; i <= surface.columnCount; i++)
                {
                    DropDownList c = null;
                    //parent surface if present
                    if (parentSurface != "")
                    {
                        if (pnlSurfaceCompare.FindControl("ddlCompare_" + i.ToString() + "__" + surface.recId.ToString() + "__" + parentSurface) != null)
                            c = (DropDownList)pnlSurfaceCompare.FindControl("ddlCompare_" + i.ToString() + "__" + surface.recId.ToString() + "__" + parentSurface);
                    }
                    else
                    {
                        if (pnlSurfaceCompare.FindControl("ddlCompare_" + i.ToString() + "__" + surface.recId.ToString()) != null)
                            c = (DropDownList)pnlSurfaceCompare.FindControl("ddlCompare_" + i.ToString() + "__" + surface.recId.ToString());
                    }
                    // There are three data sources. A child surface page reads query rows for
                    // SurfaceApp under ParentSurfaceItemId. A surface nested under a parent reads
                    // rows for this surface under the current SurfaceAppItem. Otherwise the stored
                    // field data rows of the chosen field are used. The first two key options by
                    // itemID and label them with the column named after the field.
                    if (IsChildSurface)
                    {
                        DataTable dt = new DataTable();
                        dt = xData.GetChildSurfaceQueryData(SurfaceApp.recId, ParentSurfaceItemId, 0, false);
                        c.DataSource = dt;
                        c.DataValueField = "itemID";
                        c.DataTextField = f.surfaceFieldName;
                        if (f.surfaceFieldTypeId == (int)pNums.FieldType.DateField)
                        {
                            // For date fields, a computed DateTime column that copies the field's
                            // column is added, so the dd/MM/yyyy format string is applied to a
                            // DateTime value.
                            dt.Columns.Add("dateField", typeof(DateTime), f.surfaceFieldName);
                            c.DataTextField = "dateField";
                            c.DataTextFormatString = "{0:dd/MM/yyyy}";
                        }
                    }
                    else if (parentSurface != "")
                    {
                        if (SurfaceAppItem != null)
                        {
                            DataTable dt = new DataTable();
                            dt = xData.GetChildSurfaceQueryData(surface.recId, SurfaceAppItem.recId, 0, false);
                            c.DataSource = dt;
                            c.DataValueField = "itemID";
                            c.DataTextField = f.surfaceFieldName;
                            if (f.surfaceFieldTypeId == (int)pNums.FieldType.DateField)
                            {
                                dt.Columns.Add("dateField", typeof(DateTime), f.surfaceFieldName);
                                c.DataTextField = "dateField";
                                c.DataTextFormatString = "{0:dd/MM/yyyy}";
                            }
                        }
                    }
                    else
                    {
                        // Field data rows are keyed by surfaceItemId, so each option's value is
                        // the item the row belongs to. The text column depends on the field type,
                        // and only the text and date types set it in this switch.
                        ArrayList al = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID", surface.recId.ToString() + "," + f.recId.ToString(), "", "pal_", false);
                        c.DataSource = al;
                        c.DataValueField = "surfaceItemId";
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), f.surfaceFieldTypeId))
                        {
                            case pNums.FieldType.TextField:
                                c.DataTextField = "surfaceFieldValueChar";
                                break;
                            case pNums.FieldType.DateField:
                                c.DataTextField = "surfaceFieldValueDate";
                                c.DataTextFormatString = "{0:dd/MM/yyyy}";
                                break;
                        }
                    }
                    // After binding, column i preselects the item at index i-1, capped at index 3
                    // and lowered to fit a shorter list. Example: with 5 items, columns 1 to 5
                    // select indexes 0, 1, 2, 3 and 3; column 4 with only 2 items selects index 1.
                    // Column 1 keeps the default selection.
                    c.DataBind();
                    //select if more then i
                    if (i > 3 && c.Items.Count > 3)
                    {
                        c.SelectedIndex = 3;
                        // The change handler is called directly because setting SelectedIndex in
                        // code raises no SelectedIndexChanged event. Every column goes through the
                        // handler, including one left on the default selection.
                        ddlCompare_SelectedIndexChanged(c, EventArgs.Empty);
                    }
                    else if (i > 2 && c.Items.Count > 2)
                    {
                        c.SelectedIndex = 2;
                        ddlCompare_SelectedIndexChanged(c, EventArgs.Empty);
                    }
                    else if (i > 1 && c.Items.Count > 1)
                    {
                        c.SelectedIndex = 1;
                        ddlCompare_SelectedIndexChanged(c, EventArgs.Empty);
                    }
                    else ddlCompare_SelectedIndexChanged(c, EventArgs.Empty);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Restores the wizard to the tab whose recId is stored in SurfaceAppItem.lastTabCompleted, or
    /// to the first usable tab when none is stored. That tab's li is shown and kept as
    /// ActiveTabPanel, its zero-based position goes into the cookie, its label gets a "(Step i of
    /// n)" suffix, and Next or Finish is tied to its validation group. Usable tabs passed over
    /// before it are hidden and given the "tb-item" class.
    /// </summary>
    private void SetLastTabUsed(ArrayList fieldTabs)
    {
        int lastTab = 0;
        try
        {
            // The counters work as follows. i is the 1-based position among usable tabs and j the
            // 1-based position in the full list. totalTabs is the number of usable tabs, and
            // maxTabs is the full-list position of the last usable one, which decides when Finish
            // replaces Next.
            int i = 0;
            int maxTabs = 0;
            int totalTabs = 0;
            foreach (oSurfaceField s in fieldTabs)
            {
                if (!s.isHiddenFromWizzard && User.userType >= s.accessLevel) totalTabs++;
            }
            // Example: fields [A hidden from wizard, B, C, D] with B, C and D usable give
            // totalTabs 3 and maxTabs 4, so Finish appears only when j reaches 4, which is tab D.
            for (int k = 0; k < fieldTabs.Count; k++)
            {
                oSurfaceField surfField = (oSurfaceField)fieldTabs[k];
                if (!surfField.isHiddenFromWizzard && User.userType >= surfField.accessLevel) maxTabs = k + 1;
            }
            if (SurfaceAppItem != null)
            {
                // SetNextTab writes lastTabCompleted with the recId of the tab it moves to, so a
                // reload resumes on that tab.
                lastTab = SurfaceAppItem.lastTabCompleted;
            }
            int j = 0;
            foreach (oSurfaceField s in fieldTabs)
            {
                j++;
                //save last tab used
                if (Response.Cookies["fsurfaceTabs" + SurfaceApp.name] == null) Response.Cookies.Add(new HttpCookie("fsurfaceTabs" + SurfaceApp.name));
                HttpCookie cookieTab = Response.Cookies["fsurfaceTabs" + SurfaceApp.name];
                if (!s.isHiddenFromWizzard && User.userType >= s.accessLevel)
                {
                    i++;
                    // Example with lastTab set to C's recId in the list above: A is hidden, and B
                    // (i 1) is hidden as a tb-item. C (i 2, j 3) is shown, the cookie gets "2",
                    // and its label becomes "... (Step 2 of 3)". Next is shown with group "fC"
                    // taken from li ID "li_fC", and the loop stops, leaving D untouched.
                    if (lastTab > 0)
                    {
                        //last tab selected
                        HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + s.surfaceFieldName);
                        // A tab with no element on the form is passed over, as below.
                        if (li == null) continue;
                        // Only the first field of the whole list takes this path: when it is
                        // usable but is not the saved tab, it is hidden by style alone, with its
                        // class left as it was. If no usable tab has the saved recId, every usable
                        // tab ends up hidden and the buttons keep their previous state.
                        if (j == 1 && s.recId != lastTab)
                        {
                            li.Attributes.Add("style", "display: none");
                        }
                        else
                        {
                            if (s.recId == lastTab)
                            {
                                btnPrevious.Visible = true;
                                btnCancelWizzard.Visible = false;
                                li.Attributes.Remove("style");
                                ActiveTabPanel = li.ClientID;
                            
                            // The cookie holds j-1, the zero-based index in the full list
                            // including non-usable fields, which is the same index passed to
                            // setCurrentTab by the other tab methods.
                            cookieTab.Value = (j - 1).ToString();
                            if (pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName) != null)
                            {
                                Label l = (Label)pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName);
                                // The "(Step " check stops the suffix from being added a second
                                // time to a label that already has it.
                                if (!l.Text.Contains("(Step ")) l.Text = l.Text + " (Step " + i + " of " + totalTabs + ")";
                            }
                            if (j == maxTabs)
                            {
                                btnFinish.Visible = true;
                                // The validation group is the li ID without "li_"; for example,
                                // "li_fDetails" gives "fDetails", so the button validates the
                                // group named after the tab on screen.
                                btnFinish.ValidationGroup = li.ID.Replace("li_", "");
                                btnNext.Visible = false;
                            }
                            else
                            {
                                btnFinish.Visible = false;
                                btnNext.Visible = true;
                                btnNext.ValidationGroup = li.ID.Replace("li_", "");
                            }
                            break;
                            }
                            else
                            {
                                li.Attributes.Remove("style");
                                li.Attributes.Remove("class");
                                li.Attributes.Add("class", "tb-item");
                                li.Attributes.Add("style", "display: none");
                            }
                        }
                    }
                    else
                    {
                        // With no saved tab, only the usable tab with i equal to 1 is shown.
                        // Because i counts usable tabs even when their li is missing, no tab is
                        // shown if that first usable tab has no li.
                        HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + s.surfaceFieldName);
                        if (li != null)
                        {
                            if (i == 1)
                            {
                                li.Attributes.Remove("style");
                                ActiveTabPanel = li.ClientID;
                            
                                cookieTab.Value = (j - 1).ToString();
                                if (pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName) != null)
                                {
                                    Label l = (Label)pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName);
                                    if (!l.Text.Contains("(Step ")) l.Text = l.Text + " (Step " + i + " of " + totalTabs + ")";
                                }
                                if (j == maxTabs)
                                {
                                    btnFinish.Visible = true;
                                    btnFinish.ValidationGroup = li.ID.Replace("li_", "");
                                    btnNext.Visible = false;
                                }
                                else
                                {
                                    btnFinish.Visible = false;
                                    btnNext.Visible = true;
                                    btnNext.ValidationGroup = li.ID.Replace("li_", "");
                                }
                            }
                            else
                            {
                                li.Attributes.Remove("style");
                                li.Attributes.Remove("class");
                                li.Attributes.Add("class", "tb-item");
                                li.Attributes.Add("style", "display: none");
                            }
                        }
                    }
                }
                else
                {
                    // Tabs hidden from the wizard, or above the user's access level, are hidden by
                    // style only and do not advance i.
                    HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + s.surfaceFieldName);
                    if (li != null)
                        li.Attributes.Add("style", "display: none");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Re-applies the selected tab after a postback without moving it. For wizard tabs, it shows
    /// either the first visible tab or the one whose client ID equals ActiveTabPanel, and calls the
    /// client setCurrentTab. For a non-wizard app, or a completed wizard item, it selects the tab
    /// through the jQuery tab('show') call. isView switches the ID prefix from "f" to "v" for the
    /// view layout.
    /// </summary>
    private void MaintainActiveTab(ArrayList fieldTabs, bool isView = false)
    {
        int j = 0;
        bool setSelectedTab = false;
        string tabPrefix = isView ? "v" : "f";
        oUser user = new oUser();
        // Without a session user, a new oUser is used, and its userType is what gets compared with
        // each tab's accessLevel.
        if (utils.verifySession("user")) user = (oUser)Session["user"];
        foreach (oSurfaceField s in fieldTabs)
        {
            j++;
            HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_" + tabPrefix + s.surfaceFieldName);
            if (li != null && user.userType >= s.accessLevel)
            {
                // Tabs shown in the wizard take this branch even when the item's wizard is
                // completed. The next branch covers non-wizard apps and, for completed wizard
                // items, the tabs hidden from the wizard.
                if (SurfaceApp.isWizzard && !s.isHiddenFromWizzard)
                {
                    if (!s.isHiddenFromForm || (isView && !s.isHiddenFromView))
                    {
                        //last tab selected
                        if (ActiveTabPanel == null || ActiveTabPanel == string.Empty)
                        {
                            if (!setSelectedTab)
                            {
                                setSelectedTab = true;
                                li.Attributes.Remove("style");
                                string scriptJs2 = "setCurrentTab(" + (j - 1).ToString() + ",'fsurfaceTabs" + SurfaceApp.name + "');";
                                // Scripts are registered only on a postback, so a first load gets
                                // only the style and button changes made here.
                                if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "clickDefaultTrigger", scriptJs2, true);
                                btnPrevious.Visible = false;
                                btnCancelWizzard.Visible = true;
                            }
                        }
                        else
                        {
                            if (li.ClientID == ActiveTabPanel)
                            {
                                li.Attributes.Remove("style");
                                li.Attributes.Remove("class");
                                li.Attributes.Add("class", "tb-item");
                                string scriptJs = "setCurrentTab(" + (j - 1).ToString() + ");";
                                if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setCurrentTab1", scriptJs, true);
                            }
                        }
                    }
                }
                else if (!SurfaceApp.isWizzard || (SurfaceAppItem != null && SurfaceAppItem.isWizardCompleted))
                {
                    if (ActiveTabPanel == null || ActiveTabPanel == string.Empty)
                    {
                        if (!s.isHiddenFromForm || (isView && !s.isHiddenFromView))
                        {
                            if (!setSelectedTab)
                            {
                                setSelectedTab = true;
                                li.Attributes.Remove("style");
                                // Example: j 3 in form mode yields "$('#fsurfaceTabs li:eq(2)
                                // a').tab('show');". This selects the anchor in the third li of
                                // the element with id fsurfaceTabs, or vsurfaceTabs in view mode.
                                string scriptJs2 = "$('#" + tabPrefix + "surfaceTabs li:eq(" + (j - 1).ToString() + ") a').tab('show');";
                                if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "clickDefaultTrigger", scriptJs2, true);
                            }
                        }
                    }
                    else
                    {
                        if (li.ClientID == ActiveTabPanel)
                        {
                            string scriptJs = "$('#" + tabPrefix + "surfaceTabs li:eq(" + (j - 1).ToString() + ") a').tab('show');";
                            if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "clickActiveTab", scriptJs, true);
                        }
                    }
                }
                else
                {
                    // Here the app is a wizard, and a tab hidden from the wizard stays hidden
                    // until SurfaceAppItem exists and has isWizardCompleted set.
                    li.Attributes.Remove("style");
                    li.Attributes.Remove("class");
                    li.Attributes.Add("class", "tb-item");
                    li.Attributes.Add("style", "display: none");
                }
            }
            else if (li != null)
            {
                li.Attributes.Remove("style");
                li.Attributes.Remove("class");
                li.Attributes.Add("class", "tb-item");
                li.Attributes.Add("style", "display: none");
            }
        }
    }

    /// <summary>
    /// Moves the wizard forward one tab. It hides the tab whose client ID is ActiveTabPanel, shows
    /// the next usable tab that has an li, makes it the new ActiveTabPanel, sets Previous, Next or
    /// Finish and the step label, and saves that tab's recId as SurfaceAppItem.lastTabCompleted
    /// through xData.UpdateTyped.
    /// </summary>
    private void SetNextTab(ArrayList fieldTabs)
    {
        try
        {
            int maxTabs = 0;
            int j = 0;
            bool showNext = false;
            // maxTabs is the 1-based full-list position of the last usable tab; comparing it with
            // j below tells whether the new tab is the final step.
            for (int i = 0; i < fieldTabs.Count; i++)
            {
                oSurfaceField surfField = (oSurfaceField)fieldTabs[i];
                if (!surfField.isHiddenFromWizzard && User.userType >= surfField.accessLevel) maxTabs = i + 1;
            }
            int k = 0;
            int totalTabs = 0;
            foreach (oSurfaceField s in fieldTabs)
            {
                if (!s.isHiddenFromWizzard && User.userType >= s.accessLevel) totalTabs++;
            }
            foreach (oSurfaceField s in fieldTabs)
            {
                j++;
                HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + s.surfaceFieldName);
                // k counts usable tabs that have an li and gives the step number; j counts every
                // field and gives the client tab index j-1.
                if (!s.isHiddenFromWizzard && User.userType >= s.accessLevel && li != null)
                {
                    k++;
                    // Example with usable tabs B, C and D at positions 2 to 4 and C active: C is
                    // hidden and sets showNext. Then D (j 4, k 3) is shown, Finish replaces Next
                    // because j equals maxTabs, and D's label reads "(Step 3 of 3)".
                    if (showNext)
                    {
                        btnPrevious.Visible = true;
                        btnCancelWizzard.Visible = false;
                        li.Attributes.Remove("style");
                        ActiveTabPanel = li.ClientID;
                        string scriptJs = "setCurrentTab(" + (j - 1).ToString() + ");";
                        if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "clickNextTabTrigger", scriptJs, true);
                        if (j == maxTabs)
                        {
                            btnFinish.Visible = true;
                            // SurfaceAppItem must be non-null here, since its recId is read and
                            // the item is saved below. When the app has isDisableRequired and the
                            // item already has a recId, the button is tied to the group "none"
                            // instead of the tab's group.
                            if (SurfaceApp.isDisableRequired && SurfaceAppItem.recId > 0)
                                btnFinish.ValidationGroup = "none";
                            else
                                btnFinish.ValidationGroup = li.ID.Replace("li_", "");
                            btnNext.Visible = false;
                        }
                        else
                        {
                            btnFinish.Visible = false;
                            btnNext.Visible = true;
                            if (SurfaceApp.isDisableRequired && SurfaceAppItem.recId > 0)
                                btnNext.ValidationGroup = "none";
                            else
                                btnNext.ValidationGroup = li.ID.Replace("li_", "");
                        }
                        if (pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName) != null)
                        {
                            Label l = (Label)pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName);
                            if (!l.Text.Contains("(Step ")) l.Text = l.Text + " (Step " + k + " of " + totalTabs + ")";
                        }
                        // The saved value is the tab just shown, not the one left, and the update
                        // is keyed on the item's recId.
                        SurfaceAppItem.lastTabCompleted = s.recId;
                        xData.UpdateTyped("recId", SurfaceAppItem.recId.ToString(), typeof(oSurfaceItem), SurfaceAppItem, "pal_", false);
                        break;
                    }
                    else
                    {
                        // Only the active tab is hidden in this branch. If it is the last usable
                        // tab, the loop ends with no tab shown, no buttons changed and nothing
                        // saved.
                        if (ActiveTabPanel == li.ClientID)
                        {
                            li.Attributes.Add("style", "display: none");
                            showNext = true;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Moves the wizard back one usable tab. It walks the list from the end, hides the active tab,
    /// shows the usable tab before it, makes that tab the ActiveTabPanel, and updates the buttons
    /// and step label. Unlike SetNextTab it saves nothing, and Next is always tied to the shown
    /// tab's group, whatever isDisableRequired says.
    /// </summary>
    private void SetPreviousTab(ArrayList fieldTabs)
    {
        try
        {
            // The downward loop leaves minTabs at the zero-based index of the first usable tab, or
            // at fieldTabs.Count when none is usable. Reaching that index swaps Previous for
            // Cancel.
            int minTabs = fieldTabs.Count;
            for (int i = fieldTabs.Count - 1; i >= 0; i--)
            {
                oSurfaceField surfField = (oSurfaceField)fieldTabs[i];
                if (!surfField.isHiddenFromWizzard && User.userType >= surfField.accessLevel) minTabs = i;
            }
            int j = 0;
            int totalTabs = 0;
            foreach (oSurfaceField s in fieldTabs)
            {
                if (!s.isHiddenFromWizzard && User.userType >= s.accessLevel) totalTabs++;
            }
            // j starts one past totalTabs and drops for each usable tab with an li, giving its
            // step number counted from the front. conta drops for every field and so becomes each
            // element's zero-based index in the original order.
            j = totalTabs + 1;
            int conta = fieldTabs.Count;
            bool showPrev = false;
            // ArrayList.Reverse works in place, so the caller's list is left in reverse order
            // after this call.
            fieldTabs.Reverse();
            foreach (oSurfaceField s in fieldTabs)
            {
                conta--;
                if (!s.isHiddenFromWizzard && User.userType >= s.accessLevel)
                {
                    HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + s.surfaceFieldName);
                    if (li != null)
                    {
                        j--;
                        // Example with four usable tabs A to D and C active: the reversed order is
                        // D, C, B, A. D has conta 3 and j 4. C (conta 2) is hidden and sets
                        // showPrev. B then gets conta 1 and j 2, is shown via setCurrentTab(1),
                        // keeps Previous because 1 is not minTabs 0, and its label reads "(Step 2
                        // of 4)".
                        if (showPrev)
                        {
                            li.Attributes.Remove("style");
                            string scriptJs = "setCurrentTab(" + conta + ")";
                            if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "clickPreviousTabTrigger", scriptJs, true);
                            btnFinish.Visible = false;
                            btnNext.Visible = true;
                            ActiveTabPanel = li.ClientID;
                            if (conta == minTabs)
                            {
                                btnCancelWizzard.Visible = true;
                                btnPrevious.Visible = false;
                            }
                            else
                            {
                                btnCancelWizzard.Visible = false;
                                btnPrevious.Visible = true;
                            }
                            btnNext.ValidationGroup = li.ID.Replace("li_", "");
                            if (pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName) != null)
                            {
                                Label l = (Label)pnlSurfaceForm.FindControl("lbl_f" + s.surfaceFieldName);
                                // The loop ends after the first tab shown, whether or not its
                                // label already had a step suffix.
                                if (!l.Text.Contains("(Step "))
                                    l.Text = l.Text + " (Step " + j + " of " + totalTabs + ")";
                                else
                                    break;
                            }
                            break;
                        }
                        else
                        {
                            if (ActiveTabPanel == li.ClientID)
                            {
                                li.Attributes.Add("style", "display: none");
                                showPrev = true;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows or hides every tab's li by form or view visibility and the user's access level. For
    /// setups whose code is "SHOU-1" or "GLOB-1", it also handles tabs hidden from the wizard,
    /// showing them to users with userType 2 or more and hiding them from others. Hidden tabs get
    /// "display: none", and shown tabs have their style attribute removed.
    /// </summary>
    private void SetTabsVisible(ArrayList fieldTabs, bool isView = false)
    {
        try
        {
            oUser user = new oUser();
            if (utils.verifySession("user")) user = (oUser)Session["user"];
            // handler.ReturnSetup supplies the setup whose code chooses between the two rule sets
            // below.
            oSetup s = handler.ReturnSetup(false);
            string tabPrefix = isView ? "v" : "f";
            int x = 0;
            int totalTabs = 0;
            foreach (oSurfaceField outA in fieldTabs)
            {
                if (!outA.isHiddenFromWizzard) totalTabs++;
            }
            foreach (oSurfaceField outB in fieldTabs)
            {
                HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_" + tabPrefix + outB.surfaceFieldName);
                if (li != null)
                {
                    if (s.code == "SHOU-1" || s.code == "GLOB-1")
                    {
                        if (outB.isHiddenFromWizzard)
                        {
                            if (user.userType >= 2) li.Attributes.Remove("style");
                            else
                                if (!li.Attributes.ToString().Contains("style")) li.Attributes.Add("style", "display: none");
                        }
                        else
                        {
                            //form visibility
                            if (!outB.isHiddenFromForm || (isView && !outB.isHiddenFromView))
                            {
                                // Reaching this point means the tab is visible for the mode: in
                                // view mode, a tab hidden from the form still qualifies when it is
                                // not hidden from the view. Access is then the user's userType
                                // measured against accessLevel.
                                if (user.userType >= outB.accessLevel)
                                {
                                    li.Attributes.Remove("style");
                                    x++;
                                }
                                else
                                {
                                    if (!li.Attributes.ToString().Contains("style")) li.Attributes.Add("style", "display: none");
                                }
                            }
                            else
                            {
                                if (!li.Attributes.ToString().Contains("style")) li.Attributes.Add("style", "display: none");
                            }
                        }
                    }
                    else
                    {
                        // Outside those two setup codes, isHiddenFromWizzard plays no part, and
                        // only form or view visibility and access level decide.
                        if (!outB.isHiddenFromForm || (isView && !outB.isHiddenFromView))
                        {
                            if (user.userType >= outB.accessLevel)
                            {
                                li.Attributes.Remove("style");
                            }
                            else
                            {
                                if (!li.Attributes.ToString().Contains("style")) li.Attributes.Add("style", "display: none");
                            }
                        }
                        else
                        {
                            if (!li.Attributes.ToString().Contains("style")) li.Attributes.Add("style", "display: none");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lays out the non-wizard form, where tabs are paged with arrow links. Each tab needs its li,
    /// a hidden element with ID prefix + name + "Hidden" + recId, and anchors "btn" + name + "Left"
    /// and "Right". Tabs the user cannot access get Visible false and are not rendered. Accessible
    /// ones get their order number written into the hidden element and show only the arrows that
    /// lead to another tab.
    /// </summary>
    private void SetTabsVisibleNoWizard(ArrayList fieldTabs, bool isPageLoad)
    {
        try
        {
            string tabPrefix = "f";
            string scrollTop = "";
            oUser user = new oUser();
            if (utils.verifySession("user")) user = (oUser)Session["user"];
            // maxTabsAccess starts at -1, so it ends as the zero-based index of the last
            // accessible tab; for example, three accessible tabs give 2.
            int maxTabsAccess = -1;
            foreach (oSurfaceField s in fieldTabs)
            {
                if (user.userType >= s.accessLevel) maxTabsAccess++;
            }
            int u = -1;
            int j = -1;
            foreach (oSurfaceField s in fieldTabs)
            {
                j++;
                HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_" + tabPrefix + s.surfaceFieldName);
                HtmlGenericControl hf = (HtmlGenericControl)pnlSurfaceForm.FindControl(tabPrefix + s.surfaceFieldName + "Hidden" + s.recId);
                HtmlAnchor ba = (HtmlAnchor)pnlSurfaceForm.FindControl("btn" + s.surfaceFieldName + "Left");
                HtmlAnchor bb = (HtmlAnchor)pnlSurfaceForm.FindControl("btn" + s.surfaceFieldName + "Right");
                // A tab is handled only when all four controls exist; otherwise it keeps its
                // current state and does not advance u.
                if (li != null && hf != null && ba != null & bb != null)
                {
                    if (user.userType >= s.accessLevel)
                    {
                        li.Visible = true;
                    }
                    else
                    {
                        li.Visible = false;
                        continue;
                    }
                    // When isPageLoad is false, the first accessible tab's hidden element becomes
                    // the scroll target, written as a class selector such as ".fDetailsHidden12".
                    if (scrollTop == "" && !isPageLoad)
                    {
                        scrollTop = "." + tabPrefix + s.surfaceFieldName + "Hidden" + s.recId;
                    }
                    u++;
                    hf.InnerText = u.ToString();
                    // Example with three accessible tabs: u 0 shows only the right arrow, u 1
                    // shows both, and u 2 equals maxTabsAccess and shows only the left arrow. With
                    // a single accessible tab, u 0 matches the first case, so its right arrow
                    // stays visible.
                    if (u == 0)
                    {
                        ba.Visible = false;
                        bb.Visible = true;
                    }
                    else if (u == maxTabsAccess)
                    {
                        ba.Visible = true;
                        bb.Visible = false;
                    }
                    else
                    {
                        ba.Visible = true;
                        bb.Visible = true;
                    }
                }
            }
            // The client setCurrentTabNoWizard receives the selector and the per-app cookie name,
            // and the script is registered only on a postback.
            if (scrollTop != "")
            {
                string scriptJs2 = "setCurrentTabNoWizard('" + scrollTop + "','fsurfaceTabs" + SurfaceApp.name + "')";
                if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setCurrentNoWizardTab", scriptJs2, true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }
}
