// The example host: SharePoint's part in holding web parts on a page, which can't be had here (see
// shared/DESIGN.md, "The example host"). Every page inherits HostPage, which
// - mends Mono's web parts (a PartAdapter, and one child collection a part),
// - keeps each part's [Personalizable] property values between requests,
// - shows SharePoint's tool pane on ?edit=1: an IWebEditable part's editor parts, and a text box for
//   each public [WebBrowsable] string property of the part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.Adapters;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Adapters;
using System.Web.UI.WebControls.WebParts;

namespace ExampleHost
{
    /// <summary>Renders a part's begin and end tag as a plain div (Mono's WebPart.Direction throws).</summary>
    public class PartAdapter : WebControlAdapter
    {
        /// <summary>
        /// The control's ClientID becomes the div's id, and the class is always webpart. No other
        /// attribute of the part is rendered.
        /// </summary>
        protected override void RenderBeginTag(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, Control.ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "webpart");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
        }

        protected override void RenderEndTag(HtmlTextWriter writer)
        {
            writer.RenderEndTag();
        }

        /// <summary>Mono's EditorPart refuses to pre-render outside an EditorZone, which it has not.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (!(Control is EditorPart)) base.OnPreRender(e);
        }
    }

    /// <summary>
    /// The order through the page life cycle matters. OnPreInit maps the adapters. OnInit mends
    /// each part, restores its stored values and builds the tool pane. The OK click stores values,
    /// and OnPreRender fills the editors on a first visit.
    /// </summary>
    public class HostPage : Page
    {
        /// <summary>
        /// This dictionary is shared by every page and user of the application domain and is lost
        /// when the domain restarts. Keys come from Key, and every access locks the dictionary
        /// itself.
        /// </summary>
        static readonly Dictionary<string, object> personalization = new Dictionary<string, object>();
        /// <summary>
        /// These flags select the private instance fields that are set by reflection below.
        /// </summary>
        static readonly BindingFlags instanceField = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly List<EditorPart> editorParts = new List<EditorPart>();
        /// <summary>
        /// This holds one text box per browsable string property of editedPart. It is filled in
        /// OnInit and read when OK is clicked.
        /// </summary>
        readonly Dictionary<PropertyInfo, TextBox> browsableBoxes = new Dictionary<PropertyInfo, TextBox>();
        WebPart editedPart;

        /// <summary>Mono's Part keeps its children apart from Control's: one collection serves both.</summary>
        static void ShareChildCollection(Part part)
        {
            // Pointing both private fields at one collection makes a child added through either
            // field visible through both. If a field name is not found, GetField returns null and
            // SetValue fails with a NullReferenceException.
            ControlCollection children = new ControlCollection(part);
            typeof(Control).GetField("_controls", instanceField).SetValue(part, children);
            typeof(Part).GetField("controls", instanceField).SetValue(part, children);
        }

        static IEnumerable<WebPart> WebParts(Control root)
        {
            foreach (Control child in root.Controls)
            {
                // The walk does not descend into a WebPart, so a part nested inside another part
                // is not returned.
                if (child is WebPart) yield return (WebPart)child;
                else foreach (WebPart part in WebParts(child)) yield return part;
            }
        }

        static IEnumerable<PropertyInfo> PersonalizableProperties(WebPart part)
        {
            // Only writable properties count, because OnInit restores values by setting them.
            // Attributes inherited from base classes are included.
            return part.GetType().GetProperties().Where(p => p.CanWrite && p.GetCustomAttributes(typeof(PersonalizableAttribute), true).Length > 0);
        }

        static IEnumerable<PropertyInfo> BrowsableProperties(WebPart part)
        {
            // A property qualifies only if it is a writable string carrying WebBrowsable(true).
            // WebBrowsable(false) excludes it.
            return part.GetType().GetProperties().Where(p => p.CanWrite && p.PropertyType == typeof(string)
                && p.GetCustomAttributes(typeof(WebBrowsableAttribute), true).Cast<WebBrowsableAttribute>().Any(a => a.Browsable));
        }

        string Key(WebPart part, PropertyInfo property)
        {
            // For example, the part with ID Weather on /Default.aspx and property Unit gives
            // "/Default.aspx|Weather|Unit".
            return Request.Path + "|" + part.ID + "|" + property.Name;
        }

        /// <summary>Before any part is initialized, which resolves its adapter.</summary>
        protected override void OnPreInit(EventArgs e)
        {
            // Both part types map to PartAdapter, so editor parts also render as a div and skip
            // their own pre-render.
            Request.Browser.Adapters[typeof(WebPart)] = typeof(PartAdapter);
            Request.Browser.Adapters[typeof(EditorPart)] = typeof(PartAdapter);
            base.OnPreInit(e);
        }

        protected override void OnInit(EventArgs e)
        {
            // The parts are collected before any is changed, so replacing their child collections
            // does not disturb the walk.
            foreach (WebPart part in WebParts(this).ToList())
            {
                ShareChildCollection(part);
                // Stored values are applied before base.OnInit, so each part initializes with the
                // values saved by an earlier OK. A property with nothing stored keeps its default.
                lock (personalization)
                    foreach (PropertyInfo property in PersonalizableProperties(part))
                    {
                        object value;
                        if (personalization.TryGetValue(Key(part, property), out value)) property.SetValue(part, value, null);
                    }
            }
            base.OnInit(e);
            // Any value of edit works, even an empty one. The first part in tree order that is
            // IWebEditable or has a browsable string property is edited. A page with no such part
            // shows no tool pane.
            editedPart = Request.QueryString["edit"] == null ? null : WebParts(this).FirstOrDefault(p => p is IWebEditable || BrowsableProperties(p).Any());
            if (editedPart == null) return;

            Panel toolPane = new Panel { ID = "EditorParts", CssClass = "ms-ToolPaneOuter" };
            toolPane.Controls.Add(new LiteralControl("<h3>" + Server.HtmlEncode(editedPart.Title) + "</h3>"));
            // A part that is not IWebEditable contributes no editor parts, only text boxes.
            foreach (EditorPart editorPart in editedPart is IWebEditable ? ((IWebEditable)editedPart).CreateEditorParts() : EditorPartCollection.Empty)
            {
                ShareChildCollection(editorPart);
                // Setting the private webPartToEdit field binds the editor part to editedPart
                // without an EditorZone.
                typeof(EditorPart).GetField("webPartToEdit", instanceField).SetValue(editorPart, editedPart);
                editorParts.Add(editorPart);
                toolPane.Controls.Add(editorPart);
            }
            foreach (PropertyInfo property in BrowsableProperties(editedPart))
            {
                // The label shows the WebDisplayName when the property has one, otherwise the
                // property name. The fixed box IDs let posted values find their boxes again on the
                // OK postback.
                WebDisplayNameAttribute name = (WebDisplayNameAttribute)property.GetCustomAttributes(typeof(WebDisplayNameAttribute), true).FirstOrDefault();
                TextBox box = new TextBox { ID = "ToolPane" + property.Name };
                Panel row = new Panel();
                row.Controls.Add(new Label { Text = Server.HtmlEncode(name == null ? property.Name : name.DisplayName) + " ", AssociatedControlID = box.ID });
                row.Controls.Add(box);
                toolPane.Controls.Add(row);
                browsableBoxes[property] = box;
            }
            Button ok = new Button { ID = "ToolPaneOk", Text = "OK" };
            ok.Click += ToolPaneOk_Click;
            toolPane.Controls.Add(ok);
            // Cancel is a plain link back to the page without ?edit, so nothing is applied or
            // stored.
            toolPane.Controls.Add(new HyperLink { ID = "ToolPaneCancel", Text = "Cancel", NavigateUrl = Request.Path });
            // The page's master must contain a control with ID ToolPane. Otherwise FindControl
            // returns null and this line throws, and a page without a master throws here too.
            Master.FindControl("ToolPane").Controls.Add(toolPane);
        }

        /// <summary>OK: each editor part and text box applies its value to the part; the values are then kept.</summary>
        void ToolPaneOk_Click(object sender, EventArgs e)
        {
            // Editor parts apply their values first and the text boxes second. A property reached
            // by both therefore ends with the text box's value.
            foreach (EditorPart editorPart in editorParts) editorPart.ApplyChanges();
            foreach (KeyValuePair<PropertyInfo, TextBox> browsable in browsableBoxes) browsable.Key.SetValue(editedPart, browsable.Value.Text, null);
            // Every personalizable property of the part is stored, not only the changed ones.
            lock (personalization)
                foreach (PropertyInfo property in PersonalizableProperties(editedPart))
                    personalization[Key(editedPart, property)] = property.GetValue(editedPart, null);
            // AnyExceptions is looked up as a public field of the part. When it holds text, the
            // page stays in edit mode and shows that text. Otherwise the redirect drops both ?edit
            // and the postback.
            FieldInfo errors = editedPart.GetType().GetField("AnyExceptions");
            string message = errors == null ? null : errors.GetValue(editedPart) as string;
            if (string.IsNullOrEmpty(message)) Response.Redirect(Request.Path);
            else Master.FindControl("ToolPane").Controls.Add(new Label { ID = "ToolPaneError", CssClass = "ms-error", Text = Server.HtmlEncode(message) });
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The editors are filled from the part only on a first visit. On a postback they keep
            // the posted text, so OK reads what the user typed.
            if (!IsPostBack) foreach (EditorPart editorPart in editorParts) editorPart.SyncChanges();
            if (!IsPostBack) foreach (KeyValuePair<PropertyInfo, TextBox> browsable in browsableBoxes) browsable.Value.Text = (string)browsable.Key.GetValue(editedPart, null);
            base.OnPreRender(e);
        }
    }
}
