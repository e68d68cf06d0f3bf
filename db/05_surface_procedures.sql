-- The stored procedures the surface form calls through xData.GetTypedTableByProc (parameters by name).
-- A child item names its parent item in its field "ParentSurfaceItemId" (surfaceFieldValueNum); the query
-- table of a surface is pal_surfaceQuery<surfaceId> (itemId + a column per field, see xData.SaveSurfaceItemToQueryTable).
USE pal;
DELIMITER //

-- The SELECT of the query rows of a surface that belong to one parent item (the parent id is its one
-- parameter), and the column that holds the parent id; rowsSql is NULL when the surface has no query table.
CREATE PROCEDURE sp_ChildSurfaceRows(IN SurfaceID INT, IN ParentFieldId INT, IN RowLimit INT, OUT rowsSql TEXT, OUT linkColumn VARCHAR(255))
BEGIN
  DECLARE tableName VARCHAR(64) DEFAULT CONCAT('pal_surfaceQuery', SurfaceID);
  SET rowsSql = NULL, linkColumn = 'ParentSurfaceItemId';
  IF IFNULL(ParentFieldId, 0) > 0 THEN
    SELECT f.surfaceFieldName INTO linkColumn FROM pal_oSurfaceField f WHERE f.recId = ParentFieldId;
  END IF;
  IF EXISTS (SELECT 1 FROM information_schema.TABLES t WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = tableName) THEN
    -- without the link column no row has a parent
    SET rowsSql = CONCAT('SELECT * FROM `', tableName, '` WHERE ',
      IF(EXISTS (SELECT 1 FROM information_schema.COLUMNS c WHERE c.TABLE_SCHEMA = DATABASE() AND c.TABLE_NAME = tableName AND c.COLUMN_NAME = linkColumn),
         CONCAT('IFNULL(`', REPLACE(linkColumn, '`', '``'), '`, 0)'), '0'),
      ' = ? ORDER BY itemId', IF(IFNULL(RowLimit, 0) > 0, CONCAT(' LIMIT ', RowLimit), ''));
  END IF;
END //

-- The query rows of the child surface SurfaceID under the parent item (0: the rows with no parent), at most RowLimit.
CREATE PROCEDURE sp_GetChildSurfaceData(IN SurfaceID INT, IN ParentSurfaceItemId INT, IN RowLimit INT, IN ParentFieldId INT)
BEGIN
  CALL sp_ChildSurfaceRows(SurfaceID, ParentFieldId, RowLimit, @rowsSql, @linkColumn);
  IF @rowsSql IS NULL THEN
    SELECT 0 AS itemId FROM DUAL WHERE FALSE;
  ELSE
    SET @parentItem = IFNULL(ParentSurfaceItemId, 0);
    PREPARE rowsStatement FROM @rowsSql;
    EXECUTE rowsStatement USING @parentItem;
    DEALLOCATE PREPARE rowsStatement;
  END IF;
END //

