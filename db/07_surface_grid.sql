-- The item jobs of the surface grid, each on an app of its own with its canvas:
--   contacts (/pages/contacts): items open in the form (edit type 1); everyone may view and copy them, Staff up edit
--     and delete them and see the button column Report (access level 3); Administrators see whom each is linked to.
--   tasks (/pages/tasks): Edit turns one row into inputs (edit type 2); stock (/pages/stock): Edit turns every row (type 3).
-- Field types (pNums.FieldType): 2 Group, 3 Text, 4 Boolean, 7 Date, 22 Button, 26 Number, 48 DropDown.
USE pal;

CREATE TEMPORARY TABLE seed_item (app VARCHAR(20), n INT, a VARCHAR(100), b VARCHAR(100), num INT, born DATETIME, flag TINYINT(1), pick VARCHAR(20));
INSERT INTO seed_item VALUES
  ('contacts', 0, 'Ann Adams', 'Acme', 3, NULL, 0, NULL), ('contacts', 1, 'Ben Brown', 'Bolt Ltd', 5, NULL, 0, NULL),
  ('contacts', 2, 'Cara Cole', 'Cole & Co', 1, NULL, 0, NULL), ('contacts', 3, 'Dan Dube', 'Dube Inc', 2, NULL, 0, NULL),
  ('tasks', 0, 'Paint fence', NULL, 4, '2024-05-01', 0, 'Normal'), ('tasks', 1, 'Mow lawn', NULL, 1, '2024-05-02', 1, 'Low'),
  ('stock', 0, 'Bolts', NULL, 100, NULL, 0, NULL), ('stock', 1, 'Nuts', NULL, 250, NULL, 1, NULL);

INSERT INTO pal_oSurfaceLookupCategory (lookupCategory) VALUES ('Priorities');
SET @priorities = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceLookup (categoryId, display, sequence) VALUES (@priorities, 'Low', 1), (@priorities, 'Normal', 2), (@priorities, 'High', 3);

-- contacts
INSERT INTO pal_oSurface (name, surface, isModal, linkUser) VALUES ('contacts', 'Contacts', 1, 1);
SET @app = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES (@app, 0, 2, 'ContactDetails', 'Contact details', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required, accessLevel) VALUES
  (@app, @group, 3, 'FullName', 'Name', 2, 1, 1, 0), (@app, @group, 3, 'Company', 'Company', 3, 1, 0, 0),
  (@app, @group, 26, 'Calls', 'Calls', 4, 1, 0, 0), (@app, @group, 22, 'Report', 'Report', 5, 1, 0, 3);
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType, allowView, viewAccessType, allowRemove, removeAccessType, allowClone, cloneAccessType)
  VALUES (@app, 1, 1, 3, 1, 1, 1, 3, 1, 1);
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated) SELECT @app, 1, '2024-04-01 09:00:00' FROM seed_item WHERE app = 'contacts' ORDER BY n;
SET @first = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @app);
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar, surfaceFieldValueNum)
  SELECT @app, @first + s.n, f.recId, CASE f.surfaceFieldName WHEN 'FullName' THEN s.a WHEN 'Company' THEN s.b ELSE '' END, IF(f.surfaceFieldName = 'Calls', s.num, 0)
  FROM seed_item s JOIN pal_oSurfaceField f ON f.surfaceId = @app AND f.surfaceFieldTypeId <> 2 WHERE s.app = 'contacts';
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @app, ' (itemId INT PRIMARY KEY, ContactDetails TEXT NULL, FullName TEXT NULL, Company TEXT NULL, Calls INT NULL, Report TEXT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @app, ' SELECT ? + n, NULL, a, b, num, \'\' FROM seed_item WHERE app = \'contacts\'');
PREPARE statement FROM @query; EXECUTE statement USING @first; DEALLOCATE PREPARE statement;
INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('contacts', 10, @app);

