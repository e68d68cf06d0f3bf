/*
 * Runs a medical-aid membership lookup through a MediSwitch connection and shows the returned
 * patients for import. Page_Load creates the MediSwitch object, fills the medical-aid list on the
 * first request only, and enables or disables the search inputs by whether the switch reports
 * itself online. btnSearch_Click sends the chosen aid's destination code and the member number,
 * then parses the pipe-delimited reply line by line into labels and a patient drop-down. SetColors
 * marks a past or unparsable termination date red and highlights the new values that differ from
 * the current ones.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using System.Web.UI.HtmlControls;

using framework_business;
using framework_library;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.Drawing.Imaging;

public partial class controls_module_mediswitchMSV : System.Web.UI.UserControl
{
    /// <summary>
    /// A control instance is rebuilt on every request, so this field starts null on each load and
    /// Page_Load gives it a fresh MediSwitch every time.
    /// </summary>
    MediSwitch mediswitch;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack || mediswitch == null) 
                mediswitch = new MediSwitch();

            if (!IsPostBack) BindMedicalAids();

            // The online check runs on postbacks too, so the inputs are re-enabled or disabled on
            // every request.
            if (mediswitch.isOnline())
            {
                globe.ForeColor = Color.Green;
                ddMedicalAids.Enabled = true;
                txtMemberNo.Disabled = false;
                btnSearch.Enabled = true;
            }
            else
            {
                globe.ForeColor = Color.Red;
                ddMedicalAids.Enabled = false;
                txtMemberNo.Disabled = true;
                btnSearch.Enabled = false;

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", MethodBase.GetCurrentMethod().Name, ex, 0, false);
            return;
        }
    }

    private void BindMedicalAids()
    {
        try
        {
            // Only administrators whose msMSVAllowed field equals "1" are returned; the list shows
            // the scheme name and posts back the destination code, which btnSearch_Click sends to
            // the switch.
            DataTable medicalAids = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oMedicalAdministrator), "msMSVAllowed", "1", "medSchemeName", "pal_", false);
            ddMedicalAids.DataSource = medicalAids;
            ddMedicalAids.DataTextField = "medSchemeName";
            ddMedicalAids.DataValueField = "msDestinationCode";
            ddMedicalAids.DataBind();

            // Inserted after DataBind, because binding replaces the items; its empty value marks
            // that no aid was chosen.
            ddMedicalAids.Items.Insert(0, new ListItem("select medical aid..", ""));
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
        }
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        try
        {
            string maidc = ddMedicalAids.SelectedValue;
            string mno = txtMemberNo.Value;
            string mid = string.Empty, fn = string.Empty, ln = string.Empty, cs = string.Empty, em = string.Empty, tn = string.Empty, cel = string.Empty, RecordCode = string.Empty, pstatus = string.Empty;

            string fm = string.Empty;

            bool directValidate = false;

            if (mediswitch.isOnline())
            {
                // The reply is text with one record per line, each line's fields split on '|' with
                // the record type in field 0.
                string medaidresponse = mediswitch.MSVPatientDataSingle(maidc, mno, "");
                ddPatientDetails.Items.Clear();
                // The placeholder is added before parsing, so the list always holds one item even
                // when no patient comes back.
                ddPatientDetails.Items.Add(new ListItem("select patient..", ""));
                using (StringReader reader = new StringReader(medaidresponse.ToString()))
                {
                    string strLine;
                    while ((strLine = reader.ReadLine()) != null)
                    {
                        string[] strlines = strLine.Split(new char[] { '|' });
                        string recitem = strlines[0];
                        switch (recitem)
                        {
                            case "M":
                                lblMainMedScheme.Text = strlines[15].Length > 0 ? strlines[15] : "N/A";
                                break;
                            // Each patient's item keeps the whole raw line as its value, so a
                            // later selection can read every field again.
                            case "P": //Patient line
                                mid = strlines[1];
                                // A line with fewer fields than these indexes throws, and the
                                // catch below then leaves the labels partly updated.
                                fn = strlines[2];
                                fm = strlines[3];
                                ln = strlines[4];
                                cs = strlines[5];
                                em = strlines[6];
                                tn = strlines[7];
                                cel = strlines[8];
                                RecordCode = strlines[9];
                                pstatus = strlines[10];
                                ddPatientDetails.Items.Add(new ListItem(string.Format("{0} {1} - {2}", fn, ln, cs), strLine));
                                break;
                            case "RV":
                                // If several RV lines arrive, the last one decides directValidate
                                // and the labels.
                                directValidate = strlines[1] == "02";
                                switch (strlines[6])
                                {
                                    case "01":
                                        lblValidationMethod.Text = "CDV - Check Digit Verification";
                                        break;
                                    case "02":
                                        lblValidationMethod.Text = "CHF - Card Holder File";
                                        break;
                                    case "03":
                                        lblValidationMethod.Text = "SO - Switch out to Medical Scheme";
                                        break;
                                }
                                lblDisclaimer.Text = strlines[3];
                                break;
                            // H, S and E lines, and any unknown record type, are read but ignored.
                            case "H":
                                break;
                            case "S":
                                break;
                            case "E":
                                break;
                        }
                    }
                }

                // More than one item means at least one patient line was read; for example, two P
                // lines give three items, so the import section shows, the not-found label hides
                // and search is disabled.
                divImport.Visible = ddPatientDetails.Items.Count > 1;
                lblNotFound.Visible = !divImport.Visible;
                btnSearch.Enabled = !divImport.Visible;
              

                // The else belongs to the inner if, so the wording changes only when nothing was
                // found: an RV line with code "02" gives the valid-but-empty message, anything
                // else the plain not-found one.
                if (lblNotFound.Visible)
                    if (directValidate)
                        lblNotFound.Text = "The member number is valid, however, no patients details are transferrable from the medical aid. Please manually complete all patient details as required";
                    else
                        lblNotFound.Text = "No Valid Patient Information Found.";


                // The update panel is refreshed explicitly so the new labels and list are sent
                // back to the page.
                upMSV.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
        }
    }

    private void SetColors(string pMedSchemeTerminationDate, string pMedSchemeStatusCode)
    {
        try
        {
            DateTime now = DateTime.Now;
            DateTime termdate = new DateTime(1900, 1, 1);
            // When parsing fails, TryParse writes DateTime.MinValue over the 1900 default, so a
            // blank or bad date still compares earlier than now and turns red; a future date such
            // as next year shows orange.
            DateTime.TryParse(pMedSchemeTerminationDate, out termdate);
            if (termdate < now)
                lblTerminationDate.ForeColor = Color.Red;
            else
                lblTerminationDate.ForeColor = Color.Orange;

            lblStatus.Text = pMedSchemeStatusCode;

            // Each new value is coloured only when its text differs from the current label's;
            // equal values keep their existing colour.
            if (lblCurrentSurname.Text != lblNewSurname.Text) lblNewSurname.ForeColor = Color.Green;
            if (lblCurrentFullName.Text != lblNewFullName.Text) lblNewFullName.ForeColor = Color.Green;
            if (lblCurrentInitials.Text != lblNewInitials.Text) lblNewInitials.ForeColor = Color.Green;
            if (lblCurrentDoB.Text != lblNewDoB.Text) lblNewDoB.ForeColor = Color.Green;
            if (lblCurrentID.Text != lblNewID.Text) lblNewID.ForeColor = Color.Green;
            if (lblCurrentGender.Text != lblNewGender.Text) lblNewGender.ForeColor = Color.Green;
            if (lblCurrentDependantCode.Text != lblNewDependantCode.Text) lblNewDependantCode.ForeColor = Color.Green;
            if (lblCurrentMedAidNo.Text != lblNewMedAidNo.Text) lblNewMedAidNo.ForeColor = Color.Orange;
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
        }
    }
}
