-- The buttons of the surface form: the app "registrations" (/pages/registrations) whose groups and fields carry the
-- names surfaceButton_Click and the registration e-mail read (visit log, copy-from buttons) with the form's and the
-- grid's buttons (MediSwitch, Close; Debtors, Sales, a Composite field); the app "applicants" (/pages/applicants)
-- with the candidate report, a field with a Copy action and the custom save action "Surface Save"; a ClientUser;
-- the mail template of the registration e-mail; the canvases the grid's buttons go to (enquiry, sales, mediswitch).
USE pal;

-- userType 2: ClientUser (the registration e-mail goes out when one saves a new patient under setup SHOU-1)
INSERT INTO pal_oUser (name, surname, email, password, userType, customerCode) VALUES ('Cleo', 'Client', 'client@example.com', 'client-pass', 2, 'EVOL-1');

-- templateTypeId 1: Email; SendRegistrationEmail fills the tokens
INSERT INTO pal_oTemplate (templateTypeId, templateName, templateContent) VALUES (1, 'Patient registration notification',
  '<p>{FirstName} {Surname} ({Email}, {ContactNumber}) registered as patient {PatientNumber} on {RegistrationDate}.</p><p><a href="{WebAddress}">{WebAddress}</a></p>');

-- actionType 7: Other actions; PerformSave runs xSurfaceCustomAction.SurfaceSave for the app that names it
INSERT INTO pal_oSurfaceAction (actionType, action) VALUES (7, 'Surface Save');
SET @surfaceSave = LAST_INSERT_ID();
SET @copy = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Copy');

-- the pages the grid's Debtors and Sales buttons go to, and the composite a Composite field shows (the member check)
INSERT INTO pal_oModule (module, control, objectName) VALUES ('Enquiry', 'module/enquiry.ascx', 'enquiry'), ('Sales', 'module/sales.ascx', 'sales');
INSERT INTO pal_oCanvas (name, moduleId) SELECT objectName, recId FROM pal_oModule WHERE objectName IN ('enquiry', 'sales');
INSERT INTO pal_oComposite (composite, canvasId) SELECT 'Member check', recId FROM pal_oCanvas WHERE name = 'mediswitch';
SET @memberCheck = (SELECT canvasId FROM pal_oComposite WHERE composite = 'Member check');

SET @titles = (SELECT recId FROM pal_oSurfaceLookupCategory WHERE lookupCategory = 'Titles');
INSERT INTO pal_oSurfaceLookupCategory (lookupCategory) VALUES ('Genders');
SET @genders = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceLookup (categoryId, display, sequence) VALUES (@genders, 'Female', 1), (@genders, 'Male', 2);

-- Field types (pNums.FieldType): 2 Group, 3 Text, 4 Boolean, 6 Picklist, 7 Date, 22 Button, 24 Composite, 26 Number.
INSERT INTO pal_oSurface (name, surface) VALUES ('registrations', 'Patient registrations');
SET @reg = LAST_INSERT_ID();

