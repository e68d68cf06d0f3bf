using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Web;

namespace framework_library
{
    /// <summary>Shared helpers of the site: session checks and the row-to-object mapping of the data layer.</summary>
    public static partial class utils
    {
        /// <summary>True when the current session holds a value under the key.</summary>
        public static bool verifySession(string key)
        {
            HttpContext context = HttpContext.Current;
            return context != null && context.Session != null && context.Session[key] != null;
        }

        /// <summary>Removes the key from the current session.</summary>
        public static void disposeSession(string key)
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.Session != null)
                context.Session.Remove(key);
        }

        /// <summary>One object of the type for each row, its public properties filled from the columns of the same name.</summary>
        public static ArrayList ConvertDataTableToList(DataTable table, Type type)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow row in table.Rows)
                list.Add(ConvertDataRow(row, type));
            return list;
        }

        public static object ConvertDataRow(DataRow row, Type type)
        {
            object item = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || !row.Table.Columns.Contains(property.Name))
                    continue;
                property.SetValue(item, ConvertValue(row[property.Name], property.PropertyType), null);
            }
            return item;
        }

        public static object ConvertValue(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(bool))
                return value is string ? ((string)value == "1" || ((string)value).Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(value) != 0;
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt32(value));
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
