-- A surface app on a canvas: the template module of the surface controls (oModule 10), the app "patients" with
-- fields of the common types, its picklist, its grid options and three items (field data and query-table rows),
-- and the canvas /pages/patients that shows it. The app's control is generated from the template on first use.
USE pal;

-- A canvas may show a surface app: the canvas page then loads the app's generated control.
ALTER TABLE pal_oCanvas ADD COLUMN surfaceId INT NOT NULL DEFAULT 0;

-- control: the template of the surface controls (surfaceHandler.BuildSurfaceAppTemplate reads it).
INSERT INTO pal_oModule (recId, module, control, objectName) VALUES (10, 'Surface', 'surface/surface_form.ascx', 'surface');

INSERT INTO pal_oSurface (name, surface, isModal) VALUES ('patients', 'Patients', 1);
SET @app = LAST_INSERT_ID();

INSERT INTO pal_oSurfaceLookupCategory (lookupCategory) VALUES ('Titles');
SET @titles = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceLookup (categoryId, display, sequence) VALUES (@titles, 'Mr', 1), (@titles, 'Mrs', 2), (@titles, 'Ms', 3), (@titles, 'Dr', 4);
SET @mr = (SELECT recId FROM pal_oSurfaceLookup WHERE categoryId = @titles AND display = 'Mr');
SET @mrs = (SELECT recId FROM pal_oSurfaceLookup WHERE categoryId = @titles AND display = 'Mrs');
SET @dr = (SELECT recId FROM pal_oSurfaceLookup WHERE categoryId = @titles AND display = 'Dr');

-- Field types (pNums.FieldType): 2 Group, 3 Text, 4 Boolean, 6 Picklist, 7 Date, 26 Number, 30 Decimal.
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@app, 0, 2, 'PatientDetails', 'Patient details', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required, lookupCategory, length) VALUES
  (@app, @group, 6, 'Title', 'Title', 2, 1, 0, @titles, 0),
  (@app, @group, 3, 'Surname', 'Surname', 3, 1, 1, 0, 100),
  (@app, @group, 3, 'FirstNames', 'First names', 4, 1, 0, 0, 100),
  (@app, @group, 7, 'DateOfBirth', 'Date of birth', 5, 1, 0, 0, 0),
  (@app, @group, 26, 'Visits', 'Visits', 6, 1, 0, 0, 0),
  (@app, @group, 30, 'Balance', 'Balance', 7, 1, 0, 0, 0),
  (@app, @group, 4, 'MedicalAid', 'On medical aid', 8, 1, 0, 0, 0),
  (@app, @group, 3, 'Remarks', 'Remarks', 9, 0, 0, 0, 0);

-- The grid: items open in the form (edit type 1) for users from Staff up; Staff may delete them.
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType, allowRemove, removeAccessType)
  VALUES (@app, 1, 1, 3, 1, 3);

-- Three patients: the items, the value of each field in the column of its type, and their query-table rows.
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES
  (@app, 1, '2024-03-01 09:00:00', 1), (@app, 1, '2024-03-02 09:00:00', 1), (@app, 1, '2024-03-03 09:00:00', 1);
SET @first = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @app);

CREATE TEMPORARY TABLE seed_patient (n INT, title INT, surname VARCHAR(100), firstNames VARCHAR(100), born DATETIME, visits INT, balance DECIMAL(18,2), aid TINYINT(1), notes TEXT);
INSERT INTO seed_patient VALUES
  (0, @mrs, 'Naidoo', 'Priya', '1980-05-14', 3, 250.00, 1, ''),
  (1, @mr, 'Botha', 'Johan', '1975-11-02', 1, 0.00, 0, 'Prefers mornings'),
  (2, @dr, 'Mokoena', 'Thandi', '1990-01-30', 7, 1200.50, 1, '');

INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldLookupID, surfaceFieldValueChar, surfaceFieldValueNum, surfaceFieldValueDecimal, surfaceFieldValueDate, surfaceFieldValueBool)
  SELECT @app, @first + p.n, f.recId,
         IF(f.surfaceFieldName = 'Title', p.title, 0),
         CASE f.surfaceFieldName WHEN 'Surname' THEN p.surname WHEN 'FirstNames' THEN p.firstNames WHEN 'Remarks' THEN p.notes ELSE '' END,
         IF(f.surfaceFieldName = 'Visits', p.visits, 0),
         IF(f.surfaceFieldName = 'Balance', p.balance, 0),
         IF(f.surfaceFieldName = 'DateOfBirth', p.born, '1900-01-01'),
         IF(f.surfaceFieldName = 'MedicalAid', p.aid, 0)
  FROM seed_patient p JOIN pal_oSurfaceField f ON f.surfaceId = @app AND f.surfaceFieldTypeId <> 2;

-- pal_surfaceQuery<app>: itemId and a column per field (as xData.SaveSurfaceItemToQueryTable writes them).
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @app, ' (itemId INT PRIMARY KEY, PatientDetails TEXT NULL, Title INT NULL, Surname TEXT NULL,',
  ' FirstNames TEXT NULL, DateOfBirth DATETIME NULL, Visits INT NULL, Balance DECIMAL(18,2) NULL, MedicalAid TINYINT(1) NULL, Remarks TEXT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @app, ' SELECT ? + n, NULL, title, surname, firstNames, born, visits, balance, aid, notes FROM seed_patient');
PREPARE statement FROM @query; EXECUTE statement USING @first; DEALLOCATE PREPARE statement;
DROP TEMPORARY TABLE seed_patient;

INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('patients', 10, @app);
