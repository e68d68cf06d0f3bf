using System;
using System.Collections;
using System.Reflection;
using System.Web.UI;

using framework_business;
using framework_library;

/// <summary>The users linked to a surface item (oSurfaceItem.userLink); the form names the item in Session["userLinkItemId"].</summary>
public partial class controls_module_userLink : UserControl
{
    public void ReloadControl()
    {
        try
        {
            ArrayList users = new ArrayList();
            object itemId = Session["userLinkItemId"];
            if (itemId != null)
                foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
                    if (item.userLink > 0)
                        users.AddRange(xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", item.userLink.ToString(), "", "pal_", false));

            rptUserLinks.DataSource = users;
            rptUserLinks.DataBind();
            rptUserLinks.Visible = users.Count > 0;
            lblNoUserLink.Visible = users.Count == 0;
        }
        catch (Exception ex)
        {
            exception.HandleException("userLink:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
