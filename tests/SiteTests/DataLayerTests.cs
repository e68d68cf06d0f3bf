/*
 * Exercises the typed row helpers of xData and the surface query-table calls against a live
 * database. Save is the single insert path, and Surface, Field and Item build on it so each test
 * creates its own surface, fields, items and values. Item saves every value row first and then
 * calls SaveSurfaceItemToQueryTable, so the item's flattened query row reflects the complete set
 * that later reads depend on. Random category and user numbers keep criteria from matching rows
 * left by other runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using framework_business;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// The data layer the surface form rests on, against the MariaDB of scripts/start.sh (no page uses it yet).
    /// Each test makes its own surfaces, items and values.
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Passes the row's runtime type to SaveTyped, so one helper serves notes, surfaces,
        /// fields, items, lookups and values; the returned int is used as the new record's recId.
        /// </summary>
        private static int Save(object row)
        {
            return xData.SaveTyped("recId", row.GetType(), row, "pal_");
        }

        /// <summary>
        /// Adds an active field of the given type to the surface and returns its id; only the
        /// income test passes a display caption.
        /// </summary>
        private static int Field(int surfaceId, string name, pNums.FieldType type, string display = "")
        {
            return Save(new oSurfaceField { surfaceId = surfaceId, surfaceFieldName = name, surfaceFieldTypeId = (int)type, surfaceFieldDisplay = display, isActive = true });
        }

        /// <summary>A new item of the surface with its values (field id → value data), under the parent item when one is given.</summary>
        private static int Item(int surfaceId, Dictionary<int, oSurfaceFieldData> values, int parentFieldId = 0, int parentItemId = 0)
        {
            // The item is saved first because each value row needs its id.
            int itemId = Save(new oSurfaceItem { surfaceId = surfaceId, isActive = true, dateCreated = DateTime.Now });
            // The parent link is stored as a numeric value under parentFieldId, overwriting any
            // entry the caller put under that key. Because the test is on the field id, a
            // parentItemId of 0 is still saved as a link.
            if (parentFieldId > 0)
                values[parentFieldId] = new oSurfaceFieldData { surfaceFieldValueNum = parentItemId };
            foreach (KeyValuePair<int, oSurfaceFieldData> value in values)
            {
                // Each value row is stamped with surface, item and field (the dictionary key), so
                // callers give only the value itself.
                value.Value.surfaceId = surfaceId;
                value.Value.surfaceItemId = itemId;
                value.Value.surfaceFieldID = value.Key;
                Save(value.Value);
            }
            // Runs only after every value is saved; the grid-style reads below go through this
            // query row, not the value rows.
            xData.SaveSurfaceItemToQueryTable(surfaceId, itemId);
            return itemId;
        }

        private static int Surface()
        {
            // Eight hex characters of a new GUID keep surface names apart between tests and runs.
            return Save(new oSurface { name = "test" + Guid.NewGuid().ToString("N").Substring(0, 8), isActive = true });
        }

        [Fact]
        public void TypedRowIsSavedReadAndUpdated()
        {
            // caption and dateUpdated are left unset so the read below shows their defaults.
            var note = new oNote { title = "first", entityId = 7, isActive = true, dateSaved = new DateTime(2024, 3, 1, 10, 30, 0) };
            int id = Save(note);
            Assert.True(id > 0);

            // the read ignores the key field argument (callers pass "rcId"); a null string comes back as "", an unset date as 1900-01-01
            var read = (oNote)xData.GetTypedByCriteriaSpecific("rcId", typeof(oNote), "recId", id.ToString(), "", "pal_")[0];
            Assert.Equal(("first", 7, true, new DateTime(2024, 3, 1, 10, 30, 0)), (read.title, read.entityId, read.isActive, read.dateSaved));
            Assert.Equal("", read.caption);
            Assert.Equal(new DateTime(1900, 1, 1), read.dateUpdated);

            read.title = "changed";
            read.isActive = false;
            // Update succeeds on an existing key; the last assert shows it returns false when the
            // key matches no row.
            Assert.True(xData.UpdateTyped("recId", id.ToString(), typeof(oNote), read, "pal_"));
            // This read passes "recId" as key field, the earlier one "rcId"; both return the row.
            var again = (oNote)xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", id.ToString(), "", "pal_")[0];
            Assert.Equal(("changed", false), (again.title, again.isActive));
            Assert.False(xData.UpdateTyped("recId", "-1", typeof(oNote), read, "pal_"));
        }

        [Fact]
        public void CriteriaMatchBooleansAndValueLists()
        {
            // A category in the range 100000 to int.MaxValue makes the criteria match only the
            // three lookups saved here.
            int category = new Random().Next(100000, int.MaxValue);
            Save(new oSurfaceLookup { categoryId = category, display = "late", wantsReason = true });
            Save(new oSurfaceLookup { categoryId = category, display = "ill", wantsReason = false });
            Save(new oSurfaceLookup { categoryId = category, display = "away", wantsReason = false });

            // callers put a bool into the values ("5,True") and lists as "~()a|b"
            var reasons = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", category + "," + true, "", "pal_");
            // Of the three, only "late" has wantsReason set, so the bool criterion leaves one row.
            Assert.Equal(new[] { "late" }, reasons.Cast<oSurfaceLookup>().Select(l => l.display));
            // The "display" ordering argument sorts the two listed rows, which is why "away" comes
            // before "ill".
            var listed = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,display", category + ",~()ill|away", "display", "pal_");
            Assert.Equal(new[] { "away", "ill" }, listed.Cast<oSurfaceLookup>().Select(l => l.display));
        }

        [Fact]
        public void QueryRowFollowsTheItem()
        {
            int surface = Surface();
            int name = Field(surface, "Name", pNums.FieldType.Text), count = Field(surface, "Count", pNums.FieldType.Number);
            int item = Item(surface, new Dictionary<int, oSurfaceFieldData> {
                { name, new oSurfaceFieldData { surfaceFieldValueChar = "Ann" } }, { count, new oSurfaceFieldData { surfaceFieldValueNum = 3 } } });

            // Single proves the item has exactly one query row, with one column per field name.
            DataRow row = xData.GetSurfaceQueryItemData(surface, item, false).Rows.Cast<DataRow>().Single();
            Assert.Equal(("Ann", 3), ((string)row["Name"], Convert.ToInt32(row["Count"])));

            // a changed value and a field added later: the same row is rewritten with a new column
            var data = (oSurfaceFieldData)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId,surfaceFieldID", item + "," + name, "", "pal_")[0];
            data.surfaceFieldValueChar = "Bea";
            xData.UpdateTyped("recId", data.recId.ToString(), typeof(oSurfaceFieldData), data, "pal_");
            // A field added after the item exists; its value is saved directly, bypassing Item, so
            // the query table is rebuilt by hand below.
            int amount = Field(surface, "Amount", pNums.FieldType.Currency);
            Save(new oSurfaceFieldData { surfaceId = surface, surfaceItemId = item, surfaceFieldID = amount, surfaceFieldValueDecimal = 12.5m });
            xData.SaveSurfaceItemToQueryTable(surface, item);

            DataTable all = xData.GetSurfaceDataAll(surface, true, false);
            // The same single row carries both the changed text and the new Amount column.
            Assert.Equal(("Bea", 12.5m), ((string)all.Rows.Cast<DataRow>().Single()["Name"], Convert.ToDecimal(all.Rows[0]["Amount"])));

            xData.DeleteSurfaceItemFromQueryTable(surface, item);
            // Removing the query row is enough to drop the item from GetSurfaceDataAll.
            Assert.Empty(xData.GetSurfaceDataAll(surface, true, false).Rows);
        }

        [Fact]
        public void ChildRowsAndTheirSumBelongToTheParentItem()
        {
            int child = Surface();
            int link = Field(child, "ParentSurfaceItemId", pNums.FieldType.Number), amount = Field(child, "Amount", pNums.FieldType.Currency);
            Func<decimal, int, int> row = (value, parent) => Item(child, new Dictionary<int, oSurfaceFieldData> { { amount, new oSurfaceFieldData { surfaceFieldValueDecimal = value } } }, link, parent);
            // Two children under 501, one under 502 and one linked to 0, giving each query below a
            // known answer.
            int first = row(100m, 501), second = row(25.5m, 501);
            row(7m, 502);
            row(1m, 0);

            // Only the two children of 501 come back, in creation order.
            DataTable rows = xData.GetChildSurfaceQueryData(child, 501, parentSurfaceItemId: 0);
            Assert.Equal(new[] { first, second }, rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["itemId"])));
            // Parent 0 matches just the child saved with link 0.
            Assert.Single(xData.GetChildSurfaceQueryData(child, 0, 0).Rows);

            DataTable summary = xData.GetChildSurfaceQueryDataSummarized(child, 501, 0);
            // The summary is one row carrying the first child's itemId and the Amount total, 100 +
            // 25.5 = 125.5.
            Assert.Equal((first, 125.5m), (Convert.ToInt32(summary.Rows.Cast<DataRow>().Single()["itemId"]), Convert.ToDecimal(summary.Rows[0]["Amount"])));
            Assert.Empty(xData.GetChildSurfaceQueryDataSummarized(child, 503, 0).Rows);

            Assert.Equal(125.5m, xData.GetSurfaceAggregationSum(child, amount, 501));
            // A parent without children sums to 0 rather than returning nothing.
            Assert.Equal(0m, xData.GetSurfaceAggregationSum(child, amount, 503));
        }

        [Fact]
        public void NextItemCodeIsTheNumberAfterTheLastUsedAndMinusOneWhenNoneIsLeft()
        {
            int user = new Random().Next(100000, int.MaxValue);
            Func<DataTable> next = () => xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode), "sp_GetNextSurfaceItemCodeByUserId",
                new List<oDynamicParam> { new oDynamicParam { paramDisplayName = "userId", paramObject = user } }, "pal_");
            // With no code range saved for the user the procedure returns no rows.
            Assert.Empty(next().Rows);

            // Range 41 to 42 with lastUsed 0: the next code is the prefix plus the start number,
            // "A41".
            var codes = new oSurfaceItemCode { userId = user, prefix = "A", startNumber = 41, endNumber = 42, lastUsed = 0, status = "Active" };
            codes.recId = Save(codes);
            Assert.Equal("A41", (string)next().Rows[0][0]);

            // lastUsed equal to endNumber leaves no code in the range, so the procedure answers
            // "-1".
            codes.lastUsed = 42;
            xData.UpdateTyped("recId", codes.recId.ToString(), typeof(oSurfaceItemCode), codes, "pal_");
            Assert.Equal("-1", (string)next().Rows[0][0]);
        }

        [Fact]
        public void IncomeProceduresComputeFromTheItemsOfTheApplication()
        {
            int application = Surface(), caregivers = Surface();
            int applicationItem = Item(application, new Dictionary<int, oSurfaceFieldData>());
            int link = Field(caregivers, "ParentSurfaceItemId", pNums.FieldType.Number);
            int type = Field(caregivers, "IncomeType", pNums.FieldType.Text, "Type of Income");
            int post = Field(caregivers, "IncomePost", pNums.FieldType.Currency, "Income Post Interview");
            // Three caregiver items under the application item, two of them Wages.
            foreach (var income in new[] { ("Wages", 1000m), ("Wages", 500m), ("Grant", 300m) })
                Item(caregivers, new Dictionary<int, oSurfaceFieldData> {
                    { type, new oSurfaceFieldData { surfaceFieldValueChar = income.Item1 } },
                    { post, new oSurfaceFieldData { surfaceFieldValueDecimal = income.Item2 } } }, link, applicationItem);

            DataTable totals = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_CalculateTotalMonthlyIncomePostInterview",
                new List<oDynamicParam> { new oDynamicParam { paramDisplayName = "surfaceItemId", paramObject = applicationItem } }, "pal_");
            // One row with a column per income type: Wages 1000 + 500 = 1500, Grant 300.
            Assert.Equal((1500m, 300m), (Convert.ToDecimal(totals.Rows[0]["Wages"]), Convert.ToDecimal(totals.Rows[0]["Grant"])));

            // Unlike the other typed calls, this one passes null as the last argument.
            Func<int, DataTable> portion = surfaceId => xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_CalculatePortionOfTotalMonthlyIncome",
                new List<oDynamicParam> { new oDynamicParam { paramDisplayName = "surfaceId", paramObject = surfaceId },
                                          new oDynamicParam { paramDisplayName = "surfaceItemId", paramObject = applicationItem } }, null);
            Assert.Equal(600m, Convert.ToDecimal(portion(application).Rows[0][0]));
            // Called with the caregivers surface instead of the application, the procedure returns
            // no rows.
            Assert.Empty(portion(caregivers).Rows);
        }
    }
}
