/*
 * Maintains lookup categories and their entries for the surface forms. Page_Load shows one of two
 * panels according to Categories and binds on first load. ReloadControl binds the category grid
 * and list, keeps the chosen category across the rebind, then calls BindEntries to list that
 * category's entries and reset the entry form. Selecting a grid row copies its record into the
 * form. The save handlers update the selected record, or insert a new one when no row is selected.
 * Saving an entry regenerates the control of each surface that has a field using its category.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;

using framework_business;
using framework_library;

/// <summary>
/// The picklists of the surface forms: with Categories set, the lookup categories (added and edited); else the entries
/// of the category chosen in the list (added and edited). An entry saved writes again the controls of the apps whose
/// fields use its category, since the generated lists hold their entries.
/// </summary>
public partial class controls_surface_surfaceLookups : UserControl
{
    /// <summary>
    /// True shows the category panel and false the entry panel; it must be set before Page_Load
    /// reads it.
    /// </summary>
    public bool Categories { get; set; }

    protected void Page_Load(object sender, EventArgs e)
    {
        pnlCategories.Visible = Categories;
        pnlEntries.Visible = !Categories;
        // hidden with the designer's panel from users who may not design
        if (!IsPostBack && Visible)
            ReloadControl();
    }

    public void ReloadControl()
    {
        try
        {
            // The selection is read before rebinding, because DataBind replaces the items and
            // would otherwise lose which category was chosen.
            string selected = ddCategory.SelectedValue;
            gvCategories.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookupCategory), "", "", "lookupCategory", "pal_", false);
            gvCategories.DataBind();
            // The list reuses the table already bound to the grid instead of querying it again.
            ddCategory.DataSource = gvCategories.DataSource;
            ddCategory.DataTextField = "lookupCategory";
            ddCategory.DataValueField = "recId";
            ddCategory.DataBind();
            // If the stored category no longer exists, the list falls back to its first item, and
            // BindEntries then shows that category's entries.
            if (ddCategory.Items.FindByValue(selected) != null)
                ddCategory.SelectedValue = selected;
            BindEntries();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void BindEntries()
    {
        // Clearing the selection makes the next entry save insert a new row instead of updating
        // the row chosen earlier.
        gvSurfaceLookups.SelectedIndex = -1;
        gvSurfaceLookups.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId", ddCategory.SelectedValue, "sequence", "pal_", false);
        gvSurfaceLookups.DataBind();
        txtEntry.Text = txtSequence.Text = "";
        chkWantsReason.Checked = false;
        // A new entry starts active and does not ask for a reason.
        chkEntryActive.Checked = true;
    }

    /// <summary>
    /// Changing category rebinds only the entries; the category grid is left as it is.
    /// </summary>
    protected void ddCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        BindEntries();
    }

    /// <summary>
    /// Copies the chosen category into the form; SelectedIndex stays set, so the next save updates
    /// that category.
    /// </summary>
    protected void gvCategories_SelectedIndexChanged(object sender, EventArgs e)
    {
        foreach (oSurfaceLookupCategory category in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "recId", gvCategories.SelectedValue.ToString(), "", "pal_", false))
        {
            txtCategory.Text = category.lookupCategory;
            chkCategoryActive.Checked = category.isActive;
        }
    }

    /// <summary>
    /// Copies the chosen entry into the form; with SelectedIndex set, btnSaveEntry_Click updates
    /// this entry.
    /// </summary>
    protected void gvSurfaceLookups_SelectedIndexChanged(object sender, EventArgs e)
    {
        foreach (oSurfaceLookup entry in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", gvSurfaceLookups.SelectedValue.ToString(), "", "pal_", false))
        {
            txtEntry.Text = entry.display;
            txtSequence.Text = entry.sequence.ToString();
            chkWantsReason.Checked = entry.wantsReason;
            chkEntryActive.Checked = entry.isActive;
        }
    }

    /// <summary>Adds a category, or saves the one chosen for editing.</summary>
    protected void btnSaveCategory_Click(object sender, EventArgs e)
    {
        try
        {
            oSurfaceLookupCategory category = new oSurfaceLookupCategory();
            // With no selected row a new category is built; otherwise the stored record is fetched
            // so its recId is kept and the save updates it. First throws if that record is gone,
            // and the catch sends the browser to /error.
            if (gvCategories.SelectedIndex >= 0)
                category = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "recId", gvCategories.SelectedValue.ToString(), "", "pal_", false).Cast<oSurfaceLookupCategory>().First();
            category.lookupCategory = txtCategory.Text;
            category.isActive = chkCategoryActive.Checked;
            if (category.recId > 0)
                xData.UpdateTyped("recId", category.recId.ToString(), typeof(oSurfaceLookupCategory), category, "pal_", false);
            else
                xData.SaveTyped("recId", typeof(oSurfaceLookupCategory), category, "pal_", false);
            // Resetting the selection and form lets the next save add a new category.
            gvCategories.SelectedIndex = -1;
            txtCategory.Text = "";
            chkCategoryActive.Checked = true;
            ReloadControl();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Adds an entry to the chosen category, or saves the entry chosen for editing.</summary>
    protected void btnSaveEntry_Click(object sender, EventArgs e)
    {
        try
        {
            oSurfaceLookup entry = new oSurfaceLookup();
            if (gvSurfaceLookups.SelectedIndex >= 0)
                entry = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", gvSurfaceLookups.SelectedValue.ToString(), "", "pal_", false).Cast<oSurfaceLookup>().First();
            int sequence;
            // A blank or non-numeric sequence leaves sequence at 0, since TryParse outputs 0 on
            // failure; for example, abc gives 0.
            int.TryParse(txtSequence.Text, out sequence);
            // The entry always takes the category chosen in the list, so an edited entry moves to
            // that category.
            entry.categoryId = int.Parse(ddCategory.SelectedValue);
            entry.display = txtEntry.Text;
            entry.sequence = sequence;
            entry.wantsReason = chkWantsReason.Checked;
            entry.isActive = chkEntryActive.Checked;
            if (entry.recId > 0)
                xData.UpdateTyped("recId", entry.recId.ToString(), typeof(oSurfaceLookup), entry, "pal_", false);
            else
                xData.SaveTyped("recId", typeof(oSurfaceLookup), entry, "pal_", false);

            // Distinct makes a surface with several fields on this category rebuild once; for
            // example, fields on surfaces 3, 3 and 5 rebuild surfaces 3 and 5.
            foreach (int surfaceId in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "lookupCategory", entry.categoryId.ToString(), "", "pal_", false)
                .Cast<oSurfaceField>().Select(f => f.surfaceId).Distinct())
                foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
                    controls_surface_surface_form.BuildControl(surface);
            // BindEntries clears the grid selection and the form, so the next save adds a new
            // entry.
            BindEntries();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