CREATE TEMPORARY TABLE seed_part (part VARCHAR(50), type INT, display VARCHAR(50), lookup INT);
INSERT INTO seed_part VALUES ('Title', 6, 'Title', @titles), ('FirstNames', 3, 'First names', 0), ('Surname', 3, 'Surname', 0),
  ('IDPassportNumber', 3, 'ID or passport number', 0), ('DateofBirth', 7, 'Date of birth', 0), ('Gender', 6, 'Gender', @genders),
  ('MobileNumber', 3, 'Mobile number', 0), ('TelephoneH', 3, 'Telephone (home)', 0), ('TelephoneW', 3, 'Telephone (work)', 0),
  ('EmailAddress', 3, 'E-mail address', 0), ('ResidentialAddress', 3, 'Residential address', 0), ('PostalAddress', 3, 'Postal address', 0),
  ('PostalAddress1', 3, 'Postal address 1', 0), ('PostalAddress2', 3, 'Postal address 2', 0), ('PostalAddress3', 3, 'Postal address 3', 0),
  ('PostalAddress4', 3, 'Postal address 4', 0), ('PostalAddress5', 3, 'Postal address 5', 0), ('PostalAddress6', 3, 'Postal address 6', 0),
  ('PhysicalAddress1', 3, 'Physical address 1', 0), ('PhysicalAddress2', 3, 'Physical address 2', 0), ('PhysicalAddress3', 3, 'Physical address 3', 0),
  ('PhysicalAddress4', 3, 'Physical address 4', 0), ('PhysicalAddress5', 3, 'Physical address 5', 0), ('PhysicalAddress6', 3, 'Physical address 6', 0),
  ('EmployerName', 3, 'Employer', 0), ('Occupation', 3, 'Occupation', 0), ('Relationship', 3, 'Relationship', 0),
  ('PatientNumber', 26, 'Patient number', 0), ('RegistrationDate', 7, 'Registration date', 0), ('EmailSent', 4, 'Registration e-mail sent', 0),
  -- buttons: the name after the group's is the case label of surfaceButton_Click
  ('PatientStatus', 22, 'Status: Pending', 0), ('CopyResidentialToPostal', 22, 'Copy residential to postal', 0),
  ('CopyFromPatient', 22, 'Copy from patient', 0), ('CopyFromSpouse', 22, 'Copy from spouse', 0), ('CopyFromMother', 22, 'Copy from mother', 0),
  ('CopyFromFather', 22, 'Copy from father', 0), ('CopyPatientAddress', 22, 'Copy patient address', 0),
  ('CopyAllFromPatient', 22, 'Copy all from patient', 0), ('CopyAllFromSpouse', 22, 'Copy all from spouse', 0);

-- the groups and their fields, in order (field name: group name _ part; the spouse group answers to both spellings the code uses)
CREATE TEMPORARY TABLE seed_group (seq INT, g VARCHAR(100), display VARCHAR(100), parts TEXT);
INSERT INTO seed_group VALUES
  (1, 'PatientProfile', 'Patient profile', 'PatientStatus'),
  (2, 'PatientInformation_PatientDetails', 'Patient details', 'Title,FirstNames,Surname,IDPassportNumber,DateofBirth,Gender,MobileNumber,TelephoneH,TelephoneW,EmailAddress,PatientNumber,RegistrationDate,EmailSent,ResidentialAddress,CopyResidentialToPostal,PostalAddress,PostalAddress1,PostalAddress2,PostalAddress3,PostalAddress4,PostalAddress5,PostalAddress6,PhysicalAddress1,PhysicalAddress2,PhysicalAddress3,PhysicalAddress4,PhysicalAddress5,PhysicalAddress6,EmployerName,Occupation'),
  (3, 'PatientInformation_SpouseDetailsIfapplicable', 'Spouse details (if applicable)', 'CopyPatientAddress,Title,FirstNames,Surname,IDPassportNumber,DateofBirth,Gender,MobileNumber,TelephoneH,TelephoneW,EmailAddress,ResidentialAddress,PostalAddress,EmployerName,Occupation'),
  (4, 'PatientInformation_MotherDetails', 'Mother', 'Title,FirstNames,Surname,IDPassportNumber,DateofBirth,MobileNumber,TelephoneH,TelephoneW,EmailAddress,EmployerName,Occupation'),
  (5, 'PatientInformation_FatherDetails', 'Father', 'Title,FirstNames,Surname,IDPassportNumber,DateofBirth,MobileNumber,TelephoneH,TelephoneW,EmailAddress,EmployerName,Occupation'),
  (6, 'PatientInformation_PersonResponsibleforAccountPayment', 'Person responsible for the account', 'CopyFromPatient,CopyFromSpouse,CopyFromMother,CopyFromFather,Title,FirstNames,Surname,IDPassportNumber,DateofBirth,MobileNumber,TelephoneH,TelephoneW,EmailAddress,PostalAddress1,PostalAddress2,PostalAddress3,PostalAddress4,PostalAddress5,PostalAddress6,PhysicalAddress1,PhysicalAddress2,PhysicalAddress3,PhysicalAddress4,PhysicalAddress5,PhysicalAddress6,EmployerName,Occupation'),
  (7, 'PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid', 'Main member of the medical aid', 'CopyAllFromPatient,CopyAllFromSpouse,Title,FirstNames,Surname,IDPassportNumber,DateofBirth,Gender,MobileNumber,TelephoneH,TelephoneW,EmailAddress,ResidentialAddress,PostalAddress,EmployerName'),
  (8, 'PatientInformation_EmergencyContact', 'Emergency contact', 'CopyFromFather,CopyFromMother,CopyFromSpouse,Title,FirstNames,Surname,MobileNumber,TelephoneH,TelephoneW,Relationship');

INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  SELECT @reg, 0, 2, g, display, seq * 100 FROM seed_group;
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, lookupCategory, isGrid)
  SELECT @reg, f.recId, p.type, CONCAT(g.g, '_', p.part), p.display, g.seq * 100 + FIND_IN_SET(p.part, g.parts), p.lookup,
         g.g = 'PatientInformation_PatientDetails' AND p.part IN ('Surname', 'FirstNames')
  FROM seed_group g JOIN seed_part p ON FIND_IN_SET(p.part, g.parts) JOIN pal_oSurfaceField f ON f.surfaceId = @reg AND f.surfaceFieldName = g.g;
DROP TEMPORARY TABLE seed_part;
DROP TEMPORARY TABLE seed_group;

-- the buttons named after the form's handlers: in the form (MediSwitch, Close) and in the grid's rows (Debtors, Sales,
-- and the Composite field, which opens the canvas of its composite)
SET @profile = (SELECT recId FROM pal_oSurfaceField WHERE surfaceId = @reg AND surfaceFieldName = 'PatientProfile');
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, contentId) VALUES
  (@reg, @profile, 22, 'btnMediswitch', 'Medical aid check', 901, 0, 0),
  (@reg, @profile, 22, 'btnClose', 'Close', 902, 0, 0),
  (@reg, @profile, 22, 'btnDebtors', 'Account', 903, 1, 0),
  (@reg, @profile, 22, 'btnSales', 'Sales', 904, 1, 0),
  (@reg, @profile, 24, 'PatientProfile_MemberCheck', 'Member check', 905, 1, @memberCheck);

INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType) VALUES (@reg, 1, 1, 1);
INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('registrations', 10, @reg);

-- the applicants: the candidate report (a PDF of the item), "Known as" copied from the first names, and every save
-- reported to the administrator (the custom action "Surface Save")
INSERT INTO pal_oSurface (name, surface, surfaceActionId) VALUES ('applicants', 'Applicants', @surfaceSave);
SET @app = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@app, 0, 2, 'ApplicantInformation_ApplicantInformation', 'Applicant information', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required) VALUES
  (@app, @group, 3, 'ApplicantInformation_ApplicantInformation_Surname', 'Surname', 2, 1, 1),
  (@app, @group, 3, 'ApplicantInformation_ApplicantInformation_FirstNames', 'First names', 3, 1, 0);
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, action, actionSource)
  SELECT @app, @group, 3, 'ApplicantInformation_ApplicantInformation_KnownAs', 'Known as', 4, 1, @copy, recId
  FROM pal_oSurfaceField WHERE surfaceFieldName = 'ApplicantInformation_ApplicantInformation_FirstNames';
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@app, @group, 22, 'ApplicantInformation_ApplicantInformation_PRINORACandidateReport', 'Candidate report', 5);
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType) VALUES (@app, 1, 1, 1);
INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('applicants', 10, @app);
