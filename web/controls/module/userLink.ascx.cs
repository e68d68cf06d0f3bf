/*
 * Shows which user a surface item is linked to and lets the user change the link. ReloadControl
 * reads the item named in session, looks up the user its userLink points to, and binds that user
 * to a repeater. It then fills the user list with a leading none entry, selected on the linked
 * user. btnLinkUser_Click stores the chosen value in userLink and calls ReloadControl, which also
 * refreshes the update panel.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

/// <summary>
/// The user linked to a surface item (oSurfaceItem.userLink), and a list to link another (or none) to it; the form names
/// the item in Session["userLinkItemId"].
/// </summary>
public partial class controls_module_userLink : UserControl
{
    public void ReloadControl()
    {
        try
        {
            ArrayList users = new ArrayList();
            object itemId = Session["userLinkItemId"];
            // A userLink of 0 or less counts as no link, so the repeater stays empty and the
            // no-link label shows.
            if (itemId != null)
                foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
                    if (item.userLink > 0)
                        users.AddRange(xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", item.userLink.ToString(), "", "pal_", false));

            rptUserLinks.DataSource = users;
            rptUserLinks.DataBind();
            rptUserLinks.Visible = users.Count > 0;
            lblNoUserLink.Visible = users.Count == 0;

            ddUsers.DataSource = xData.GetTypedCollection("recId", typeof(ovUserShared), "email", "pal_", false);
            ddUsers.DataBind();
            // The none entry carries 0, which the click handler stores as userLink to clear the
            // link.
            ddUsers.Items.Insert(0, new ListItem("none", "0"));
            // users[0] is the user that userLink points to, so the list opens on the current link.
            if (users.Count > 0)
                ddUsers.SelectedValue = ((ovUserShared)users[0]).recId.ToString();
            upUserLink.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("userLink:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Links the chosen user (none: 0) to the item.</summary>
    protected void btnLinkUser_Click(object sender, EventArgs e)
    {
        try
        {
            object itemId = Session["userLinkItemId"];
            if (itemId != null)
                foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
                {
                    // The value is either 0 for none or a user's recId. A stored 0 is skipped by
                    // ReloadControl's userLink > 0 test, so the item then shows no link.
                    item.userLink = int.Parse(ddUsers.SelectedValue);
                    xData.UpdateTyped("recId", item.recId.ToString(), typeof(oSurfaceItem), item, "pal_", false);
                }
            // Reloading rebinds the repeater and list from the saved item and refreshes the update
            // panel.
            ReloadControl();
        }
        catch (Exception ex)
        {
            exception.HandleException("userLink:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
