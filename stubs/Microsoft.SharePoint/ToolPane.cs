// Stands in for SharePoint's tool pane and web part personalization: in edit mode it hosts the web parts' editor parts
// (setting what Mono's missing EditorZone would set) and a property grid, and keeps each web part's [Personalizable] values per web part ID.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    // Goes after the WebPartManager and before the web parts. "?ToolPaneView=2" opens it (edit mode).
    public class ToolPane : Control, INamingContainer
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly Dictionary<WebPart, EditorPartCollection> edited = new Dictionary<WebPart, EditorPartCollection>();
        WebPartManager manager;

        bool IsOpen => edited.Count > 0;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            List<WebPart> parts = WebPartsIn(Page).ToList();
            parts.ForEach(PersonalizationStore.Load);
            manager = WebPartManager.GetCurrentWebPartManager(Page);
            if (manager == null || Page.Request.QueryString["ToolPaneView"] != "2") return;
            manager.SetDisplayMode(WebPartManager.EditDisplayMode);
            foreach (WebPart part in parts)
            {
                EditorPartCollection editors = new EditorPartCollection(part.CreateEditorParts(), new[] { new PropertyGrid(part) });
                foreach (EditorPart editor in editors)
                {
                    typeof(EditorPart).GetField("webPartToEdit", Hidden).SetValue(editor, part);
                    typeof(EditorPart).GetField("zone", Hidden).SetValue(editor, this);
                    // Mono's Part keeps its children in a collection of its own that the control tree never visits.
                    typeof(Control).GetField("_controls", Hidden).SetValue(editor, editor.Controls);
                    Controls.Add(editor);
                }
                edited[part] = editors;
            }
            AddButton("OK", delegate { if (Apply()) Close(); });
            AddButton("Apply", delegate { Apply(); });
            AddButton("Cancel", delegate { Close(); });
        }

        // Opening the pane: the parts learn of edit mode and the editors load the web part's values.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsOpen || Page.IsPostBack) return;
            foreach (WebPart part in edited.Keys)
                typeof(System.Web.UI.WebControls.WebParts.WebPart).GetMethod("OnEditModeChanged", Hidden).Invoke(part, new object[] { EventArgs.Empty });
            Sync();
        }

        bool Apply()
        {
            bool applied = true;
            foreach (var pair in edited)
            {
                foreach (EditorPart editor in pair.Value) applied &= editor.ApplyChanges();
                PersonalizationStore.Save(pair.Key);
            }
            Sync();
            return applied;
        }

        void Sync()
        {
            foreach (EditorPart editor in edited.Values.SelectMany(editors => editors.Cast<EditorPart>())) editor.SyncChanges();
        }

        void Close()
        {
            manager.SetDisplayMode(WebPartManager.BrowseDisplayMode);
            Page.Response.Redirect(Page.Request.Url.AbsolutePath);
        }

        void AddButton(string text, EventHandler click)
        {
            Button button = new Button { ID = "Btn" + text, Text = text, CausesValidation = false };
            button.Click += click;
            Controls.Add(button);
        }

        // Closed: the switch into edit mode. Open: each editor part (minimized ones collapsed), then the buttons.
        protected override void Render(HtmlTextWriter writer)
        {
            if (!IsOpen)
            {
                writer.Write("<a class=\"ms-toolpane-open\" href=\"" + HttpUtility.HtmlAttributeEncode(Page.Request.Url.AbsolutePath + "?ToolPaneView=2") + "\">Edit Web Part</a>");
                return;
            }
            writer.Write("<div class=\"ms-ToolPaneOuter\">");
            foreach (Control control in Controls)
            {
                EditorPart editor = control as EditorPart;
                if (editor != null)
                    writer.Write("<details" + (editor.ChromeState == PartChromeState.Minimized ? "" : " open") + "><summary>" + HttpUtility.HtmlEncode(editor.Title) + "</summary>");
                control.RenderControl(writer);
                if (editor != null) writer.Write("</details>");
            }
            writer.Write("</div>");
        }

        static IEnumerable<WebPart> WebPartsIn(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is WebPart part) yield return part;
                else foreach (WebPart inner in WebPartsIn(child)) yield return inner;
            }
        }
    }

    // The tool pane's property grid (Mono has no PropertyGridEditorPart): a text box for each WebBrowsable string
    // property of the web part, labelled with its WebDisplayName.
    class PropertyGrid : EditorPart
    {
        readonly Dictionary<PropertyInfo, TextBox> boxes = new Dictionary<PropertyInfo, TextBox>();

        public PropertyGrid(WebPart part)
        {
            ID = "PropertyGrid";
            Title = "Miscellaneous";
            // Only writable string properties get a box; ASP.NET's PropertyGridEditorPart also
            // edits Boolean, numeric and enum properties with matching controls.
            foreach (PropertyInfo property in part.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType == typeof(string)
                && p.CanWrite && p.GetCustomAttribute<WebBrowsableAttribute>(true)?.Browsable == true))
                boxes[property] = new TextBox { ID = property.Name };
        }

        protected override void CreateChildControls()
        {
            foreach (var pair in boxes)
            {
                Panel row = new Panel();
                row.Controls.Add(new Label { Text = HttpUtility.HtmlEncode(pair.Key.GetCustomAttribute<WebDisplayNameAttribute>(true)?.DisplayName ?? pair.Key.Name), AssociatedControlID = pair.Value.ID });
                row.Controls.Add(pair.Value);
                Controls.Add(row);
            }
        }

        public override bool ApplyChanges()
        {
            EnsureChildControls();
            foreach (var pair in boxes) pair.Key.SetValue(WebPartToEdit, pair.Value.Text);
            return true;
        }

        public override void SyncChanges()
        {
            EnsureChildControls();
            foreach (var pair in boxes) pair.Value.Text = (string)pair.Key.GetValue(WebPartToEdit);
        }
    }

    // The web parts' [Personalizable] property values (those declared above System.Web's WebPart), per web part ID.
    public static class PersonalizationStore
    {
        /// <summary>
        /// Values sit in one process-wide dictionary keyed only by web part ID, shared by all users
        /// and pages and lost when the AppDomain unloads, unlike SharePoint, which stores
        /// personalization in the content database for a user or for all users.
        /// </summary>
        static readonly Dictionary<string, Dictionary<string, object>> values = new Dictionary<string, Dictionary<string, object>>();

        public static void Set(string webPartId, string property, object value)
        {
            lock (values)
            {
                if (!values.TryGetValue(webPartId, out Dictionary<string, object> part)) values[webPartId] = part = new Dictionary<string, object>();
                part[property] = value;
            }
        }

        internal static void Clear()
        {
            lock (values) values.Clear();
        }

        public static object Get(string webPartId, string property)
        {
            lock (values) return values.TryGetValue(webPartId, out Dictionary<string, object> part) && part.TryGetValue(property, out object value) ? value : null;
        }

        internal static void Load(WebPart part)
        {
            lock (values)
            {
                if (part.ID == null || !values.TryGetValue(part.ID, out Dictionary<string, object> stored)) return;
                foreach (PropertyInfo property in Personalizable(part))
                    if (stored.TryGetValue(property.Name, out object value)) property.SetValue(part, value);
            }
        }

        internal static void Save(WebPart part)
        {
            foreach (PropertyInfo property in Personalizable(part)) Set(part.ID, property.Name, property.GetValue(part));
        }

        static IEnumerable<PropertyInfo> Personalizable(WebPart part) =>
            part.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite
                && p.DeclaringType.Assembly != typeof(System.Web.UI.WebControls.WebParts.WebPart).Assembly
                && p.GetCustomAttribute<PersonalizableAttribute>(true)?.IsPersonalizable == true);
    }
}
