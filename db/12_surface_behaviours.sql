-- Field behaviours: the app PatientInformation at http://127.0.0.1:8080/pages/patientinformation, whose fields react
-- on change (isAutoPostback: VAT, Age, Gender, a reason, fields made visible) and are calculated on save (Divide, a
-- Lookup in the range surface "bands", an item code), with a unique field and a content field; the item codes of
-- the Administrator. (LAST_INSERT_ID() is the id of the first row an INSERT writes.)
USE pal;

SET @divide = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Divide');
SET @lookup = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Lookup');
SET @age = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Age');
SET @vat = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'VAT');
SET @gender = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Gender');
SET @nextCode = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Next code');
SET @visible = (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Visible');

-- The range surface of the Lookup: an amount from *_Bottom to *_Top is in the band *_Lookup (its query table is what
-- the Lookup reads; the lowest band has no bottom, the highest no top; "Large" is stored before "Medium").
INSERT INTO pal_oSurface (name, surface) VALUES ('bands', 'Account bands');
SET @bands = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid) VALUES
  (@bands, 30, 'Bands_Bottom', 'From', 1, 1), (@bands, 30, 'Bands_Top', 'To', 2, 1), (@bands, 3, 'Bands_Lookup', 'Band', 3, 1);
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated) VALUES
  (@bands, 4, '2024-03-01 09:00:00'), (@bands, 4, '2024-03-01 09:00:00'), (@bands, 4, '2024-03-01 09:00:00');
SET @firstBand = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @bands);
CREATE TEMPORARY TABLE seed_band (n INT, bottom DECIMAL(18,2), top DECIMAL(18,2), band VARCHAR(20));
INSERT INTO seed_band VALUES (0, 0, 500, 'Small'), (1, 2000.01, 0, 'Large'), (2, 500.01, 2000, 'Medium');
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar, surfaceFieldValueDecimal)
  SELECT @bands, @firstBand + b.n, f.recId, IF(f.surfaceFieldName = 'Bands_Lookup', b.band, ''),
         CASE f.surfaceFieldName WHEN 'Bands_Bottom' THEN b.bottom WHEN 'Bands_Top' THEN b.top ELSE 0 END
  FROM seed_band b JOIN pal_oSurfaceField f ON f.surfaceId = @bands;
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @bands, ' (itemId INT PRIMARY KEY, Bands_Bottom DECIMAL(18,2) NULL, Bands_Top DECIMAL(18,2) NULL, Bands_Lookup TEXT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @bands, ' SELECT ? + n, NULLIF(bottom, 0), NULLIF(top, 0), band FROM seed_band');
PREPARE statement FROM @query; EXECUTE statement USING @firstBand; DEALLOCATE PREPARE statement;
DROP TEMPORARY TABLE seed_band;

-- The picklists: a referral that wants a reason when it is "Other", yes or no, and conditions (a box each).
INSERT INTO pal_oSurfaceLookupCategory (lookupCategory) VALUES ('Referred by');
SET @referral = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceLookup (categoryId, display, wantsReason, sequence) VALUES (@referral, 'Doctor', 0, 1), (@referral, 'Other', 1, 2);
INSERT INTO pal_oSurfaceLookupCategory (lookupCategory) VALUES ('Yes or no');
SET @yesNo = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceLookup (categoryId, display, sequence) VALUES (@yesNo, 'Yes', 1), (@yesNo, 'No', 2);
INSERT INTO pal_oSurfaceLookupCategory (lookupCategory) VALUES ('Conditions');
SET @conditions = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceLookup (categoryId, display, wantsReason, sequence) VALUES (@conditions, 'Asthma', 0, 1), (@conditions, 'Diabetes', 0, 2), (@conditions, 'Other', 1, 3);

-- The app. Types (pNums.FieldType): 2 Group, 3 Text, 4 Boolean, 6 Picklist, 7 Date, 9 Radio, 18 Content,
-- 25 CheckBoxList, 26 Number, 30 Decimal, 34 HiddenText, 35 Calculation. Action types: 1 calculation, 5 item code, 7 other.
INSERT INTO pal_oSurface (name, surface) VALUES ('PatientInformation', 'Patient information');
SET @app = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES
  (@app, 2, 'PatientInformation_PatientDetails', 'Patient details', 1);
SET @details = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, isAutoPostback, isUnique) VALUES
  (@app, @details, 3, 'PatientInformation_PatientDetails_IDNumber', 'ID number', 3, 1, 1, 1),
  (@app, @details, 3, 'PatientInformation_PatientDetails_Surname', 'Surname', 2, 1, 0, 0);
SET @idNumber = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, actionType, action, actionSource) VALUES
  (@app, @details, 3, 'PatientInformation_PatientDetails_Gender', 'Gender', 4, 1, 1, @gender, @idNumber);
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, isAutoPostback) VALUES
  (@app, @details, 7, 'PatientInformation_PatientDetails_DateofBirth', 'Date of birth', 5, 1, 1);
