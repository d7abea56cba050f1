// Stands in for EO.Web's ProgressBar and CallbackPanel (Essential Objects, served by no registry). Their client side is
// plain post-backs: eo_GetObject(id).startTask() posts back to run the bar's RunTask; eo_Callback(id, parameter) posts the
// panel's parameter back to raise its Execute. Calls made in one script turn go in one post-back (panel first, then task).
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EO.Web
{
    static class Client
    {
        const string Script = @"var eo_post={target:'',timer:null};
function eo_Submit(){if(!eo_post.timer)eo_post.timer=setTimeout(function(){__doPostBack(eo_post.target,'')},0)}
function eo_Callback(id,parameter){document.getElementById(id+'_Parameter').value=parameter;eo_Submit()}
function eo_GetObject(id){var e=document.getElementById(id);return{
startTask:function(){eo_post.target=e.getAttribute('data-uid');eo_Submit()},
getValue:function(){return +e.getAttribute('data-value')},getMaximum:function(){return +e.getAttribute('data-max')},
getExtraData:function(){return e.getAttribute('data-text')}}}
";
        public static void Register(Control c)
        {
            c.Page.ClientScript.GetPostBackEventReference(c, "");
            c.Page.ClientScript.RegisterClientScriptBlock(typeof(Client), "eo", Script, true);
        }
    }

    public delegate void ProgressTaskEventHandler(object sender, ProgressTaskEventArgs e);

    public class ProgressTaskEventArgs : EventArgs
    {
        readonly ProgressBar bar;
        internal ProgressTaskEventArgs(ProgressBar bar) { this.bar = bar; }
        // Moves the bar to value with a text (EO's "extra data"), shown when the post-back answers.
        public void UpdateProgress(int value, string extraData) { bar.Value = value; bar.ExtraData = extraData; }
    }

    // A bar from Minimum to Maximum; startTask() on the client raises RunTask, and when it has moved the bar the
    // client function named by ClientSideOnValueChanged is called with the bar's client object once the page loads.
    public class ProgressBar : WebControl, IPostBackEventHandler
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;
        internal int Value { get; set; }
        internal string ExtraData { get; set; }
        public string ClientSideOnValueChanged { get; set; }
        public event ProgressTaskEventHandler RunTask;
        bool ran;

        public void RaisePostBackEvent(string eventArgument)
        {
            ran = true;
            // RunTask runs inside one post-back, so only the last UpdateProgress reaches the page.
            // EO.Web sends each update to the client while the task runs.
            RunTask?.Invoke(this, new ProgressTaskEventArgs(this));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Client.Register(this);
            if (ran && !string.IsNullOrEmpty(ClientSideOnValueChanged))
                Page.ClientScript.RegisterStartupScript(typeof(ProgressBar), ClientID, ClientSideOnValueChanged + "(eo_GetObject('" + ClientID + "'));", true);
        }

        protected override void Render(HtmlTextWriter w)
        {
            // Minimum is never rendered, so the <progress> element always starts at 0, unlike
            // EO.Web's bar.
            w.Write("<div id=\"{0}\" data-uid=\"{1}\" data-value=\"{2}\" data-max=\"{3}\" data-text=\"{4}\"><progress max=\"{3}\" value=\"{2}\"></progress> {4}</div>",
                ClientID, UniqueID, Value, Maximum, HttpUtility.HtmlAttributeEncode(ExtraData ?? ""));
        }
    }

    public class CallbackEventArgs : EventArgs
    {
        internal CallbackEventArgs(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
        // Handed back to the client as the panel's data-result attribute.
        public string Data { get; set; }
    }
    public delegate void CallbackEventHandler(object sender, CallbackEventArgs e);

    // A <div> holding its child controls; eo_Callback(id, parameter) posts back and raises Execute.
    [ParseChildren(false), PersistChildren(true)]
    public class CallbackPanel : WebControl, IPostBackDataHandler
    {
        public CallbackPanel() : base(HtmlTextWriterTag.Div) { }
        public event CallbackEventHandler Execute;
        // The panel whose Execute is running.
        public static CallbackPanel Current { get { return (CallbackPanel)HttpContext.Current.Items[typeof(CallbackPanel)]; } }
        string parameter, data;

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            parameter = postCollection[postDataKey];
            return !string.IsNullOrEmpty(parameter);
        }

        public void RaisePostDataChangedEvent()
        {
            var e = new CallbackEventArgs(parameter);
            HttpContext.Current.Items[typeof(CallbackPanel)] = this;
            try { Execute?.Invoke(this, e); }
            finally { HttpContext.Current.Items.Remove(typeof(CallbackPanel)); }
            data = e.Data;
        }

        // Runs script when the answer to the callback has loaded.
        public void RenderScriptBlock(string key, string script, bool addScriptTags)
        {
            Page.ClientScript.RegisterStartupScript(typeof(CallbackPanel), ClientID + key, script, addScriptTags);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Client.Register(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter w)
        {
            base.AddAttributesToRender(w);
            if (data != null) w.AddAttribute("data-result", data);
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            w.Write("<input type=\"hidden\" name=\"{0}\" id=\"{1}_Parameter\" value=\"\" />", UniqueID, ClientID);
            base.RenderContents(w);
        }
    }
}
