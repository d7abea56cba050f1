// A plain stand-in for DevExpress ASPx controls (a paid third-party library no registry serves), rendering plain HTML.
// Base class, client object and callback plumbing: a client-side callback is a plain post-back to the control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
    }
    public delegate void CallbackEventHandlerBase(object source, CallbackEventArgsBase e);

    public class CustomJSPropertiesEventArgs : EventArgs
    {
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }
    public delegate void CustomJSPropertiesEventHandler(object sender, CustomJSPropertiesEventArgs e);

    // Client handlers, each "function(s,e){...}".
    public class ClientSideEvents
    {
        public string Init { get; set; }
        public string EndCallback { get; set; }
        public string SelectedIndexChanged { get; set; }
    }

    public abstract class ASPxWebControl : WebControl, IPostBackEventHandler
    {
        const string Script = @"var DX={c:function(n,u,i,p){var o=window[n]={name:n,uid:u,id:i};
function pb(a){__doPostBack(u,a)}
o.GetMainElement=function(){return document.getElementById(i)};
o.PerformCallback=function(a){pb(p+(a==null?'':a))};
o.SetVisible=function(v){o.GetMainElement().style.display=v?'':'none'};
o.GetVisible=function(){return o.GetMainElement().style.display!='none'};
o.SetEnabled=function(v){o.GetMainElement().disabled=!v};
o.GetValue=function(){var e=o.GetMainElement();return e.value===''?null:e.value};
o.SetValue=function(v){o.GetMainElement().value=v==null?'':v};
o.GetText=function(){var e=o.GetMainElement();return e.options?(e.selectedIndex<0?'':e.options[e.selectedIndex].text):e.value};
o.SetText=function(t){var e=o.GetMainElement();if(!e.options){e.value=t;return}for(var k=0;k<e.options.length;k++)if(e.options[k].text==t)e.selectedIndex=k};
o.GetSelectedIndex=function(){return o.GetMainElement().selectedIndex};
o.SetSelectedIndex=function(k){o.GetMainElement().selectedIndex=k};
o.GetItemCount=function(){return o.GetMainElement().options.length};
o.keys=[];o.GetRowKey=function(k){return o.keys[k]};o.GetVisibleRowsOnPage=function(){return o.keys.length};
o.AddNewRow=function(){pb('NEW')};o.StartEditRow=function(k){pb('EDIT|'+o.keys[k])};o.DeleteRow=function(k){pb('DEL|'+o.keys[k])};
o.UpdateEdit=function(){pb('UPD')};o.CancelEdit=function(){pb('CANCEL')};
return o},
e:function(o,f){if(f)window.addEventListener('load',function(){f(o,{})})}};";

        protected ASPxWebControl() : base(HtmlTextWriterTag.Div) { }

        public string ClientInstanceName
        {
            get { return (string)ViewState["cin"] ?? ""; }
            set { ViewState["cin"] = value; }
        }
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();
        public Dictionary<string, object> JSProperties { get; } = new Dictionary<string, object>();
        public event CallbackEventHandlerBase Callback;

        // True when this request's post-back was aimed at this control (a "callback").
        protected bool CallbackRaised;
        protected virtual string CallbackPrefix { get { return ""; } }
        protected string ClientName { get { return ClientInstanceName != "" ? ClientInstanceName : ClientID; } }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, "");
            Page.ClientScript.RegisterClientScriptBlock(typeof(ASPxWebControl), "dx", Script, true);
        }

        public virtual void RaisePostBackEvent(string eventArgument)
        {
            CallbackRaised = true;
            if (Callback != null) Callback(this, new CallbackEventArgsBase(eventArgument));
        }

        protected virtual void AddCustomJSProperties(Dictionary<string, object> props) { }
        protected virtual void AddClientFields(StringBuilder sb) { }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            // Property names are not checked in this stub, while DevExpress rejects JSProperties
            // names that lack the "cp" prefix.
            var props = new Dictionary<string, object>(JSProperties);
            AddCustomJSProperties(props);
            var sb = new StringBuilder("<script type=\"text/javascript\">(function(){var s=DX.c(");
            sb.Append(Js(ClientName)).Append(',').Append(Js(UniqueID)).Append(',').Append(Js(ClientID)).Append(',').Append(Js(CallbackPrefix)).Append(");");
            foreach (var p in props) sb.Append("s[").Append(Js(p.Key)).Append("]=").Append(Js(p.Value)).Append(';');
            AddClientFields(sb);
            if (!string.IsNullOrEmpty(ClientSideEvents.Init)) sb.Append("DX.e(s,").Append(ClientSideEvents.Init).Append(");");
            // In this stub EndCallback runs on the page load that follows a post-back aimed at
            // this control, since there is no asynchronous round trip as in DevExpress.
            if (CallbackRaised && !string.IsNullOrEmpty(ClientSideEvents.EndCallback)) sb.Append("DX.e(s,").Append(ClientSideEvents.EndCallback).Append(");");
            writer.Write(sb.Append("})();</script>").ToString());
        }

        // Client handler call for an attribute such as onchange.
        protected string ClientHandler(string handler)
        {
            return "(" + handler + ")(window[" + Js(ClientName) + "],{});";
        }

        public static string Js(object v)
        {
            if (v == null || v is DBNull) return "null";
            if (v is bool) return (bool)v ? "true" : "false";
            if (v is int || v is long || v is short || v is decimal || v is double || v is float)
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            return "\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(v, CultureInfo.InvariantCulture)) + "\"";
        }
    }
}

namespace DevExpress.Web.ASPxClasses.Internal
{
    // A command link: plain <a>; disabled when Enabled is false.
    public class InternalHyperLink : WebControl
    {
        public InternalHyperLink() : base(HtmlTextWriterTag.A) { }
        public string Text { get; set; }
        public string NavigateUrl { get; set; }
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (Enabled && !string.IsNullOrEmpty(NavigateUrl)) writer.AddAttribute(HtmlTextWriterAttribute.Href, NavigateUrl);
            base.AddAttributesToRender(writer);
        }
        protected override void RenderContents(HtmlTextWriter writer) { writer.WriteEncodedText(Text ?? ""); }
    }
}

// Namespaces the pages import but use nothing from.
namespace DevExpress.Web.ASPxMenu { internal static class Placeholder { } }
namespace DevExpress.Web.ASPxTabControl { internal static class Placeholder { } }
namespace DevExpress.Web.ASPxPager { internal static class Placeholder { } }
namespace DevExpress.Web.ASPxPopupControl { internal static class Placeholder { } }
namespace DevExpress.Web.Demos { internal static class Placeholder { } }
