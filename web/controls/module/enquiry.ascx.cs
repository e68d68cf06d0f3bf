using System;
using System.Reflection;
using System.Web.UI;
using framework_business;

/// <summary>The enquiry page of a debtor account: the account item that the surface form's Debtors button stored (Session["account"], xDebtors.SetAccountItem), with its values.</summary>
public partial class controls_module_enquiry : UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            oSurfaceItem account = Session["account"] as oSurfaceItem;
            lblAccount.Text = account == null ? "No account is open." : "Account " + account.recId;
            if (account == null)
                return;
            dvAccount.DataSource = xData.GetSurfaceQueryItemData(account.surfaceId, account.recId, false);
            dvAccount.DataBind();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("controls_module_enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
