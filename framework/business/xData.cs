using System;
using System.Collections;
using System.Configuration;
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

        /// <summary>" WHERE `a`=@p0 AND `b`=@p1" for the criteria, with the values added to the command.</summary>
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
                string parameter = "@p" + command.Parameters.Count;
                terms[i] = "`" + fields[i].Trim() + "`=" + parameter;
                command.Parameters.AddWithValue(parameter, values[i]);
            }
            return " WHERE " + string.Join(" AND ", terms);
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

        public static DataTable GetTypedByCriteriaSpecificTable(string keyField, Type type, string criteriaFields, string criteriaValues, string orderBy, string tablePrefix = null, bool flag = false)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "SELECT * FROM " + TableName(type, tablePrefix) + Where(command, criteriaFields, criteriaValues) + OrderBy(orderBy);
            return Fill(command);
        }

        public static ArrayList GetTypedByCriteriaSpecific(string keyField, Type type, string criteriaFields, string criteriaValues, string orderBy = "", string tablePrefix = null, bool flag = false)
        {
            return utils.ConvertDataTableToList(GetTypedByCriteriaSpecificTable(keyField, type, criteriaFields, criteriaValues, orderBy, tablePrefix, flag), type);
        }
    }
}