SET @born = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, actionType, action, actionSource) VALUES
  (@app, @details, 26, 'PatientInformation_PatientDetails_Age', 'Age', 6, 1, 1, @age, @born),
  (@app, @details, 35, 'PatientInformation_PatientDetails_FileNumber', 'File number', 7, 1, 5, @nextCode, 0),
  (@app, @details, 34, 'PatientInformation_PatientDetails_ExamNumber', 'Exam number', 8, 0, 5, @nextCode, 0);
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isAutoPostback, lookupCategory) VALUES
  (@app, @details, 9, 'PatientInformation_PatientDetails_MedicalAid', 'On medical aid', 10, 1, @yesNo),
  (@app, @details, 6, 'PatientInformation_PatientDetails_Referral', 'Referred by', 9, 1, @referral);
SET @onAid = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isAutoPostback, lookupCategory) VALUES
  (@app, @details, 25, 'PatientInformation_PatientDetails_Conditions', 'Conditions', 12, 1, @conditions);
SET @conditionsField = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, actionType, action, actionSource, actionValue) VALUES
  (@app, @details, 3, 'PatientInformation_PatientDetails_MedicalAidNumber', 'Member number', 11, 7, @visible, @onAid, 'Yes'),
  (@app, @details, 3, 'PatientInformation_PatientDetails_Medication', 'Diabetes medication', 13, 7, @visible, @conditionsField, 'Diabetes');

-- Billing: the VAT of the amount on change; on save the amount per visit (Divide) and its band (Lookup in "bands").
INSERT INTO pal_oSurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES
  (@app, 2, 'PatientInformation_Billing', 'Billing', 20);
SET @billing = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, isAutoPostback) VALUES
  (@app, @billing, 30, 'PatientInformation_Billing_Amount', 'Amount', 21, 1, 1);
SET @amount = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid) VALUES
  (@app, @billing, 26, 'PatientInformation_Billing_Visits', 'Visits', 23, 0);
SET @visits = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, actionType, action, actionSource, actionValue) VALUES
  (@app, @billing, 30, 'PatientInformation_Billing_VAT', 'VAT', 22, 1, 1, @vat, @amount, ''),
  (@app, @billing, 35, 'PatientInformation_Billing_PerVisit', 'Per visit', 24, 1, 1, @divide, @amount, @visits),
  (@app, @billing, 35, 'PatientInformation_Billing_Band', 'Band', 25, 1, 1, @lookup, @amount, @bands);
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, contentId) VALUES
  (@app, @billing, 18, 'PatientInformation_Billing_Claims', 'Claims', 26, (SELECT recId FROM pal_oContent WHERE title = 'Medical aid claims'));

-- The check box that shows the employer's details (a group inside its own, so that they show together).
INSERT INTO pal_oSurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES
  (@app, 2, 'PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid', 'Main member', 30);
SET @member = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isAutoPostback) VALUES
  (@app, @member, 2, 'PatientInformation_EmployerDetailsInjuryonDuty', 'Employer', 32, 0),
  (@app, @member, 4, 'PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryonDuty', 'Injury on duty', 31, 1);
SET @employer = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES
  (@app, @employer, 3, 'PatientInformation_EmployerDetailsInjuryonDuty_EmployerName', 'Employer name', 33);

-- Items open in the form for users from Staff up; the Administrator draws file numbers P1001 to P1999.
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType) VALUES (@app, 1, 1, 3);
INSERT INTO pal_oSurfaceItemCode (userId, prefix, startNumber, endNumber, status)
  SELECT recId, 'P', 1001, 1999, 'Active' FROM pal_oUser WHERE email = 'admin@example.com';

INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('patientinformation', 10, @app);

-- Sum on save: a patient's consultation fees, the total of the Fee of the patient's consultations (actionValue the child
-- app, actionSource its field), listed in the patients grid; Naidoo's stored total is that of the consultations of db/08.
SET @patients = (SELECT recId FROM pal_oSurface WHERE name = 'patients');
SET @consultations = (SELECT recId FROM pal_oSurface WHERE name = 'consultations');
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, actionType, action, actionSource, actionValue)
  SELECT @patients, g.recId, 35, 'Fees', 'Consultation fees', 9, 1, 6, (SELECT recId FROM pal_oSurfaceAction WHERE action = 'Sum'), fee.recId, @consultations
  FROM pal_oSurfaceField g JOIN pal_oSurfaceField fee ON fee.surfaceId = @consultations AND fee.surfaceFieldName = 'Fee'
  WHERE g.surfaceId = @patients AND g.surfaceFieldName = 'PatientDetails';
SET @fees = LAST_INSERT_ID();
SET @naidoo = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @patients);
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueDecimal)
  VALUES (@patients, @naidoo, @fees, 770.50);
SET @query = CONCAT('ALTER TABLE pal_surfaceQuery', @patients, ' ADD COLUMN Fees TEXT NULL');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('UPDATE pal_surfaceQuery', @patients, ' SET Fees = ''770.50'' WHERE itemId = ?');
PREPARE statement FROM @query; EXECUTE statement USING @naidoo; DEALLOCATE PREPARE statement;
