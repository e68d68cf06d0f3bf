using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using framework_library;

namespace framework_business
{
    /// <summary>The custom methods that surface forms call by name (reports of an item).</summary>
    public static class xSurfaceCustomMethod
    {
        /// <summary>
        /// Writes the candidate profile report of the item, its fields and values in the order of the form, as an HTML
        /// page to ~/upload/documents/ and returns the file's path (the caller turns it into a PDF); "" when it could not be written.
        /// </summary>
        public static string GeneratePRINORAProfileReport(int surfaceId, int surfaceItemId)
        {
            try
            {
                string surfaceName = "";
                foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
                    surfaceName = surface.name;

                StringBuilder html = new StringBuilder();
                html.AppendLine("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>PRINORA profile report</title>");
                html.AppendLine("<style>body{font-family:sans-serif} table{border-collapse:collapse;width:100%} th,td{border:1px solid #999;padding:4px;text-align:left;vertical-align:top}</style></head><body>");
                html.AppendLine("<h1>PRINORA profile report</h1>");
                html.AppendLine("<p>" + HttpUtility.HtmlEncode(surfaceName) + ", item " + surfaceItemId + ", " + utils.fixDate(DateTime.Now) + "</p>");
                html.AppendLine("<table>");
                foreach (string[] value in ItemValues(surfaceId, surfaceItemId))
                    html.AppendLine("<tr><th>" + HttpUtility.HtmlEncode(value[0]) + "</th><td>" + HttpUtility.HtmlEncode(value[1]) + "</td></tr>");
                html.AppendLine("</table></body></html>");

                string folder = HostingEnvironment.MapPath("~/upload/documents/");
                utils.validateFolder(folder);
                string path = Path.Combine(folder, "PRINORA_" + surfaceItemId + ".html");
                File.WriteAllText(path, html.ToString(), Encoding.UTF8);
                return path;
            }
            catch (Exception ex)
            {
                exception.HandleException("surfaceCustomMethod:", MethodBase.GetCurrentMethod().Name, ex, HttpContext.Current != null && HttpContext.Current.Session != null ? HttpContext.Current.Session["user"] : null, true);
                return "";
            }
        }

        /// <summary>
        /// The display name and the value (as text) of each active field of the surface that holds a value for the item,
        /// in the order of the form, read from the item's row of the surface's query table.
        /// </summary>
        internal static List<string[]> ItemValues(int surfaceId, int surfaceItemId)
        {
            List<string[]> values = new List<string[]>();
            DataTable row = xData.GetSurfaceQueryItemData(surfaceId, surfaceItemId, false);
            if (row.Rows.Count == 0)
                return values;

            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surfaceId + ",1", "sequence", "pal_", false))
            {
                if (!row.Columns.Contains(field.surfaceFieldName) || row.Rows[0][field.surfaceFieldName] == DBNull.Value)
                    continue;
                object value = row.Rows[0][field.surfaceFieldName];
                string sqlType, valueColumn = xData.ValueColumn(field.surfaceFieldTypeId, out sqlType);
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (valueColumn == "surfaceFieldLookupID")
                    foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", text, "", "pal_", false))
                        text = lookup.display;
                else if (valueColumn == "surfaceFieldValueBool")
                    text = Convert.ToInt32(value) != 0 ? "Yes" : "No";
                else if (value is DateTime)
                    text = ((DateTime)value).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                values.Add(new[] { field.surfaceFieldDisplay, text });
            }
            return values;
        }
    }
}
