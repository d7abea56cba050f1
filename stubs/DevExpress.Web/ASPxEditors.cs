// A plain stand-in for DevExpress ASPx controls (a paid third-party library no registry serves), rendering plain HTML.
// Editors: ASPxComboBox renders <select name=UniqueID>, ASPxDateEdit renders <input name=UniqueID>; both keep their value across post-backs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxEditors
{
    public class ListEditItem
    {
        public ListEditItem() { }
        public ListEditItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; set; }
        [TypeConverter(typeof(StringConverter))]
        public object Value { get; set; }
    }
    public class ListEditItemCollection : List<ListEditItem>
    {
        public ListEditItem Add(string text, object value) { var i = new ListEditItem(text, value); Add(i); return i; }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxComboBox : ASPxWebControl, IPostBackDataHandler
    {
        public object DataSource { get; set; }
        public string TextField { get; set; }
        public string ValueField { get; set; }
        public bool AutoPostBack { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ListEditItemCollection Items { get; } = new ListEditItemCollection();
        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get { return (int?)ViewState["si"] ?? -1; }
            set { ViewState["si"] = value; }
        }
        public ListEditItem SelectedItem
        {
            get { int i = SelectedIndex; return i >= 0 && i < Items.Count ? Items[i] : null; }
        }
        public object Value
        {
            get { return SelectedItem == null ? null : SelectedItem.Value; }
            set { SelectedIndex = Items.FindIndex(i => Convert.ToString(i.Value) == Convert.ToString(value)); }
        }
        public string Text
        {
            get { return SelectedItem == null ? "" : SelectedItem.Text; }
            set { SelectedIndex = Items.FindIndex(i => i.Text == value); }
        }

        // Items get values as strings (DevExpress's default ValueType is System.String).
        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            Items.Clear();
            SelectedIndex = -1;
            object src = DataSource is DataSet ? ((DataSet)DataSource).Tables[0] : DataSource;
            if (src is IListSource) src = ((IListSource)src).GetList();
            if (src == null) return;
            foreach (object row in (IEnumerable)src)
            {
                string text = Convert.ToString(string.IsNullOrEmpty(TextField) ? row : DataBinder.GetPropertyValue(row, TextField));
                string value = Convert.ToString(string.IsNullOrEmpty(ValueField) ? row : DataBinder.GetPropertyValue(row, ValueField));
                Items.Add(text, value);
            }
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            string change = (string.IsNullOrEmpty(ClientSideEvents.SelectedIndexChanged) ? "" : ClientHandler(ClientSideEvents.SelectedIndexChanged))
                + (AutoPostBack ? "__doPostBack('" + UniqueID + "','')" : "");
            if (change != "") writer.AddAttribute("onchange", change);
            base.AddAttributesToRender(writer);
        }
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (SelectedIndex < 0 && Items.Count > 0) writer.Write("<option value=\"\" selected=\"selected\"></option>");
            for (int i = 0; i < Items.Count; i++)
                writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(Items[i].Value)) + "\"" + (i == SelectedIndex ? " selected=\"selected\"" : "")
                    + ">" + HttpUtility.HtmlEncode(Items[i].Text) + "</option>");
        }

        protected override object SaveViewState()
        {
            ViewState["it"] = Items.SelectMany(i => new[] { i.Text, Convert.ToString(i.Value) }).ToArray();
            return base.SaveViewState();
        }
        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            var it = ViewState["it"] as string[];
            if (it == null) return;
            Items.Clear();
            for (int i = 0; i + 1 < it.Length; i += 2) Items.Add(it[i], it[i + 1]);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string v = postCollection[postDataKey];
            int i = Items.FindIndex(x => Convert.ToString(x.Value) == v);
            if (v == null || i < 0 || i == SelectedIndex) return false;
            SelectedIndex = i;
            return true;
        }
        public void RaisePostDataChangedEvent()
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
        }
    }

    public class ASPxDateEdit : ASPxWebControl, IPostBackDataHandler
    {
        public object Value
        {
            get { return ViewState["v"]; }
            set { ViewState["v"] = value == null || value is DBNull ? null : (object)Convert.ToDateTime(value); }
        }
        public DateTime Date
        {
            get { return Value == null ? DateTime.MinValue : (DateTime)Value; }
            set { Value = value; }
        }
        public string EditFormatString
        {
            get { return (string)ViewState["f"] ?? ""; }
            set { ViewState["f"] = value; }
        }
        public DateTime MaxDate
        {
            get { return (DateTime?)ViewState["max"] ?? DateTime.MaxValue; }
            set { ViewState["max"] = value; }
        }
        string Format { get { return EditFormatString != "" ? EditFormatString : CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern; } }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Input; } }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Value == null ? "" : Date.ToString(Format, CultureInfo.InvariantCulture));
            base.AddAttributesToRender(writer);
        }

        // Accepts the EditFormatString form, yyyy-MM-dd, or the server culture's date form; an empty field clears the value.
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string text = (postCollection[postDataKey] ?? "").Trim();
            DateTime d;
            if (text == "") Value = null;
            else if ((DateTime.TryParseExact(text, new[] { Format, "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                || DateTime.TryParse(text, out d)) && d <= MaxDate) Value = d;
            return false;
        }
        /// <summary>
        /// A changed date raises no event in this stub, unlike DevExpress's ASPxDateEdit, which
        /// raises DateChanged.
        /// </summary>
        public void RaisePostDataChangedEvent() { }
    }
}
