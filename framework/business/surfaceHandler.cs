using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using FieldType = framework_business.pNums.FieldType;

namespace framework_business
{
    /// <summary>
    /// Builds the controls of the surface apps. The template control (the surface form, named by oModule 10) holds
    /// the parts every app shares; the app's own tabs, fields and grid go in place of its surface: comments, with
    /// the controls under the IDs that the surface form looks them up by.
    /// </summary>
    public static class surfaceHandler
    {
        private const string tabsMark = "<%-- surface:tabs --%>", fieldsMark = "<%-- surface:fields --%>", gridMark = "<%-- surface:grid --%>";

        /// <summary>
        /// Writes {surfacePath}{app}.ascx (grid and form) and {app}_form.ascx (the form alone) from the template.
        /// Files that exist are written again only when overwrite is set.
        /// </summary>
        public static void BuildSurfaceAppTemplate(oSurface surface, string templatePath, string surfacePath, bool overwrite)
        {
            string template = File.ReadAllText(HostingEnvironment.MapPath(templatePath));
            List<oSurfaceField> fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive",
                surface.recId + ",1", "sequence", "pal_", false).Cast<oSurfaceField>()
                .Where(f => Regex.IsMatch(f.surfaceFieldName ?? "", "^[A-Za-z_][A-Za-z0-9_]*$")
                    && !Regex.IsMatch(template, "(ID|id)=\"" + f.surfaceFieldName + "\"", RegexOptions.IgnoreCase)).ToList();

            StringBuilder tabs = new StringBuilder(), body = new StringBuilder();
            foreach (oSurfaceField tab in fields.Where(f => f.parentId == 0 && IsTab(f)))
                tabs.AppendFormat("<li id=\"li_f{0}\" runat=\"server\" class=\"nav-item\"><a class=\"nav-link\" href=\"#sec{0}\"><asp:Label ID=\"lbl_f{0}\" runat=\"server\" Text=\"{1}\" /></a></li>\n",
                    tab.surfaceFieldName, Attr(tab.surfaceFieldDisplay));
            AppendChildren(body, surface, fields, 0, "");

            string form = template.Replace(tabsMark, tabs.ToString()).Replace(fieldsMark, body.ToString());
            Write(HostingEnvironment.MapPath(surfacePath + surface.name + ".ascx"), form.Replace(gridMark, Grid(surface, fields)), overwrite);
            Write(HostingEnvironment.MapPath(surfacePath + surface.name + "_form.ascx"), form.Replace(gridMark, ""), overwrite);
        }

        /// <summary>The rows of the app's grid: its items in the query table.</summary>
        public static DataTable GetSurfaceGridData(int surfaceId)
        {
            return xData.GetChildSurfaceQueryData(surfaceId, 0, 0, false);
        }

