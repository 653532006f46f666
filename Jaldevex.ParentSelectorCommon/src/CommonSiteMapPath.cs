/*
 * Renders a SharePoint breadcrumb for list pages, built by hand rather than from the site map: the
 * list title, then list settings, then an optional current page title. CreateControlHierarchy lets
 * the base SiteMapPath build its controls, hides the last of them, and appends its own nodes
 * through CreateItem. CreateItem runs InitializeItem to pick a template and style before adding
 * each node to Controls. RelativeType and CurrentPageTitle live in view state and are read while
 * the hierarchy is built. The list comes from the current SPContext, so the page needs a list in
 * context.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
namespace Jaldevex.ParentSelectorCommon
{
    public class CommonSiteMapPath : SiteMapPath
    {
        /// <summary>
        /// Only ListSettings is defined; any other value, reachable only by casting, makes
        /// CreateControlHierarchy throw.
        /// </summary>
        public enum SiteMapPathRelative
        {
            ListSettings
        }

        protected override void CreateControlHierarchy()
        {
            base.CreateControlHierarchy();

            if (RelativeType != SiteMapPathRelative.ListSettings)
                throw new NotSupportedException();

            //隐藏原始内容
            if (0 < Controls.Count)
                Controls[Controls.Count - 1].Visible = false;

            // The trail uses the context list's title, default view and parent web.
            SPList list = SPContext.Current.List;

            CreateItem(SiteMapNodeItemType.Parent, list.Title, list.DefaultViewUrl);
            CreateSeparator();
            // Links to the list settings page under the parent web. For example, a web at
            // "/sites/a" gives "/sites/a/_layouts/listedit.aspx?List=" followed by the URL-encoded
            // list ID.
            string sUrl = string.Format("{0}/_layouts/listedit.aspx?List={1}", list.ParentWeb.ServerRelativeUrl, SPHttpUtility.UrlKeyValueEncode(list.ID));
            CreateItem(SiteMapNodeItemType.Parent, ResourceUtility.GetResourceString("lstsetng_settings"), sUrl);
            // With the default empty title, the trail ends at the settings link, with no trailing
            // separator.
            if (!String.IsNullOrEmpty(CurrentPageTitle))
            {
                CreateSeparator();
                CreateItem(SiteMapNodeItemType.Current, CurrentPageTitle, "");
            }
        }

        /// <summary>
        /// Container control for one breadcrumb entry, filled by InitializeItem from these
        /// properties. Description feeds the tooltip, but CreateItem doesn't set it.
        /// </summary>
        public class SiteMapPathNode : WebControl
        {
            public string Description { get; set; }
            public SiteMapNodeItemType ItemType { get; set; }
            public string Title { get; set; }
            public string Url { get; set; }
        }

        private SiteMapPathNode CreateItem(SiteMapNodeItemType itemType, string title, string url)
        {
            SiteMapPathNode node = new SiteMapPathNode
            {
                Title = title,
                ItemType = itemType,
                Url = url
            };

            // Content and style are built before the node joins Controls. View state is off for
            // the node because the whole trail is rebuilt from the list on each pass.
            InitializeItem(node);

            Controls.Add(node);
            node.EnableViewState = false;

            return node;
        }

        private SiteMapPathNode CreateSeparator()
        {
            return CreateItem(SiteMapNodeItemType.PathSeparator, String.Empty, String.Empty);
        }
        /// <summary>
        /// Chooses a template per item type: Root and Current fall back to NodeTemplate, Parent
        /// uses NodeTemplate, and separators use PathSeparatorTemplate. With no template, default
        /// markup is built instead.
        /// </summary>
        protected virtual void InitializeItem(SiteMapPathNode item)
        {
            ITemplate nodeTemplate = null;
            Style style = null;
            SiteMapNodeItemType itemType = item.ItemType;
            switch (itemType)
            {
                case SiteMapNodeItemType.Root:
                    nodeTemplate = (RootNodeTemplate != null) ? RootNodeTemplate : NodeTemplate;
                    style = RootNodeStyle;
                    break;
                case SiteMapNodeItemType.Parent:
                    nodeTemplate = NodeTemplate;
                    style = NodeStyle;
                    break;
                case SiteMapNodeItemType.Current:
                    nodeTemplate = (CurrentNodeTemplate != null) ? CurrentNodeTemplate : NodeTemplate;
                    style = CurrentNodeStyle;
                    break;
                case SiteMapNodeItemType.PathSeparator:
                    nodeTemplate = PathSeparatorTemplate;
                    style = PathSeparatorStyle;
                    break;
            }
            if (nodeTemplate == null)
            {
                // An untemplated separator becomes an encoded literal of PathSeparator, with the
                // style applied to the node.
                if (itemType == SiteMapNodeItemType.PathSeparator)
                {
                    Literal separator = new Literal {
                        Mode = LiteralMode.Encode,
                        Text = PathSeparator
                    };

                    item.Controls.Add(separator);
                    item.ApplyStyle(style);
                    return;
                }
                // RenderCurrentNodeAsLink is always false here, so an untemplated current node is
                // always plain encoded text.
                if ((itemType == SiteMapNodeItemType.Current) && !RenderCurrentNodeAsLink)
                {
                    Literal currentLiteral = new Literal {
                        Mode = LiteralMode.Encode,
                        Text = item.Title
                    };
                    item.Controls.Add(currentLiteral);
                    item.ApplyStyle(style);
                    return;
                }
                HyperLink child = new HyperLink();
                if (style != null)
                    child.Font.Underline = false;

                child.EnableTheming = false;
                child.Enabled = Enabled;
                // URLs starting with two backslashes skip ApplyAppPathModifier. Other URLs get it
                // when an HTTP context exists; otherwise the raw URL is used.
                if (item.Url.StartsWith(@"\\", StringComparison.Ordinal))
                    child.NavigateUrl = ResolveClientUrl(HttpUtility.UrlPathEncode(item.Url));
                else
                    child.NavigateUrl = (Context != null) ? Context.Response.ApplyAppPathModifier(ResolveClientUrl(HttpUtility.UrlPathEncode(item.Url))) : item.Url;
                
                // The title is HTML-encoded before being assigned to the link text.
                child.Text = HttpUtility.HtmlEncode(item.Title);
                if (ShowToolTips)
                    child.ToolTip = item.Description;

                item.Controls.Add(child);
                // For links the style goes on the HyperLink itself, not on the node as in the
                // other branches.
                child.ApplyStyle(style);
            }
            else
            {
                nodeTemplate.InstantiateIn(item);
                item.ApplyStyle(style);
            }
        }

        public virtual string CurrentPageTitle 
        {
            get
            {
                // Empty by default; CreateControlHierarchy adds the current node only when this is
                // non-empty.
                return ControlUtility.GetViewStateValue<string>(ViewState, "CurrentPageTitle", String.Empty);
            } 
            set
            {
                ControlUtility.SetViewStateValue(ViewState, "CurrentPageTitle", value, String.Empty);
            }
        }

        [DefaultValue(SiteMapPathRelative.ListSettings)]
        public virtual SiteMapPathRelative RelativeType
        {
            get
            {
                // Stored in view state as an int, defaulting to ListSettings.
                return (SiteMapPathRelative)ControlUtility.GetViewStateValue<int>(ViewState, "RelativeType", (int)SiteMapPathRelative.ListSettings);
            }

            set
            {
                ControlUtility.SetViewStateValue(ViewState, "RelativeType", (int)value, (int)SiteMapPathRelative.ListSettings);
            }
        }

        public override bool RenderCurrentNodeAsLink
        {
            get
            {
                // Always false, and the setter ignores assignments, so a current node never
                // renders as a link.
                return false;
            }

            set
            {
            }
        }
    }
}
