/*
 * Saves and maintains data for the surface form control. PerformSave either updates the current
 * item or inserts a new one, builds its field data through SaveSurfaceForm, and links entries
 * parked in Session while the item had no id. It then writes audit notes, runs any custom save
 * action and, for a finished save, refreshes the query table and saves the child grids through
 * SaveChildSurfaceData. PerformBulkUpdate applies the same write-and-log steps to one item from
 * the bulk panel. Smaller helpers compute lookups, ages and birthdays, restore the selected grid
 * tab and open a blank form. State is shared through base properties such as SurfaceApp and
 * SurfaceAppItem and through Session keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using System.Collections;
using framework_library;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// For each active child-surface field on the current surface, finds its grid panel, resolves
    /// the related surface by name and handles the grid's rows. Read-only grids only have each
    /// listed row re-written to the query table. Editable grids of edit type "other" are saved
    /// against the parent item through SaveSurfaceGrid. The grid is then rebound unless the form is
    /// closing.
    /// </summary>
    bool SaveChildSurfaceData(int parentSurfaceItemId, bool isClosing)
    {
        try
        {
            bool valid = true;
            if (this.SurfaceApp != null)
            {
                // The criteria values line up by position with the comma-joined column list, so
                // surface 7 gives "7,1,<ChildSurface code>" for surfaceId, isActive and
                // surfaceFieldTypeId.
                ArrayList childSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", this.SurfaceApp.recId + ",1," + pNums.FieldType.ChildSurface.GetHashCode(), "", "pal_", false);
                foreach (oSurfaceField surfaceField in childSurfaceFields)
                {
                    // Panels follow the pattern pnlSurfaceGrid_{surfaceId}_{fieldName}. A field
                    // whose grid was not rendered on this form finds no panel and is skipped.
                    Panel pnlGrid = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                    if (pnlGrid != null)
                    {
                        // Only the first surface whose name matches the field's relationalSurface
                        // is kept. The recId test below is what skips the field when no usable
                        // surface was found.
                        oSurface relationalSurface = new oSurface();
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", surfaceField.relationalSurface, "", "pal_", false))
                        {
                            relationalSurface = surface;
                            break;
                        }

                        if (relationalSurface.recId > 0)
                        {
                            // Only the first options row for the related surface is used. If none
                            // exists, the defaults of a new oSurfaceGridOptions decide isTabbed
                            // and the edit type.
                            oSurfaceGridOptions gridOptions = new oSurfaceGridOptions();
                            foreach (oSurfaceGridOptions suGridOptions in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", relationalSurface.recId.ToString(), "", "pal_", false))
                            {
                                gridOptions = suGridOptions;
                                break;
                            }
                            // Read-only grids are not written back. Each listed item is only
                            // pushed to the query table again so that the grid's query rows are
                            // refreshed after the parent save.
                            if (surfaceField.isReadOnly)
                            {
                                // The top-level (parentId 0) active Child fields of the related
                                // surface, in sequence order, are the tabs of a tabbed grid.
                                ArrayList relationalFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", relationalSurface.recId + ",1,0," + pNums.FieldType.Child.GetHashCode(), "sequence", "pal_", false);
                                // With more than one tab, each tab has its own repeater named
                                // rpt{surfaceName}Child{tabFieldId}{fieldName}, for example
                                // rptVisitChild42Notes. Otherwise a single repeater uses 0 in
                                // place of the id, for example rptVisitChild0Notes.
                                if (relationalFields.Count > 1 && gridOptions.isTabbed)
                                {
                                    foreach (oSurfaceField relationalSurfaceField in relationalFields)
                                    {
                                        int childSurfaceFieldid = relationalSurfaceField.recId;
                                        Repeater rptSurfaceGrid = (Repeater)pnlGrid.FindControl("rpt" + relationalSurface.name + "Child" + childSurfaceFieldid + surfaceField.surfaceFieldName);
                                        if (rptSurfaceGrid != null)
                                        {
                                            // Rows are only walked when the repeater has a first
                                            // item with child controls, so an empty grid is passed
                                            // over.
                                            if (rptSurfaceGrid.Controls.Count > 0 && rptSurfaceGrid.Controls[0].Controls.Count > 0)
                                            {
                                                foreach (RepeaterItem item in rptSurfaceGrid.Items)
                                                {
                                                    LinkButton lnkEdit = (LinkButton)item.FindControl("lnkEdit");
                                                    if (lnkEdit != null)
                                                    {
                                                        // The edit link's CommandArgument carries the row's
                                                        // surface item id. A non-numeric value makes
                                                        // int.Parse throw, which ends in the catch and the
                                                        // error redirect.
                                                        int surfaceItemId = int.Parse(lnkEdit.CommandArgument);
                                                        xData.SaveSurfaceItemToQueryTable(relationalSurface.recId, surfaceItemId, false);
                                                    }
                                                } 
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Single-grid case: 0 stands in the repeater name where a
                                    // tabbed grid would carry the tab field's id.
                                    int childSurfaceFieldid = 0;
                                    Repeater rptSurfaceGrid = (Repeater)pnlGrid.FindControl("rpt" + relationalSurface.name + "Child" + childSurfaceFieldid + surfaceField.surfaceFieldName);
                                    if (rptSurfaceGrid != null)
                                    {
                                        if (rptSurfaceGrid.Controls.Count > 0 && rptSurfaceGrid.Controls[0].Controls.Count > 0)
                                        {
                                            foreach (RepeaterItem item in rptSurfaceGrid.Items)
                                            {
                                                LinkButton lnkEdit = (LinkButton)item.FindControl("lnkEdit");
                                                if (lnkEdit != null)
                                                {
                                                    int surfaceItemId = int.Parse(lnkEdit.CommandArgument);
                                                    xData.SaveSurfaceItemToQueryTable(relationalSurface.recId, surfaceItemId, false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Editable grids are saved here only when their edit type is
                                // "other". Grids with any other edit type are not written by this
                                // method.
                                if (gridOptions.surfaceGridEditTypeId == pNums.surfaceGridEditType.other.GetHashCode())
                                {
                                    ArrayList relationalFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", relationalSurface.recId + ",1,0," + pNums.FieldType.Child.GetHashCode(), "sequence", "pal_", false);
                                    if (relationalFields.Count > 1 && gridOptions.isTabbed)
                                    {
                                        foreach (oSurfaceField relationalSurfaceField in relationalFields)
                                        {
                                            int childSurfaceFieldid = relationalSurfaceField.recId;
                                            Repeater rptSurfaceGrid = (Repeater)pnlGrid.FindControl("rpt" + relationalSurface.name + "Child" + childSurfaceFieldid + surfaceField.surfaceFieldName);
                                            if (rptSurfaceGrid != null)
                                            {
                                                // The parent item id is passed so saved rows belong
                                                // to the item that was just saved.
                                                if (rptSurfaceGrid.Controls.Count > 0 && rptSurfaceGrid.Controls[0].Controls.Count > 0)
                                                    SaveSurfaceGrid(rptSurfaceGrid, relationalSurface.recId, true, parentSurfaceItemId);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        int childSurfaceFieldid = 0;
                                        Repeater rptSurfaceGrid = (Repeater)pnlGrid.FindControl("rpt" + relationalSurface.name + "Child" + childSurfaceFieldid + surfaceField.surfaceFieldName);
                                        if (rptSurfaceGrid != null)
                                        {
                                            if (rptSurfaceGrid.Controls.Count > 0 && rptSurfaceGrid.Controls[0].Controls.Count > 0)
                                                SaveSurfaceGrid(rptSurfaceGrid, relationalSurface.recId, true, parentSurfaceItemId);
                                        }
                                    }
                                }
                            }

                            //render grid
                            if (!isClosing)
                                BindChildGrid(relationalSurface);
                            
                            
                        }
                    }
                }
            }
            // valid is never set to false, so the method returns true on every path. Failures
            // surface through the exception handler and redirect instead of through the result.
            return valid;
        }
        catch (Exception ex)
        {
            // The error is logged with the session user. Redirect is called with false so the
            // response is not ended here, and execution falls through to the return below.
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return true;
    }

    /// <summary>
    /// save base form data
    /// </summary>
    /// <param name="finish">true, is finish button</param>
    /// <param name="draft">true, save as draft</param>
    /// <param name="isClosing">true, form is closing</param>
    /// <returns>save validation</returns>
    bool PerformSave(bool finish, bool draft, bool isClosing)
    {
        // Stays false unless a database write of the item succeeds. Callers receive it as the
        // result.
        bool valid = false;
        // Set by SaveSurfaceForm. It tells a newly created child-form item to ask its parent
        // container to save.
        bool hasChildControls = false;

        oSurfaceItem item = new oSurfaceItem();
        oUser user = new oUser();
        // Filled by SaveSurfaceForm with the oSurfaceFieldData rows to write alongside the item.
        ArrayList modifiedFieldData = new ArrayList();
        
        try
        {
            //validate user session
            if (utils.verifySession("user"))
                user = (oUser)Session["user"];

            if (this.SurfaceApp != null)
            {
                oSurface surface = this.SurfaceApp;
                
                // Only an existing item with a positive id that is not a clone takes the update
                // path. New items and clones fall to the insert path, so saving a clone creates a
                // separate record.
                if (base.SurfaceAppItem != null && base.SurfaceAppItem.recId > 0 && !base.IsClone)
                {
                    item = base.SurfaceAppItem;
                    item.dateUpdated = DateTime.Now;
                    item.updatedBy = user.recId;
                    // A draft is stored inactive. Saving without the draft flag makes the item
                    // active.
                    item.isActive = !draft;
                    item.isDeleted = false;
                    // SaveSurfaceForm reads the form controls into the item and the field data.
                    // When it returns false, nothing is written and valid stays false.
                    if (SaveSurfaceForm(ref item, ref  modifiedFieldData, ref hasChildControls))
                    {
                        if (xData.UpdateTyped("recId", item.recId.ToString(), typeof(oSurfaceItem), item, "pal_", false))
                        {
                            // Field data is only written once the item row update has succeeded.
                            // The result of this collection update is not checked.
                            xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), modifiedFieldData, "pal_", false);
                            this.SurfaceAppItem = item;
                            this.SurfaceAppItemId = item.recId;
                            valid = true;
                            lblResult.Text = "your item was updated successfully.";

                            //log
                            if (finish)
                            {
                                // Creating an item sets Session["newItem"] to "saved". The first
                                // Finish after a create therefore only clears that flag instead of
                                // logging an edit, so one create does not yield both a Created and
                                // an Edited note.
                                if (!utils.verifySession("newItem") || Session["newItem"].ToString() != "saved")
                                {
                                    string firstFieldDetIdentifier = "";
                                    // The note records the name of the first active
                                    // DetailIdentifier field, or an empty string when the surface
                                    // has none.
                                    foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId",
                                        typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive",
                                        this.SurfaceApp.recId + "," + pNums.FieldType.DetailIdentifier.GetHashCode() + ",1", "", "pal_", false))
                                    {
                                        firstFieldDetIdentifier = f.surfaceFieldName;
                                        break;
                                    }

                                    oNote note = new oNote();
                                    note.moduleId = pNums.Module.Surface.GetHashCode();
                                    note.typeId = pNums.NoteType.SurfaceEdited.GetHashCode();
                                    note.entityId = this.SurfaceAppItemId;
                                    note.title = "Surface Item Details Edited";
                                    note.caption = "The surface item details were edited.";
                                    note.dateSaved = DateTime.Now;
                                    note.userIdSaved = user.recId;
                                    note.isActive = true;
                                    note.fieldName = firstFieldDetIdentifier;
                                    note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);
                                }
                                else
                                    utils.disposeSession("newItem");
                            }
                        }
                    }
                }
                else
                {
                    // Insert path: the item gets its surface, active state and creation stamps
                    // before the form values are read into it.
                    item.surfaceId = surface.recId;
                    item.isActive = !draft;
                    item.isDeleted = false;
                    item.dateCreated = DateTime.Now;
                    item.createdBy = user.recId;
                    if (SaveSurfaceForm(ref item, ref modifiedFieldData, ref hasChildControls))
                    {
                        // SaveTyped returns the new record id. A value of 0 or less skips every
                        // follow-up step below, but the session keys are still cleared afterwards.
                        item.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), item, "pal_", false);
                        if (item.recId > 0)
                        {
                            // The field data rows were built before the item had an id, so each is
                            // stamped with the new id before the collection is inserted.
                            foreach (oSurfaceFieldData fd in modifiedFieldData)
                                fd.surfaceItemId = item.recId;

                            xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), modifiedFieldData, "pal_", false);
                            valid = true;
                            this.SurfaceAppItem = item;
                            this.SurfaceAppItemId = item.recId;
                            lblResult.Text = "your item was created successfully.";

                            //save transient entries
                             //images - linked entities with surface item like branch
                            if (utils.verifySession("SurfaceItemImagesNotLinked"))
                            {
                                string origPath = string.Empty;
                                string origFileName = string.Empty;
                                string targetID = string.Empty;
                                // Images uploaded before the item existed are listed in one
                                // session string and are now moved beside the new item.
                                foreach (string itemEntityTransferObject in Session["SurfaceItemImagesNotLinked"].ToString().Split(';'))
                                {
                                    origPath = itemEntityTransferObject.Split('|')[0].TrimEnd('/') + "/";
                                    origFileName = itemEntityTransferObject.Split('|')[1];
                                    targetID = itemEntityTransferObject.Split('|')[2];
                                    
                                    // Each session entry reads
                                    // "folderPath|fileName|targetFieldId", and entries are
                                    // separated by ';'. The folder path is joined directly to the
                                    // file name, so it has to end in a slash (put back above). An entry with
                                    // fewer than three parts throws, and the handler below sends
                                    // the user to the error page before the session key is
                                    // cleared.
                                    string destinationPath = origPath.Substring(0, origPath.LastIndexOf("/") - 1)+ item.recId.ToString() + "/";
                                    utils.validateFolder(destinationPath);
                                    File.Move(origPath + origFileName, destinationPath + origFileName);

                                    // The field data of the target field is pointed at the moved
                                    // file with a path relative to the item, for example item 120
                                    // and file a.png give "120/a.png".
                                    foreach (oSurfaceFieldData fd in xData.GetTypedByCriteriaSpecific("recId",
                                        typeof(oSurfaceFieldData), "surfaceItemId,surfaceFieldID",
                                        item.recId + "," + targetID, "", "pal_", false))
                                    {
                                        fd.surfaceFieldValueChar = item.recId.ToString()+ "/" + origFileName;
                                        xData.UpdateTyped("recId", fd.recId.ToString(), typeof(oSurfaceFieldData), fd, "pal_", false);
                                    }
                                    
                                }
                                // The key is cleared only after every entry has been processed.
                                utils.disposeSession("SurfaceItemImagesNotLinked");
                            }

                            //patients diagnosis items 
                            if (utils.verifySession("PatientDiagnosisItemsNotLinked"))
                            {
                                // The session value must be an ArrayList of
                                // oMedicalPatientDiagnosis. Each entry already has a record and
                                // only gets its surfaceItemId set to the new item.
                                foreach (oMedicalPatientDiagnosis itemEntityTransferObject in (ArrayList)Session["PatientDiagnosisItemsNotLinked"])
                                {
                                    itemEntityTransferObject.surfaceItemId = item.recId;
                                    xData.UpdateTyped("recId", itemEntityTransferObject.recId.ToString(), typeof(oMedicalPatientDiagnosis), itemEntityTransferObject, "pal_", false);   
                                }
                            }

                            //procedure booking items 
                            if (utils.verifySession("PatientBookingItemsNotLinked"))
                            {
                                // Same linking for procedure bookings that were saved while the
                                // item had no id.
                                foreach (oMedicalPatientProcedureBooking itemEntityTransferObject in (ArrayList)Session["PatientBookingItemsNotLinked"])
                                {
                                    itemEntityTransferObject.surfaceItemId = item.recId;
                                    xData.UpdateTyped("recId", itemEntityTransferObject.recId.ToString(), typeof(oMedicalPatientProcedureBooking), itemEntityTransferObject, "pal_", false);
                                }
                            }

                            string firstFieldDetIdentifier = "";
                            foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId",
                                typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive",
                                this.SurfaceApp.recId + "," + pNums.FieldType.DetailIdentifier.GetHashCode() + ",1", "", "pal_", false))
                            {
                                firstFieldDetIdentifier = f.surfaceFieldName;
                                break;
                            } 

                            //log
                            oNote note = new oNote();
                            note.moduleId = pNums.Module.Surface.GetHashCode();
                            note.typeId = pNums.NoteType.SurfaceCreated.GetHashCode();
                            note.entityId = this.SurfaceAppItemId;
                            note.title = "Surface Item Created";
                            note.caption = "A new surface item was created.";
                            note.dateSaved = DateTime.Now;
                            note.userIdSaved = user.recId;
                            note.isActive = true;
                            note.fieldName = firstFieldDetIdentifier;
                            note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);

                            //set new item flag to prevent multiple logging
                            Session["newItem"] = "saved";

                            // When a child form creates its item, it bubbles a
                            // SaveParentSurfaceItem command carrying the parent id up the control
                            // tree so the containing form saves too.
                            if (hasChildControls && this.ParentSurfaceItemId > 0)
                            {
                                CommandEventArgs cea = new CommandEventArgs("SaveParentSurfaceItem", this.ParentSurfaceItemId);
                                RaiseBubbleEvent(null, cea);
                            }
                        }
                    }

                    //clear backup sessions
                    utils.disposeSession("PatientDiagnosisItemsNotLinked");
                    utils.disposeSession("PatientBookingItemsNotLinked");
                }
                
                //image maps - dependant entities on surface item like signature
                if (utils.verifySession("ImageMapItemsNotLinked"))
                {
                    foreach (oImageMap itemEntityTransferObject in (ArrayList)Session["ImageMapItemsNotLinked"])
                    {
                        itemEntityTransferObject.surfaceItemId = item.recId;
                        itemEntityTransferObject.isActive = true;
                        xData.UpdateTyped("recId", itemEntityTransferObject.recId.ToString(), typeof(oImageMap), itemEntityTransferObject, "pal_", false);   
                    }
                }
                utils.disposeSession("ImageMapItemsNotLinked");

                //patients complaints items 
                if (utils.verifySession("PatientComplaintItemsNotLinked"))
                {
                    // Complaint entries are linked like the image maps, again on both paths, and
                    // their key is always cleared.
                    foreach (oMedicalPatientComplaints itemEntityTransferObject in (ArrayList)Session["PatientComplaintItemsNotLinked"])
                    {
                        itemEntityTransferObject.surfaceItemId = item.recId;
                        xData.UpdateTyped("recId", itemEntityTransferObject.recId.ToString(), typeof(oMedicalPatientComplaints), itemEntityTransferObject, "pal_", false);
                    }
                }
                utils.disposeSession("PatientComplaintItemsNotLinked");

             

                //custom action
                if (valid && this.SurfaceApp.surfaceActionId > 0)
                {
                    foreach (oSurfaceAction action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", SurfaceApp.surfaceActionId.ToString(), "", "pal_", false))
                        if (action.action == "Surface Save")
                            xSurfaceCustomAction.SurfaceSave(this.SurfaceApp, this.SurfaceAppItem, user.recId, ConfigurationManager.AppSettings["WebAddy"], ConfigurationManager.AppSettings["admin"], ConfigurationManager.AppSettings["from"]);
                }
                
                //update the last used surface item code socket
                if (utils.verifySession("surfaceCodeUsed")) 
                {
               
                    // For each active code record of the user, lastUsed is set from the session
                    // code with its first character dropped, so "E57" stores 57.
                    foreach (oSurfaceItemCode thisRec in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItemCode), "userId,status", user.recId + ",Active", "", "pal_", false))
                    {
                        int lastUsed = thisRec.lastUsed;
                        int.TryParse(Session["surfaceCodeUsed"].ToString().Substring(1), out lastUsed);
                        thisRec.lastUsed = lastUsed;

                        xData.UpdateTyped("recId", thisRec.recId.ToString(), typeof(oSurfaceItemCode), thisRec, "pal_", false);
                    }
                }
               
                // Refreshes the PatientType session value and the dependent control visibility
                // from the form's fixed patient-type dropdown.
                SetPatientType("PatientType_PatientType_PatientType");

                // Only a valid, non-draft save is finalised. The query table is written, child
                // grids are saved and action fields are updated, and then the query table is
                // written a second time so it also reflects what those two steps changed.
                if (valid  && !draft)
                {

                    xData.SaveSurfaceItemToQueryTable(item.surfaceId, item.recId, false);

                    SaveChildSurfaceData(item.recId, isClosing);
                    UpdateSurfaceActionFields(item);  
                    
                    xData.SaveSurfaceItemToQueryTable(item.surfaceId, item.recId, false);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return valid;
    }
    /// <summary>
    /// save construct bulk update data
    /// </summary>
    /// <param name="item">surface item</param>
    /// <returns>update validation</returns>
    bool PerformBulkUpdate( oSurfaceItem item, ArrayList bulkFields)
    {
        // Stays false unless the item row update succeeds.
        bool valid = false;
      
        try
        {
            oUser user = handler.ReturnUser();
            item.dateUpdated = DateTime.Now;
            item.updatedBy = user.recId;
            // A bulk update always leaves the item active and not deleted, whatever its previous
            // state.
            item.isActive = true;
            item.isDeleted = false; 
           
           
            ArrayList modifiedFieldData = new ArrayList();
            // SaveBulkUpdate applies the bulk panel values for bulkFields to the item and collects
            // the changed field data. When it returns false, nothing is written.
            if (SaveBulkUpdate(item, bulkFields, ref modifiedFieldData))
            {
                if (xData.UpdateTyped("recId", item.recId.ToString(), typeof(oSurfaceItem), item, "pal_", false))
                {
                    xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), modifiedFieldData, "pal_", false);
                    // The query table is refreshed right after the field data, so listings show
                    // the bulk values.
                    xData.SaveSurfaceItemToQueryTable(item.surfaceId, item.recId, false);
                    valid = true;

                    //log
                    string firstFieldDetIdentifier = "";
                    foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId",
                        typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive",
                        this.SurfaceApp.recId + "," + pNums.FieldType.DetailIdentifier.GetHashCode() + ",1", "", "pal_", false))
                    {
                        firstFieldDetIdentifier = f.surfaceFieldName;
                        break;
                    }

                    oNote note = new oNote();
                    note.moduleId = pNums.Module.Surface.GetHashCode();
                    note.typeId = pNums.NoteType.SurfaceEdited.GetHashCode();
                    // The note uses the bulk item's own id, not SurfaceAppItemId, because the bulk
                    // item need not be the form's current item.
                    note.entityId = item.recId;
                    note.title = "Surface Item Details Edited";
                    note.caption = "The surface item details were edited.";
                    note.dateSaved = DateTime.Now;
                    note.userIdSaved = user.recId;
                    note.isActive = true;
                    note.fieldName = firstFieldDetIdentifier;
                    note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return valid;
    }

    /// <summary>
    /// Resets the bulk panel inputs, whose ids follow the pattern "bulk_{fieldName}". Child and
    /// Hyperlink fields are skipped by the two nested tests. Only short text, long text, dropdown
    /// and hosting inputs are reset; every other field type is left as it is.
    /// </summary>
    void ClearBulkUpdate(ArrayList bulkFields)
    {
        try
        {
            foreach (oSurfaceField f in bulkFields)
            {
                if (f.surfaceFieldTypeId != pNums.FieldType.Child.GetHashCode())        
                if (f.surfaceFieldTypeId != pNums.FieldType.Hyperlink.GetHashCode())   
                {
                    // The stored type id is turned into the enum. An id with no matching case
                    // simply falls through the switch.
                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), f.surfaceFieldTypeId))
                    {
                        case pNums.FieldType.ShortText:
                            TextBox txt = (TextBox)pnlBulkUpdate.FindControl("bulk_" + f.surfaceFieldName);
                            if (txt != null)
                                txt.Text = "";
                            break;
                        case pNums.FieldType.LongText:
                            TextBox txtlong = (TextBox)pnlBulkUpdate.FindControl("bulk_" + f.surfaceFieldName);
                            if (txtlong != null)
                                txtlong.Text = "";
                            break;
                        case pNums.FieldType.DropdownList:
                            DropDownList ddl = (DropDownList)pnlBulkUpdate.FindControl("bulk_" + f.surfaceFieldName);
                            if (ddl != null)
                                ddl.ClearSelection();
                            break;
                        case pNums.FieldType.Hosting:
                            TextBox hosting = (TextBox)pnlBulkUpdate.FindControl("bulk_" + f.surfaceFieldName);
                            if (hosting != null)
                                hosting.Text = "";
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// calculate age in years from the birthday field into the age field
    /// </summary>
    /// <param name="sourceID">birthday textbox id</param>
    /// <param name="destinationID">age textbox id</param>
    void CalculateAge(string sourceID, string destinationID)
    {
        // Writes the whole years between the birthday text and now into the age box. Nothing
        // happens when either box is missing or the birthday is empty.
        oAge age = new oAge();
        TextBox birthday = (TextBox)pnlSurfaceForm.FindControl(sourceID);
        TextBox finalage = (TextBox)pnlSurfaceForm.FindControl(destinationID);
        if (birthday != null && birthday.Text != String.Empty && finalage != null)
        {
            age = utils.FormatAge(utils.formatStringToDate(birthday.Text), DateTime.Now);
            finalage.Text = age.years.ToString();
        }

    }
    /// <summary>
    /// Maps a number to a band label using another surface as a range table. That surface's id is
    /// held in the field's actionValue, and its columns ending in _Bottom, _Top and _Lookup give
    /// each band. Rows are sorted by Bottom. The first row matches anything up to its Top, the last
    /// row anything from its Bottom, and middle rows match inclusively. With bands 0–10 A, 11–20 B
    /// and 21+ C, a value of 15 gives B, -5 gives A and 99 gives C. With no match, an empty string
    /// is returned.
    /// </summary>
    string CalculateLookup(oSurfaceField lookupField, decimal sourceValue)
    {
        string lookupValue = "";
        try
        {
            int lookupTabelSurfaceId = 0;
            // A missing or non-positive surface id in actionValue returns the empty string without
            // reading any table.
            int.TryParse(lookupField.actionValue, out lookupTabelSurfaceId);
            if (lookupTabelSurfaceId <= 0)
                return lookupValue;

            DataTable dtLookupResults = xData.GetSurfaceDataAll(lookupTabelSurfaceId, true, false);

            // Renames the suffixed columns so the code below can use fixed names. Each suffix must
            // appear on only one column, because renaming a second column to a name already
            // present throws and lands in the catch.
            foreach (DataColumn c in dtLookupResults.Columns)
                if (c.ColumnName.EndsWith("_Bottom"))
                    c.ColumnName = "Bottom";
                else if (c.ColumnName.EndsWith("_Top"))
                    c.ColumnName = "Top";
                else if (c.ColumnName.EndsWith("_Lookup"))
                    c.ColumnName = "Lookup";

            // A table lacking any of the three columns gives the empty string.
            if (dtLookupResults.Columns["Bottom"] == null || dtLookupResults.Columns["Top"] == null || dtLookupResults.Columns["Lookup"] == null)
                return lookupValue;

            dtLookupResults.DefaultView.Sort = "Bottom";

            int i = 0;
            foreach (DataRowView r in dtLookupResults.DefaultView)
            {
                decimal rowBottom = 0;
                // The first row may have a non-numeric Bottom and the last row a non-numeric Top,
                // which is what makes the outer bands open-ended.
                if (decimal.TryParse(r["Bottom"].ToString(), out rowBottom) || i == 0)
                {
                    decimal rowTop = 0;
                    if (decimal.TryParse(r["Top"].ToString(), out rowTop) || i == dtLookupResults.Rows.Count -1)
                    {
                        if (i == 0)
                        {
                            if (sourceValue <= rowTop)
                            {
                                lookupValue = r["Lookup"].ToString();
                                break;
                            }
                        }
                        else if (i == dtLookupResults.Rows.Count - 1)
                        {
                            if (sourceValue >= rowBottom)
                            {
                                lookupValue = r["Lookup"].ToString();
                                break;
                            }
                        }
                        else if (sourceValue >= rowBottom && sourceValue <= rowTop)
                        {
                            lookupValue = r["Lookup"].ToString();
                            break;
                        }
                        // i counts the rows that reached the range tests. It is compared with the
                        // row count to recognise the last band.
                        i += 1;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return lookupValue;


    }
    /// <summary>
    /// Same banded lookup as the overload above, but reads actionValue from a field DataRow instead
    /// of an oSurfaceField.
    /// </summary>
    string CalculateLookup(DataRow lookupFieldRow, decimal sourceValue)
    {
        string lookupValue = "";
        try
        {
            int lookupTabelSurfaceId = 0;
            int.TryParse(lookupFieldRow["actionValue"].ToString(), out lookupTabelSurfaceId);
            if (lookupTabelSurfaceId <= 0)
                return lookupValue;

            DataTable dtLookupResults = xData.GetSurfaceDataAll(lookupTabelSurfaceId, true, false);

            foreach (DataColumn c in dtLookupResults.Columns)
                if (c.ColumnName.EndsWith("_Bottom"))
                    c.ColumnName = "Bottom";
                else if (c.ColumnName.EndsWith("_Top"))
                    c.ColumnName = "Top";
                else if (c.ColumnName.EndsWith("_Lookup"))
                    c.ColumnName = "Lookup";

            if (dtLookupResults.Columns["Bottom"] == null || dtLookupResults.Columns["Top"] == null || dtLookupResults.Columns["Lookup"] == null)
                return lookupValue;

            dtLookupResults.DefaultView.Sort = "Bottom";

            int i = 0;
            foreach (DataRowView r in dtLookupResults.DefaultView)
            {
                decimal rowBottom = 0;
                if (decimal.TryParse(r["Bottom"].ToString(), out rowBottom) || i == 0)
                {
                    decimal rowTop = 0;
                    if (decimal.TryParse(r["Top"].ToString(), out rowTop) || i == dtLookupResults.Rows.Count -1)
                    {
                        if (i == 0)
                        {
                            if (sourceValue <= rowTop)
                            {
                                lookupValue = r["Lookup"].ToString();
                                break;
                            }
                        }
                        else if (i == dtLookupResults.Rows.Count - 1)
                        {
                            if (sourceValue >= rowBottom)
                            {
                                lookupValue = r["Lookup"].ToString();
                                break;
                            }
                        }
                        else if (sourceValue >= rowBottom && sourceValue <= rowTop)
                        {
                            lookupValue = r["Lookup"].ToString();
                            break;
                        }
                        i += 1;
                    }
                }
            }  
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return lookupValue;

    }


    /// <summary>
    /// Stores 1 in Session["PatientType"] when the selected text contains "Adult", otherwise 2, and
    /// then lets SetCustomVisible update control visibility. A dropdown with no selected item
    /// throws and goes to the error redirect.
    /// </summary>
    void SetPatientType(string sourceID)
    {
        try
        {
            DropDownList ddlPatType = (DropDownList)pnlSurfaceForm.FindControl(sourceID);
            if (ddlPatType != null)
            {
                if (ddlPatType.SelectedItem.Text.Contains("Adult"))
                    Session["PatientType"] = 1;
                else
                    Session["PatientType"] = 2;

                SetCustomVisible();

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the birthday box as dd/MM/yyyy from the text of the ID box. Unlike CalculateAge, this
    /// method has no empty-text check and no exception handler.
    /// </summary>
    void CalculatebirthdayFromID(string sourceID, string destinationID)
    {
        oAge age = new oAge();
        TextBox idField = (TextBox)pnlSurfaceForm.FindControl(sourceID);
        TextBox bdayField = (TextBox)pnlSurfaceForm.FindControl(destinationID);
        if (idField != null && bdayField != null)
            bdayField.Text = utils.FormatBirthdayFromID(idField.Text).ToString("dd/MM/yyyy");
    }
    /// <summary>
    /// update the selected tab on grid after a save or cancel
    /// </summary>
    /// <param name="repeater">grid repeater</param>
    void KeepSelectedGridTab(Repeater repeater)
    {
        // Re-selects the grid tab after a postback. The repeater id without "rpt" must be the tab
        // field's recId, so "rpt42" gives 42; any other id makes int.Parse throw, and this method
        // has no handler.
        if (this.SurfaceApp != null && MainGridOptions.isTabbed)
        {
            int repeaterChildID = int.Parse(repeater.ID.Replace("rpt", ""));
            ArrayList parentSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", this.SurfaceApp.recId + ",1,0," + pNums.FieldType.Child.GetHashCode(), "sequence", "pal_", false);
            int i = 0;
            foreach (oSurfaceField surfaceField in parentSurfaceFields)
            {
                i++;
                if (surfaceField.recId == repeaterChildID)
                {
                    // i counts from 1, while jQuery's :eq is zero-based. The third field in
                    // sequence order therefore selects li:eq(2).
                    var script = "$('#gSurfaceTabs li:eq(" + (i - 1) + ") a').tab('show');";
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "ClickGridTab", script, true);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Builds the surface's app template from the control of each module record with recId 10,
    /// joined to controlPath.
    /// </summary>
    public static void BuildControl(oSurface surface)
    {
        foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", 10.ToString(), "", "pal_", false))
            surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + module.control, surfacePath, true);
    }

    /// <summary>
    /// open the form for a new item
    /// </summary>
    private void NewItem()
    {
        // Clearing the base item and its id makes the next PerformSave take the insert path.
        // ActiveTabPanel is reset so the form opens on its default tab.
        oSurface surface = SurfaceApp;
        base.SurfaceAppItem = null;

        base.SurfaceAppItemId = 0;
        base.ActiveTabPanel = string.Empty;

        oSurfaceItem item = new oSurfaceItem();
        item.surfaceId = surface.recId;
        bool codesExhausted = false;
        // Under one specific setup code, every active hidden field that generates a unique ID
        // needs a next code from the user's pool. If the procedure returns no row, a notice dialog
        // is shown and the blank form is not opened.
        if (handler.ReturnSetup(false).code == "STUD-1")
        {
            foreach (oSurfaceField surfaceField in  xData.GetTypedByCriteriaSpecific("recId",
                typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId,actionType",
                item.surfaceId + ",1," + pNums.FieldType.HiddenText.GetHashCode() + "," + pNums.surfaceFieldActionType.generateUniqueID.GetHashCode(), "", "pal_", false))
            { 
                int userId = 0;
                if (utils.verifySession("user"))
                    userId = ((oUser)Session["user"]).recId;
                List<oDynamicParam> parameters = new List<oDynamicParam>();
                parameters.Add(new oDynamicParam { paramDisplayName = "userId", paramObject = userId });
                if (xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode),
                    "sp_GetNextSurfaceItemCodeByUserId", parameters, "pal_", false).Rows.Count == 0)
                 {
                    Label lblModCleanTitle = (Label)FindControl("lblModCleanTitle");
                    Literal litModCleanBody = (Literal)FindControl("litModCleanBody");
                    if (lblModCleanTitle != null && litModCleanBody != null)
                    {

                        lblModCleanTitle.Text = "All Exam Numbers used";
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Please note that there are no more Exam Numbers available to your user profile. Please contact Dana or Lee to re-issue Exam Numbers to your profile.");
                        litModCleanBody.Text = sb.ToString();
                    }

                    codesExhausted = true;
                    // The dialog's element id is "modClean" followed by the surface name.
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showModClean", "$('#modClean" + this.SurfaceApp.name +"').modal();", true);
                }
            }
        }

        if (!codesExhausted)
        {
            // The blank item carries only the surface id. The form panel is then made the visible
            // one.
            PopulateSurfaceForm(item, true);
            TogglePanels("pnlSurfaceForm");

            // Surfaces marked modal also open the form dialog "modSurfaceForm{name}" through a
            // startup script.
            if (this.SurfaceApp.isModal)
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + this.SurfaceApp.name + "').modal();", true);
        }
    }


}
