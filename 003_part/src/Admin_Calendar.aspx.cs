/*
 * The page load handler is empty, so no checks run here.
 */
using System;

public partial class Admin_Calendar : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
