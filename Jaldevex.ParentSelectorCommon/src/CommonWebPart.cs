namespace Jaldevex.ParentSelectorCommon
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;

    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    /// <summary>
    /// Presents common webpart implementation.
    /// </summary>
    public abstract class CommonWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonWebPart"/> class.
        /// </summary>
        protected CommonWebPart()
        {
        }
        
        /// <summary>
        /// Creates the tool part.
        /// </summary>
        /// <returns>
        /// Instance of <see cref="CommonToolPart"/> class or inherited from it.
        /// </returns>
        protected virtual CommonToolPart CreateToolPart()
        {
            return null;
        }

        #region Overridden WebPart Methods

        /// <summary>
        /// Indicates whether the Web Part is currently in DesignMode.
        /// </summary>
        /// <returns>
        /// True if the Web Part is in DesignMode; otherwise, False.
        /// </returns>
        public bool IsInDesignView()
        {
            // Stays false when WebPartManager is absent or TryCatch.Run swallows an exception.
            bool bInDesignView = false;

            TryCatch.Run(() =>
            {
                if (null != this.WebPartManager)
                {
                    WebPartDisplayMode displayMode = this.WebPartManager.DisplayMode;
                    // Both design and edit display modes count as design view.
                    bInDesignView = displayMode == WebPartManager.DesignDisplayMode ||
                                    displayMode == WebPartManager.EditDisplayMode;
                }
            });

            return bInDesignView;
        }

        /// <summary>
        /// Determines whether is in preview view.
        /// </summary>
        /// <returns>
        /// True, if in preview view.
        /// </returns>
        public bool IsInPreviewView()
        {
            bool bInPreviewView = false;

            TryCatch.Run(() =>
            {
                // Preview is only checked outside design and edit views; it is recognised by
                // "WPPrevw.aspx" anywhere in the request path, ignoring case.
                if (!this.DesignMode && !this.IsInDesignView())
                {
                    string url = this.Page.Request.Path;
                    bInPreviewView = ((!string.IsNullOrEmpty(url)) && (-1 != url.IndexOf("WPPrevw.aspx", StringComparison.InvariantCultureIgnoreCase)));
                }
            });

            return bInPreviewView;
        }

        /// <summary>
        /// Is called before <see cref="RenderContents"/>.
        /// </summary>
        /// <param name="e">
        /// A <see cref="EventArgs"/> that contains event data.
        /// </param>
        protected override void OnPreRender(EventArgs e)
        {
            TryCatch.Run(() =>
                {
                    // ContentControl calls EnsureChildControls, so this forces child controls to
                    // be created before prerender continues.
                    var control = ContentControl;
                    if (null != control)
                    {
                        IsInPreviewView();
                    }
                });
            // Runs after the guarded block, so the base prerender happens even when that block
            // throws.
            base.OnPreRender(e);
        }

        /// <summary>
        /// Send output for design time purpose.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            TryCatch.Run(() =>
            {
                if (!this.DesignMode)
                {
                    TryCatch.Run(() =>
                    {
                        // The encoded URL is not kept; any exception from building it is contained
                        // by the inner TryCatch.Run and rendering continues.
                        SPHttpUtility.UrlKeyValueEncode(SPContext.Current.Web.Site.MakeFullUrl(this.Page.Request.RawUrl));
                    });
                }
            });

            base.RenderContents(writer);
        }

        /// <summary>
        /// Gets control on Webpart surface to render.
        /// See Remarks.
        /// </summary>
        /// <remarks>By default returns first child control of webpart. <br />
        /// Override this behavior for customized webparts.</remarks>
        protected virtual Control ContentControl
        {
            get
            {
                // ensure that controls are created
                EnsureChildControls();
                // Returns null when the part has no child controls, so callers must check before
                // using the result.
                if (0 >= this.Controls.Count)
                {
                    return null;
                }

                return this.Controls[0]; // by default. Override this!
            }
        }

        /// <summary>
        /// Exports the <see cref="WebPart"/> toolpart the tools gallery in Edit mode.
        /// </summary>
        /// <returns>
        /// An array of type <see cref="ToolPart"/> that
        /// contains tool parts to export.
        /// </returns>
        public override ToolPart[] GetToolParts()
        {
            // Stays null if CreateToolPart or the base call throws inside TryCatch.Run.
            ToolPart[] result = null;
            TryCatch.Run(() =>
                {
                    var specificToolPart = this.CreateToolPart();
                    if (null == specificToolPart)
                    {
                        result = base.GetToolParts();
                    }
                    else
                    {
                        // A custom tool part is listed first, ahead of the standard web part tool
                        // part.
                        result = new ToolPart[] { specificToolPart, new WebPartToolPart() };
                    }
                });

            return result;
        }

        #endregion Overridden WebPart Methods
    }
}
