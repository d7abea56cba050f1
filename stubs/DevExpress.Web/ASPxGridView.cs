// A plain stand-in for DevExpress ASPx controls (a paid third-party library no registry serves), rendering plain HTML.
// ASPxGridView: a <table> with a header row, an optional filter row, one row per record and command links;
// the edit form template shows for the row being edited or a new row; insert, update and delete go through the
// SqlDataSource named by DataSourceID. Every grid action is a post-back to the grid (__EVENTTARGET = UniqueID):
// "CB|arg" CustomCallback, "NEW", "EDIT|key", "DEL|key", "UPD", "CANCEL", "F" (apply the filter row).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxClasses.Internal;
using DevExpress.Web.ASPxGridView.Rendering;
using DevExpress.Web.Data;

namespace DevExpress.Web.Data
{
    public class ASPxDataDeletingEventArgs : CancelEventArgs
    {
        public OrderedDictionary Keys { get; } = new OrderedDictionary();
        public OrderedDictionary Values { get; } = new OrderedDictionary();
    }
    public delegate void ASPxDataDeletingEventHandler(object sender, ASPxDataDeletingEventArgs e);
}

namespace DevExpress.Web.ASPxGridView.Rendering
{
    public class GridViewTableCommandCell : TableCell { }

    // One command button of a row: holds its InternalHyperLink.
    public class GridViewCommandColumnButtonControl : Control
    {
        public GridViewCommandColumnButtonControl(InternalHyperLink link) { Controls.Add(link); }
        protected override void Render(HtmlTextWriter writer) { RenderChildren(writer); writer.Write(" "); }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    public enum GridViewRowType { Header, Filter, Data, EditForm, EmptyDataRow }
    public enum ColumnCommandButtonType { New, Edit, Delete, Update, Cancel }
    public enum GridViewTemplateReplacementType { EditFormUpdateButton, EditFormCancelButton }

