/*
 * Loads and saves the grid options of the surface held in session. ReloadControl fills the edit
 * type, allow flags and access lists from surfaceHandler.GridOptions, then ticks the number fields
 * already chosen for totals. The save handler copies the form back and updates or inserts the
 * options row, depending on whether it has a recId. It then replaces all aggregate rows of the
 * surface with the ticked fields, regenerates the surface's control and redirects to the current
 * canvas. Select fills an empty list with the user types before choosing a value.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

/// <summary>
/// The grid options of the current surface; the form puts the surface in Session["surface"] before it reloads this control.
/// Saved, they are the app's last row of pal_oSurfaceGridOptions (as the grid reads them) and its rows of
/// pal_oSurfaceGridAggregate; the app's controls are written again (the grid has a column per allowed action) and the
/// canvas opens anew with the designer on.
/// </summary>
public partial class controls_surface_surfaceGrids : UserControl
{
    public void ReloadControl()
    {
        try
        {
            // Without a surface the title is blank and the controls keep whatever values they
            // held.
            oSurface surface = Session["surface"] as oSurface;
            lblSurfaceGrids.Text = surface != null ? surface.surface : "";
            if (surface == null)
                return;
            oSurfaceGridOptions options = surfaceHandler.GridOptions(surface.recId);
            Select(ddEditType, options.surfaceGridEditTypeId);
            chkAllowEdit.Checked = options.allowEdit;
            // On the first reload the access lists are empty, so Select fills them with the
            // pNums.UserType values before choosing the stored one.
            Select(ddEditAccess, options.editAccessType);
            chkAllowView.Checked = options.allowView;
            Select(ddViewAccess, options.viewAccessType);
            chkAllowRemove.Checked = options.allowRemove;
            Select(ddRemoveAccess, options.removeAccessType);
            chkAllowClone.Checked = options.allowClone;
            Select(ddCloneAccess, options.cloneAccessType);
            chkShowAggregate.Checked = options.showAggregate;

            // totals are of the number fields
            cblAggregates.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId",
                surface.recId + ",1,~()" + (int)pNums.FieldType.Number + "|" + (int)pNums.FieldType.Decimal + "|" + (int)pNums.FieldType.Currency + "|" + (int)pNums.FieldType.Calculation, "sequence", "pal_", false);
            // Rebinding replaces the items and so drops earlier ticks; they are set again below
            // from the saved aggregate rows.
            cblAggregates.DataTextField = "surfaceFieldDisplay";
            cblAggregates.DataValueField = "recId";
            cblAggregates.DataBind();
            // A saved aggregate whose field is no longer listed (not active, or no longer a number
            // type) has no item and is skipped.
            foreach (oSurfaceGridAggregate aggregate in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridAggregate), "surfaceId", surface.recId.ToString(), "", "pal_", false))
                if (cblAggregates.Items.FindByValue(aggregate.surfaceFieldId.ToString()) != null)
                    cblAggregates.Items.FindByValue(aggregate.surfaceFieldId.ToString()).Selected = true;
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGrids:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnSaveGridOptions_Click(object sender, EventArgs e)
    {
        try
        {
            oSurface surface = Session["surface"] as oSurface;
            if (surface == null)
                return;
            // Fetching the stored options first keeps their recId, so a surface that already has
            // options gets its row updated rather than a second row.
            oSurfaceGridOptions options = surfaceHandler.GridOptions(surface.recId);
            options.surfaceId = surface.recId;
            // int.Parse throws on an empty or non-numeric selection; the catch then logs it and
            // redirects to /error.
            options.surfaceGridEditTypeId = int.Parse(ddEditType.SelectedValue);
            options.allowEdit = chkAllowEdit.Checked;
            options.editAccessType = int.Parse(ddEditAccess.SelectedValue);
            options.allowView = chkAllowView.Checked;
            options.viewAccessType = int.Parse(ddViewAccess.SelectedValue);
            options.allowRemove = chkAllowRemove.Checked;
            options.removeAccessType = int.Parse(ddRemoveAccess.SelectedValue);
            options.allowClone = chkAllowClone.Checked;
            options.cloneAccessType = int.Parse(ddCloneAccess.SelectedValue);
            options.showAggregate = chkShowAggregate.Checked;
            if (options.recId > 0)
                xData.UpdateTyped("recId", options.recId.ToString(), typeof(oSurfaceGridOptions), options, "pal_", false);
            else
                xData.SaveTyped("recId", typeof(oSurfaceGridOptions), options, "pal_", false);

            // Aggregates are replaced wholesale: every row of the surface is deleted, then one row
            // is saved per ticked field. For example, ticking fields 7 and 9 leaves exactly two
            // rows.
            xData.DeleteTyped("surfaceId", surface.recId.ToString(), typeof(oSurfaceGridAggregate), "pal_", false);
            foreach (ListItem field in cblAggregates.Items)
                if (field.Selected)
                    xData.SaveTyped("recId", typeof(oSurfaceGridAggregate), new oSurfaceGridAggregate { surfaceId = surface.recId, surfaceFieldId = int.Parse(field.Value) }, "pal_", false);

            // Regenerating after both saves lets the built grid pick up the new options and
            // totals.
            controls_surface_surface_form.BuildControl(surface);
            Session["Inline"] = 0;
            // The redirect reloads the same canvas by its routed title, such as /pages/{title}.
            Response.Redirect("/pages/" + handler.GetRoutedData("canvas-title"), false);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGrids:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Selects the value in the list; the user types fill the access lists first.</summary>
    private static void Select(DropDownList list, int value)
    {
        // Only an empty list is filled, so repeated reloads do not add the user types twice, and a
        // list that already has items keeps them.
        if (list.Items.Count == 0)
            foreach (pNums.UserType type in Enum.GetValues(typeof(pNums.UserType)))
                list.Items.Add(new ListItem(type.ToString(), ((int)type).ToString()));
        // Clearing first prevents two selected items, which a DropDownList refuses to render.
        list.ClearSelection();
        // A value missing from the list leaves nothing selected, so the list shows its first item.
        if (list.Items.FindByValue(value.ToString()) != null)
            list.Items.FindByValue(value.ToString()).Selected = true;
    }
}
