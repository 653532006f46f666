// Stand-in for SharePoint's column-editor parts (Microsoft.SharePoint.WebControls: IFieldEditor,
// InputFormSection, InputFormControl, InputFormTextBox, EncodedLiteral, GroupedItemPicker), not
// the real product: plain WebForms controls. The grouped item picker moves options between a
// candidate and a result list with its buttons and posts the result list's values, in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// The editor control of a field type on the new and edit column pages.
    /// </summary>
    public interface IFieldEditor
    {
        bool DisplayAsNewSection { get; }

        void InitializeWithField(SPField field);

        void OnSaveChange(SPField field, bool isNewField);
    }

    /// <summary>
    /// A titled section of a form, holding its children.
    /// </summary>
    [ParseChildren(false)]
    public class InputFormSection : UserControl
    {
        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A collapsed section shows its title alone until it is opened.
        /// </summary>
        public bool Collapsed { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<fieldset class=\"ms-inputformsection\" id=\"{0}\"><legend onclick=\"this.parentNode.lastChild.style.display = ''\">{1}</legend><div class=\"ms-descriptiontext\">{2}</div><div{3}>",
                ClientID, HttpUtility.HtmlEncode(Title), HttpUtility.HtmlEncode(Description), Collapsed ? " style=\"display:none\"" : "");
            RenderChildren(writer);
            writer.Write("</div></fieldset>");
        }
    }

    /// <summary>
    /// A labelled row of a form section, holding its children.
    /// </summary>
    [ParseChildren(false)]
    public class InputFormControl : UserControl
    {
        public string LabelText { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"ms-inputformcontrols\" id=\"{0}\"><label>{1}</label> ", ClientID, HttpUtility.HtmlEncode(LabelText));
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }

    public class InputFormTextBox : TextBox
    {
    }

    public class EncodedLiteral : Literal
    {
        public EncodedLiteral()
        {
            Mode = LiteralMode.Encode;
        }
    }

    public class GroupedItemPicker : Control
    {
        List<string> selectedIds;

        public string CandidateControlId { get; set; }

        public string ResultControlId { get; set; }

        public string AddButtonId { get; set; }

        public string RemoveButtonId { get; set; }

        public string MoveUpButtonId { get; set; }

        public string MoveDownButtonId { get; set; }

        /// <summary>
        /// The posted values of the result list, in order; null before a postback.
        /// </summary>
        public List<string> SelectedIds
        {
            get { return selectedIds; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            string posted = Page.Request.Form[UniqueID];
            if (Page.IsPostBack && posted != null)
            {
                selectedIds = posted.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        /// <summary>
        /// The moving script runs at the end of the form, once the lists and buttons are there.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterStartupScript(typeof(GroupedItemPicker), ClientID, string.Format("(function () {{ var c = document.getElementById('{0}'), r = document.getElementById('{1}'), h = document.getElementById('{2}');"
                + " function keep() {{ var v = []; for (var i = 0; i < r.options.length; i++) v.push(r.options[i].value); h.value = v.join(';#'); return false; }}"
                + " function move(f, t) {{ for (var i = 0; i < f.options.length;) {{ var o = f.options[i]; if (o.selected) {{ f.removeChild(o); o.selected = false; t.appendChild(o); }} else i++; }} return keep(); }}"
                + " function shift(d) {{ var i = r.selectedIndex, j = i + d; if (i < 0 || j < 0 || j >= r.options.length) return false; var o = r.options[i]; r.removeChild(o); r.insertBefore(o, r.options[j] || null); return keep(); }}"
                + " document.getElementById('{3}').onclick = function () {{ return move(c, r); }}; document.getElementById('{4}').onclick = function () {{ return move(r, c); }};"
                + " document.getElementById('{5}').onclick = function () {{ return shift(-1); }}; document.getElementById('{6}').onclick = function () {{ return shift(1); }}; }})();",
                NamingContainer.FindControl(CandidateControlId).ClientID, NamingContainer.FindControl(ResultControlId).ClientID, ClientID,
                NamingContainer.FindControl(AddButtonId).ClientID, NamingContainer.FindControl(RemoveButtonId).ClientID,
                NamingContainer.FindControl(MoveUpButtonId).ClientID, NamingContainer.FindControl(MoveDownButtonId).ClientID), true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            HtmlSelect result = (HtmlSelect)NamingContainer.FindControl(ResultControlId);
            writer.Write("<input type=\"hidden\" name=\"{0}\" id=\"{1}\" value=\"{2}\"/>", UniqueID, ClientID,
                HttpUtility.HtmlAttributeEncode(string.Join(";#", result.Items.Cast<ListItem>().Select(i => i.Value).ToArray())));
        }
    }
}
