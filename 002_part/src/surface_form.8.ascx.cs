/*
 * Shows or hides dependent form sections when a checkbox, radio button list or drop-down list
 * changes, and blanks the inputs of any section it hides. Each of the three handlers resolves the
 * changed control to its oSurfaceField record by name and looks up the action record for a
 * "Visible" other-action. It then fetches every field of the current SurfaceApp whose toggle
 * action points at that source field. For each such target it compares the control's current label
 * with the target's actionValue, sets the visibility of the container named "divToggleView" plus
 * the target's field name, and on hide resets the target input according to its field type. The
 * handlers differ in how a match is decided and in which targets they touch, and each calls
 * upSurface.Update() once after its loop, only when the source field is found.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

public partial class controls_surface_surface_form : ISurfaceBase
{
    #region toggle views

    /// <summary>
    /// Handles a single CheckBox whose Text is one option of a source field. Only targets whose
    /// actionValue equals that Text are changed: checking shows them, and unchecking hides and
    /// clears them. Targets keyed to other labels keep their state, so several checkboxes of one
    /// field can each drive their own sections. Clearing runs even when no divToggleView container
    /// exists for the target.
    /// </summary>
    private void SetToggleViewActionVisibilityCheckboxList(CheckBox chkBox)
    {
        string fieldName = string.Empty;

        // The field name comes from the container rather than the checkbox. When the direct parent
        // has no ID, the grandparent's ID is used instead, so the grandparent must exist and carry
        // the field's name in that layout.
        if (chkBox.Parent.ID != null)
        {
            fieldName = chkBox.Parent.ID;
        }
        else
        {
            fieldName = chkBox.Parent.Parent.ID;
        }

        // Looks up the source field by name. When nothing matches, the method returns without
        // changing any control or calling Update, and when several match, only the first is used.
        ArrayList afs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", fieldName, "", "pal_");
        if (afs != null && afs.Count > 0)
        {
            oSurfaceField fa = (oSurfaceField)afs[0];
            // Every action record of type OtherActions with action Visible is visited, but acts
            // keeps only the last recId. If none exists, it stays empty and that empty value goes
            // into the target query below.
            string acts = "";
            foreach (oSurfaceAction act in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType,action", ((int)pNums.ActionType.OtherActions).ToString() + ",Visible", "", "pal_"))
            {
                acts = act.recId.ToString();
            }

            // Targets are fields of this surface whose actionType, action and actionSource point
            // at the Visible action and at the source field's recId. The value string lists the
            // four values comma-joined in the same order as the field names.
            foreach (oSurfaceField surfaceToggle in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,actionType,action,actionSource", this.SurfaceApp.recId + "," + ((int)pNums.ActionType.OtherActions).ToString() + "," + acts + "," + fa.recId, "", "pal_"))
            {
                // The label and actionValue are compared exactly and case-sensitively. Unlike the
                // picklist, no ';' list and no &nbsp; stripping applies here.
                if (chkBox.Text == surfaceToggle.actionValue)
                {
                    // The section wrapper follows the naming rule divToggleView plus target field
                    // name, e.g. a target named Allergies is shown or hidden through
                    // divToggleViewAllergies. A missing wrapper only skips the visibility change
                    // here.
                    Control ctrl = pnlSurfaceForm.FindControl("divToggleView" + surfaceToggle.surfaceFieldName);
                    if (ctrl != null)
                    {
                        ctrl.Visible = chkBox.Checked;
                    }
                    if (!chkBox.Checked)
                    {
                        // surfaceFieldTypeId is converted to the FieldType enum, and types with no
                        // case below keep their value. Each case casts the control found under the
                        // target's field name, so that control must exist as the cast type.
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), surfaceToggle.surfaceFieldTypeId))
                        {
                            // All five text-style types are reset through a TextBox cast, so one
                            // assignment empties any of them.
                            case pNums.FieldType.TextBox:
                            case pNums.FieldType.MaskedBox:
                            case pNums.FieldType.MultiLineBox:
                            case pNums.FieldType.NumericTextBox:
                            case pNums.FieldType.WebMulti:
                                {
                                    ((TextBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Text = "";
                                    break;
                                }
                            case pNums.FieldType.DropDownList:
                                {
                                    ((DropDownList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            case pNums.FieldType.CheckBox:
                                {
                                    ((CheckBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Checked = false;
                                    break;
                                }
                            case pNums.FieldType.RadioButtonList:
                                {
                                    ((RadioButtonList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            case pNums.FieldType.ListBox:
                                {
                                    ((ListBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            case pNums.FieldType.MultiTextBoxes:
                                {
                                    // Numbered boxes are cleared from suffix 1 upward until a
                                    // number has no TextBox or 50 boxes have been tried. E.g. with
                                    // Phone1 to Phone3 present, Phone4 is not found and the loop
                                    // stops after clearing three; a gap such as a missing Phone2
                                    // stops it after Phone1.
                                    bool foundTB = false;
                                    int mtbNum = 0;
                                    do
                                    {
                                        foundTB = false;
                                        mtbNum++;
                                        TextBox tb = (TextBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName + mtbNum);
                                        if (tb != null)
                                        {
                                            tb.Text = "";
                                            foundTB = true;
                                        }
                                    } while (foundTB == true && mtbNum < 50);
                                    break;
                                }
                            case pNums.FieldType.CheckBoxList:
                                {
                                    // With alternateView the field is a real CheckBoxList and
                                    // SelectedIndex -1 unchecks every item. Otherwise it is a
                                    // Panel holding separate CheckBoxes, handled below.
                                    if (surfaceToggle.alternateView == true)
                                    {
                                        CheckBoxList chkbl = (CheckBoxList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName);
                                        if (chkbl != null)
                                        {
                                            chkbl.SelectedIndex = -1;
                                        }
                                    }
                                    else
                                    {
                                        Panel parent = (Panel)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName);
                                        if (parent != null)
                                        {
                                            // Only direct children of the Panel whose exact type
                                            // is CheckBox are reset, so subclasses and nested
                                            // controls are not visited.
                                            foreach (Control ctl in ((Panel)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Controls)
                                            {
                                                if (ctl.GetType() == typeof(CheckBox))
                                                {
                                                    CheckBox cboxle = (CheckBox)ctl;
                                                    cboxle.Checked = false;
                                                    // Each box's companion TextBox, named with the box's
                                                    // ID plus Text in the same parent, is emptied and
                                                    // disabled so it stays blank while its box is
                                                    // unchecked.
                                                    TextBox textBox = (TextBox)ctl.Parent.FindControl(cboxle.ID + "Text");
                                                    if (textBox != null)
                                                    {
                                                        textBox.Text = "";
                                                        textBox.Enabled = false;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            // Update runs once after all targets, and only when the source field was found, so a
            // single refresh carries every visibility change from this call.
            upSurface.Update();
        }
    }

    /// <summary>
    /// Handles a RadioButtonList whose own ID is the source field name. Unlike the checkbox
    /// handler, every target is decided on each call. The target whose actionValue equals the
    /// selected label is shown, all others are hidden and cleared, and with no selection all are
    /// hidden.
    /// </summary>
    private void SetToggleViewActionVisibilityRadioButtonList(RadioButtonList rbl)
    {
        ArrayList afs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", rbl.ID, "", "pal_");
        if (afs != null && afs.Count > 0)
        {
            oSurfaceField fa = (oSurfaceField)afs[0];
            string acts = "";
            // Same action lookup as in the checkbox handler: the last matching record wins, and
            // none leaves acts empty.
            foreach (oSurfaceAction act in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType,action", ((int)pNums.ActionType.OtherActions).ToString() + ",Visible", "", "pal_"))
            {
                acts = act.recId.ToString();
            }

            foreach (oSurfaceField surfaceToggle in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,actionType,action,actionSource", this.SurfaceApp.recId + "," + ((int)pNums.ActionType.OtherActions).ToString() + "," + acts + "," + fa.recId, "", "pal_"))
            {
                // A target with no divToggleView container is skipped completely here, so its
                // input is neither hidden nor cleared.
                Control ctrl = pnlSurfaceForm.FindControl("divToggleView" + surfaceToggle.surfaceFieldName);
                if (ctrl != null)
                    if (rbl.SelectedItem != null && rbl.SelectedItem.Text.Replace("&nbsp;", "").Replace("&nbsp", "") == surfaceToggle.actionValue)
                    {
                        ctrl.Visible = true;
                    }
                    else
                    {
                        ctrl.Visible = false;
                        // Same reset by field type as in the checkbox handler, applied here to
                        // every target that does not match the selection.
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), surfaceToggle.surfaceFieldTypeId))
                        {
                            case pNums.FieldType.TextBox:
                            case pNums.FieldType.MaskedBox:
                            case pNums.FieldType.MultiLineBox:
                            case pNums.FieldType.NumericTextBox:
                            case pNums.FieldType.WebMulti:
                                {
                                    ((TextBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Text = "";
                                    break;
                                }
                            case pNums.FieldType.DropDownList:
                                {
                                    ((DropDownList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            case pNums.FieldType.CheckBox:
                                {
                                    ((CheckBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Checked = false;
                                    break;
                                }
                            case pNums.FieldType.RadioButtonList:
                                {
                                    ((RadioButtonList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            case pNums.FieldType.ListBox:
                                {
                                    ((ListBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            // Stops at the first missing number or after suffix 50, as in the
                            // checkbox handler.
                            case pNums.FieldType.MultiTextBoxes:
                                {
                                    bool foundTB = false;
                                    int mtbNum = 0;
                                    do
                                    {
                                        foundTB = false;
                                        mtbNum++;
                                        TextBox tb = (TextBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName + mtbNum);
                                        if (tb != null)
                                        {
                                            tb.Text = "";
                                            foundTB = true;
                                        }
                                    } while (foundTB == true && mtbNum < 50);
                                    break;
                                }
                            // alternateView again selects between a CheckBoxList and a Panel of
                            // separate boxes with companion ID plus Text inputs.
                            case pNums.FieldType.CheckBoxList:
                                {
                                    if (surfaceToggle.alternateView == true)
                                    {
                                        CheckBoxList chkbl = (CheckBoxList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName);
                                        if (chkbl != null)
                                        {
                                            chkbl.SelectedIndex = -1;
                                        }
                                    }
                                    else
                                    {
                                        Panel parent = (Panel)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName);
                                        if (parent != null)
                                        {
                                            foreach (Control ctl in ((Panel)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Controls)
                                            {
                                                if (ctl.GetType() == typeof(CheckBox))
                                                {
                                                    CheckBox cboxle = (CheckBox)ctl;
                                                    cboxle.Checked = false;
                                                    TextBox textBox = (TextBox)ctl.Parent.FindControl(cboxle.ID + "Text");
                                                    if (textBox != null)
                                                    {
                                                        textBox.Text = "";
                                                        textBox.Enabled = false;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    break;
                                }
                        }
                    }
            }
            // Called once per change, after every target has been shown or hidden.
            upSurface.Update();
        }
    }

    /// <summary>
    /// Handles a DropDownList whose ID is the source field name. A target's actionValue may list
    /// several labels separated by ';', and the target is shown when the selected label is any of
    /// them. Every other target is hidden and cleared, as with the radio list, and a target without
    /// a divToggleView container is left untouched.
    /// </summary>
    private void SetToggleViewActionVisibilityPicklist(DropDownList ddl)
    {
        ArrayList afs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", ddl.ID, "", "pal_");
        if (afs != null && afs.Count > 0)
        {
            oSurfaceField fa = (oSurfaceField)afs[0];
            string acts = "";
            foreach (oSurfaceAction act in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType,action", ((int)pNums.ActionType.OtherActions).ToString() + ",Visible", "", "pal_"))
            {
                acts = act.recId.ToString();
            }

            foreach (oSurfaceField surfaceToggle in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,actionType,action,actionSource", this.SurfaceApp.recId + "," + ((int)pNums.ActionType.OtherActions).ToString() + "," + acts + "," + fa.recId, "", "pal_"))
            {
                Control ctrl = pnlSurfaceForm.FindControl("divToggleView" + surfaceToggle.surfaceFieldName);
                if (ctrl != null)
                {
                    string shouldShow = "";
                    // Each label is wrapped in bars so a match needs the whole label. E.g.
                    // actionValue "Red;Blue" becomes "|Red||Blue|", and selected "Blue" is found
                    // as "|Blue|" while "Blu" is not, because "|Blu|" does not occur.
                    foreach (string s in surfaceToggle.actionValue.Split(new char[] { ';' }))
                    {
                        shouldShow = shouldShow + "|" + s + "|";
                    }
                    // The selected label gets the same &nbsp stripping as in the radio handler
                    // before the lookup. With no selected item the target is hidden and cleared.
                    if (ddl.SelectedItem != null && shouldShow.Contains("|" + ddl.SelectedItem.Text.Replace("&nbsp;", "").Replace("&nbsp", "") + "|"))
                    {
                        ctrl.Visible = true;
                    }
                    else
                    {
                        ctrl.Visible = false;
                        // Reset by field type, matching the other two handlers case for case.
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), surfaceToggle.surfaceFieldTypeId))
                        {
                            case pNums.FieldType.TextBox:
                            case pNums.FieldType.MaskedBox:
                            case pNums.FieldType.MultiLineBox:
                            case pNums.FieldType.NumericTextBox:
                            case pNums.FieldType.WebMulti:
                                {
                                    ((TextBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Text = "";
                                    break;
                                }
                            case pNums.FieldType.DropDownList:
                                {
                                    ((DropDownList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            case pNums.FieldType.CheckBox:
                                {
                                    ((CheckBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Checked = false;
                                    break;
                                }
                            case pNums.FieldType.RadioButtonList:
                                {
                                    ((RadioButtonList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            case pNums.FieldType.ListBox:
                                {
                                    ((ListBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).ClearSelection();
                                    break;
                                }
                            // Numbered boxes from suffix 1 are emptied until one is missing or 50
                            // have been tried.
                            case pNums.FieldType.MultiTextBoxes:
                                {
                                    bool foundTB = false;
                                    int mtbNum = 0;
                                    do
                                    {
                                        foundTB = false;
                                        mtbNum++;
                                        TextBox tb = (TextBox)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName + mtbNum);
                                        if (tb != null)
                                        {
                                            tb.Text = "";
                                            foundTB = true;
                                        }
                                    } while (foundTB == true && mtbNum < 50);
                                    break;
                                }
                            // alternateView picks the CheckBoxList path; otherwise the Panel's
                            // direct CheckBox children and their companion text inputs are reset.
                            case pNums.FieldType.CheckBoxList:
                                {
                                    if (surfaceToggle.alternateView == true)
                                    {
                                        CheckBoxList chkbl = (CheckBoxList)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName);
                                        if (chkbl != null)
                                        {
                                            chkbl.SelectedIndex = -1;
                                        }
                                    }
                                    else
                                    {
                                        Panel parent = (Panel)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName);
                                        if (parent != null)
                                        {
                                            foreach (Control ctl in ((Panel)pnlSurfaceForm.FindControl(surfaceToggle.surfaceFieldName)).Controls)
                                            {
                                                if (ctl.GetType() == typeof(CheckBox))
                                                {
                                                    CheckBox cboxle = (CheckBox)ctl;
                                                    cboxle.Checked = false;
                                                    TextBox textBox = (TextBox)ctl.Parent.FindControl(cboxle.ID + "Text");
                                                    if (textBox != null)
                                                    {
                                                        textBox.Text = "";
                                                        textBox.Enabled = false;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            // Refreshes once, after every target of this drop-down has been processed, and only
            // when its source field was found.
            upSurface.Update();
        }
    }

    #endregion
}
