// A plain stand-in for DevExpress ASPx controls (a paid third-party library no registry serves), rendering plain HTML.
// ASPxCallbackPanel: a <div> holding its child controls; PerformCallback(arg) on the client posts back and raises Callback.
using System.Collections.Generic;
using System.Web.UI;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxCallbackPanel
{
    [ParseChildren(false), PersistChildren(true)]
    public class ASPxCallbackPanel : ASPxWebControl
    {
        public event CustomJSPropertiesEventHandler CustomJSProperties;
        protected override void AddCustomJSProperties(Dictionary<string, object> props)
        {
            if (CustomJSProperties == null) return;
            var e = new CustomJSPropertiesEventArgs();
            CustomJSProperties(this, e);
            foreach (var p in e.Properties) props[p.Key] = p.Value;
        }
    }
}
