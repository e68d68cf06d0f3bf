-- The view of an item (?mode=view) and the compare view: the app "projects" (/pages/projects) whose grid lets everyone
-- View its items and Staff (and up) Edit and Copy them, with a Grid field of its child app "milestones" (each milestone
-- names its project in ParentSurfaceItemId). Both compare two items side by side (columnCount 2) by their first field
-- that is a filter and comparable; the Grid field is comparable too. Apollo has two milestones.
USE pal;

INSERT INTO pal_oSurface (name, surface, isModal, columnCount) VALUES ('projects', 'Projects', 1, 2);
SET @projects = LAST_INSERT_ID();
INSERT INTO pal_oSurface (name, surface, columnCount) VALUES ('milestones', 'Milestones', 2);
SET @milestones = LAST_INSERT_ID();

-- Field types (pNums.FieldType): 2 Group, 3 Text, 7 Date, 11 Grid (of the app named in relationalSurface), 26 Number.
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES (@projects, 0, 2, 'ProjectDetails', 'Project', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required, isFilter, isComparable, relationalSurface) VALUES
  (@projects, @group, 3, 'ProjectName', 'Project', 2, 1, 1, 1, 1, ''), (@projects, @group, 3, 'Client', 'Client', 3, 1, 0, 0, 0, ''),
  (@projects, @group, 26, 'Budget', 'Budget', 4, 1, 0, 0, 0, ''), (@projects, @group, 11, 'Milestones', 'Milestones', 5, 0, 0, 0, 1, 'milestones');
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence) VALUES (@milestones, 0, 2, 'MilestoneDetails', 'Milestone', 1);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, required, isHidden, isFilter, isComparable) VALUES
  (@milestones, @group, 3, 'Milestone', 'Milestone', 2, 1, 1, 0, 1, 1), (@milestones, @group, 7, 'Due', 'Due', 3, 1, 0, 0, 0, 0),
  (@milestones, @group, 26, 'ParentSurfaceItemId', 'Project', 4, 0, 0, 1, 0, 0);

-- Items open in their form (edit type 1).
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType, allowView, viewAccessType, allowClone, cloneAccessType) VALUES
  (@projects, 1, 1, 3, 1, 1, 1, 3), (@milestones, 1, 1, 3, 1, 1, 0, 0);

-- The projects and Apollo's milestones: items, field data and query-table rows.
CREATE TEMPORARY TABLE seed_view (app INT, n INT, a VARCHAR(100), b VARCHAR(100), num INT, due DATETIME);
INSERT INTO seed_view VALUES (@projects, 0, 'Apollo', 'Acme', 1000, NULL), (@projects, 1, 'Borealis', 'Bolt Ltd', 2500, NULL), (@projects, 2, 'Cassini', 'Cole & Co', 400, NULL),
  (@milestones, 0, 'Design', NULL, 0, '2024-06-01'), (@milestones, 1, 'Launch', NULL, 0, '2024-09-01');
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated, isActive) SELECT app, 1, '2024-05-01 09:00:00', 1 FROM seed_view ORDER BY app, n;
SET @apollo = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @projects);
SET @design = (SELECT MIN(recId) FROM pal_oSurfaceItem WHERE surfaceId = @milestones);
UPDATE seed_view SET num = @apollo WHERE app = @milestones;
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar, surfaceFieldValueNum, surfaceFieldValueDate)
  SELECT s.app, IF(s.app = @projects, @apollo, @design) + s.n, f.recId, CASE WHEN f.surfaceFieldTypeId <> 3 THEN '' WHEN f.sequence = 2 THEN s.a ELSE s.b END,
         IF(f.surfaceFieldTypeId = 26, s.num, 0), IF(f.surfaceFieldTypeId = 7, s.due, '1900-01-01')
  FROM seed_view s JOIN pal_oSurfaceField f ON f.surfaceId = s.app AND f.surfaceFieldTypeId NOT IN (2, 11);

-- pal_surfaceQuery<app>: itemId and a column per field (as xData.SaveSurfaceItemToQueryTable writes them).
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @projects, ' (itemId INT PRIMARY KEY, ProjectDetails TEXT NULL, ProjectName TEXT NULL, Client TEXT NULL, Budget INT NULL, Milestones TEXT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @projects, ' SELECT ? + n, NULL, a, b, num, NULL FROM seed_view WHERE app = ?');
PREPARE statement FROM @query; EXECUTE statement USING @apollo, @projects; DEALLOCATE PREPARE statement;
SET @query = CONCAT('CREATE TABLE pal_surfaceQuery', @milestones, ' (itemId INT PRIMARY KEY, MilestoneDetails TEXT NULL, Milestone TEXT NULL, Due DATETIME NULL, ParentSurfaceItemId INT NULL)');
PREPARE statement FROM @query; EXECUTE statement; DEALLOCATE PREPARE statement;
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @milestones, ' SELECT ? + n, NULL, a, due, num FROM seed_view WHERE app = ?');
PREPARE statement FROM @query; EXECUTE statement USING @design, @milestones; DEALLOCATE PREPARE statement;
DROP TEMPORARY TABLE seed_view;

INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('projects', 10, @projects);
