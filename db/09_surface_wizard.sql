-- A wizard surface app (isWizzard) on its canvas /pages/enrolment: three tabs (the steps) with their fields, grid
-- options that show the wizard status, and one item left half-way (its last tab completed is the second tab).
USE pal;

INSERT INTO pal_oSurface (name, surface, isModal, isWizzard) VALUES ('enrolment', 'Enrolment', 1, 1);
SET @app = LAST_INSERT_ID();

-- Field types (pNums.FieldType): 1 Tab (a step of the wizard), 3 Text, 4 Boolean.
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES
  (@app, 0, 1, 'Applicant', 'Applicant', 1), (@app, 0, 1, 'Contact', 'Contact', 10), (@app, 0, 1, 'Declaration', 'Declaration', 20);
SET @applicant = (SELECT recId FROM pal_oSurfaceField WHERE surfaceId = @app AND surfaceFieldName = 'Applicant');
SET @contact = (SELECT recId FROM pal_oSurfaceField WHERE surfaceId = @app AND surfaceFieldName = 'Contact');
SET @declaration = (SELECT recId FROM pal_oSurfaceField WHERE surfaceId = @app AND surfaceFieldName = 'Declaration');
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required, length) VALUES
  (@app, @applicant, 3, 'Surname', 'Surname', 2, 1, 1, 100),
  (@app, @applicant, 3, 'FirstNames', 'First names', 3, 1, 0, 100),
  (@app, @contact, 3, 'Email', 'Email', 11, 1, 1, 200),
  (@app, @contact, 3, 'Phone', 'Phone', 12, 0, 0, 30),
  (@app, @declaration, 4, 'Agreed', 'I agree to the terms', 21, 1, 0, 0),
  (@app, @declaration, 3, 'Comments', 'Comments', 22, 0, 0, 200);

-- The grid: every user may open an item in the form; a column shows whether its wizard is completed.
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType, showWizardStatus)
  VALUES (@app, 1, 1, 1, 1);

-- The item left half-way: the applicant's tab is filled in, and the wizard reopens at the contact tab.
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated, isActive, isWizardCompleted, lastTabCompleted)
  VALUES (@app, 2, '2024-04-01 10:00:00', 1, 0, @contact);
SET @item = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar)
  SELECT @app, @item, recId, IF(surfaceFieldName = 'Surname', 'Halfway', 'Hana') FROM pal_oSurfaceField
  WHERE surfaceId = @app AND surfaceFieldName IN ('Surname', 'FirstNames');

-- pal_surfaceQuery<app>: itemId and a column per field (as xData.SaveSurfaceItemToQueryTable writes them).
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @app, ' (itemId INT PRIMARY KEY, Applicant TEXT NULL, Surname TEXT NULL,',
  ' FirstNames TEXT NULL, Contact TEXT NULL, Email TEXT NULL, Phone TEXT NULL, Declaration TEXT NULL, Agreed TINYINT(1) NULL, Comments TEXT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @app, ' (itemId, Surname, FirstNames) VALUES (?, ?, ?)');
PREPARE statement FROM @query; EXECUTE statement USING @item, 'Halfway', 'Hana'; DEALLOCATE PREPARE statement;

INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('enrolment', 10, @app);
