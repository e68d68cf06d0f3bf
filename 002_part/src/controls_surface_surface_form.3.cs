/*
 * Handles clicks on the surface form's buttons, using the clicked button's ID to choose an action.
 * One button toggles a visit status: it writes or closes a visit log row for SurfaceAppItemId
 * through xData, then restyles itself. Most of the other buttons copy values from one group of
 * fields to another, finding each control by ID under pnlSurfaceForm. One button builds a report,
 * converts it to a PDF on disk and streams it back as a download. The handler depends on
 * pnlSurfaceForm, SurfaceAppItemId and SurfaceApp from the rest of the partial class, and keeps no
 * state of its own between clicks.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using framework_library;

public partial class controls_surface_surface_form : framework_business.ISurfaceBase
{

    /// <summary>
    /// Shared click handler for every button wired to it. The switch on the button ID picks the
    /// case, and an ID that matches no label skips the switch, so the click does nothing. C# string
    /// switches compare ordinally, so an ID must equal its label character for character.
    /// </summary>
    protected void surfaceButton_Click(Object sender, EventArgs e)
    {
        // This is a direct cast, so a sender that is not a Button throws InvalidCastException
        // before any case runs.
        Button o = (Button)sender;
        // The control ID is the action key. The caption matters only in the status case below.
        string action = o.ID;
        switch (action)
        {
            // A two-state toggle that reads its state from the button's caption. Button.Text is
            // kept in view state, so the caption set on one click is the one read on the next
            // postback.
            case "PatientProfile_PatientStatus":
                // Only the exact caption "Status: Pending" starts a visit. Any other caption,
                // including an unexpected one, takes the sign-out branch.
                if (o.Text == "Status: Pending") {
                    // A fresh log object is built on each sign-in, so every Pending-to-In-Progress
                    // click passes a new row to SaveTyped rather than reusing an earlier one.
                    oMedicalPatientVisitLog oSpletItem = new oMedicalPatientVisitLog();
                    // Only signInDate is set here. signOutDate is not touched until the sign-out
                    // branch fills it.
                    oSpletItem.signInDate = DateTime.Now;
                    // Ties the row to the current surface item. The sign-out branch finds rows by
                    // this same value, converted to text.
                    oSpletItem.surfaceItemId = SurfaceAppItemId;
                    // The key column "recId", the record type, the "pal_" prefix and false also
                    // appear in the lookup and update in the else branch. Changing one of these
                    // calls means keeping all three consistent.
                    framework_business.xData.SaveTyped("recId", typeof(oMedicalPatientVisitLog), oSpletItem, "pal_", false);
                    // Adding one state class and removing the other two leaves exactly one of
                    // btn-success, btn-warning and btn-danger on the button, whichever it had
                    // before.
                    o.AddCssClass("btn-success");
                    o.RemoveCssClass("btn-warning");
                    o.RemoveCssClass("btn-danger");
                    // The caption is set last. The test above reads it on the next click.
                    o.Text = "Status: In Progress";
                }
                else
                {
                    // Asks for rows whose surfaceItemId equals this item's ID as a string, in
                    // "signInDate DESC" order. Only the first row the enumeration yields is
                    // touched.
                    foreach (oMedicalPatientVisitLog oSpletItem in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog),"surfaceItemId",SurfaceAppItemId.ToString(), "signInDate DESC", "pal_", false))
                    {
                        // Stamps the sign-out time on that first row only. Other rows for the item
                        // are left as they are, whatever their signOutDate holds.
                        oSpletItem.signOutDate = DateTime.Now;
                        // Writes the changed row back by its own recId, with the same type, prefix
                        // and flag used when it was saved.
                        framework_business.xData.UpdateTyped("recId", oSpletItem.recId.ToString(), typeof(oMedicalPatientVisitLog), oSpletItem, "pal_", false);
                        // The break stops the loop after one update. With no matching rows the
                        // loop body never runs, but the button still switches back to Pending
                        // below.
                        break;
                    }
                    // Switches to the warning style using the same one-class rule as the sign-in
                    // branch.
                    o.AddCssClass("btn-warning");
                    o.RemoveCssClass("btn-success");
                    o.RemoveCssClass("btn-danger");
                    // Setting the caption back to Pending means the next click takes the sign-in
                    // branch and creates a new row.
                    o.Text = "Status: Pending";
                }
                break;
            // Overwrites the account-payer fields with the patient's: the title list plus 22 text
            // boxes, including six postal and six physical address lines. Target text is replaced
            // even when the source is empty. The title is copied by SelectedIndex, so both lists
            // need the same items in the same order. For example, index 2 in the source selects
            // whatever is third in the target. Every ID must resolve under pnlSurfaceForm to the
            // cast type, or the line throws.
            case "PatientInformation_PersonResponsibleforAccountPayment_CopyFromPatient":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_IDPassportNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_IDPassportNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_DateofBirth")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_DateofBirth")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmailAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_EmailAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PostalAddress1")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress1")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PostalAddress2")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress2")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PostalAddress3")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress3")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PostalAddress4")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress4")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PostalAddress5")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress5")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PostalAddress6")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress6")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PhysicalAddress1")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PhysicalAddress1")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PhysicalAddress2")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PhysicalAddress2")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PhysicalAddress3")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PhysicalAddress3")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PhysicalAddress4")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PhysicalAddress4")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PhysicalAddress5")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PhysicalAddress5")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_PhysicalAddress6")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PhysicalAddress6")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmployerName")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_EmployerName")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Occupation")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_Occupation")).Text;
                // No UpdatePanel is refreshed in this case. Only the address and main-member cases
                // further down call Update.
                break;
            // Copies into the account-payer fields from the spouse group: the title index plus ten
            // text fields (names, ID, birth date, three phone numbers, email, employer and
            // occupation). The payer's twelve address lines keep their current values.
            case "PatientInformation_PersonResponsibleforAccountPayment_CopyFromSpouse":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_IDPassportNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_IDPassportNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_DateofBirth")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_DateofBirth")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmailAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_EmailAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmployerName")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_EmployerName")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Occupation")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_Occupation")).Text;
                // Ends the spouse copy. The patient-only address lines are untouched, so they may
                // still hold an earlier copy's values.
                break;
            // Mirrors the spouse case with the mother's group as the source. It copies the same
            // ten text fields plus the title index, and no addresses.
            case "PatientInformation_PersonResponsibleforAccountPayment_CopyFromMother":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_IDPassportNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_IDPassportNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_DateofBirth")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_DateofBirth")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmailAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_EmailAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmployerName")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_EmployerName")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Occupation")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_Occupation")).Text;
                // As with the other copy cases, no panel refresh is requested here.
                break;
            // Mirrors the mother case field for field, reading from the father's group instead.
            case "PatientInformation_PersonResponsibleforAccountPayment_CopyFromFather":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_IDPassportNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_IDPassportNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_DateofBirth")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_DateofBirth")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmailAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_EmailAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_EmployerName")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_EmployerName")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPayment_Occupation")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_Occupation")).Text;
                // After this break the payer group holds the father's values in the ten copied
                // fields, and its address lines are as they were.
                break;
            // Fills the emergency contact from the father: the title by index, first names,
            // surname, and mobile, home and work numbers. It then writes the fixed text "Father"
            // into Relationship, replacing anything typed there. Email, ID, birth date and
            // addresses are not copied.
            case "PatientInformation_EmergencyContact_CopyFromFather":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_FatherDetails_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Relationship")).Text = "Father";
                // Relationship is always set in this case, even when every copied source field is
                // empty.
                break;
            // Same shape as the father case, but reads the mother's group and sets the
            // relationship text to "Mother".
            case "PatientInformation_EmergencyContact_CopyFromMother":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_MotherDetails_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Relationship")).Text = "Mother";
                // As in the father case, the relationship text is written whatever the source
                // fields hold.
                break;
            // Same shape again, reading the spouse group and setting the relationship to "Spouse".
            case "PatientInformation_EmergencyContact_CopyFromSpouse":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsifapplicable_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_EmergencyContact_Relationship")).Text = "Spouse";
                // None of the three emergency-contact cases calls Update on a panel.
                break;
            // Copies the patient's single residential and postal address boxes into the spouse's
            // matching boxes. It then calls Update on upPatientInformation_PatientDetails, which
            // re-renders that panel during a partial postback when the panel uses conditional
            // updates.
            case "PatientInformation_SpouseDetailsIfapplicable_CopyPatientAddress":
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_ResidentialAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_ResidentialAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_PostalAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress")).Text;
                ((UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_PatientDetails")).Update();
                // Only these two address boxes move. Other spouse fields are unchanged.
                break;
            // A one-way copy within the patient group, from the residential text into the postal
            // box. The residential box is not changed, and the panel holding both is asked to
            // re-render.
            case "PatientInformation_PatientDetails_CopyResidentialToPostal":
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_ResidentialAddress")).Text;
                ((UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_PatientDetails")).Update();
                // Running this case again simply overwrites the postal box with the current
                // residential text.
                break;
            // Fills the main-member payer group from the patient. Title and gender are copied by
            // list index, so each pair of lists must match in order. It also copies names, ID,
            // birth date, three phone numbers, email, and the residential and postal boxes.
            // Employer and occupation are not copied here. The main-member panel is refreshed last
            // so the new values appear in a partial postback.
            case "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_CopyAllFromPatient":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_IDPassportNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_IDPassportNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_DateofBirth")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_DateofBirth")).Text;
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Gender")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_Gender")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmailAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_EmailAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_ResidentialAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_ResidentialAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_PostalAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress")).Text;
                ((UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid")).Update();
                // The refresh has to come after the assignments, since Update re-renders the
                // panel's controls with the values they hold at render time.
                break;
            // Spouse version of the copy above, with the same index-based title and gender copy.
            // This case also copies EmployerName. The panel it calls Update on is
            // upPatientInformation_SpouseDetailsIfapplicable.
            case "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_CopyAllFromSpouse":
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Title")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_Title")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Surname")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_Surname")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_FirstNames")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_IDPassportNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_IDPassportNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_DateofBirth")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_DateofBirth")).Text;
                ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Gender")).SelectedIndex = ((DropDownList)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_Gender")).SelectedIndex;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_MobileNumber")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_MobileNumber")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneH")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_TelephoneH")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneW")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_TelephoneW")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmailAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_EmailAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_ResidentialAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_ResidentialAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_PostalAddress")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_PostalAddress")).Text;
                ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmployerName")).Text = ((TextBox)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_EmployerName")).Text;
                ((UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_SpouseDetailsIfapplicable")).Update();
                // This ends the last of the field-copy cases. Only the report case follows.
                break;
            // Builds a candidate report for the current app record and item, converts it to a PDF
            // under the upload folder, and sends it as a download that ends the request.
            case "ApplicantInformation_ApplicantInformation_PRINORACandidateReport":
                // The returned path is passed as the converter's input below, so whatever it
                // points to must be readable by ConvertHTMLToPDFFile.
                string reportPath = framework_business.xSurfaceCustomMethod.GeneratePRINORAProfileReport(SurfaceApp.recId, SurfaceAppItemId);

                // A 24-hour stamp to the second, so that two downloads for the same item keep
                // files of their own.
                string fileName = "PRINORA_" + SurfaceAppItemId + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".pdf";

                // MapPath turns the application-relative folder into a physical directory. The
                // file path is built by plain concatenation, so this value must end in a directory
                // separator for the PDF to land inside the folder.
                string path = HttpContext.Current.Server.MapPath("~/upload/documents/");
                // Called on the target folder before the converter writes into it.
                framework_library.utils.validateFolder(path);

                // The converter writes to path plus fileName, and its boolean result decides
                // whether anything is sent. If it returns false, no download happens and the
                // postback renders the page as usual, with no message.
                if (framework_library.utils.ConvertHTMLToPDFFile(reportPath, path + fileName, true, "", "", false)){
                    // Clear drops any page output already buffered, so the body holds only the
                    // PDF.
                    Response.Clear();
                    // Sets the PDF media type. The header that follows marks the response as an
                    // attachment, so the browser saves the file instead of replacing the page.
                    Response.ContentType = "Application/pdf";
                    // The file name is unquoted. That works because it contains only the prefix,
                    // the item ID, digits, hyphens and underscores, with no spaces.
                    Response.AppendHeader("Content-Disposition", "attachment; filename="+fileName);
                    // TransmitFile streams the file from disk without first loading it into server
                    // memory.
                    Response.TransmitFile(path + fileName);
                    // Flush pushes the headers and file bytes to the client before output is
                    // suppressed.
                    Response.Flush();
                    // SuppressContent stops the rest of the page from being rendered into the
                    // response after the PDF bytes, which would otherwise append markup to the
                    // downloaded file.
                    Response.SuppressContent = true;
                    // CompleteRequest skips ahead to EndRequest without the ThreadAbortException
                    // that Response.End raises. The page's own remaining lifecycle may still run,
                    // which is why output is suppressed first.
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                }


                // Reached whether or not the conversion succeeded. The download, if any, has
                // already been sent.
                break;
        }
    }
}
