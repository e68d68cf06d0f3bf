using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Compilation;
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
        private const string modalsMark = "<%-- surface:modals --%>";
        private const string imagesMark = "<%-- surface:images --%>";
        private const string viewMark = "<%-- surface:view --%>", compareMark = "<%-- surface:compare --%>";

        /// <summary>
        /// Writes {surfacePath}{app}.ascx (grid and form), {app}_form.ascx (the form alone) and {app}_view.ascx (an item read-only) from the template.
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
                tabs.AppendFormat("<li id=\"li_f{0}\" runat=\"server\" class=\"nav-item\"><a class=\"nav-link\" href=\"#sec{0}\"{2}><asp:Label ID=\"lbl_f{0}\" runat=\"server\" Text=\"{1}\" /></a></li>\n",
                    tab.surfaceFieldName, Attr(tab.surfaceFieldDisplay), surface.isWizzard ? " data-toggle=\"tab\"" : "");
            AppendChildren(body, surface, fields, 0, "");

            string form = template.Replace(tabsMark, tabs.ToString()).Replace(fieldsMark, body.ToString()).Replace(modalsMark, MediSwitchModal(surface, fields))
                .Replace(imagesMark, Uploads(fields));
            Type compiled = overwrite ? Compiled(surfacePath + surface.name + ".ascx") : null;
            Write(HostingEnvironment.MapPath(surfacePath + surface.name + ".ascx"), form.Replace(gridMark, Grid(surface, fields)), overwrite);
            Write(HostingEnvironment.MapPath(surfacePath + surface.name + "_form.ascx"), form.Replace(gridMark, ""), overwrite);
            Write(HostingEnvironment.MapPath(surfacePath + surface.name + "_view.ascx"), View(surface, fields, form, surfacePath), overwrite);
            AwaitRecompile(surfacePath + surface.name + ".ascx", compiled);
        }

        /// <summary>
        /// The view of an item ({app}_view.ascx; its class controls_surface_surface_view extends the surface form): the app's form
        /// under the view's directive, with the view's own markup (surface_view.ascx) in place of the grid. The view holds the
        /// Grid and Compare links and the compare panel, so the form's are left out; in it go the app's compare columns and,
        /// for each Grid field, the child's grid (IDs with _v, as the view's handlers find them) and its compare columns.
        /// </summary>
        private static string View(oSurface surface, List<oSurfaceField> fields, string form, string surfacePath)
        {
            string view = File.ReadAllText(HostingEnvironment.MapPath(surfacePath + "surface_view.ascx"));
            string directive = Regex.Match(view, "<%@ Control[^>]*%>").Value;
            StringBuilder children = new StringBuilder();
            foreach (oSurfaceField f in fields.Where(x => Is(x, FieldType.Grid)))
            {
                string grid = ChildGrid(surface, f), key = surface.recId + "_" + f.surfaceFieldName;
                if (grid == null)
                    continue;
                children.AppendFormat("<div class=\"surface-view-child\"><h4>{0}</h4>\n", HttpUtility.HtmlEncode(f.surfaceFieldDisplay));
                if (f.isComparable)
                    children.AppendFormat("<asp:LinkButton ID=\"btnGridViewChild_v{0}\" runat=\"server\" Text=\"Grid\" OnClick=\"btnGridViewChild_Click\" CausesValidation=\"false\" /> "
                        + "<asp:LinkButton ID=\"btnCompareViewChild_v{0}\" runat=\"server\" Text=\"Compare\" OnClick=\"btnCompareViewChild_Click\" CausesValidation=\"false\" />\n", key);
                children.Append(grid.Replace("id=\"div" + f.surfaceFieldName + "\"", "id=\"divv" + f.surfaceFieldName + "\"").Replace("ID=\"pnlSurfaceGrid_", "ID=\"pnlSurfaceGrid_v")
                    .Replace("ID=\"btnNewChild_", "ID=\"btnNewChild_Form").Replace("ID=\"rpt", "ID=\"rptv").Replace("id=\"grid", "id=\"gridv"));
                if (f.isComparable)
                    children.Append("\n<asp:Panel ID=\"pnlSurfaceCompare_v" + key + "\" runat=\"server\" Visible=\"false\" CssClass=\"surface-compare d-flex\">"
                        + CompareColumns(xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", f.relationalSurface, "", "pal_", false).Cast<oSurface>().First(), "__" + f.surfaceFieldName, "Child") + "</asp:Panel>");
                children.Append("</div>\n");
            }
            view = view.Replace(directive, "").Replace(compareMark, CompareColumns(surface, "", "")).Replace(viewMark, children.ToString());
            form = Regex.Replace(form, "<asp:(LinkButton|Panel) ID=\"(lnkGridView|lnkCompareView|pnlSurfaceCompare)\"[^>]*/>", "");
            return Regex.Replace(form, "<%@ Control[^>]*%>", m => directive).Replace(gridMark, view);
        }

        /// <summary>
        /// The columns of a compare panel: the list ddlCompare_{i}__{app}{suffix} that BindCompareDropdowns fills, and the Edit and
        /// Copy links (lnkEdit..., lnkClone...: their handlers find the list by the link's ID) that the app's grid options allow.
        /// </summary>
        private static string CompareColumns(oSurface surface, string suffix, string handler)
        {
            oSurfaceGridOptions options = GridOptions(surface.recId);
            StringBuilder columns = new StringBuilder();
            for (int i = 1; i <= surface.columnCount; i++)
            {
                string id = "_" + i + "__" + surface.recId + suffix;
                columns.AppendFormat("<div class=\"col surface-compare-column\"><asp:DropDownList ID=\"ddlCompare{0}\" runat=\"server\" CssClass=\"form-control\" />", id);
                if (options.allowEdit)
                    columns.AppendFormat("<asp:LinkButton ID=\"lnkEdit{0}\" runat=\"server\" Text=\"Edit\" OnClick=\"lnkEditCompare{1}_Click\" CausesValidation=\"false\" /> ", id, handler);
                if (options.allowClone)
                    columns.AppendFormat("<asp:LinkButton ID=\"lnkClone{0}\" runat=\"server\" Text=\"Copy\" OnClick=\"lnkCloneCompare{1}_Click\" CausesValidation=\"false\" />", id, handler);
                columns.Append("</div>");
            }
            return columns.ToString();
        }

        /// <summary>
        /// The control compiled from an app's file (null for a new file, or one that does not compile). Mono drops a
        /// compiled control only when the change notice of its file arrives, a moment after the file is written again.
        /// </summary>
        private static Type Compiled(string virtualPath)
        {
            try
            {
                return File.Exists(HostingEnvironment.MapPath(virtualPath)) ? BuildManager.GetCompiledType(virtualPath) : null;
            }
            catch (HttpException)
            {
                return null;
            }
        }

        /// <summary>
        /// Waits (up to 10 s) until the file written again compiles anew: the page that the designer opens next shows the
        /// new control, and a postback of it is not read into the former one.
        /// </summary>
        private static void AwaitRecompile(string virtualPath, Type compiled)
        {
            for (int i = 0; compiled != null && i < 100 && Compiled(virtualPath) == compiled; i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// The field designer's links of a field (pnlInline{name}, shown by EnableInlineButtons): edit (lnkInEd{name}),
        /// remove (lnkInDel{name}) and, for a group, a new field in it (lnkInAd{name}).
        /// </summary>
        private static void AppendDesignerLinks(StringBuilder sb, oSurfaceField f)
        {
            string n = f.surfaceFieldName, display = Attr(f.surfaceFieldDisplay);
            sb.AppendFormat("<asp:Panel ID=\"pnlInline{0}\" runat=\"server\" Visible=\"false\" CssClass=\"surface-inline\">"
                + "<asp:LinkButton ID=\"lnkInEd{0}\" runat=\"server\" Text=\"Edit {1}\" OnClick=\"lnkEditField_Click\" CausesValidation=\"false\" /> ", n, display);
            if (Is(f, FieldType.Group))
                sb.AppendFormat("<asp:LinkButton ID=\"lnkInAd{0}\" runat=\"server\" Text=\"New field in {1}\" OnClick=\"btnNewGroupField_Click\" CausesValidation=\"false\" /> ", n, display);
            sb.AppendFormat("<asp:LinkButton ID=\"lnkInDel{0}\" runat=\"server\" Text=\"Remove {1}\" OnClick=\"lnkRemoveField_Click\" CausesValidation=\"false\" OnClientClick=\"return confirm('Remove this field?');\" /></asp:Panel>\n", n, display);
        }

        /// <summary>The rows of the app's grid: its items in the query table.</summary>
        public static DataTable GetSurfaceGridData(int surfaceId)
        {
            return xData.GetChildSurfaceQueryData(surfaceId, 0, 0, false);
        }

        private static readonly object writing = new object();

        private static void Write(string file, string content, bool overwrite)
        {
            // one request at a time: the first requests of an app may all find its control missing
            lock (writing)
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
                AppendDesignerLinks(sb, f);
                if (IsTab(f))
                {
                    // a wizard's tabs are its steps: each section is the pane of its tab, shown one at a time
                    sb.AppendFormat("<div class=\"surface-section sec{0}{3}\" id=\"sec{0}\"><h3>{1}</h3><span id=\"f{0}Hidden{2}\" runat=\"server\" class=\"f{0}Hidden{2} d-none\"></span>\n",
                        n, HttpUtility.HtmlEncode(f.surfaceFieldDisplay), f.recId, surface.isWizzard ? " tab-pane" : "");
                    AppendChildren(sb, surface, fields, f.recId, "f" + n);
                    sb.AppendFormat("<a id=\"btn{0}Left\" runat=\"server\" href=\"#\" class=\"btn btn-link\">&laquo;</a><a id=\"btn{0}Right\" runat=\"server\" href=\"#\" class=\"btn btn-link\">&raquo;</a></div>\n", n);
                }
                else if (Is(f, FieldType.Group, FieldType.Scroller))
                {
                    sb.AppendFormat("<asp:UpdatePanel ID=\"up{0}\" runat=\"server\" UpdateMode=\"Conditional\"><ContentTemplate>\n<div id=\"divf{0}\" runat=\"server\" class=\"surface-group\"><h4>{1}</h4><div id=\"tog{0}\" class=\"collapse show\">\n",
                        n, HttpUtility.HtmlEncode(f.surfaceFieldDisplay));
                    AppendChildren(sb, surface, fields, f.recId, group);
                    sb.Append("</div></div>\n</ContentTemplate>" + PostBackTriggers(fields, f.recId) + "</asp:UpdatePanel>\n");
                }
                else if (f.isHidden)
                {
                    // a hidden field (ParentSurfaceItemId) keeps its control for the code, but nothing of it is shown
                    StringBuilder hidden = new StringBuilder();
                    AppendField(hidden, surface, f, group);
                    sb.Append("<asp:PlaceHolder runat=\"server\" Visible=\"false\">" + hidden + "</asp:PlaceHolder>\n");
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
                sb.Append(Behaviours(f, string.Format("<div class=\"form-group form-check surface-field\"><asp:CheckBox ID=\"{0}\" runat=\"server\" Text=\"{1}\" /></div>\n", n, Attr(f.surfaceFieldDisplay))));
                return;
            }
            else if (Is(f, FieldType.Picklist, FieldType.LookupDropdown))
                input = "<asp:DropDownList ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\">" + LookupItems(f, true) + "</asp:DropDownList>" + Reason(f);
            else if (Is(f, FieldType.MultiPicklist, FieldType.LookupList))
                input = "<asp:ListBox ID=\"" + n + "\" runat=\"server\" CssClass=\"form-control\" SelectionMode=\"Multiple\">" + LookupItems(f, false) + "</asp:ListBox>";
            else if (Is(f, FieldType.Radio, FieldType.RadioButton))
                input = "<asp:RadioButtonList ID=\"" + n + "\" runat=\"server\" RepeatLayout=\"Flow\">" + LookupItems(f, false) + "</asp:RadioButtonList>" + Reason(f, true);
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
            else if (Is(f, FieldType.Button) && !rowButtons.Contains(n))
                input = "<asp:Button ID=\"" + n + "\" runat=\"server\" Text=\"" + Attr(f.surfaceFieldDisplay) + "\" CssClass=\"btn btn-default\" OnClick=\"" + (formButtons.Contains(n) ? n + "_Click" : "surfaceButton_Click") + "\" CausesValidation=\"false\" />";
            else if (Is(f, FieldType.ImageUpload))
                input = "<div id=\"" + n + "Div\" runat=\"server\" class=\"surface-image\" style=\"width:160px;height:120px;background-size:contain;background-repeat:no-repeat;\"></div>"
                    + "<asp:LinkButton ID=\"" + n + "Edit\" runat=\"server\" Text=\"Choose a picture\" OnClick=\"surfaceImageEdit_Click\" CausesValidation=\"false\" data-fieldId=\"" + f.recId + "\" />";
            else if (Is(f, FieldType.Attachment))
                input = "<div id=\"" + n + "LabelfAttachments\" runat=\"server\"></div><div id=\"" + n + "fAttachments\" runat=\"server\" class=\"surface-files\"></div>"
                    + "<asp:LinkButton ID=\"" + n + "\" runat=\"server\" Text=\"Add a file\" OnClick=\"btnfAddFile_Click\" CausesValidation=\"false\" />";
            else if (Is(f, FieldType.Notes))
                input = "<div id=\"" + n + "LabelfNotes\" runat=\"server\"></div><div id=\"" + n + "fNotes\" runat=\"server\" class=\"surface-notes\"></div>"
                    + "<asp:LinkButton ID=\"" + n + "\" runat=\"server\" Text=\"Add a note\" OnClick=\"btnfAddNotes_Click\" CausesValidation=\"false\" />";
            else if (Is(f, FieldType.CustomControl))
                input = ModuleControl(f);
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
            sb.Append(Behaviours(f, string.Format("<div class=\"form-group surface-field\">{0}{1}</div>\n", label, input + CopyButton(f))));
        }

        /// <summary>
        /// A field marked isAutoPostback posts back on change to the form's handler of its control (the boxes of a
        /// check-box list each to the list's handler); a field that a Visible action shows sits in divToggleView{name}.
        /// </summary>
        private static string Behaviours(oSurfaceField f, string markup)
        {
            if (f.isAutoPostback)
                markup = Regex.Replace(markup, "<asp:(TextBox|DropDownList|RadioButtonList|CheckBox) ID=\"" + Regex.Escape(f.surfaceFieldName) + "(_\\d+)?\"", m => m.Value
                    + " AutoPostBack=\"true\" " + (m.Groups[1].Value == "TextBox" ? "OnTextChanged=\"surfaceTextBox_TextChanged\""
                    : m.Groups[1].Value == "DropDownList" ? "OnSelectedIndexChanged=\"surfaceDropDownList_SelectedIndexChanged\""
                    : m.Groups[1].Value == "RadioButtonList" ? "OnSelectedIndexChanged=\"surfaceRadioButtonList_SelectedIndexChanged\""
                    : m.Groups[2].Success ? "OnCheckedChanged=\"surfaceCheckboxList_OnCheckedChanged\"" : "OnCheckedChanged=\"surfaceCheckbox_OnCheckedChanged\""));
            if (f.actionType == (int)pNums.ActionType.OtherActions && xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId,action",
                f.action + ",Visible", "", "pal_", false).Count > 0)
                markup = "<div id=\"divToggleView" + f.surfaceFieldName + "\" runat=\"server\">" + markup + "</div>\n";
            return markup;
        }

        /// <summary>
        /// Button fields named after a button handler of the form get that handler: btnMediswitch and btnClose in the
        /// form; btnDebtors and btnSales in the grid's rows, whose handlers read the item from their CommandArgument.
        /// </summary>
        private static readonly string[] formButtons = { "btnMediswitch", "btnClose" }, rowButtons = { "btnDebtors", "btnSales" };

        /// <summary>The pop-up modMediSwitchMSV{app} with the member check module, which btnMediswitch_Click opens (when the app has that button).</summary>
        private static string MediSwitchModal(oSurface surface, List<oSurfaceField> fields)
        {
            if (!fields.Any(f => Is(f, FieldType.Button) && f.surfaceFieldName == "btnMediswitch"))
                return "";
            return "<div class=\"modal fade\" id=\"modMediSwitchMSV" + surface.name + "\" tabindex=\"-1\"><div class=\"modal-dialog modal-lg\"><div class=\"modal-content\"><div class=\"modal-body\">"
                + "<uc:mediswitchMSV ID=\"mediswitchMSV\" runat=\"server\" /></div></div></div></div>";
        }

        private static bool IsCopy(oSurfaceField f)
        {
            return f.action > 0 && xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId,action", f.action + ",Copy", "", "pal_", false).Count > 0;
        }

        /// <summary>The button btn{name} (surfaceActionButton_Click) of a field whose action is Copy: it copies the action source's value into the field.</summary>
        private static string CopyButton(oSurfaceField f)
        {
            return !IsCopy(f) ? "" : "<asp:Button ID=\"btn" + f.surfaceFieldName + "\" runat=\"server\" Text=\"Copy\" CssClass=\"btn btn-default btn-sm\" OnClick=\"surfaceActionButton_Click\" CausesValidation=\"false\" />";
        }

        /// <summary>
        /// The triggers of a group's update panel: its buttons post the whole page. Mono's partial rendering drops the
        /// update of a panel that sits in another panel (upSurface) that does not update too; and a download (the
        /// candidate report) needs a full postback anyway.
        /// </summary>
        private static string PostBackTriggers(List<oSurfaceField> fields, int groupId)
        {
            string triggers = string.Concat(fields.Where(x => x.parentId == groupId)
                .Select(x => Is(x, FieldType.Button) && !rowButtons.Contains(x.surfaceFieldName) ? x.surfaceFieldName : IsCopy(x) ? "btn" + x.surfaceFieldName : null)
                .Where(id => id != null).Select(id => "<asp:PostBackTrigger ControlID=\"" + id + "\" />"));
            return triggers == "" ? "" : "<Triggers>" + triggers + "</Triggers>";
        }

        /// <summary>The link of a grid row for a Composite field (btnComposite_Click: the canvas the field names) and a Button field (the row buttons with their handlers).</summary>
        private static string RowLink(oSurfaceField c)
        {
            string handler = Is(c, FieldType.Composite) ? "btnComposite_Click" : Is(c, FieldType.Button) && rowButtons.Contains(c.surfaceFieldName) ? c.surfaceFieldName + "_Click" : null;
            return handler == null && !Is(c, FieldType.Button) ? "" : "<asp:LinkButton ID=\"" + c.surfaceFieldName + "\" runat=\"server\" Text=\"" + Attr(c.surfaceFieldDisplay)
                + "\" CommandArgument='<%# Eval(\"itemId\") %>'" + (handler == null ? "" : " OnClick=\"" + handler + "\"") + " CausesValidation=\"false\" />";
        }

        /// <summary>The upload {name} of each picture field (SaveSurfaceForm saves its file with the item), in the pop-up surfaceImageEdit_Click opens.</summary>
        private static string Uploads(List<oSurfaceField> fields)
        {
            return string.Concat(fields.Where(f => Is(f, FieldType.ImageUpload)).Select(f => string.Format(
                "<div class=\"form-group\"><label>{0}</label><telerik:RadAsyncUpload ID=\"{1}\" runat=\"server\" /></div>\n", HttpUtility.HtmlEncode(f.surfaceFieldDisplay), f.surfaceFieldName)));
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

        /// <summary>
        /// The reason box of a list whose category has items that want a reason, with its validator (req{name}); always for
        /// a radio list, whose change handler and form fill use it (the fill hides it when no item wants a reason).
        /// </summary>
        private static string Reason(oSurfaceField f, bool always = false)
        {
            if (!always && xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", f.lookupCategory + ",1", "", "pal_", false).Count == 0)
                return "";
            return string.Format("<asp:TextBox ID=\"reason{0}\" runat=\"server\" CssClass=\"form-control\" placeholder=\"Reason\" />"
                + "<asp:RequiredFieldValidator ID=\"req{0}\" runat=\"server\" ControlToValidate=\"reason{0}\" Enabled=\"false\" Text=\"A reason is required\" Display=\"Dynamic\" CssClass=\"text-danger\" />", f.surfaceFieldName);
        }

        /// <summary>The control of the module a custom control field names (controlledValue), as {objectName}{name}: SetSurfaceControlState reloads it.</summary>
        private static string ModuleControl(oSurfaceField f)
        {
            oModule module = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", f.controlledValue ?? "", "", "pal_", false).Cast<oModule>().FirstOrDefault();
            if (module == null)
                return null;
            return string.Format("<%@ Register Src=\"~/controls/{0}\" TagName=\"{1}\" TagPrefix=\"module\" %><module:{1} ID=\"{1}{2}\" runat=\"server\" />", module.control, module.objectName, f.surfaceFieldName);
        }

        /// <summary>
        /// The grid of a child surface inside the form: div{name}, pnlSurfaceGrid_{surfaceId}_{name}, the New button
        /// btnNewChild_{childId}_{fieldId} and the repeater rpt{child}Child0{name} (as SaveChildSurfaceData looks it up),
        /// with the row links the child's grid options allow, under the IDs the row code finds and with the child
        /// handlers, and in the footer the totals of the child's aggregate fields.
        /// </summary>
        private static string ChildGrid(oSurface surface, oSurfaceField f)
        {
            oSurface child = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", f.relationalSurface ?? "", "", "pal_", false).Cast<oSurface>().FirstOrDefault();
            if (child == null)
                return null;
            List<oSurfaceField> columns = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,isGrid", child.recId + ",1,1", "sequence", "pal_", false).Cast<oSurfaceField>()
                .Where(c => !IsTab(c) && !Is(c, FieldType.Group, FieldType.Scroller, FieldType.Grid)).ToList();
            oSurfaceGridOptions options = GridOptions(child.recId);
            List<int> totals = options.showAggregate ? xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridAggregate), "surfaceId", child.recId.ToString(), "", "pal_", false)
                .Cast<oSurfaceGridAggregate>().Select(a => a.surfaceFieldId).ToList() : new List<int>();
            bool inline = EditsInPlace(options);
            StringBuilder head = new StringBuilder(), row = new StringBuilder(), foot = new StringBuilder();
            foreach (oSurfaceField c in columns)
            {
                head.AppendFormat("<th>{0}</th>", HttpUtility.HtmlEncode(c.surfaceFieldDisplay));
                row.Append("<td>" + RowCell(c, inline) + "</td>");
                foot.Append(totals.Contains(c.recId) ? "<td><%# getTotalFor(\"" + c.surfaceFieldName + "\", \"0.00\") %></td>" : "<td></td>");
            }
            // SetRowMode takes ParentSurfaceItemId into every row it edits: its box (the row's parent, which a row saved
            // from a grid bound again on that postback keeps) and labels, never shown
            if (inline)
                row.Append("<td class=\"noShow\"><asp:Label ID=\"lblParentSurfaceItemId\" runat=\"server\" /><asp:Label ID=\"lblToSortParentSurfaceItemId\" runat=\"server\" />"
                    + "<asp:TextBox ID=\"ParentSurfaceItemId\" runat=\"server\" Text='<%# framework_business.surfaceHandler.GridText(Container.DataItem, \"ParentSurfaceItemId\", " + (int)FieldType.Number + ") %>' /></td>");
            // lnkEdit, lnkSaveRow and lnkCancel sit in a server cell (their handlers reach the row through Parent.Parent),
            // lnkClone and lnkUserLink straight in the row (through Parent)
            string id = "CommandArgument='<%# Eval(\"itemId\") %>' CausesValidation=\"false\"";
            if (child.linkUser)
                ChildColumn(head, row, foot, "UserLink", "", "<td><asp:LinkButton ID=\"lnkUserLink\" runat=\"server\" CssClass=\"fa fa-users\" OnClick=\"lnkUserLinkChild_Click\" " + id + " /></td>");
            if (options.allowView)
                ChildColumn(head, row, foot, "View", "View", "<td><asp:LinkButton ID=\"lnkView\" runat=\"server\" Text=\"View\" OnClick=\"lnkViewChild_Click\" " + id + " /></td>");
            if (options.allowEdit)
                ChildColumn(head, row, foot, "Edit", "Edit", "<td id=\"tdEdit\" runat=\"server\"><asp:LinkButton ID=\"lnkEdit\" runat=\"server\" Text=\"Edit\" OnClick=\"lnkEditChild_Click\" " + id + " />"
                    + "<asp:LinkButton ID=\"lnkSaveRow\" runat=\"server\" Text=\"Save\" CssClass=\"noShow\" OnClick=\"lnkSaveRowChild_Click\" " + id + " /></td>");
            if (options.allowClone)
                ChildColumn(head, row, foot, "Clone", "Copy", "<td><asp:LinkButton ID=\"lnkClone\" runat=\"server\" Text=\"Copy\" OnClick=\"lnkCloneChild_Click\" " + id + " /></td>");
            if (options.allowRemove)
                ChildColumn(head, row, foot, "Remove", "Delete", "<td id=\"tdRemove\" runat=\"server\"><asp:LinkButton ID=\"lnkRemove\" runat=\"server\" Text=\"Delete\" OnClick=\"lnkRemoveChild_Click\" OnClientClick=\"return confirm('Delete this item?');\" " + id + " />"
                    + "<asp:LinkButton ID=\"lnkCancel\" runat=\"server\" Text=\"Cancel\" CssClass=\"noShow\" OnClick=\"lnkCancelChild_Click\" " + id + " /></td>");

            return string.Format("<div id=\"div{0}\" runat=\"server\"><asp:Panel ID=\"pnlSurfaceGrid_{1}_{0}\" runat=\"server\">", f.surfaceFieldName, surface.recId)
                + string.Format("<asp:LinkButton ID=\"btnNewChild_{0}_{1}\" runat=\"server\" Text=\"New\" CssClass=\"btn btn-default btn-sm\" OnClick=\"btnNewChild_Click\" CausesValidation=\"false\" />", child.recId, f.recId)
                + string.Format("<asp:Repeater ID=\"rpt{0}Child0{1}\" runat=\"server\" OnItemDataBound=\"rptSurfaceChildGrid_ItemDataBound\">", child.name, f.surfaceFieldName)
                + string.Format("<HeaderTemplate><table class=\"table table-sm surface-child-grid\" id=\"grid{0}\"><thead><tr><asp:HiddenField ID=\"hfChildSurfaceId\" runat=\"server\" Value=\"{1}\" />", f.surfaceFieldName, child.recId)
                + head + "</tr></thead><tbody></HeaderTemplate><ItemTemplate><tr>" + row + "</tr></ItemTemplate><FooterTemplate></tbody><tfoot><tr>" + foot
                + "</tr></tfoot></table></FooterTemplate></asp:Repeater></asp:Panel></div>";
        }

        /// <summary>A row-action column of a child grid: th{name} and tf{name}, which rptSurfaceChildGrid_ItemDataBound shows by the grid options.</summary>
        private static void ChildColumn(StringBuilder head, StringBuilder row, StringBuilder foot, string name, string title, string cell)
        {
            head.AppendFormat("<th id=\"th{0}\" runat=\"server\">{1}</th>", name, title);
            row.Append(cell);
            foot.AppendFormat("<td id=\"tf{0}\" runat=\"server\"></td>", name);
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

        /// <summary>The grid's wizard-status column (thStatus, tdStatus, tfStatus) when its options show it.</summary>
        private static void WizardStatusColumn(oSurfaceGridOptions options, StringBuilder head, StringBuilder row, StringBuilder foot)
        {
            if (!options.showWizardStatus)
                return;
            head.Append("<th id=\"thStatus\" runat=\"server\">Status</th>");
            row.Append("<td id=\"tdStatus\" runat=\"server\" Visible='<%# MainGridOptions.showWizardStatus %>'><%# framework_business.surfaceHandler.WizardStatus(Eval(\"itemId\")) %></td>");
            foot.Append("<td id=\"tfStatus\" runat=\"server\"></td>");
        }

        /// <summary>Whether the wizard of the item is completed (isWizardCompleted), as the grid's status column shows it.</summary>
        public static string WizardStatus(object itemId)
        {
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", Convert.ToString(itemId), "", "pal_", false)
                .Cast<oSurfaceItem>().Any(i => i.isWizardCompleted) ? "Completed" : "In progress";
        }

        /// <summary>The app's grid: rptSurfaceGrid with a column per grid field and the row actions its grid options allow.</summary>
        private static string Grid(oSurface surface, List<oSurfaceField> fields)
        {
            oSurfaceGridOptions options = GridOptions(surface.recId);
            List<oSurfaceField> columns = fields.Where(f => f.isGrid && !IsTab(f) && !Is(f, FieldType.Group, FieldType.Scroller, FieldType.Grid)).ToList();
            bool inPlace = EditsInPlace(options);
            StringBuilder head = new StringBuilder(), row = new StringBuilder(), foot = new StringBuilder();
            foreach (oSurfaceField c in columns)
            {
                head.AppendFormat("<th id=\"th{0}\" runat=\"server\">{1}</th>", c.surfaceFieldName, HttpUtility.HtmlEncode(c.surfaceFieldDisplay));
                if (Is(c, FieldType.Button))
                    // a button column shows from the field's access level, as rptSurfaceGrid_ItemDataBound shows its th and tf
                    row.AppendFormat("<td id=\"td{0}\" runat=\"server\" Visible='<%# framework_business.handler.ReturnUser().userType >= {1} %>'>{2}</td>",
                        c.surfaceFieldName, c.accessLevel, RowLink(c));
                else
                    row.AppendFormat("<td id=\"td{0}\" runat=\"server\">{1}{2}</td>", c.surfaceFieldName, RowLink(c), RowCell(c, inPlace));
                foot.AppendFormat("<td id=\"tf{0}\" runat=\"server\"></td>", c.surfaceFieldName);
            }
            WizardStatusColumn(options, head, row, foot);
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

        /// <summary>The grid options of an app (the last row, as the form's loops over them keep), or the defaults.</summary>
        public static oSurfaceGridOptions GridOptions(int surfaceId)
        {
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", surfaceId.ToString(), "", "pal_", false)
                .Cast<oSurfaceGridOptions>().LastOrDefault() ?? new oSurfaceGridOptions();
        }

        /// <summary>Whether the grid edits its items in its rows (edit types 2 and 3), whose cells then hold the inputs of RowCell.</summary>
        private static bool EditsInPlace(oSurfaceGridOptions options)
        {
            return options.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.RowEdit || options.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.WholeGrid;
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
    }
}