    [ParseChildren(true)]
    public abstract class GridViewColumn
    {
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        public int VisibleIndex { get; set; }
        public Unit Width { get; set; }
    }
    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewDataItemTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }
    }
    public class GridViewDataTextColumn : GridViewDataColumn { }

    public class GridViewCommandColumnButton
    {
        public bool Visible { get; set; }
        public string Text { get; set; }
    }
    public class GridViewCommandColumn : GridViewColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewCommandColumnButton NewButton { get; } = new GridViewCommandColumnButton();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewCommandColumnButton EditButton { get; } = new GridViewCommandColumnButton();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewCommandColumnButton DeleteButton { get; } = new GridViewCommandColumnButton();
    }
    public class GridViewColumnCollection : List<GridViewColumn> { }

    public class ASPxGridViewSettings
    {
        readonly StateBag state;
        internal ASPxGridViewSettings(StateBag state) { this.state = state; }
        public bool ShowFilterRow { get { return (bool?)state["sfr"] ?? false; } set { state["sfr"] = value; } }
    }

    public class GridViewTemplates
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewEditFormTemplateContainer), BindingDirection.TwoWay)]
        public ITemplate EditForm { get; set; }
    }

    public class GridViewTemplateContainerBase : Control, INamingContainer, IDataItemContainer
    {
        public object DataItem { get; internal set; }
        public int VisibleIndex { get; internal set; }
        public object KeyValue { get; internal set; }
        int IDataItemContainer.DataItemIndex { get { return VisibleIndex; } }
        int IDataItemContainer.DisplayIndex { get { return VisibleIndex; } }
    }
    public class GridViewEditFormTemplateContainer : GridViewTemplateContainerBase { }
    public class GridViewDataItemTemplateContainer : GridViewTemplateContainerBase { }

    // Placed in the EditForm template: the Update or Cancel link of the edit form.
    public class ASPxGridViewTemplateReplacement : Control
    {
        public GridViewTemplateReplacementType ReplacementType { get; set; }
        protected override void Render(HtmlTextWriter writer)
        {
            Control grid = Parent;
            while (grid != null && !(grid is ASPxGridView)) grid = grid.Parent;
            bool update = ReplacementType == GridViewTemplateReplacementType.EditFormUpdateButton;
            new InternalHyperLink { Text = update ? "Update" : "Cancel", NavigateUrl = ASPxGridView.PostBackUrl(grid, update ? "UPD" : "CANCEL") }.RenderControl(writer);
        }
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }
    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        internal ASPxGridViewTableRowEventArgs(GridViewRowType type, TableRow row, int visibleIndex, object keyValue)
        { RowType = type; Row = row; VisibleIndex = visibleIndex; KeyValue = keyValue; }
        public GridViewRowType RowType { get; private set; }
        public TableRow Row { get; private set; }
        public int VisibleIndex { get; private set; }
        public object KeyValue { get; private set; }
    }
    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);

    public class ASPxGridViewEditFormEventArgs : EventArgs
    {
        internal ASPxGridViewEditFormEventArgs(Control editForm) { EditForm = editForm; }
        public Control EditForm { get; private set; }
    }
    public delegate void ASPxGridViewEditFormEventHandler(object sender, ASPxGridViewEditFormEventArgs e);

    public class ASPxGridViewClientJSPropertiesEventArgs : CustomJSPropertiesEventArgs { }
    public delegate void ASPxGridViewClientJSPropertiesEventHandler(object sender, ASPxGridViewClientJSPropertiesEventArgs e);

    public class ASPxGridViewCommandButtonEventArgs : EventArgs
    {
        internal ASPxGridViewCommandButtonEventArgs(ColumnCommandButtonType type, int visibleIndex) { ButtonType = type; VisibleIndex = visibleIndex; }
        public ColumnCommandButtonType ButtonType { get; private set; }
        public int VisibleIndex { get; private set; }
        public bool Visible { get; set; } = true;
    }
    public delegate void ASPxGridViewCommandButtonEventHandler(object sender, ASPxGridViewCommandButtonEventArgs e);

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : ASPxWebControl, IPostBackDataHandler, INamingContainer
    {
        DataTable table;
        GridViewEditFormTemplateContainer editForm;
        readonly Dictionary<TableCell, Control> templateCells = new Dictionary<TableCell, Control>();

        public ASPxGridView() { Settings = new ASPxGridViewSettings(ViewState); }

        public object DataSource { get; set; }
        public string DataSourceID { get; set; }
        public string KeyFieldName { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ASPxGridViewSettings Settings { get; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates { get; } = new GridViewTemplates();

        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;
        public event ASPxGridViewTableRowEventHandler HtmlRowCreated;
        public event ASPxGridViewEditFormEventHandler HtmlEditFormCreated;
        public event ASPxGridViewClientJSPropertiesEventHandler CustomJSProperties;
        public event ASPxDataDeletingEventHandler RowDeleting;
        public event ASPxGridViewCommandButtonEventHandler CommandButtonInitialize;

        // A DataView RowFilter; the filter row builds it ("contains" per column). Setting it empty clears the filter row.
        public string FilterExpression
        {
            get { return (string)ViewState["fe"] ?? ""; }
            set { ViewState["fe"] = value; if (string.IsNullOrEmpty(value)) ViewState["ft"] = null; }
        }
        public bool IsNewRowEditing { get { return (bool?)ViewState["nr"] ?? false; } }
        public bool IsEditing { get { return IsNewRowEditing || EditingKey != null; } }
        string EditingKey { get { return (string)ViewState["ek"]; } }
        /// <summary>
        /// This stub has no paging and renders every row at once, unlike DevExpress's grid, which
        /// pages by default.
        /// </summary>
        public int VisibleRowCount { get { return Rows.Count; } }

        public Control FindEditFormTemplateControl(string id) { return editForm == null ? null : editForm.FindControl(id); }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            table = Select();
        }

        IDataSource FindDataSource()
        {
            for (Control c = NamingContainer; c != null; c = c.NamingContainer)
            {
                var ds = c.FindControl(DataSourceID) as IDataSource;
                if (ds != null) return ds;
            }
            throw new HttpException("ASPxGridView '" + ID + "': no data source '" + DataSourceID + "'");
        }

        DataTable Select()
        {
            object src = DataSource;
            if (!string.IsNullOrEmpty(DataSourceID))
                FindDataSource().GetView("").Select(DataSourceSelectArguments.Empty, d => src = d);
            if (src is DataSet) src = ((DataSet)src).Tables.Count > 0 ? ((DataSet)src).Tables[0] : null;
            if (src is DataView) return ((DataView)src).ToTable();
            if (src is DataTable) return (DataTable)src;
            var t = new DataTable();
            if (src is IDataReader) using (var r = (IDataReader)src) t.Load(r);
            return t;
        }

        internal DataView Rows
        {
            get
            {
                if (table == null) table = Select();
                var v = new DataView(table);
                try { v.RowFilter = FilterExpression; } catch (EvaluateException) { }
                return v;
            }
        }

        internal List<GridViewColumn> VisibleColumns()
        {
            IEnumerable<GridViewColumn> cols = Columns;
            if (Columns.Count == 0)
                cols = Rows.Table.Columns.Cast<DataColumn>().Select(d => (GridViewColumn)new GridViewDataTextColumn { FieldName = d.ColumnName });
            return cols.Where(c => c.Visible && c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex).ToList();
        }

        string KeyOf(DataRowView row, int index)
        {
            return string.IsNullOrEmpty(KeyFieldName) ? index.ToString() : Convert.ToString(row[KeyFieldName]);
        }

        internal static string PostBackUrl(Control target, string arg)
        {
            return "javascript:__doPostBack(" + Js(target.UniqueID) + "," + Js(arg) + ")";
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            if (IsEditing) CreateEditForm(false);
        }

        // Instantiates the EditForm template (bind: fill it from the edited row, or a blank row for a new one).
        void CreateEditForm(bool bind)
        {
            if (editForm != null) Controls.Remove(editForm);
            editForm = null;
            if (Templates.EditForm == null) return;
            editForm = new GridViewEditFormTemplateContainer { ID = "ef", ClientIDMode = ClientIDMode.AutoID };
            Templates.EditForm.InstantiateIn(editForm);
            Controls.AddAt(0, editForm);
            if (!bind) return;
            var all = new DataView(Rows.Table);
            DataRowView item = null;
            for (int i = 0; i < all.Count && !IsNewRowEditing; i++)
                if (KeyOf(all[i], i) == EditingKey) { item = all[i]; editForm.VisibleIndex = i; }
            editForm.DataItem = item ?? all.AddNew();
            editForm.KeyValue = EditingKey;
            editForm.DataBind();
        }

        void EndEdit()
        {
            ViewState["ek"] = null;
            ViewState["nr"] = false;
            if (editForm != null) Controls.Remove(editForm);
            editForm = null;
        }

        static bool Done(int affected, Exception ex) { return false; }

        public override void RaisePostBackEvent(string eventArgument)
        {
            CallbackRaised = true;
            string arg = eventArgument ?? "";
            int bar = arg.IndexOf('|');
            string cmd = bar < 0 ? arg : arg.Substring(0, bar), p = bar < 0 ? "" : arg.Substring(bar + 1);
            if (cmd == "CB")
            {
                if (CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(p));
            }
            else if (cmd == "NEW" || cmd == "EDIT")
            {
                // This stub raises no InitNewRow or StartRowEditing event when editing starts,
                // unlike DevExpress's grid.
                ViewState["nr"] = cmd == "NEW";
                ViewState["ek"] = cmd == "EDIT" ? p : null;
                CreateEditForm(true);
            }
            else if (cmd == "CANCEL") EndEdit();
            else if (cmd == "UPD")
            {
                var values = new OrderedDictionary();
                var bindable = Templates.EditForm as IBindableTemplate;
                if (bindable != null && editForm != null)
                    foreach (DictionaryEntry d in bindable.ExtractValues(editForm)) values[d.Key] = d.Value;
                var view = FindDataSource().GetView("");
                // Inserting and updating raise no RowInserting or RowUpdating event in this stub,
                // unlike DevExpress's grid, whose handlers can change or cancel the values first.
                if (IsNewRowEditing) view.Insert(values, Done);
                else view.Update(new OrderedDictionary { { KeyFieldName, EditingKey } }, values, new OrderedDictionary(), Done);
                EndEdit();
                table = null;
            }
            else if (cmd == "DEL")
            {
                var e = new ASPxDataDeletingEventArgs();
                e.Keys[KeyFieldName ?? ""] = p;
                if (RowDeleting != null) RowDeleting(this, e);
                if (!e.Cancel && !string.IsNullOrEmpty(DataSourceID))
                {
                    FindDataSource().GetView("").Delete(e.Keys, e.Values, Done);
                    table = null;
                }
            }
        }

        // Filter row inputs are named UniqueID$f$FieldName; any post-back carries them.
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var texts = (Hashtable)ViewState["ft"] ?? new Hashtable();
            bool changed = false;
            foreach (var c in Columns.OfType<GridViewDataColumn>())
            {
                string v = postCollection[UniqueID + "$f$" + c.FieldName];
                if (v == null || v == (string)(texts[c.FieldName] ?? "")) continue;
                texts[c.FieldName] = v;
                changed = true;
            }
            if (!changed) return false;
            var parts = new List<string>();
            foreach (DictionaryEntry d in texts)
            {
                string v = ((string)d.Value).Trim();
                if (v == "") continue;
                var esc = new StringBuilder();
                foreach (char ch in v) esc.Append(ch == '\'' ? "''" : "*%[]".IndexOf(ch) >= 0 ? "[" + ch + "]" : ch.ToString());
                parts.Add("Convert([" + ((string)d.Key).Replace("]", "\\]") + "], 'System.String') LIKE '%" + esc + "%'");
            }
            FilterExpression = string.Join(" AND ", parts);
            ViewState["ft"] = texts;
            return false;
        }
        public void RaisePostDataChangedEvent() { }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var view = Rows;
            var cols = VisibleColumns();
            foreach (var col in cols.OfType<GridViewDataColumn>().Where(c => c.DataItemTemplate != null))
                for (int i = 0; i < view.Count; i++)
                {
                    var c = new GridViewDataItemTemplateContainer { DataItem = view[i], VisibleIndex = i, KeyValue = KeyOf(view[i], i), EnableViewState = false, ClientIDMode = ClientIDMode.AutoID };
                    col.DataItemTemplate.InstantiateIn(c);
                    Controls.Add(c);
                    c.DataBind();
                    var cell = new TableCell();
                    templateCells[cell] = c;
                    itemCells[i + ":" + cols.IndexOf(col)] = cell;
                }
            if (editForm != null && HtmlEditFormCreated != null) HtmlEditFormCreated(this, new ASPxGridViewEditFormEventArgs(editForm));
        }
        readonly Dictionary<string, TableCell> itemCells = new Dictionary<string, TableCell>();

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Table; } }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" value=\"\" />");
            base.Render(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var view = Rows;
            var cols = VisibleColumns();
            var header = new TableRow();
            foreach (var col in cols)
            {
                // Header cells here are plain text, so clicking one does not sort, unlike
                // DevExpress's grid.
                var th = new TableHeaderCell { Text = HttpUtility.HtmlEncode(col.Caption ?? (col as GridViewDataColumn)?.FieldName ?? "") };
                var cmd = col as GridViewCommandColumn;
                if (cmd != null && cmd.NewButton.Visible)
                    th.Controls.Add(new GridViewCommandColumnButtonControl(Link(cmd.NewButton.Text ?? "New", "NEW")));
                header.Cells.Add(th);
            }
            RenderRow(writer, header);
            if (Settings.ShowFilterRow)
            {
                var texts = (Hashtable)ViewState["ft"] ?? new Hashtable();
                var filter = new TableRow();
                foreach (var col in cols)
                {
                    var td = new TableCell();
                    var dc = col as GridViewDataColumn;
                    if (dc != null && !string.IsNullOrEmpty(dc.FieldName))
                        td.Text = "<input type=\"text\" name=\"" + HttpUtility.HtmlAttributeEncode(UniqueID + "$f$" + dc.FieldName) + "\" value=\""
                            + HttpUtility.HtmlAttributeEncode((string)texts[dc.FieldName] ?? "") + "\" onkeydown=\"if(event.keyCode==13){"
                            + HttpUtility.HtmlAttributeEncode(PostBackUrl(this, "F").Substring(11)) + ";return false;}\" />";
                    filter.Cells.Add(td);
                }
                RenderRow(writer, filter);
            }
            if (IsNewRowEditing) RenderEditForm(writer, cols.Count);
            for (int i = 0; i < view.Count; i++)
            {
                string key = KeyOf(view[i], i);
                if (!IsNewRowEditing && key == EditingKey) { RenderEditForm(writer, cols.Count); continue; }
                var row = new TableRow();
                for (int ci = 0; ci < cols.Count; ci++)
                {
                    TableCell cell;
                    var cmd = cols[ci] as GridViewCommandColumn;
                    if (cmd != null)
                    {
                        cell = new GridViewTableCommandCell();
                        AddButton(cell, cmd.EditButton, ColumnCommandButtonType.Edit, i, "EDIT|" + key);
                        AddButton(cell, cmd.DeleteButton, ColumnCommandButtonType.Delete, i, "DEL|" + key);
                    }
                    else if (!itemCells.TryGetValue(i + ":" + ci, out cell))
                    {
                        var dc = cols[ci] as GridViewDataColumn;
                        cell = new TableCell();
                        if (dc != null && view.Table.Columns.Contains(dc.FieldName ?? ""))
                            cell.Text = HttpUtility.HtmlEncode(Convert.ToString(view[i][dc.FieldName]));
                    }
                    row.Cells.Add(cell);
                }
                // Only data rows raise HtmlRowCreated in this stub. DevExpress also raises it for
                // header, filter and other rows, which RowType tells apart.
                if (HtmlRowCreated != null) HtmlRowCreated(this, new ASPxGridViewTableRowEventArgs(GridViewRowType.Data, row, i, key));
                RenderRow(writer, row);
            }
            if (view.Count == 0 && !IsNewRowEditing)
                writer.Write("<tr><td colspan=\"" + Math.Max(1, cols.Count) + "\">No data to display</td></tr>");
        }

        void AddButton(TableCell cell, GridViewCommandColumnButton button, ColumnCommandButtonType type, int index, string arg)
        {
            if (!button.Visible) return;
            var e = new ASPxGridViewCommandButtonEventArgs(type, index);
            if (CommandButtonInitialize != null) CommandButtonInitialize(this, e);
            if (e.Visible) cell.Controls.Add(new GridViewCommandColumnButtonControl(Link(button.Text ?? type.ToString(), arg)));
        }

        InternalHyperLink Link(string text, string arg) { return new InternalHyperLink { Text = text, NavigateUrl = PostBackUrl(this, arg) }; }

        void RenderRow(HtmlTextWriter writer, TableRow row)
        {
            row.RenderBeginTag(writer);
            foreach (TableCell cell in row.Cells)
            {
                Control content;
                if (!templateCells.TryGetValue(cell, out content)) { cell.RenderControl(writer); continue; }
                cell.RenderBeginTag(writer);
                content.RenderControl(writer);
                cell.RenderEndTag(writer);
            }
            row.RenderEndTag(writer);
        }

        void RenderEditForm(HtmlTextWriter writer, int colspan)
        {
            writer.Write("<tr><td colspan=\"" + Math.Max(1, colspan) + "\">");
            if (editForm != null) editForm.RenderControl(writer);
            writer.Write("</td></tr>");
        }

        protected override void AddCustomJSProperties(Dictionary<string, object> props)
        {
            if (CustomJSProperties == null) return;
            var e = new ASPxGridViewClientJSPropertiesEventArgs();
            CustomJSProperties(this, e);
            foreach (var p in e.Properties) props[p.Key] = p.Value;
        }
        protected override string CallbackPrefix { get { return "CB|"; } }
        protected override void AddClientFields(StringBuilder sb)
        {
            var view = Rows;
            var keys = new List<string>();
            for (int i = 0; i < view.Count; i++) keys.Add(Js(KeyOf(view[i], i)));
            sb.Append("s.keys=[").Append(string.Join(",", keys)).Append("];");
        }
    }
}
