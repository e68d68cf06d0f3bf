using System;
using System.Collections;
using System.Configuration;
using framework_library;
using MySqlConnector;

namespace framework_business
{
    /// <summary>The data layer over the second data source: the connection string named by the setting alternateDataSource, read as xData reads its own.</summary>
    public static class xDataAlt
    {
        public static ArrayList GetTypedByCriteriaSpecific(string keyField, Type type, string criteriaFields, string criteriaValues)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "SELECT * FROM " + xData.TableName(type, null) + xData.Where(command, criteriaFields, criteriaValues);
            return utils.ConvertDataTableToList(xData.Fill(command, ConfigurationManager.AppSettings["alternateDataSource"]), type);
        }
    }
}
