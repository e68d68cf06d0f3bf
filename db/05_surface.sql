-- The surface engine's tables (one per data class of framework/data, columns = its properties) and views.
-- Strings are stored as '' rather than NULL (xData writes null strings as ''); dates unset are 1900-01-01 (utils.EmptyDate).
USE pal;

-- A row of pal_oSurface: a surface app (a form with its fields, items and grid).
CREATE TABLE pal_oSurface (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL DEFAULT '',
  surface VARCHAR(255) NOT NULL DEFAULT '',
  columnCount INT NOT NULL DEFAULT 0,
  isDisableRequired TINYINT(1) NOT NULL DEFAULT 0,
  isModal TINYINT(1) NOT NULL DEFAULT 0,
  isWizzard TINYINT(1) NOT NULL DEFAULT 0,
  linkUser TINYINT(1) NOT NULL DEFAULT 0,
  surfaceActionId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oSurfaceField: a field of a surface (surfaceFieldTypeId: pNums.FieldType).
CREATE TABLE pal_oSurfaceField (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceId INT NOT NULL DEFAULT 0,
  parentId INT NOT NULL DEFAULT 0,
  surfaceFieldTypeId INT NOT NULL DEFAULT 0,
  surfaceFieldName VARCHAR(255) NOT NULL DEFAULT '',
  surfaceFieldDisplay VARCHAR(255) NOT NULL DEFAULT '',
  sequence INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1,
  accessLevel INT NOT NULL DEFAULT 0,
  action INT NOT NULL DEFAULT 0,
  actionSource INT NOT NULL DEFAULT 0,
  actionType INT NOT NULL DEFAULT 0,
  actionValue TEXT NOT NULL DEFAULT '',
  alternateView TINYINT(1) NOT NULL DEFAULT 0,
  contentId INT NOT NULL DEFAULT 0,
  controlledValue TEXT NOT NULL DEFAULT '',
  controlText TEXT NOT NULL DEFAULT '',
  defaultToCurrent TINYINT(1) NOT NULL DEFAULT 0,
  defaultValue TEXT NOT NULL DEFAULT '',
  isAutoPostback TINYINT(1) NOT NULL DEFAULT 0,
  isComparable TINYINT(1) NOT NULL DEFAULT 0,
  isControlled TINYINT(1) NOT NULL DEFAULT 0,
  isCurrency TINYINT(1) NOT NULL DEFAULT 0,
  isFilter TINYINT(1) NOT NULL DEFAULT 0,
  isGrid TINYINT(1) NOT NULL DEFAULT 0,
  isHidden TINYINT(1) NOT NULL DEFAULT 0,
  isHiddenFromForm TINYINT(1) NOT NULL DEFAULT 0,
  isHiddenFromView TINYINT(1) NOT NULL DEFAULT 0,
  isHiddenFromWizzard TINYINT(1) NOT NULL DEFAULT 0,
  isReadOnly TINYINT(1) NOT NULL DEFAULT 0,
  isUnique TINYINT(1) NOT NULL DEFAULT 0,
  length INT NOT NULL DEFAULT 0,
  lookupCategory INT NOT NULL DEFAULT 0,
  placeholder VARCHAR(255) NOT NULL DEFAULT '',
  relationalFields TEXT NOT NULL DEFAULT '',
  relationalObject VARCHAR(255) NOT NULL DEFAULT '',
  relationalSurface VARCHAR(255) NOT NULL DEFAULT '',
  relationalValues TEXT NOT NULL DEFAULT '',
  required TINYINT(1) NOT NULL DEFAULT 0,
  surfaceDateTypeId INT NOT NULL DEFAULT 0,
  INDEX (surfaceId)
);

-- A row of pal_oSurfaceFieldType: the field types offered (recId = pNums.FieldType).
CREATE TABLE pal_oSurfaceFieldType (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceFieldType VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oSurfaceFieldData: the value of one field for one surface item, in the column of its type.
CREATE TABLE pal_oSurfaceFieldData (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceId INT NOT NULL DEFAULT 0,
  surfaceItemId INT NOT NULL DEFAULT 0,
  surfaceFieldID INT NOT NULL DEFAULT 0,
  surfaceFieldLookupID INT NOT NULL DEFAULT 0,
  surfaceFieldValueChar TEXT NOT NULL DEFAULT '',
  surfaceFieldValueNum INT NOT NULL DEFAULT 0,
  surfaceFieldValueDecimal DECIMAL(18,2) NOT NULL DEFAULT 0,
  surfaceFieldValueDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  surfaceFieldValueTime DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  surfaceFieldValueBool TINYINT(1) NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1,
  INDEX (surfaceItemId),
  INDEX (surfaceFieldID)
);

-- A row of pal_oSurfaceItem: one record of a surface; its values are pal_oSurfaceFieldData rows.
CREATE TABLE pal_oSurfaceItem (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceId INT NOT NULL DEFAULT 0,
  createdBy INT NOT NULL DEFAULT 0,
  dateCreated DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  updatedBy INT NOT NULL DEFAULT 0,
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  isActive TINYINT(1) NOT NULL DEFAULT 1,
  isDeleted TINYINT(1) NOT NULL DEFAULT 0,
  isWizardCompleted TINYINT(1) NOT NULL DEFAULT 0,
  lastTabCompleted INT NOT NULL DEFAULT 0,
  userLink INT NOT NULL DEFAULT 0,
  INDEX (surfaceId)
);

-- A row of pal_oSurfaceAction: an action a field can run (actionType: pNums.ActionType).
CREATE TABLE pal_oSurfaceAction (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  actionType INT NOT NULL DEFAULT 0,
  action VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oSurfaceActionType: the action types (recId = pNums.ActionType).
CREATE TABLE pal_oSurfaceActionType (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  actionType VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oSurfaceLookupCategory: a picklist.
CREATE TABLE pal_oSurfaceLookupCategory (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  lookupCategory VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oSurfaceLookup: an entry of a picklist category.
CREATE TABLE pal_oSurfaceLookup (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  categoryId INT NOT NULL DEFAULT 0,
  display VARCHAR(255) NOT NULL DEFAULT '',
  wantsReason TINYINT(1) NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1,
  INDEX (categoryId)
);

-- A row of pal_oSurfaceGridOptions: how the grid of a surface shows and edits its items.
CREATE TABLE pal_oSurfaceGridOptions (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceId INT NOT NULL DEFAULT 0,
  surfaceGridEditTypeId INT NOT NULL DEFAULT 0,
  isTabbed TINYINT(1) NOT NULL DEFAULT 0,
  showAggregate TINYINT(1) NOT NULL DEFAULT 0,
  showWizardStatus TINYINT(1) NOT NULL DEFAULT 0,
  allowEdit TINYINT(1) NOT NULL DEFAULT 0,
  editAccessType INT NOT NULL DEFAULT 0,
  allowView TINYINT(1) NOT NULL DEFAULT 0,
  viewAccessType INT NOT NULL DEFAULT 0,
  allowRemove TINYINT(1) NOT NULL DEFAULT 0,
  removeAccessType INT NOT NULL DEFAULT 0,
  allowClone TINYINT(1) NOT NULL DEFAULT 0,
  cloneAccessType INT NOT NULL DEFAULT 0,
  INDEX (surfaceId)
);

-- A row of pal_oSurfaceGridAggregate: a field of a surface whose grid shows a total.
CREATE TABLE pal_oSurfaceGridAggregate (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceId INT NOT NULL DEFAULT 0,
  surfaceFieldId INT NOT NULL DEFAULT 0
);

-- A row of pal_oSurfaceItemCode: a range of item codes (prefix + number) issued to a user; lastUsed is the last number taken.
CREATE TABLE pal_oSurfaceItemCode (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  userId INT NOT NULL DEFAULT 0,
  prefix VARCHAR(255) NOT NULL DEFAULT '',
  startNumber INT NOT NULL DEFAULT 0,
  endNumber INT NOT NULL DEFAULT 0,
  lastUsed INT NOT NULL DEFAULT 0,
  status VARCHAR(255) NOT NULL DEFAULT '',
  INDEX (userId)
);

-- A row of pal_oNote: a note on an item or a field (moduleId + entityId, fieldName).
CREATE TABLE pal_oNote (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  moduleId INT NOT NULL DEFAULT 0,
  entityId INT NOT NULL DEFAULT 0,
  fieldName VARCHAR(255) NOT NULL DEFAULT '',
  typeId INT NOT NULL DEFAULT 0,
  title VARCHAR(255) NOT NULL DEFAULT '',
  caption TEXT NOT NULL DEFAULT '',
  customValue TEXT NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1,
  userIdSaved INT NOT NULL DEFAULT 0,
  userIdUpdated INT NOT NULL DEFAULT 0,
  dateSaved DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  INDEX (entityId)
);

-- A row of pal_oNoteType.
CREATE TABLE pal_oNoteType (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  customItem VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oAttachment: a file kept for an item, a field or a note (moduleId + entityId).
CREATE TABLE pal_oAttachment (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  moduleId INT NOT NULL DEFAULT 0,
  entityId INT NOT NULL DEFAULT 0,
  fieldName VARCHAR(255) NOT NULL DEFAULT '',
  typeId INT NOT NULL DEFAULT 0,
  display VARCHAR(255) NOT NULL DEFAULT '',
  fileName VARCHAR(255) NOT NULL DEFAULT '',
  folderName VARCHAR(255) NOT NULL DEFAULT '',
  sourcePath VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1,
  userIdSaved INT NOT NULL DEFAULT 0,
  userIdUpdated INT NOT NULL DEFAULT 0,
  dateSaved DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  INDEX (entityId)
);

-- A row of pal_oTemplate: a message template (templateTypeId: pNums.templateType).
CREATE TABLE pal_oTemplate (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  templateTypeId INT NOT NULL DEFAULT 0,
  templateName VARCHAR(255) NOT NULL DEFAULT '',
  templateContent TEXT NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oComposite: a composite of canvases a surface field can show.
CREATE TABLE pal_oComposite (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  composite VARCHAR(255) NOT NULL DEFAULT '',
  canvasId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oImageMap: an image map marked for a surface item.
CREATE TABLE pal_oImageMap (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceItemId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oMedicalPatientVisitLog: one visit of the patient of a surface item.
CREATE TABLE pal_oMedicalPatientVisitLog (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceItemId INT NOT NULL DEFAULT 0,
  signInDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
  signOutDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00'
);

-- A row of pal_oMedicalPatientComplaints: a complaint recorded for a surface item.
CREATE TABLE pal_oMedicalPatientComplaints (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceItemId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oMedicalPatientDiagnosis: a diagnosis recorded for a surface item.
CREATE TABLE pal_oMedicalPatientDiagnosis (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceItemId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- A row of pal_oMedicalPatientProcedureBooking: a procedure booked for a surface item.
CREATE TABLE pal_oMedicalPatientProcedureBooking (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  surfaceItemId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- What may be shown of a user to other users.
CREATE VIEW pal_ovUserShared AS
  SELECT recId, name, email, TRIM(CONCAT(name, ' ', surname)) AS userDisplay FROM pal_oUser;

-- Notes with the name of the user who saved them.
CREATE VIEW pal_ovNoteDetail AS
  SELECT n.recId, n.moduleId, n.entityId, n.fieldName, n.typeId, n.title, n.caption, n.isActive, n.userIdSaved, n.dateSaved,
         TRIM(CONCAT(IFNULL(u.name, ''), ' ', IFNULL(u.surname, ''))) AS name
  FROM pal_oNote n LEFT JOIN pal_oUser u ON u.recId = n.userIdSaved;

-- The field types (recId = pNums.FieldType), action types (recId = pNums.ActionType) and the actions the code looks up by name.
INSERT INTO pal_oSurfaceFieldType (recId, surfaceFieldType) VALUES
  (1, 'Tab'), (2, 'Group'), (3, 'Text'), (4, 'Boolean'), (5, 'Currency'), (6, 'Picklist'), (7, 'Date'), (8, 'Label'),
  (9, 'RadioButtonList'), (10, 'List'), (11, 'SurfaceModal'), (12, 'LookupAutoPostback'), (13, 'SurfaceInline'), (14, 'Header'), (15, 'File'), (16, 'GroupAccordian'),
  (17, 'TextArea'), (18, 'Content'), (19, 'Line'), (20, 'ReadOnly'), (21, 'Jumpbox'), (22, 'Button'), (23, 'Static'), (24, 'Composite'),
  (25, 'CheckBoxList'), (26, 'Number'), (27, 'Notes'), (28, 'Attachments'), (29, 'Table'), (30, 'Decimal'), (31, 'TrueFalse'), (32, 'Color'),
  (33, 'Image'), (34, 'HiddenText'), (35, 'Calculation'), (36, 'Email'), (37, 'Phone'), (38, 'Address'), (39, 'Gender'), (40, 'Time'),
  (41, 'Signature'), (42, 'MultiPicklist'), (43, 'CapablesLookup'), (44, 'CustomControl'), (45, 'RichTextAreaAdv'), (46, 'DatePickMY'), (47, 'Lookup'), (48, 'DropDown');
INSERT INTO pal_oSurfaceActionType (recId, actionType) VALUES (1, 'Calculation'), (5, 'Item code'), (6, 'Aggregation'), (7, 'Other actions');
INSERT INTO pal_oSurfaceAction (actionType, action) VALUES
  (1, 'Divide'), (1, 'Lookup'), (1, 'Age'), (1, 'VAT'), (1, 'Gender'), (1, 'Copy'), (5, 'Next code'), (6, 'Sum'), (7, 'Visible');