        private static void Write(string file, string content, bool overwrite)
        {
            if (File.Exists(file) && !overwrite)
                return;
            // written beside and moved, so that a request never compiles half a file
            string temp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, content, Encoding.UTF8);
            if (File.Exists(file))
                File.Delete(file);
            File.Move(temp, file);
        }

        private static bool Is(oSurfaceField field, params FieldType[] types)
        {
            return types.Any(t => (int)t == field.surfaceFieldTypeId);
        }

        private static bool IsTab(oSurfaceField field)
        {
            return Is(field, FieldType.Tab) || field.surfaceFieldTypeId == (int)pNums.SurfaceFieldTypes.wizzard;
        }

        private static string Attr(string value)
        {
            return HttpUtility.HtmlAttributeEncode(value ?? "");
        }

        /// <summary>The fields under the parent, in sequence; validation group of a field = "f" + the name of its tab.</summary>
        private static void AppendChildren(StringBuilder sb, oSurface surface, List<oSurfaceField> fields, int parentId, string group)
        {
            foreach (oSurfaceField f in fields.Where(x => x.parentId == parentId))
            {
                string n = f.surfaceFieldName;
                if (IsTab(f))
                {
                    sb.AppendFormat("<div class=\"surface-section sec{0}\" id=\"sec{0}\"><h3>{1}</h3><span id=\"f{0}Hidden{2}\" runat=\"server\" class=\"f{0}Hidden{2} d-none\"></span>\n",
                        n, HttpUtility.HtmlEncode(f.surfaceFieldDisplay), f.recId);
                    AppendChildren(sb, surface, fields, f.recId, "f" + n);
                    sb.AppendFormat("<a id=\"btn{0}Left\" runat=\"server\" href=\"#\" class=\"btn btn-link\">&laquo;</a><a id=\"btn{0}Right\" runat=\"server\" href=\"#\" class=\"btn btn-link\">&raquo;</a></div>\n", n);
                }
                else if (Is(f, FieldType.Group, FieldType.Scroller))
                {
                    sb.AppendFormat("<asp:UpdatePanel ID=\"up{0}\" runat=\"server\" UpdateMode=\"Conditional\"><ContentTemplate>\n<div id=\"divf{0}\" runat=\"server\" class=\"surface-group\"><h4>{1}</h4><div id=\"tog{0}\" class=\"collapse show\">\n",
                        n, HttpUtility.HtmlEncode(f.surfaceFieldDisplay));
                    AppendChildren(sb, surface, fields, f.recId, group);
                    sb.Append("</div></div>\n</ContentTemplate></asp:UpdatePanel>\n");
                }
                else
                    AppendField(sb, surface, f, group);
            }
        }

        private static void AppendField(StringBuilder sb, oSurface surface, oSurfaceField f, string group)
        {
            string n = f.surfaceFieldName, display = HttpUtility.HtmlEncode(f.surfaceFieldDisplay);
            string label = "<label>" + display + (f.required ? " *" : "") + "</label>";
            string required = "<asp:RequiredFieldValidator ID=\"rfv" + n + "\" runat=\"server\" ControlToValidate=\"" + n + "\" ValidationGroup=\"" + group
                + "\" ErrorMessage=\"" + Attr(f.surfaceFieldDisplay) + " is required\" Text=\"" + Attr(f.surfaceFieldDisplay) + " is required\" Display=\"Dynamic\" CssClass=\"text-danger\"{0} />";
            string maxLength = f.length > 0 ? " MaxLength=\"" + f.length + "\"" : "";
            string placeholder = string.IsNullOrEmpty(f.placeholder) ? "" : " placeholder=\"" + Attr(f.placeholder) + "\"";
            string input = null;

            if (Is(f, FieldType.Textbox, FieldType.Text, FieldType.Numbers, FieldType.Number, FieldType.DecimalBox, FieldType.Decimal,
                FieldType.Formatter, FieldType.CapablesLookup, FieldType.Calculation))
                input = "<asp:TextBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\"" + maxLength + placeholder + " />";
            else if (Is(f, FieldType.RichTextArea))
                input = "<asp:TextBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\" TextMode=\"MultiLine\" Rows=\"4\"" + placeholder + " />";
            else if (Is(f, FieldType.Date))
                input = "<div class=\"input-group date\"><asp:TextBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\" placeholder=\"dd/mm/yyyy\" /></div>";
            else if (Is(f, FieldType.Checkbox))
            {
                sb.AppendFormat("<div class=\"form-group form-check surface-field\"><asp:CheckBox ID=\"{0}\" runat=\"server\" Text=\"{1}\" /></div>\n", n, Attr(f.surfaceFieldDisplay));
                return;
            }
            else if (Is(f, FieldType.Picklist, FieldType.LookupDropdown))
                input = "<asp:DropDownList ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\">" + LookupItems(f, true) + "</asp:DropDownList>" + Reason(f);
            else if (Is(f, FieldType.MultiPicklist, FieldType.LookupList))
                input = "<asp:ListBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\" SelectionMode=\"Multiple\">" + LookupItems(f, false) + "</asp:ListBox>";
            else if (Is(f, FieldType.Radio, FieldType.RadioButton))
                input = "<asp:RadioButtonList ID=\"" + n + "\" runat=\"server\" RepeatLayout=\"Flow\">" + LookupItems(f, false) + "</asp:RadioButtonList>" + Reason(f);
            else if (Is(f, FieldType.CheckboxList) && f.alternateView)
                input = "<asp:CheckBoxList ID=\"" + n + "\" runat=\"server\" RepeatLayout=\"Flow\">" + LookupItems(f, false) + "</asp:CheckBoxList>";
            else if (Is(f, FieldType.CheckboxList))
                input = "<asp:Panel ID=\"" + n + "\" runat=\"server\">" + LookupBoxes(f) + "</asp:Panel>";
            else if (Is(f, FieldType.AddressField, FieldType.Address))
            {
                StringBuilder parts = new StringBuilder();
                string[] names = { "City", "Suburb", "Postal code", "Country", "Province", "Street address" };
                for (int i = 1; i <= 6; i++)
                    parts.AppendFormat("<asp:TextBox ID=\"{0}{1}\" runat=\"server\" CssClass=\"form-control\" placeholder=\"{2}\" />", n, i, names[i - 1]);
                sb.AppendFormat("<div class=\"form-group surface-field\">{0}{1}</div>\n", label, parts);
                return;
            }
            else if (Is(f, FieldType.Label))
                input = "<div id=\"srt" + n + "\" runat=\"server\"><asp:Label ID=\"lbl" + n + "Label\" runat=\"server\" CssClass=\"surface-label\" /> <asp:Label ID=\"lbl" + n + "Value\" runat=\"server\" /></div>";
            else if (Is(f, FieldType.content))
            {
                sb.AppendFormat("<div class=\"surface-content\"><asp:Label ID=\"lblf{0}\" runat=\"server\" /><asp:Label ID=\"{0}\" runat=\"server\" /></div>\n", n);
                return;
            }
            else if (Is(f, FieldType.Button))
                input = "<asp:Button ID=\"" + n + "\" runat=\"server\" Text=\"" + Attr(f.surfaceFieldDisplay) + "\" CssClass=\"btn btn-default\" OnClick=\"surfaceButton_Click\" CausesValidation=\"false\" />";
            else if (Is(f, FieldType.ImageUpload))
                input = "<div id=\"" + n + "Div\" runat=\"server\" class=\"surface-image\"></div>";
            else if (Is(f, FieldType.Attachment))
                input = "<div id=\"" + n + "LabelfAttachments\" runat=\"server\"></div><div id=\"" + n + "fAttachments\" runat=\"server\" class=\"surface-files\"></div>";
            else if (Is(f, FieldType.Notes))
                input = "<div id=\"" + n + "LabelfNotes\" runat=\"server\"></div><div id=\"" + n + "fNotes\" runat=\"server\" class=\"surface-notes\"></div>";
            else if (Is(f, FieldType.Grid))
                input = ChildGrid(surface, f);
            if (input == null)
            {
                sb.AppendFormat("<%-- {0}: field type {1} has no control here --%>\n", n, f.surfaceFieldTypeId);
                return;
            }
            if (f.required && (Is(f, FieldType.Textbox, FieldType.Text, FieldType.Numbers, FieldType.Number, FieldType.DecimalBox, FieldType.Decimal,
                FieldType.RichTextArea, FieldType.Date, FieldType.MultiPicklist, FieldType.LookupList, FieldType.Radio, FieldType.RadioButton)))
                input += string.Format(required, "");
            else if (f.required && Is(f, FieldType.Picklist, FieldType.LookupDropdown))
                input += string.Format(required, " InitialValue=\"0\"");
            sb.AppendFormat("<div class=\"form-group surface-field\">{0}{1}</div>\n", label, input);
        }

        /// <summary>The active items of the field's lookup category (a list bound to a module object gets its items at run time).</summary>
        private static string LookupItems(oSurfaceField f, bool withSelect)
        {
            StringBuilder items = new StringBuilder(withSelect ? "<asp:ListItem Value=\"0\" Text=\"Select\" />" : "");
            if (!string.IsNullOrEmpty(f.relationalObject) && f.relationalObject != "0")
                return "";
            foreach (DataRow row in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId,isActive",
                f.lookupCategory + ",1", "sequence", "pal_", false).Rows)
                items.AppendFormat("<asp:ListItem Value=\"{0}\" Text=\"{1}\" />", row["recId"], Attr(Convert.ToString(row["display"])));
            return items.ToString();
        }

        /// <summary>A box {name}_{lookup id} for each item of the field's lookup category, with a box for the reason ({name}_{id}Text) where the item wants one.</summary>
        private static string LookupBoxes(oSurfaceField f)
        {
            StringBuilder boxes = new StringBuilder();
            foreach (oSurfaceLookup l in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,isActive", f.lookupCategory + ",1", "sequence", "pal_", false))
            {
                boxes.AppendFormat("<asp:CheckBox ID=\"{0}_{1}\" runat=\"server\" Text=\"{2}\" CssClass=\"checkbox-inline\" />", f.surfaceFieldName, l.recId, Attr(l.display));
                if (l.wantsReason)
                    boxes.AppendFormat("<asp:TextBox ID=\"{0}_{1}Text\" runat=\"server\" CssClass=\"form-control\" placeholder=\"Reason\" />", f.surfaceFieldName, l.recId);
            }
            return boxes.ToString();
        }

        /// <summary>The reason box of a list whose category has items that want a reason, with its validator (req{name}).</summary>
        private static string Reason(oSurfaceField f)
        {
            if (xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", f.lookupCategory + ",1", "", "pal_", false).Count == 0)
                return "";
            return string.Format("<asp:TextBox ID=\"reason{0}\" runat=\"server\" CssClass=\"form-control\" placeholder=\"Reason\" />"
                + "<asp:RequiredFieldValidator ID=\"req{0}\" runat=\"server\" ControlToValidate=\"reason{0}\" Enabled=\"false\" Text=\"A reason is required\" Display=\"Dynamic\" CssClass=\"text-danger\" />", f.surfaceFieldName);
        }

        /// <summary>The grid of a child surface inside the form: div{name}, pnlSurfaceGrid_{surfaceId}_{name} and its repeater rpt{fieldId}.</summary>
        private static string ChildGrid(oSurface surface, oSurfaceField f)
        {
            oSurface child = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", f.relationalSurface ?? "", "", "pal_", false).Cast<oSurface>().FirstOrDefault();
            if (child == null)
                return null;
            List<oSurfaceField> columns = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,isGrid", child.recId + ",1,1", "sequence", "pal_", false).Cast<oSurfaceField>().ToList();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<div id=\"div{0}\" runat=\"server\"><asp:Panel ID=\"pnlSurfaceGrid_{1}_{0}\" runat=\"server\">", f.surfaceFieldName, surface.recId);
            sb.AppendFormat("<asp:LinkButton ID=\"btnNewChild_{0}_{1}\" runat=\"server\" Text=\"New\" CssClass=\"btn btn-default btn-sm\" OnClick=\"btnNewChild_Click\" CausesValidation=\"false\" />", child.recId, f.recId);
            sb.AppendFormat("<asp:Repeater ID=\"rpt{0}\" runat=\"server\" OnItemDataBound=\"rptSurfaceChildGrid_ItemDataBound\">", f.recId);
            sb.AppendFormat("<HeaderTemplate><table class=\"table table-sm surface-child-grid\"><tr><asp:HiddenField ID=\"hfChildSurfaceId\" runat=\"server\" Value=\"{0}\" />", child.recId);
            foreach (oSurfaceField c in columns)
                sb.AppendFormat("<th>{0}</th>", HttpUtility.HtmlEncode(c.surfaceFieldDisplay));
            sb.Append("<th id=\"thEdit\" runat=\"server\"></th></tr></HeaderTemplate><ItemTemplate><tr>");
            foreach (oSurfaceField c in columns)
                sb.AppendFormat("<td>{0}</td>", Cell(c));
            sb.Append("<td><asp:LinkButton ID=\"lnkEditChild\" runat=\"server\" Text=\"Edit\" CommandArgument='<%# Eval(\"itemId\") %>' OnClick=\"lnkEditChild_Click\" CausesValidation=\"false\" /></td></tr></ItemTemplate>");
            sb.Append("<FooterTemplate></table></FooterTemplate></asp:Repeater></asp:Panel></div>");
            return sb.ToString();
        }

        /// <summary>The cell of a field in a grid row: its value in the query table, shown as GridText shows it.</summary>
        private static string Cell(oSurfaceField c)
        {
            return "<%# HttpUtility.HtmlEncode(framework_business.surfaceHandler.GridText(Container.DataItem, \"" + c.surfaceFieldName + "\", " + c.surfaceFieldTypeId + ")) %>";
        }

        /// <summary>
        /// The text of a field's value in a query-table row: Yes/No for a box, dd/MM/yyyy for a date (none for the
        /// empty date), two decimals for an amount, the item's text for a picklist (which keeps the item's id).
        /// </summary>
        public static string GridText(object dataItem, string fieldName, int surfaceFieldTypeId)
        {
            DataRowView row = dataItem as DataRowView;
            object value = row != null && row.Row.Table.Columns.Contains(fieldName) ? row[fieldName] : null;
            if (value == null || value == DBNull.Value)
                return "";
            if (value is bool)
                return (bool)value ? "Yes" : "No";
            if (value is DateTime)
                return ((DateTime)value).Year <= 1900 ? "" : ((DateTime)value).ToString("dd/MM/yyyy");
            if (value is decimal)
                return ((decimal)value).ToString("0.00");
            string lookupColumn;
            if (xData.ValueColumn(surfaceFieldTypeId, out lookupColumn) == "surfaceFieldLookupID")
                return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", Convert.ToString(value), "", "pal_", false)
                    .Cast<oSurfaceLookup>().Select(l => l.display).FirstOrDefault() ?? "";
            return Convert.ToString(value);
        }

        /// <summary>The app's grid: rptSurfaceGrid with a column per grid field and the row actions its grid options allow.</summary>
        private static string Grid(oSurface surface, List<oSurfaceField> fields)
        {
            oSurfaceGridOptions options = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", surface.recId.ToString(), "", "pal_", false)
                .Cast<oSurfaceGridOptions>().LastOrDefault() ?? new oSurfaceGridOptions();
            List<oSurfaceField> columns = fields.Where(f => f.isGrid && !IsTab(f) && !Is(f, FieldType.Group, FieldType.Scroller, FieldType.Grid)).ToList();
            bool inPlace = options.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.RowEdit || options.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.WholeGrid;
            StringBuilder head = new StringBuilder(), row = new StringBuilder(), foot = new StringBuilder();
            foreach (oSurfaceField c in columns)
            {
                head.AppendFormat("<th id=\"th{0}\" runat=\"server\">{1}</th>", c.surfaceFieldName, HttpUtility.HtmlEncode(c.surfaceFieldDisplay));
                if (Is(c, FieldType.Button))
                    // a button column shows from the field's access level, as rptSurfaceGrid_ItemDataBound shows its th and tf
                    row.AppendFormat("<td id=\"td{0}\" runat=\"server\" Visible='<%# framework_business.handler.ReturnUser().userType >= {1} %>'><asp:LinkButton ID=\"{0}\" runat=\"server\" Text=\"{2}\" CommandArgument='<%# Eval(\"itemId\") %>' CausesValidation=\"false\" /></td>",
                        c.surfaceFieldName, c.accessLevel, Attr(c.surfaceFieldDisplay));
                else
                    row.AppendFormat("<td id=\"td{0}\" runat=\"server\">{1}</td>", c.surfaceFieldName, RowCell(c, inPlace));
                foot.AppendFormat("<td id=\"tf{0}\" runat=\"server\"></td>", c.surfaceFieldName);
            }
            if (options.showWizardStatus)
            {
                head.Append("<th id=\"thStatus\" runat=\"server\">Status</th>");
                row.Append("<td id=\"tdStatus\" runat=\"server\" Visible='<%# MainGridOptions.showWizardStatus %>'><%# framework_business.surfaceHandler.WizardStatus(Eval(\"itemId\")) %></td>");
                foot.Append("<td id=\"tfStatus\" runat=\"server\"></td>");
            }
            if (surface.linkUser)
            {
                head.Append("<th id=\"thUserLink\" runat=\"server\">Users</th>");
                row.Append("<td id=\"tdUserLink\" runat=\"server\"><asp:LinkButton ID=\"lnkUserLink\" runat=\"server\" Text=\"Users\" CssClass=\"fa fa-users\" CommandArgument='<%# Eval(\"itemId\") %>' OnClick=\"lnkUserLink_Click\" CausesValidation=\"false\" /></td>");
                foot.Append("<td id=\"tfUserLink\" runat=\"server\"></td>");
            }
            if (options.allowView)
            {
                head.Append("<th id=\"thView\" runat=\"server\">View</th>");
                row.Append("<td id=\"tdView\" runat=\"server\" Visible='<%# " + Shows("allowView", "viewAccessType") + " %>'><asp:LinkButton ID=\"lnkView\" runat=\"server\" Text=\"View\" CommandArgument='<%# Eval(\"itemId\") %>' OnClick=\"lnkView_Click\" CausesValidation=\"false\" /></td>");
                foot.Append("<td id=\"tfView\" runat=\"server\"></td>");
            }
            if (options.allowEdit)
            {
                head.Append("<th id=\"thEdit\" runat=\"server\">Edit</th>");
                row.Append("<td id=\"tdEdit\" runat=\"server\" Visible='<%# " + Shows("allowEdit", "editAccessType") + " %>'><asp:LinkButton ID=\"lnkEdit\" runat=\"server\" Text=\"Edit\" CommandArgument='<%# Eval(\"itemId\") %>' OnClick=\"lnkEdit_Click\" CausesValidation=\"false\" />"
                    + "<asp:LinkButton ID=\"lnkSaveRow\" runat=\"server\" Text=\"Save\" CssClass=\"noShow\" OnClick=\"lnkSaveRow_Click\" CausesValidation=\"false\" /></td>");
                foot.Append("<td id=\"tfEdit\" runat=\"server\"></td>");
            }
            if (options.allowClone)
            {
                head.Append("<th id=\"thClone\" runat=\"server\">Copy</th>");
                row.Append("<td id=\"tdClone\" runat=\"server\" Visible='<%# " + Shows("allowClone", "cloneAccessType") + " %>'><asp:LinkButton ID=\"lnkClone\" runat=\"server\" Text=\"Copy\" CommandArgument='<%# Eval(\"itemId\") %>' OnClick=\"lnkClone_Click\" CausesValidation=\"false\" /></td>");
                foot.Append("<td id=\"tfClone\" runat=\"server\"></td>");
            }
            if (options.allowRemove)
            {
                // lnkCancel_Click takes the link's parent for its row: this cell is no server control, its links hide instead
                string shows = Shows("allowRemove", "removeAccessType");
                head.Append("<th id=\"thRemove\" runat=\"server\">Delete</th>");
                row.Append("<td class='<%# " + shows + " ? \"\" : \"noShow\" %>'><asp:LinkButton ID=\"lnkRemove\" runat=\"server\" Text=\"Delete\" CommandArgument='<%# Eval(\"itemId\") %>' OnClick=\"lnkRemove_Click\" CausesValidation=\"false\" OnClientClick=\"return confirm('Delete this item?');\" Visible='<%# " + shows + " %>' />"
                    + "<asp:LinkButton ID=\"lnkCancel\" runat=\"server\" Text=\"Cancel\" CssClass=\"noShow\" OnClick=\"lnkCancel_Click\" CausesValidation=\"false\" Visible='<%# " + shows + " %>' /></td>");
                foot.Append("<td id=\"tfRemove\" runat=\"server\"></td>");
            }
            return "<asp:ObjectDataSource ID=\"odsSurfaceGrid\" runat=\"server\" TypeName=\"framework_business.surfaceHandler\" SelectMethod=\"GetSurfaceGridData\">"
                + "<SelectParameters><asp:Parameter Name=\"surfaceId\" Type=\"Int32\" DefaultValue=\"" + surface.recId + "\" /></SelectParameters></asp:ObjectDataSource>\n"
                + "<asp:Repeater ID=\"rptSurfaceGrid\" runat=\"server\" DataSourceID=\"odsSurfaceGrid\" OnItemDataBound=\"rptSurfaceGrid_ItemDataBound\" OnItemCreated=\"rptSurfaceGrid_ItemCreated\" OnPreRender=\"rptSurfaceGrid_PreRender\">\n"
                + "<HeaderTemplate><table class=\"table table-striped surface-grid-table\" id=\"grid" + surface.name + "\"><thead><tr>" + head + "</tr></thead><tbody></HeaderTemplate>\n"
                + "<ItemTemplate><tr>" + row + "</tr></ItemTemplate>\n"
                + "<FooterTemplate></tbody><tfoot><tr>" + foot + "</tr></tfoot></table></FooterTemplate>\n</asp:Repeater>\n";
        }

        /// <summary>The rule by which rptSurfaceGrid_ItemDataBound shows the th and tf of an action column, for its cells in the rows.</summary>
        private static string Shows(string allow, string accessType)
        {
            return "MainGridOptions." + allow + " && framework_business.handler.ReturnUser().userType >= MainGridOptions." + accessType;
        }

        /// <summary>
        /// A field's cell in a grid row: its label; in a grid that edits in place (edit types 2 and 3) also the inputs that
        /// SetRowMode, ToggleGridEdit and SaveSurfaceGrid look up for its type, hidden until they show them and holding the
        /// row's value (a box shows it in the read-only box lblchk{name}, a list keeps its item id in sel{name}).
        /// </summary>
        private static string RowCell(oSurfaceField c, bool inPlace)
        {
            string n = c.surfaceFieldName, label = "<asp:Label ID=\"lbl" + n + "\" runat=\"server\" Text='" + Cell(c) + "' />";
            string sort = "<asp:Label ID=\"lblToSort" + n + "\" runat=\"server\" CssClass=\"noShow\" />", cell = label + sort;
            if (!inPlace)
                return cell;
            Func<int, string> value = type => "'<%# framework_business.surfaceHandler.GridText(Container.DataItem, \"" + n + "\", " + type + ") %>'";
            string box = "<asp:TextBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control{0}\" Text=" + value(c.surfaceFieldTypeId) + "{1} />";
            if (Is(c, FieldType.Checkbox))
                return sort + string.Format("<asp:CheckBox ID=\"lblchk{0}\" runat=\"server\" Enabled=\"false\" Checked={1} /><asp:CheckBox ID=\"{0}\" runat=\"server\" CssClass=\"noShow\" Checked={1} />",
                    n, value(c.surfaceFieldTypeId).Replace(") %>", ") == \"Yes\" %>"));
            if (Is(c, FieldType.Date))
                return cell + "<div id=\"dvdt" + n + "\" runat=\"server\" class=\"input-group date noShow\">" + string.Format(box, "", "") + "</div>";
            if (Is(c, FieldType.RichTextArea))
                return cell + string.Format(box, " noShow", " TextMode=\"MultiLine\"");
            if (Is(c, FieldType.DropDown, FieldType.DatePickMY, FieldType.DropDownPlusText, FieldType.DB1Manual, FieldType.Lookup))
                return cell + "<div id=\"div" + n + "\" runat=\"server\" class=\"noShow\"><asp:DropDownList ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\">" + LookupItems(c, true) + "</asp:DropDownList>"
                    + (Is(c, FieldType.DropDownPlusText) || Reason(c) != "" ? "<asp:TextBox ID=\"reason" + n + "\" runat=\"server\" CssClass=\"form-control\" placeholder=\"Reason\" />" : "")
                    + "</div><asp:TextBox ID=\"sel" + n + "\" runat=\"server\" CssClass=\"noShow\" Text=" + value((int)FieldType.Text) + " />";
            if (Is(c, FieldType.MultiPicklist, FieldType.LookupMulti))
                return cell + "<asp:ListBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\" SelectionMode=\"Multiple\" Visible=\"false\">" + LookupItems(c, false) + "</asp:ListBox>";
            if (c.isCurrency && Is(c, FieldType.Currency, FieldType.Decimal))
                return "<div runat=\"server\" class=\"input-group\">" + label + "</div>" + sort + "<div runat=\"server\" class=\"input-group noShow\">" + string.Format(box, "", "") + "</div>";
            if (Is(c, FieldType.Text, FieldType.Number, FieldType.Currency, FieldType.Decimal, FieldType.Dynamic, FieldType.Document, FieldType.Tag))
                return cell + string.Format(box, " noShow", "");
            return cell;
        }

        /// <summary>The wizard status of a grid row's item: Completed, else In progress.</summary>
        public static string WizardStatus(object itemId)
        {
            oSurfaceItem item = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", Convert.ToString(itemId), "", "pal_", false).Cast<oSurfaceItem>().FirstOrDefault();
            return item == null ? "" : item.isWizardCompleted ? "Completed" : "In progress";
        }
    }
}
