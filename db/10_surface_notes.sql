-- Notes, files and pictures on a surface item: a group of the app "patients" with a picture, notes, files and the
-- notes module (a custom control field), and a patient of its own whose note has a file.
USE pal;
SET @app = (SELECT recId FROM pal_oSurface WHERE name = 'patients');

-- The form reads the field data's isActive as the text "True" (surface_form.2.aspx.cs:129); a SET column gives that
-- text for 1 and takes 1 and 0 as written.
ALTER TABLE pal_oSurfaceFieldData MODIFY isActive SET('True') NOT NULL DEFAULT 'True';

-- The notes module: a custom control field names it (controlledValue); the form shows it as {objectName}{field}.
INSERT INTO pal_oModule (module, control, objectName) VALUES ('Notes', 'module/surfacenotes.ascx', 'notes');
SET @notes = LAST_INSERT_ID();

-- Field types (pNums.FieldType): 2 Group, 27 Notes, 28 Attachments, 33 PicturePicker, 44 CustomControl; no grid columns.
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@app, 0, 2, 'NotesAndFiles', 'Notes and files', 20);
SET @group = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, controlledValue) VALUES
  (@app, @group, 33, 'Photo', 'Photo', 21, ''),
  (@app, @group, 27, 'ClinicalNotes', 'Clinical notes', 22, ''),
  (@app, @group, 28, 'Documents', 'Documents', 23, ''),
  (@app, @group, 44, 'NotesModule', 'Notes', 24, @notes);

-- A patient with a note (moduleId 1 = surface item, typeId 1 = a user's note) and the note's file (moduleId 2 = note).
INSERT INTO pal_oSurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES (@app, 1, '2024-03-04 09:00:00', 1);
SET @item = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar)
  SELECT @app, @item, recId, IF(surfaceFieldName = 'Surname', 'Pillay', 'Ravi') FROM pal_oSurfaceField
  WHERE surfaceId = @app AND surfaceFieldName IN ('Surname', 'FirstNames');
SET @query = CONCAT('INSERT INTO pal_surfaceQuery', @app, ' (itemId, Surname, FirstNames) VALUES (?, ''Pillay'', ''Ravi'')');
PREPARE statement FROM @query; EXECUTE statement USING @item; DEALLOCATE PREPARE statement;

INSERT INTO pal_oNote (moduleId, entityId, fieldName, typeId, title, caption, userIdSaved, dateSaved)
  VALUES (1, @item, 'ClinicalNotes', 1, 'Sam (2024/03/04 09:30)', 'Referred to the physiotherapist.', 1, '2024-03-04 09:30:00');
INSERT INTO pal_oAttachment (moduleId, entityId, fieldName, typeId, display, fileName, folderName, userIdSaved, dateSaved)
  VALUES (2, LAST_INSERT_ID(), 'ClinicalNotes', 2, 'Referral letter', 'referral.txt', 'seed', 1, '2024-03-04 09:30:00');
