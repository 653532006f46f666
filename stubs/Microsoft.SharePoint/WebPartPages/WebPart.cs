// Stand-in for SharePoint's web parts (Microsoft.SharePoint.WebPartPages: WebPart, ToolPart,
// WebPartToolPart, WebPartPageUserException), not the real product. A web part is ASP.NET's; its
// tool parts are plain controls that the page showing the tool pane (the host's part) lays out,
// then asks to apply their changes to the web part they edit.
using System;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Mono's web part does not implement its direction, which rendering asks for.
        /// </summary>
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }

        /// <summary>
        /// The tool parts of the tool pane; by default the standard one.
        /// </summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart() };
        }
    }

    public abstract class ToolPart : Panel, System.Web.UI.INamingContainer
    {
        public string Title { get; set; }

        /// <summary>
        /// The web part whose tool pane shows this tool part; the host sets it.
        /// </summary>
        public WebPart WebPartToEdit { get; set; }

        /// <summary>
        /// Writes the tool part's values to the web part; a WebPartPageUserException refuses them.
        /// </summary>
        public virtual void ApplyChanges()
        {
        }
    }

    /// <summary>
    /// The standard tool part: the web part's title.
    /// </summary>
    public class WebPartToolPart : ToolPart
    {
        readonly TextBox title = new TextBox();

        public WebPartToolPart()
        {
            Title = "Appearance";
            title.ID = "WebPartTitle";
        }

        protected override void CreateChildControls()
        {
            Controls.Add(new Literal { Text = "Title: " });
            Controls.Add(title);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            title.Text = WebPartToEdit.Title;
        }

        public override void ApplyChanges()
        {
            EnsureChildControls();
            WebPartToEdit.Title = title.Text;
        }
    }

    /// <summary>
    /// A message for the user of a web part page, such as input that a tool part refuses.
    /// </summary>
    public class WebPartPageUserException : Exception
    {
        public WebPartPageUserException(string message)
            : base(message)
        {
        }
    }
}
