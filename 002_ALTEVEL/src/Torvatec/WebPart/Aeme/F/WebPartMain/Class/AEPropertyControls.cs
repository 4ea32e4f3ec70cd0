/*
 * Builds editor part settings as composite controls that each render as a div. In order, a setting
 * holds a label tied to the input, an optional help icon, a line break, the input, and an
 * HTML-encoded description. The generic base owns the input and the order of the children.
 * Subclasses choose the input type, set it up in their constructor, expose its value through a
 * property, and add children after the base has built its own.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;

namespace Torvatec.WebPart.Aeme.F.WebPartMain.Class
{
    /// <summary>
    /// An editor part setting: title label with help icon, the input, and its description below.
    /// The input exists from construction, so values can be set or read before the children are built.
    /// </summary>
    internal abstract class AEPropertyControl<T> : CompositeControl where T : WebControl, new()
    {
        /// <summary>
        /// Every instance uses the same ID. CompositeControl is a naming container, so the rendered
        /// IDs still differ between settings, and the label's AssociatedControlID can use this
        /// plain ID.
        /// </summary>
        protected readonly T input = new T { ID = "AEInput" };

        internal string AETitle { get; set; }

        internal string AEDescription { get; set; }

        internal string AEHelpUrl { get; set; }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void CreateChildControls()
        {
            Controls.Add(new Label { Text = SPHttpUtility.HtmlEncode(AETitle), AssociatedControlID = input.ID });
            if (!string.IsNullOrEmpty(AEHelpUrl))
            {
                Controls.Add(AEBasePropertyControls.GetHelpIcon(AETitle, AEHelpUrl));
            }
            Controls.Add(new LiteralControl("<br/>"));
            Controls.Add(input);
            Controls.Add(new LiteralControl("<div class='ms-descriptiontext'>" + SPHttpUtility.HtmlEncode(AEDescription) + "</div>"));
        }
    }

    internal class AEPropertyCheckBox : AEPropertyControl<CheckBox>
    {
    }

    internal class AEPropertyTextBox : AEPropertyControl<TextBox>
    {
        internal string AEValidatorRegex { get; set; }

        internal string AEValidatorMessage { get; set; }

        internal string AEValue
        {
            get { return input.Text; }
            set { input.Text = value; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The message is shown right after the input, before the description.
            if (!string.IsNullOrEmpty(AEValidatorRegex))
            {
                // The description is always the last child, so Count - 1 is its index. With label,
                // br, input and description the count is 4 and the validator goes in at 3; when a
                // help icon makes the count 5, it goes in at 4.
                Controls.AddAt(Controls.Count - 1, new RegularExpressionValidator { ControlToValidate = input.ID, ValidationExpression = AEValidatorRegex, ErrorMessage = AEValidatorMessage, Display = ValidatorDisplay.Dynamic });
            }
        }
    }

    internal class AEPropertyEditorTextBox : AEPropertyControl<TextBox>
    {
        internal AEPropertyEditorTextBox()
        {
            input.TextMode = TextBoxMode.MultiLine;
            input.Rows = 10;
        }

        internal string AEText
        {
            get { return input.Text; }
            set { input.Text = value; }
        }

        // Mono indents the textarea's text after its leading line break, and a browser posts those tabs back as text.
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            int indent = writer.Indent;
            writer.Indent = 0;
            base.RenderChildren(writer);
            // Restored so that controls rendered after this one keep the writer's indentation.
            writer.Indent = indent;
        }
    }

    internal class AEPropertyDropDown : AEPropertyControl<DropDownList>
    {
        private List<Telerik.Web.UI.DropDownListItem> listItems;

        internal List<Telerik.Web.UI.DropDownListItem> AEListItems
        {
            get { return listItems; }
            set
            {
                listItems = value;
                // Setting the list clears the dropdown first, and only the Text and Value of each
                // item are copied. The getter returns the list as it was given, not the dropdown's
                // current items.
                input.Items.Clear();
                foreach (Telerik.Web.UI.DropDownListItem item in value)
                {
                    input.Items.Add(new ListItem(item.Text, item.Value));
                }
            }
        }
    }
}
