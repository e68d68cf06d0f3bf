using System;
using System.Reflection;
using System.Web.UI.WebControls;

/// <summary>The setup module of Admin_Setup: one panel for each part of the current setup; ActivePanel names the one shown.</summary>
public partial class controls_module_setup : System.Web.UI.UserControl
{
    /// <summary>The ID of the panel that ReloadControl shows.</summary>
    public string ActivePanel { get; set; }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            oSetup setup = framework_business.handler.ReturnSetup(false);
            lblCode.Text = setup.code;
            lblLicenceKey.Text = setup.licenceKey;
            lblVatRate.Text = setup.vatRate.ToString("0.00");
            lblVatRegistered.Text = setup.vatRegistered ? "Yes" : "No";
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("controls_module_setup:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Shows the panel named by ActivePanel and hides the others.</summary>
    public void ReloadControl()
    {
        foreach (Panel panel in new Panel[] { general, licence, vat })
            panel.Visible = panel.ID == ActivePanel;
    }
}
