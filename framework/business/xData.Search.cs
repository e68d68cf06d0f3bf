using System;
using System.Collections;
using framework_library;
using MySqlConnector;

namespace framework_business
{
    /// <summary>The site search: content pages and products that hold a keyword.</summary>
    public static partial class xData
    {
        /// <summary>The active content pages whose title or text holds the keyword, ordered by the named column.</summary>
        public static ArrayList SearchPageContent(string keyword, string orderBy, bool flag)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "SELECT * FROM " + TableName(typeof(oContent), null)
                + " WHERE `isActive`=1 AND (`title` LIKE @keyword ESCAPE '!' OR `contentHTML` LIKE @keyword ESCAPE '!')" + OrderBy(orderBy);
            command.Parameters.AddWithValue("@keyword", Like(keyword));
            return utils.ConvertDataTableToList(Fill(command), typeof(oContent));
        }

        /// <summary>
        /// The active products whose name or description holds the keyword, ordered by the named column.
        /// The caller passes 0 for the three numbers; the product table has no column they narrow.
        /// </summary>
        public static ArrayList SearchProducts(string keyword, int p1, int p2, int p3, string orderBy, bool flag)
        {
            MySqlCommand command = new MySqlCommand();
            command.CommandText = "SELECT * FROM " + TableName(typeof(oProduct), null)
                + " WHERE `isActive`=1 AND (`name` LIKE @keyword ESCAPE '!' OR `description` LIKE @keyword ESCAPE '!')" + OrderBy(orderBy);
            command.Parameters.AddWithValue("@keyword", Like(keyword));
            return utils.ConvertDataTableToList(Fill(command), typeof(oProduct));
        }

        /// <summary>The LIKE pattern "%keyword%" with the keyword's own !, % and _ taken literally.</summary>
        private static string Like(string keyword)
        {
            return "%" + (keyword ?? "").Replace("!", "!!").Replace("%", "!%").Replace("_", "!_") + "%";
        }
    }
}
