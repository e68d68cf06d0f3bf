-- Child surfaces: the app "consultations" under "patients" (a Grid field on the patients form lists a patient's
-- consultations, with the total of their fees) and its own child "prescriptions" (a Grid field on the consultations
-- form). A child item names its parent item in its hidden Number field ParentSurfaceItemId.
-- Naidoo has two consultations (fees 350.00 and 420.50) and the first has one prescription.
USE pal;

SET @patients = (SELECT recId FROM pal_oSurface WHERE name = 'patients');
INSERT INTO pal_oSurface (name, surface) VALUES ('consultations', 'Consultations');
SET @consultations = LAST_INSERT_ID();
INSERT INTO pal_oSurface (name, surface) VALUES ('prescriptions', 'Prescriptions');
SET @prescriptions = LAST_INSERT_ID();

-- Field types (pNums.FieldType): 2 Group, 3 Text, 7 Date, 11 Grid (of the app named in relationalSurface), 26 Number, 30 Decimal.
-- The grid field of a form sits in a group (BindChildGrid refreshes the group's update panel).
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, relationalSurface)
  SELECT @patients, recId, 11, 'Consultations', 'Consultations', 10, 'consultations' FROM pal_oSurfaceField
  WHERE surfaceId = @patients AND surfaceFieldName = 'PatientDetails';

INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@consultations, 0, 2, 'ConsultationDetails', 'Consultation', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required, isHidden, relationalSurface) VALUES
  (@consultations, @group, 7, 'ConsultationDate', 'Date', 2, 1, 0, 0, ''),
  (@consultations, @group, 3, 'Reason', 'Reason', 3, 1, 1, 0, ''),
  (@consultations, @group, 30, 'Fee', 'Fee', 4, 1, 0, 0, ''),
  (@consultations, @group, 26, 'ParentSurfaceItemId', 'Patient', 5, 0, 0, 1, ''),
  (@consultations, @group, 11, 'Prescriptions', 'Prescriptions', 6, 0, 0, 0, 'prescriptions');

INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@prescriptions, 0, 2, 'PrescriptionDetails', 'Prescription', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required, isHidden) VALUES
  (@prescriptions, @group, 3, 'Medicine', 'Medicine', 2, 1, 1, 0),
  (@prescriptions, @group, 3, 'Dosage', 'Dosage', 3, 1, 0, 0),
  (@prescriptions, @group, 26, 'ParentSurfaceItemId', 'Consultation', 4, 0, 0, 1);

-- Consultations open in their form (edit type 1), prescriptions are edited in their grid row (edit type 2); Staff may view,
-- edit, copy and delete a consultation, edit and delete a prescription, and the consultations grid totals the fees.
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, showAggregate, allowEdit, editAccessType, allowView, viewAccessType,
  allowRemove, removeAccessType, allowClone, cloneAccessType) VALUES
  (@consultations, 1, 1, 1, 3, 1, 3, 1, 3, 1, 3),
  (@prescriptions, 2, 0, 1, 3, 0, 0, 1, 3, 0, 0);
INSERT INTO pal_oSurfaceGridAggregate (surfaceId, surfaceFieldId)
  SELECT @consultations, recId FROM pal_oSurfaceField WHERE surfaceId = @consultations AND surfaceFieldName = 'Fee';

-- Naidoo's consultations and the first one's prescription: items, field data and query-table rows.
SET @naidoo = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @patients);
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES
  (@consultations, 1, '2024-03-05 10:00:00', 1), (@consultations, 1, '2024-04-10 10:00:00', 1);
SET @checkup = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @consultations);
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES (@prescriptions, 1, '2024-03-05 10:30:00', 1);
SET @amoxicillin = LAST_INSERT_ID();

CREATE TEMPORARY TABLE seed_consultation (itemId INT, seen DATETIME, reason VARCHAR(100), fee DECIMAL(18,2));
INSERT INTO seed_consultation VALUES (@checkup, '2024-03-05', 'Check-up', 350.00), (@checkup + 1, '2024-04-10', 'Flu', 420.50);
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar, surfaceFieldValueNum, surfaceFieldValueDecimal, surfaceFieldValueDate)
  SELECT @consultations, c.itemId, f.recId, IF(f.surfaceFieldName = 'Reason', c.reason, ''), IF(f.surfaceFieldName = 'ParentSurfaceItemId', @naidoo, 0),
         IF(f.surfaceFieldName = 'Fee', c.fee, 0), IF(f.surfaceFieldName = 'ConsultationDate', c.seen, '1900-01-01')
  FROM seed_consultation c JOIN pal_oSurfaceField f ON f.surfaceId = @consultations AND f.surfaceFieldTypeId <> 2;
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar, surfaceFieldValueNum)
  SELECT @prescriptions, @amoxicillin, recId, CASE surfaceFieldName WHEN 'Medicine' THEN 'Amoxicillin' WHEN 'Dosage' THEN '500 mg three times a day' ELSE '' END,
         IF(surfaceFieldName = 'ParentSurfaceItemId', @checkup, 0)
  FROM pal_oSurfaceField WHERE surfaceId = @prescriptions AND surfaceFieldTypeId <> 2;

-- pal_surfaceQuery<app>: itemId and a column per field (as xData.SaveSurfaceItemToQueryTable writes them).
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @consultations, ' (itemId INT PRIMARY KEY, ConsultationDetails TEXT NULL,',
  ' ConsultationDate DATETIME NULL, Reason TEXT NULL, Fee DECIMAL(18,2) NULL, ParentSurfaceItemId INT NULL, Prescriptions TEXT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @consultations, ' SELECT itemId, NULL, seen, reason, fee, ?, NULL FROM seed_consultation');
PREPARE statement FROM @query; EXECUTE statement USING @naidoo; DEALLOCATE PREPARE statement;
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @prescriptions, ' (itemId INT PRIMARY KEY, PrescriptionDetails TEXT NULL,',
  ' Medicine TEXT NULL, Dosage TEXT NULL, ParentSurfaceItemId INT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @prescriptions, ' VALUES (?, NULL, ''Amoxicillin'', ''500 mg three times a day'', ?)');
PREPARE statement FROM @query; EXECUTE statement USING @amoxicillin, @checkup; DEALLOCATE PREPARE statement;
DROP TEMPORARY TABLE seed_consultation;