-- The same rows summed up in one row: numbers added, dates and ids the first, texts listed once each; no row when there are none.
CREATE PROCEDURE sp_GetChildSurfaceDataSummarized(IN SurfaceID INT, IN ParentSurfaceItemId INT, IN RowLimit INT, IN ParentFieldId INT)
BEGIN
  CALL sp_ChildSurfaceRows(SurfaceID, ParentFieldId, RowLimit, @rowsSql, @linkColumn);
  IF @rowsSql IS NULL THEN
    SELECT 0 AS itemId FROM DUAL WHERE FALSE;
  ELSE
    SET SESSION group_concat_max_len = 1000000;
    SELECT GROUP_CONCAT(CASE
        WHEN c.COLUMN_NAME IN ('itemId', @linkColumn) OR c.DATA_TYPE IN ('date', 'datetime') THEN CONCAT('MIN(`', c.quoted, '`)')
        WHEN c.DATA_TYPE IN ('int', 'decimal', 'tinyint') THEN CONCAT('SUM(`', c.quoted, '`)')
        ELSE CONCAT('GROUP_CONCAT(DISTINCT NULLIF(`', c.quoted, '`, '''') ORDER BY `', c.quoted, '` SEPARATOR '', '')') END,
        ' AS `', c.quoted, '`' ORDER BY c.ORDINAL_POSITION)
      INTO @summary
      FROM (SELECT COLUMN_NAME, DATA_TYPE, ORDINAL_POSITION, REPLACE(COLUMN_NAME, '`', '``') AS quoted FROM information_schema.COLUMNS
            WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = CONCAT('pal_surfaceQuery', SurfaceID)) c;
    SET @summarySql = CONCAT('SELECT ', @summary, ' FROM (', @rowsSql, ') r HAVING COUNT(*) > 0');
    SET @parentItem = IFNULL(ParentSurfaceItemId, 0);
    PREPARE summaryStatement FROM @summarySql;
    EXECUTE summaryStatement USING @parentItem;
    DEALLOCATE PREPARE summaryStatement;
  END IF;
END //

-- The next item code of the user: prefix + the number after lastUsed (at least startNumber) of the first Active range
-- of the user that still has one; "-1" when all the user's Active ranges are used up; no row when the user has none.
CREATE PROCEDURE sp_GetNextSurfaceItemCodeByUserId(IN userId INT)
BEGIN
  IF EXISTS (SELECT 1 FROM pal_oSurfaceItemCode c WHERE c.userId = userId AND c.status = 'Active') THEN
    SELECT IFNULL((SELECT CONCAT(c.prefix, GREATEST(c.lastUsed + 1, c.startNumber)) FROM pal_oSurfaceItemCode c
                   WHERE c.userId = userId AND c.status = 'Active' AND GREATEST(c.lastUsed + 1, c.startNumber) <= c.endNumber
                   ORDER BY c.recId LIMIT 1), '-1') AS code;
  ELSE
    SELECT '' AS code FROM DUAL WHERE FALSE;
  END IF;
END //

-- The temporary table stud1Incomes: for each item under the parent item, its "Type of Income" text and its
-- "... Post Interview ..." amount (deleted items left out).
CREATE PROCEDURE sp_STUD1_PostInterviewIncomes(IN parentItemId INT)
BEGIN
  DROP TEMPORARY TABLE IF EXISTS stud1Incomes;
  CREATE TEMPORARY TABLE stud1Incomes AS
    SELECT items.itemId,
      (SELECT d.surfaceFieldValueChar FROM pal_oSurfaceFieldData d JOIN pal_oSurfaceField f ON f.recId = d.surfaceFieldID
        WHERE d.surfaceItemId = items.itemId AND f.surfaceFieldDisplay = 'Type of Income' ORDER BY d.recId DESC LIMIT 1) AS incomeType,
      (SELECT IFNULL(SUM(d.surfaceFieldValueDecimal), 0) FROM pal_oSurfaceFieldData d JOIN pal_oSurfaceField f ON f.recId = d.surfaceFieldID
        WHERE d.surfaceItemId = items.itemId AND f.surfaceFieldDisplay LIKE '%Post Interview%') AS amount
    FROM (SELECT DISTINCT link.surfaceItemId AS itemId
          FROM pal_oSurfaceFieldData link
          JOIN pal_oSurfaceField lf ON lf.recId = link.surfaceFieldID AND lf.surfaceFieldName = 'ParentSurfaceItemId'
          JOIN pal_oSurfaceItem i ON i.recId = link.surfaceItemId AND i.isDeleted = 0
          WHERE link.surfaceFieldValueNum = parentItemId) items;
END //

-- One row with a column per type of income (named by the type) holding the total of the Post Interview amounts
-- of that type over the items under the application item; no row when there is none.
CREATE PROCEDURE sp_STUD1_CalculateTotalMonthlyIncomePostInterview(IN surfaceItemId INT)
BEGIN
  CALL sp_STUD1_PostInterviewIncomes(surfaceItemId);
  SET SESSION group_concat_max_len = 1000000;
  SET @pivot = NULL;
  SELECT GROUP_CONCAT(DISTINCT CONCAT('SUM(IF(incomeType = ', QUOTE(incomeType), ', amount, 0)) AS `', REPLACE(incomeType, '`', '``'), '`'))
    INTO @pivot FROM stud1Incomes WHERE IFNULL(incomeType, '') <> '';
  IF @pivot IS NULL THEN
    SELECT 0 AS total FROM DUAL WHERE FALSE;
  ELSE
    SET @pivotSql = CONCAT('SELECT ', @pivot, ' FROM stud1Incomes');
    PREPARE pivotStatement FROM @pivotSql;
    EXECUTE pivotStatement;
    DEALLOCATE PREPARE pivotStatement;
  END IF;
  DROP TEMPORARY TABLE stud1Incomes;
END //

-- The portion of the application item's total monthly income (Post Interview) per person under it: the total
-- divided by the number of items under it (0 when there is none); no row when the item is not one of the surface.
CREATE PROCEDURE sp_STUD1_CalculatePortionOfTotalMonthlyIncome(IN surfaceId INT, IN surfaceItemId INT)
BEGIN
  IF EXISTS (SELECT 1 FROM pal_oSurfaceItem i WHERE i.recId = surfaceItemId AND i.surfaceId = surfaceId) THEN
    CALL sp_STUD1_PostInterviewIncomes(surfaceItemId);
    SELECT IF(COUNT(*) = 0, 0, ROUND(SUM(amount) / COUNT(*), 2)) AS portionOfIncome FROM stud1Incomes;
    DROP TEMPORARY TABLE stud1Incomes;
  ELSE
    SELECT 0 AS portionOfIncome FROM DUAL WHERE FALSE;
  END IF;
END //

DELIMITER ;
