using System;
using System.Reflection;
using framework_business;

/// <summary>The page at /pages/{canvas-title}: shows the control of the module that the active canvas of that name names.</summary>
public partial class Canvas : System.Web.UI.Page
{
    private const string controlPath = "~/controls/";

    protected void Page_Init(object sender, EventArgs e)
    {
        oCanvas foundCanvas = null;
        oModule foundModule = null;
        try
        {
            // a comma would split the criteria value: no canvas name holds one
            string name = handler.GetRoutedData("canvas-title") ?? "";
            if (name.IndexOf(',') < 0)
                foreach (oCanvas canvas in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name,isActive", name + ",1"))
                    foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId,isActive", canvas.moduleId + ",1"))
                    {
                        foundCanvas = canvas;
                        foundModule = module;
                    }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
            return;
        }
        if (foundModule == null)
        {
            Response.StatusCode = 404;
            Response.Write("Not Found");
            Response.End();
        }
        Title = foundCanvas.name;
        phModule.Controls.Add(LoadControl(controlPath + foundModule.control));
    }
}