-- tasks
INSERT INTO pal_oSurface (name, surface, isModal) VALUES ('tasks', 'Tasks', 1);
SET @app = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES (@app, 0, 2, 'TaskDetails', 'Task', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, lookupCategory) VALUES
  (@app, @group, 3, 'Task', 'Task', 2, 1, 0), (@app, @group, 26, 'Hours', 'Hours', 3, 1, 0), (@app, @group, 7, 'Due', 'Due', 4, 1, 0),
  (@app, @group, 4, 'Done', 'Done', 5, 1, 0), (@app, @group, 48, 'Priority', 'Priority', 6, 1, @priorities);
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType, allowRemove, removeAccessType) VALUES (@app, 2, 1, 1, 1, 1);
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated) SELECT @app, 1, '2024-04-01 09:00:00' FROM seed_item WHERE app = 'tasks' ORDER BY n;
SET @first = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @app);
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldLookupID, surfaceFieldValueChar, surfaceFieldValueNum, surfaceFieldValueDate, surfaceFieldValueBool)
  SELECT @app, @first + s.n, f.recId, IF(f.surfaceFieldName = 'Priority', (SELECT recId FROM pal_oSurfaceLookup WHERE categoryId = @priorities AND display = s.pick), 0),
         IF(f.surfaceFieldName = 'Task', s.a, ''), IF(f.surfaceFieldName = 'Hours', s.num, 0), IF(f.surfaceFieldName = 'Due', s.born, '1900-01-01'), IF(f.surfaceFieldName = 'Done', s.flag, 0)
  FROM seed_item s JOIN pal_oSurfaceField f ON f.surfaceId = @app AND f.surfaceFieldTypeId <> 2 WHERE s.app = 'tasks';
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @app, ' (itemId INT PRIMARY KEY, TaskDetails TEXT NULL, Task TEXT NULL, Hours INT NULL, Due DATETIME NULL, Done TINYINT(1) NULL, Priority INT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @app, ' SELECT ? + n, NULL, a, num, born, flag, (SELECT recId FROM pal_oSurfaceLookup WHERE categoryId = ? AND display = pick) FROM seed_item WHERE app = \'tasks\'');
PREPARE statement FROM @query; EXECUTE statement USING @first, @priorities; DEALLOCATE PREPARE statement;
INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('tasks', 10, @app);

-- stock
INSERT INTO pal_oSurface (name, surface, isModal) VALUES ('stock', 'Stock', 1);
SET @app = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES (@app, 0, 2, 'StockDetails', 'Stock', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid) VALUES
  (@app, @group, 3, 'Part', 'Part', 2, 1), (@app, @group, 26, 'Quantity', 'Quantity', 3, 1), (@app, @group, 4, 'Counted', 'Counted', 4, 1);
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType, allowRemove, removeAccessType) VALUES (@app, 3, 1, 1, 1, 1);
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated) SELECT @app, 1, '2024-04-01 09:00:00' FROM seed_item WHERE app = 'stock' ORDER BY n;
SET @first = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @app);
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar, surfaceFieldValueNum, surfaceFieldValueBool)
  SELECT @app, @first + s.n, f.recId, IF(f.surfaceFieldName = 'Part', s.a, ''), IF(f.surfaceFieldName = 'Quantity', s.num, 0), IF(f.surfaceFieldName = 'Counted', s.flag, 0)
  FROM seed_item s JOIN pal_oSurfaceField f ON f.surfaceId = @app AND f.surfaceFieldTypeId <> 2 WHERE s.app = 'stock';
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @app, ' (itemId INT PRIMARY KEY, StockDetails TEXT NULL, Part TEXT NULL, Quantity INT NULL, Counted TINYINT(1) NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @app, ' SELECT ? + n, NULL, a, num, flag FROM seed_item WHERE app = \'stock\'');
PREPARE statement FROM @query; EXECUTE statement USING @first; DEALLOCATE PREPARE statement;
INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('stock', 10, @app);

DROP TEMPORARY TABLE seed_item;
