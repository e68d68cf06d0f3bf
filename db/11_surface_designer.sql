-- The field designer: an app of its own, "suppliers" at /pages/suppliers, whose fields, picklist and grid options the
-- designer's tests change (so that they leave the app "patients" as other tests read it), and the field type VatAmount
-- that the action VAT offers as its source (ddActions_SelectedIndexChanged), with a field of that type and one of
-- type Gender, the source of the actions Gender and Age.
USE pal;

INSERT INTO pal_oSurfaceFieldType (recId, surfaceFieldType) VALUES (128, 'VatAmount');

INSERT INTO pal_oSurface (name, surface, isModal) VALUES ('suppliers', 'Suppliers', 1);
SET @app = LAST_INSERT_ID();

INSERT INTO pal_oSurfaceLookupCategory (lookupCategory) VALUES ('Supplier kinds');
SET @kinds = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceLookup (categoryId, display, sequence) VALUES (@kinds, 'Wholesale', 1), (@kinds, 'Retail', 2);

-- A tab (whose position Save positions stores), a group in it and the fields of the group.
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@app, 0, 1, 'Supplier', 'Supplier', 1);
SET @tab = LAST_INSERT_ID();
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence)
  VALUES (@app, @tab, 2, 'Details', 'Details', 2);
SET @group = LAST_INSERT_ID();
-- Names as the designer writes them ({tab}_{group}_{display}), so that a field edited keeps its name.
INSERT INTO pal_oSurfaceField (surfaceId, parentId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, lookupCategory) VALUES
  (@app, @group, 3, 'Supplier_Details_Name', 'Name', 3, 1, 0),
  (@app, @group, 6, 'Supplier_Details_Kind', 'Kind', 4, 1, @kinds),
  (@app, @group, 30, 'Supplier_Details_CreditLimit', 'Credit limit', 5, 1, 0),
  (@app, @group, 128, 'Supplier_Details_Price', 'Price', 6, 0, 0),
  (@app, @group, 39, 'Supplier_Details_ContactIDnumber', 'Contact ID number', 7, 0, 0),
  (@app, @group, 3, 'Supplier_Details_Fax', 'Fax', 8, 0, 0);

-- Items open in the form for users from Staff up, who may delete them too.
INSERT INTO pal_oSurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, editAccessType, allowRemove, removeAccessType)
  VALUES (@app, 1, 1, 3, 1, 3);

INSERT INTO pal_oCanvas (name, moduleId, surfaceId) VALUES ('suppliers', 10, @app);
