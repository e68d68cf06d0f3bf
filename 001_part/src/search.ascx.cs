/*
 * Searches the site's page content and products for a keyword and binds both result sets to
 * repeaters with their counts. The keyword comes from the session on a first load, and the session
 * entry is then cleared, or from the text box when the button is pressed. Errors are handled and
 * the user is redirected to the error page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Reflection;

using framework_business;
using framework_library;

public partial class controls_module_search : System.Web.UI.UserControl
{
    private void SearchSite(string keyword)
    {
        try
        {
            ArrayList pagesFound = xData.SearchPageContent(keyword, "sequence", false);
            rptPageResults.DataSource = pagesFound;
            rptPageResults.DataBind();
            lblPageCount.Text = pagesFound.Count.ToString();

            // The three zeros and the "sequence" and false arguments are passed as for the page
            // search; the count label reflects however many products are returned.
            ArrayList productsFound = xData.SearchProducts(keyword, 0, 0, 0, "sequence", false);
            rptProductResults.DataSource = productsFound;
            rptProductResults.DataBind();
            lblProductCount.Text = productsFound.Count.ToString();

            // The keyword is HTML-encoded because it is echoed back into the page as typed.
            lblSearchResults.Text = "Search Results for: " + HttpUtility.HtmlEncode(keyword);
        }
        catch (Exception ex)
        {
            exception.HandleException("search:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false lets the current response continue instead of aborting the thread at
            // once.
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!this.Page.IsPostBack) if (utils.verifySession("search"))
                {
                    string keyword = Session["search"].ToString();
                    SearchSite(keyword);
                    // Clearing the key stops a later first load from repeating the same search.
                    Session["search"] = null;
                }

        }
        catch (Exception ex)
        {
            exception.HandleException("search:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        try
        {
            // SearchSite handles its own exceptions, so this catch sees only errors raised outside
            // it.
            SearchSite(txbSearch.Text);

        }
        catch (Exception ex)
        {
            exception.HandleException("search:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
