/*
 * Shows the values of the sales contact held in session in a details view, or a notice when none
 * is open. Any failure is logged and sends the browser to /error.
 */
using System;
using System.Reflection;
using System.Web.UI;
using framework_business;

/// <summary>The sales page: the contact item that the surface form's Sales button stored (Session["sales"], xSales.SetSalesContact), with its values.</summary>
public partial class controls_module_sales : UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            oSurfaceItem contact = Session["sales"] as oSurfaceItem;
            lblContact.Text = contact == null ? "No contact is open." : "Contact " + contact.recId;
            // Returning here leaves dvContact unbound, so only the notice shows.
            if (contact == null)
                return;
            // The contact's surface and record ids select which surface query row is shown.
            dvContact.DataSource = xData.GetSurfaceQueryItemData(contact.surfaceId, contact.recId, false);
            dvContact.DataBind();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("controls_module_sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
