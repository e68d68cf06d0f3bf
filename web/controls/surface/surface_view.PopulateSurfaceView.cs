using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

using fwb = framework_business;
using flb = framework_library;

/// <summary>
/// The part of the surface view that its callers use and no first-commit file holds: the item shown read-only
/// (PopulateSurfaceView), when the view opens and when Refresh reloads it.
/// </summary>
public partial class controls_surface_surface_view
{
    private static readonly fwb.pNums.FieldType[] notShown = { fwb.pNums.FieldType.Tab, fwb.pNums.FieldType.Group, fwb.pNums.FieldType.Scroller,
        fwb.pNums.FieldType.Grid, fwb.pNums.FieldType.Button };

    /// <summary>The item opens read-only: once the form's Page_Load has taken it from the parcel, the view shows it.</summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (!IsPostBack && SurfaceApp != null && SurfaceAppItem != null)
        {
            PopulateSurfaceView(SurfaceAppItem, false);
            TogglePanels("pnlSurfaceView");
        }
    }

    /// <summary>The compare panel shows in the compare view: while the link back to the grid shows (lnkCompareView_Click swaps them).</summary>
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        pnlSurfaceCompare.Visible = lnkGridView.Visible;
    }

    /// <summary>
    /// Shows the item's values read-only in pnlSurfaceView (a new item has none yet) with the rows of its child grids and
    /// the compare lists of the comparable ones. The form is hidden until Edit (btnViewEdit_Click) opens the item in it;
    /// Edit shows as the grid shows its Edit column.
    /// </summary>
    private void PopulateSurfaceView(oSurfaceItem surfaceItem, bool isNew)
    {
        try
        {
            oUser user = fwb.handler.ReturnUser();
            pnlSurfaceForm.Visible = false;
            pnlSurfaceView.Visible = true;
            lnkCompareView.Visible = SurfaceApp.columnCount > 0;
            lnkGridView.Visible = false;
            btnViewEdit.CommandArgument = surfaceItem.recId.ToString();
            btnViewEdit.Visible = MainGridOptions.allowEdit && user.userType >= MainGridOptions.editAccessType;

            // the item's row in the app's query table (among the rows of its parent item, for a child)
            DataView row = fwb.xData.GetChildSurfaceQueryData(SurfaceApp.recId, ParentSurfaceItemId, 0).DefaultView;
            row.RowFilter = "itemId = " + surfaceItem.recId;
            StringBuilder values = new StringBuilder("<dl class=\"surface-view-fields\">");
            foreach (oSurfaceField f in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", SurfaceApp.recId + ",1", "sequence", "pal_", false))
            {
                if (!f.isHidden && !f.isHiddenFromView && !notShown.Any(t => (int)t == f.surfaceFieldTypeId) && row.Table.Columns.Contains(f.surfaceFieldName))
                    values.AppendFormat("<dt>{0}</dt><dd>{1}</dd>", HttpUtility.HtmlEncode(f.surfaceFieldDisplay),
                        isNew || row.Count == 0 ? "" : HttpUtility.HtmlEncode(fwb.surfaceHandler.GridText(row[0], f.surfaceFieldName, f.surfaceFieldTypeId)));

                // a child grid of the view (pnlSurfaceGrid_v{app}_{field}) lists the item's child rows
                Panel grid = pnlSurfaceView.FindControl("pnlSurfaceGrid_v" + SurfaceApp.recId + "_" + f.surfaceFieldName) as Panel;
                if (grid != null && f.surfaceFieldTypeId == (int)fwb.pNums.FieldType.Grid)
                    foreach (oSurface child in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", f.relationalSurface, "", "pal_", false))
                    {
                        foreach (Repeater rpt in grid.Controls.OfType<Repeater>())
                        {
                            rpt.DataSource = fwb.xData.GetChildSurfaceQueryData(child.recId, surfaceItem.recId, 0);
                            rpt.DataBind();
                        }
                        if (f.isComparable)
                            BindCompareDropdowns(child, f.surfaceFieldName);
                        break;
                    }
            }
            litSurfaceView.Text = values.Append("</dl>").ToString();
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }
}
