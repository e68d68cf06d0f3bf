using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Data;
using framework_library;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// The data layer. A data class maps to the table named by the prefix and the class name (pal_oUser),
    /// its public properties to the columns. Criteria come as a comma-separated column list and a
    /// comma-separated value list; every value goes to SQL as a parameter.
    /// </summary>
    public static partial class xData
    {
        internal static string ConnectionString(string name = "pal")
        {
            return ConfigurationManager.ConnectionStrings[name].ConnectionString;
        }

        internal static string TableName(Type type, string tablePrefix)
        {
            return "`" + (tablePrefix ?? ConfigurationManager.AppSettings["tablePrefix"]) + type.Name + "`";
        }

        /// <summary>
        /// " WHERE `a`=@p0 AND `b`=@p1" for the criteria, with the values added to the command.
        /// A value "~()x|y" matches any of x and y, "~<>x" any but x; "True"/"False" (a bool put in the string) match 1/0.
        /// </summary>
        internal static string Where(MySqlCommand command, string criteriaFields, string criteriaValues)
        {
            if (string.IsNullOrEmpty(criteriaFields))
                return "";
            string[] fields = criteriaFields.Split(',');
            string[] values = (criteriaValues ?? "").Split(',');
            if (fields.Length != values.Length)
                throw new ArgumentException("criteria '" + criteriaFields + "' and values '" + criteriaValues + "' do not pair up");
            string[] terms = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                string column = Quote(fields[i].Trim());
                if (values[i].StartsWith("~()"))
                    terms[i] = column + " IN (" + string.Join(",", values[i].Substring(3).Split('|').Select(v => Parameter(command, v))) + ")";
                else if (values[i].StartsWith("~<>"))
                    terms[i] = column + "<>" + Parameter(command, values[i].Substring(3));
                else
                {
                    bool flag;
                    terms[i] = column + "=" + Parameter(command, bool.TryParse(values[i], out flag) ? (object)(flag ? 1 : 0) : values[i]);
                }
            }
            return " WHERE " + string.Join(" AND ", terms);
        }

        /// <summary>Adds the value as the next parameter of the command and returns its name.</summary>
        internal static string Parameter(MySqlCommand command, object value)
        {
            string name = "@p" + command.Parameters.Count;
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return name;
        }

        internal static string Quote(string identifier)
        {
            return "`" + identifier.Replace("`", "``") + "`";
        }

        internal static string OrderBy(string orderBy)
        {
            return string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy;
        }

        internal static DataTable Fill(MySqlCommand command, string connectionName = "pal")
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString(connectionName)))
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
                command.Connection = connection;
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        internal static object Execute(MySqlCommand command, bool scalar = false, string connectionName = "pal")
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString(connectionName)))
            {
                connection.Open();
                command.Connection = connection;
                return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
            }
        }

        private static DataTable Select(Type type, string tablePrefix, string criteriaFields, string criteriaValues, string orderBy, int top = 0)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "SELECT * FROM " + TableName(type, tablePrefix) + Where(command, criteriaFields, criteriaValues) + OrderBy(orderBy)
                + (top > 0 ? " LIMIT " + Parameter(command, top) : "");
            return Fill(command);
        }

        // The read methods take the key field first, as every caller passes it, and do not need it.
        public static DataTable GetTypedByCriteriaSpecificTable(string keyField, Type type, string criteriaFields, string criteriaValues, string orderBy, string tablePrefix = null, bool flag = false)
        {
            return Select(type, tablePrefix, criteriaFields, criteriaValues, orderBy);
        }

        public static ArrayList GetTypedByCriteriaSpecific(string keyField, Type type, string criteriaFields, string criteriaValues, string orderBy = "", string tablePrefix = null, bool flag = false)
        {
            return utils.ConvertDataTableToList(Select(type, tablePrefix, criteriaFields, criteriaValues, orderBy), type);
        }

        /// <summary>The first rows only (top), e.g. the latest notes.</summary>
        public static DataTable GetTypedByCriteriaSpecificTableTop(string keyField, Type type, string criteriaFields, string criteriaValues, string orderBy, int top, string tablePrefix, bool flag)
        {
            return Select(type, tablePrefix, criteriaFields, criteriaValues, orderBy, top);
        }

        public static DataTable GetTypedTable(string keyField, Type type, string orderBy, string tablePrefix, bool flag)
        {
            return Select(type, tablePrefix, "", "", orderBy);
        }

        public static ArrayList GetTypedCollection(string keyField, Type type, string orderBy, string tablePrefix, bool flag = false)
        {
            return utils.ConvertDataTableToList(Select(type, tablePrefix, "", "", orderBy), type);
        }

        public static bool VerifyExists(string keyField, Type type, string criteriaFields, string criteriaValues, string orderBy, string tablePrefix, bool flag)
        {
            return Select(type, tablePrefix, criteriaFields, criteriaValues, orderBy, 1).Rows.Count > 0;
        }

        /// <summary>The properties stored as columns: those of simple types, except the key.</summary>
        private static IEnumerable<PropertyInfo> Columns(Type type, string keyField)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite
                && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(decimal) || p.PropertyType == typeof(DateTime))
                && !p.Name.Equals(keyField, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>"`a`=@p0,`b`=@p1" for the columns of the item (a null string is stored as '', an unset date as utils.EmptyDate).</summary>
        private static string Assignments(MySqlCommand command, string keyField, Type type, object item)
        {
            return string.Join(",", Columns(type, keyField).Select(p =>
            {
                object value = p.GetValue(item, null);
                if (value == null && p.PropertyType == typeof(string))
                    value = "";
                else if (value is DateTime && (DateTime)value == DateTime.MinValue)
                    value = utils.EmptyDate;
                return Quote(p.Name) + "=" + Parameter(command, value);
            }));
        }

        /// <summary>Inserts the item (every column but the key) and returns its new key.</summary>
        public static int SaveTyped(string keyField, Type type, object item, string tablePrefix, bool flag = false)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "INSERT INTO " + TableName(type, tablePrefix) + " SET " + Assignments(command, keyField, type, item) + "; SELECT LAST_INSERT_ID();";
            return Convert.ToInt32(Execute(command, true));
        }

        public static void SaveTypedCollection(string keyField, Type type, ArrayList items, string tablePrefix, bool flag = false)
        {
            foreach (object item in items)
                SaveTyped(keyField, type, item, tablePrefix, flag);
        }

        /// <summary>Writes every column of the item to the row whose key field holds keyValue; false when there is no such row.</summary>
        public static bool UpdateTyped(string keyField, string keyValue, Type type, object item, string tablePrefix = null, bool flag = false)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "UPDATE " + TableName(type, tablePrefix) + " SET " + Assignments(command, keyField, type, item)
                + " WHERE " + Quote(keyField) + "=" + Parameter(command, keyValue);
            return (int)Execute(command) > 0;
        }

        /// <summary>Updates each item by the value of its own key property; true when every one was found.</summary>
        public static bool UpdateTypedCollection(string keyField, Type type, ArrayList items, string tablePrefix = null, bool flag = false)
        {
            PropertyInfo key = type.GetProperty(keyField, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            bool updated = true;
            foreach (object item in items)
                updated &= UpdateTyped(keyField, Convert.ToString(key.GetValue(item, null), CultureInfo.InvariantCulture), type, item, tablePrefix, flag);
            return updated;
        }

        public static bool DeleteTyped(string keyField, string keyValue, Type type, string tablePrefix, bool flag)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "DELETE FROM " + TableName(type, tablePrefix) + " WHERE " + Quote(keyField) + "=" + Parameter(command, keyValue);
            return (int)Execute(command) > 0;
        }

        /// <summary>
        /// Calls the stored procedure with the parameters it declares, each given by name from the list
        /// (the last of a name wins; one not given is NULL), and returns its rows.
        /// </summary>
        public static DataTable GetTypedTableByProc(string keyField, Type type, string procedureName, List<oDynamicParam> parameters, string tablePrefix, bool flag = false)
        {
            MySqlCommand declared = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE()"
                + " AND SPECIFIC_NAME = @p0 AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION");
            declared.Parameters.AddWithValue("@p0", procedureName);
            MySqlCommand command = new MySqlCommand();
            List<string> arguments = new List<string>();
            foreach (DataRow row in Fill(declared).Rows)
            {
                oDynamicParam given = (parameters ?? new List<oDynamicParam>()).LastOrDefault(p => string.Equals(p.paramDisplayName, (string)row[0], StringComparison.OrdinalIgnoreCase));
                arguments.Add(Parameter(command, given == null ? null : given.paramObject));
            }
            command.CommandText = "CALL " + Quote(procedureName) + "(" + string.Join(",", arguments) + ")";
            return Fill(command);
        }
        // ---- The per-surface query tables ----
        // pal_surfaceQuery<surfaceId> holds one row per saved item of the surface: itemId and a column per field of
        // the surface, named by surfaceFieldName, with the value from the item's pal_oSurfaceFieldData row in the
        // value column of the field's type. A child item names its parent item in its field "ParentSurfaceItemId".

        internal const string QueryTablePrefix = "pal_surfaceQuery";
        internal const string ParentColumn = "ParentSurfaceItemId";

        /// <summary>The value column of pal_oSurfaceFieldData a field type keeps its value in, and the SQL type of that value.</summary>
        internal static string ValueColumn(int surfaceFieldTypeId, out string sqlType)
        {
            switch ((pNums.FieldType)surfaceFieldTypeId)
            {
                case pNums.FieldType.Number:
                    sqlType = "INT"; return "surfaceFieldValueNum";
                case pNums.FieldType.Currency:
                case pNums.FieldType.Decimal:
                    sqlType = "DECIMAL(18,2)"; return "surfaceFieldValueDecimal";
                case pNums.FieldType.Date:
                case pNums.FieldType.DatePickMY:
                case pNums.FieldType.DatePicker:
                case pNums.FieldType.DatePickerMY:
                    sqlType = "DATETIME"; return "surfaceFieldValueDate";
                case pNums.FieldType.Time:
                    sqlType = "DATETIME"; return "surfaceFieldValueTime";
                case pNums.FieldType.Boolean:
                case pNums.FieldType.TrueFalse:
                case pNums.FieldType.FieldType_YesNo:
                    sqlType = "TINYINT(1)"; return "surfaceFieldValueBool";
                case pNums.FieldType.Picklist:
                case pNums.FieldType.RadioButtonList:
                case pNums.FieldType.LookupAutoPostback:
                case pNums.FieldType.Lookup:
                case pNums.FieldType.DropDown:
                    sqlType = "INT"; return "surfaceFieldLookupID";
                default:
                    sqlType = "TEXT"; return "surfaceFieldValueChar";
            }
        }

        /// <summary>The rows of the query, or an empty table when the surface has no query table yet.</summary>
        private static bool QueryTableExists(int surfaceId)
        {
            MySqlCommand exists = new MySqlCommand("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0");
            exists.Parameters.AddWithValue("@p0", QueryTablePrefix + surfaceId);
            return Convert.ToInt32(Execute(exists, true)) > 0;
        }

        private static DataTable QueryRows(int surfaceId, string condition = "", params object[] values)
        {
            if (!QueryTableExists(surfaceId))
                return new DataTable();
            MySqlCommand command = new MySqlCommand();
            foreach (object value in values)
                Parameter(command, value);
            command.CommandText = "SELECT * FROM " + Quote(QueryTablePrefix + surfaceId) + condition + " ORDER BY itemId";
            return Fill(command);
        }

        /// <summary>Writes (or rewrites) the item's row in the surface's query table, adding the columns of new fields first.</summary>
        public static void SaveSurfaceItemToQueryTable(int surfaceId, int surfaceItemId, bool flag = false)
        {
            string table = Quote(QueryTablePrefix + surfaceId);
            ArrayList fields = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "sequence", null);
            ArrayList data = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", surfaceId + "," + surfaceItemId, "recId", null);
            Execute(new MySqlCommand("CREATE TABLE IF NOT EXISTS " + table + " (itemId INT PRIMARY KEY)"));
            DataColumnCollection existing = Fill(new MySqlCommand("SELECT * FROM " + table + " LIMIT 0")).Columns;

            MySqlCommand command = new MySqlCommand();
            List<string> columns = new List<string> { "itemId" }, values = new List<string> { Parameter(command, surfaceItemId) };
            foreach (oSurfaceField field in fields)
            {
                // a name longer than MariaDB's 64 characters can name no column: such a field is not in the query
                if (columns.Contains(field.surfaceFieldName, StringComparer.OrdinalIgnoreCase) || field.surfaceFieldName.Length > 64)
                    continue;
                string sqlType, valueColumn = ValueColumn(field.surfaceFieldTypeId, out sqlType);
                // IF NOT EXISTS: two saves at once may both find the column missing
                if (!existing.Contains(field.surfaceFieldName))
                    Execute(new MySqlCommand("ALTER TABLE " + table + " ADD COLUMN IF NOT EXISTS " + Quote(field.surfaceFieldName) + " " + sqlType + " NULL"));
                // the latest value row of the field; a text field whose text is empty shows the number it may hold instead
                oSurfaceFieldData value = data.Cast<oSurfaceFieldData>().LastOrDefault(d => d.surfaceFieldID == field.recId);
                object stored = value == null ? null : typeof(oSurfaceFieldData).GetProperty(valueColumn).GetValue(value, null);
                if (value != null && sqlType == "TEXT" && string.IsNullOrEmpty(value.surfaceFieldValueChar) && value.surfaceFieldValueDecimal != 0)
                    stored = value.surfaceFieldValueDecimal.ToString(CultureInfo.InvariantCulture);
                columns.Add(field.surfaceFieldName);
                values.Add(Parameter(command, stored));
            }
            command.CommandText = "REPLACE INTO " + table + " (" + string.Join(",", columns.Select(Quote)) + ") VALUES (" + string.Join(",", values) + ")";
            Execute(command);
        }

        public static void DeleteSurfaceItemFromQueryTable(int surfaceId, int surfaceItemId)
        {
            if (!QueryTableExists(surfaceId))
                return;
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "DELETE FROM " + Quote(QueryTablePrefix + surfaceId) + " WHERE itemId=" + Parameter(command, surfaceItemId);
            Execute(command);
        }

        /// <summary>Every row of the surface's query table.</summary>
        public static DataTable GetSurfaceDataAll(int surfaceId, bool flag1, bool flag2)
        {
            return QueryRows(surfaceId);
        }

        /// <summary>The row of one item in the surface's query table.</summary>
        public static DataTable GetSurfaceQueryItemData(int surfaceId, int surfaceItemId, bool flag)
        {
            return QueryRows(surfaceId, " WHERE itemId=@p0", surfaceItemId);
        }

        /// <summary>
        /// The query rows of the child surface that belong to the parent item surfaceItemId (0: the rows with no parent).
        /// The last argument is the child field that holds the parent's id (0: the field ParentSurfaceItemId).
        /// </summary>
        public static DataTable GetChildSurfaceQueryData(int surfaceId, int surfaceItemId, int parentSurfaceItemId, bool flag = false)
        {
            return GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", ChildParameters(surfaceId, surfaceItemId, parentSurfaceItemId), null);
        }

        /// <summary>The same rows summed up in one row: numbers added, texts listed once each (no row when there are none).</summary>
        public static DataTable GetChildSurfaceQueryDataSummarized(int surfaceId, int surfaceItemId, int parentSurfaceItemId, bool flag = false)
        {
            return GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceDataSummarized", ChildParameters(surfaceId, surfaceItemId, parentSurfaceItemId), null);
        }

        private static List<oDynamicParam> ChildParameters(int surfaceId, int surfaceItemId, int parentFieldId)
        {
            return new List<oDynamicParam> {
                new oDynamicParam { paramDisplayName = "SurfaceID", paramObject = surfaceId },
                new oDynamicParam { paramDisplayName = "ParentSurfaceItemId", paramObject = surfaceItemId },
                new oDynamicParam { paramDisplayName = "ParentFieldId", paramObject = parentFieldId } };
        }

        /// <summary>The total of the source field over the items of the aggregation surface that belong to the parent item.</summary>
        public static decimal GetSurfaceAggregationSum(int aggregationSurfaceId, int sourceFieldId, int surfaceItemId, bool flag = false)
        {
            oSurfaceField source = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", sourceFieldId.ToString(), "", null).Cast<oSurfaceField>().FirstOrDefault();
            DataTable rows = GetChildSurfaceQueryData(aggregationSurfaceId, surfaceItemId, 0);
            decimal sum = 0, value;
            if (source != null && rows.Columns.Contains(source.surfaceFieldName))
                foreach (DataRow row in rows.Rows)
                    if (decimal.TryParse(Convert.ToString(row[source.surfaceFieldName], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                        sum += value;
            return sum;
        }
    }
}
