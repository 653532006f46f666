// The example's callers of the Common library (J12): a settings class of a web, a settings object
// of a list, and a web part with its tool part, each doing a caller's part and no more. The web
// part keeps what its tool part applies in the web settings, as SharePoint keeps a web part's
// properties.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Jaldevex.ParentSelectorCommon;
using Jaldevex.ParentSelectorCommon.AD;

namespace Jaldevex.Example
{
    /// <summary>
    /// Each typed property reads and writes one named value through the base class. The defaults
    /// are kept as strings: ShowTree as "1" and the two counts as digit strings, for the bool and
    /// int accessors.
    /// </summary>
    public class ExampleSettings : WebCustomSettings<ExampleSettings>
    {
        protected override Dictionary<string, string> DefaultValues
        {
            // A new dictionary is built on each read, so a caller that changes it cannot alter the
            // defaults seen by others.
            get { return new Dictionary<string, string> { { "Greeting", "Hello" }, { "ShowTree", "1" }, { "PageSize", "10" }, { "WebPartItems", "5" } }; }
        }

        protected override string KEY
        {
            get { return "Jaldevex.Example."; }
        }

        public string Greeting
        {
            get { return GetPropertyValue("Greeting"); }
            set { SetPropertyValue("Greeting", value); }
        }

        public bool ShowTree
        {
            get { return GetBoolPropertyValue("ShowTree"); }
            set { SetBoolPropertyValue("ShowTree", value); }
        }

        public int PageSize
        {
            get { return GetIntPropertyValue("PageSize"); }
            set { SetIntPropertyValue("PageSize", value); }
        }

        public int WebPartItems
        {
            get { return GetIntPropertyValue("WebPartItems"); }
            set { SetIntPropertyValue("WebPartItems", value); }
        }
    }

    [Serializable]
    public class ExampleListSettings
    {
        public string Owner { get; set; }
        public int Columns { get; set; }
    }

    public class ExampleWebPart : CommonWebPart
    {
        /// <summary>
        /// The count lives in the web's settings and not in the web part, so every ExampleWebPart
        /// on the web shares one value. The setter saves it to SPContext.Current.Web at once, which
        /// needs a request context.
        /// </summary>
        public int Items
        {
            get { return ExampleSettings.GetCurrent().WebPartItems; }
            set
            {
                ExampleSettings settings = ExampleSettings.GetCurrent();
                settings.WebPartItems = value;
                settings.Save(SPContext.Current.Web);
            }
        }

        protected override CommonToolPart CreateToolPart()
        {
            return new ExampleToolPart();
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
            writer.Write("Shows " + Items + " items.");
        }
    }

    public class ExampleToolPart : CommonToolPart
    {
        /// <summary>
        /// The text box is created once with the tool part and only joins the control tree in
        /// CreateChildControls.
        /// </summary>
        readonly TextBox items = new TextBox();

        protected override string Caption
        {
            get { return "Example web part"; }
        }

        protected override string MainErrorText
        {
            get { return "The number of items must be a whole number from 1 to 100."; }
        }

        protected override void CreateChildControls()
        {
            AddSectionHead(Caption);
            Control body = AddSectionBody();
            AddSectionDescription(body, "Number of items:");
            items.ID = "Items";
            body.Controls.Add(items);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The box is filled only on first load, so a value that the user typed and posted back
            // is not overwritten by the stored count.
            if (!Page.IsPostBack)
            {
                items.Text = ((ExampleWebPart)ParentWebPart).Items.ToString();
            }
        }

        public override void ApplyChanges()
        {
            // EnsureChildControls puts the text box into the tree first, so its posted text is
            // there to read.
            EnsureChildControls();
            int count;
            // For example, "abc" fails to parse and leaves count at 0, while "0" and "150" parse
            // but fall outside 1 to 100; all three set IsValid to false.
            IsValid = int.TryParse(items.Text, out count) && count >= 1 && count <= 100;
            BeforeApplyChanges();
            ((ExampleWebPart)ParentWebPart).Items = count;
        }
    }
}
