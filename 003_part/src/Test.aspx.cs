/*
 * The import button reads access-user records and maps each one onto a new user object. Each
 * object gets the record's names and email, a fixed customer code, and a user type taken from the
 * enum's integer value.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Test : System.Web.UI.Page
{
    protected void btnImport_Click(object sender, EventArgs e)
    {
       
    GetUsers();
        
    }

    private void GetUsers()
    {
        // The field list and the value list are passed as parallel comma-separated strings, so
        // isActive pairs with 1 and isPurged pairs with 0.
        foreach (oAccessUsers item in framework_business.xDataAlt.GetTypedByCriteriaSpecific("userId", typeof(oAccessUsers), "isActive,isPurged", "1,0"))
        {
            oUser user = new oUser();
            user.customerCode = "GLOB-1";
            user.userType = framework_business.pNums.UserType.Evolution.GetHashCode();
            user.name = item.userFirstname;
            user.surname = item.userLastname;
            user.email = item.userEmailAddress;
            user.password = "";
        }

  
    }
}
