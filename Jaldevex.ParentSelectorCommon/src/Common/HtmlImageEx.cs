/*
 * Renders an HTML image tag and rewrites some attributes on the way out. An empty source becomes
 * an empty src or a script URL, PNG sources in IE6 are drawn through an AlphaImageLoader filter,
 * alt is always emitted, and ToolTip becomes the title attribute.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Jaldevex.ParentSelectorCommon.Common
{
    public class HtmlImageEx:HtmlImage
    {
        private string _tooltip="";

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            string src = this.Src;
            HttpContext current = HttpContext.Current;
            if (string.IsNullOrEmpty(src))
            {
                if (current != null)
                {
                    // An image with no source gets an empty src on secure connections or when the
                    // user agent contains "Safari", and a script URL otherwise.
                    this.Attributes["src"] = ((this.Page != null) && ((this.Page.Request != null) && (this.Page.Request.IsSecureConnection || ((this.Page.Request.UserAgent ?? "").IndexOf("Safari") >= 0)))) ? "" : "javascript:''";
                }
                else
                {
                    this.Attributes["src"] = "";
                }
            }
            else if ((current != null) && BrowserCompatibility.IsIE6(current))
            {
                // The extension is the text after the last dot. For "img/logo.PNG" index is 9 and
                // the extension lowers to "png". With no dot, index is 0. With a trailing dot,
                // index equals the length. Both fail the check.
                int index = src.LastIndexOf('.') + 1;
                if ((0 < index) && (index < src.Length) && (src.Substring(index).ToLowerInvariant() == "png"))
                {
                    string url = this.ResolveClientUrl(src);
                    this.Style[HtmlTextWriterStyle.Filter] = string.Format("progid:DXImageTransform.Microsoft.AlphaImageLoader(src='{0}',sizingMethod=scale);", url);
                    // The blank image is written straight to the writer, and the filter paints the
                    // real PNG behind it.
                    writer.WriteAttribute("src", "/_layouts/images/blank.gif");
                    this.Attributes["src"] = "";
                }
            }
            // This sets alt to empty, so the attribute is still rendered when no Alt is given.
            if (string.IsNullOrEmpty(this.Alt))
            {
                this.Attributes["alt"] = "";
            }
            // An empty ToolTip leaves any title already in Attributes untouched.
            if (!string.IsNullOrEmpty(this.ToolTip))
            {
                this.Attributes["title"] = this.ToolTip;
            }
            base.RenderAttributes(writer);
        }
        
        /// <summary>
        /// This is kept in a field rather than ViewState, so a value set before a postback is not
        /// restored afterwards.
        /// </summary>
        public string ToolTip
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;
            }
        }

       
    }
}
