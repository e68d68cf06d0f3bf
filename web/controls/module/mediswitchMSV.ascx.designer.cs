public partial class controls_module_mediswitchMSV
{
    protected global::System.Web.UI.UpdatePanel upMSV;
    protected global::System.Web.UI.WebControls.Label globe;
    protected global::System.Web.UI.WebControls.DropDownList ddMedicalAids;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtMemberNo;
    protected global::System.Web.UI.WebControls.Button btnSearch;
    protected global::System.Web.UI.WebControls.Label lblNotFound;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divImport;
    protected global::System.Web.UI.WebControls.DropDownList ddPatientDetails;
    protected global::System.Web.UI.WebControls.Label lblMainMedScheme;
    protected global::System.Web.UI.WebControls.Label lblValidationMethod;
    protected global::System.Web.UI.WebControls.Label lblDisclaimer;
    protected global::System.Web.UI.WebControls.Label lblStatus;
    protected global::System.Web.UI.WebControls.Label lblTerminationDate;
    protected global::System.Web.UI.WebControls.Label lblCurrentSurname;
    protected global::System.Web.UI.WebControls.Label lblNewSurname;
    protected global::System.Web.UI.WebControls.Label lblCurrentFullName;
    protected global::System.Web.UI.WebControls.Label lblNewFullName;
    protected global::System.Web.UI.WebControls.Label lblCurrentInitials;
    protected global::System.Web.UI.WebControls.Label lblNewInitials;
    protected global::System.Web.UI.WebControls.Label lblCurrentDoB;
    protected global::System.Web.UI.WebControls.Label lblNewDoB;
    protected global::System.Web.UI.WebControls.Label lblCurrentID;
    protected global::System.Web.UI.WebControls.Label lblNewID;
    protected global::System.Web.UI.WebControls.Label lblCurrentGender;
    protected global::System.Web.UI.WebControls.Label lblNewGender;
    protected global::System.Web.UI.WebControls.Label lblCurrentDependantCode;
    protected global::System.Web.UI.WebControls.Label lblNewDependantCode;
    protected global::System.Web.UI.WebControls.Label lblCurrentMedAidNo;
    protected global::System.Web.UI.WebControls.Label lblNewMedAidNo;
}
