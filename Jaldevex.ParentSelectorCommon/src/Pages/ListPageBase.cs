/*
 * Base for layouts pages that work on one list named by the List query string. On load it rejects
 * a request without that parameter, then resolves the list and makes it the page target. The list
 * is read lazily from the query string and cached for the rest of the request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;


using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;


namespace Jaldevex.ParentSelectorCommon.Pages
{
    public class ListPageBase : LayoutsPageBase
    {
        SPList m_List;
        #region Public Methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This check must run before List is read, because List indexes the first query value
            // without checking it.
            ListPageBase.ThrowIfNoListQueryString();
            PageTarget = List;
        }

        public static void ThrowIfNoListQueryString()
        {
            // Only presence is checked here; an empty or non-Guid value passes this check and
            // fails later in the Guid constructor.
            string[] listQueryString = HttpContext.Current.Request.QueryString.GetValues("List");
            if (listQueryString == null || listQueryString.Length == 0)
            {
                throw new SPException(SPResource.GetString("InvalidQueryString", new object[]
						{
							"List"
						}));
            }
        }
        #endregion Public Methods

        #region Properties

        #region Properties - public 

        /// <summary>
        /// Gets the list.
        /// </summary>
        /// <value>The list.</value> 
        protected SPList List
        {
            get
            {
                if (this.m_List == null)
                {
                    // When the parameter is repeated, only the first List value is used.
                    this.m_List = this.Web.Lists.GetList(new Guid(base.Request.QueryString.GetValues("List")[0]), true);
                }
                return this.m_List;
            }
        }

        /// <summary>
        /// Gets the list edit page layouts relative URL.
        /// </summary>
        /// <value>The list edit page layouts relative URL.</value> 
        protected string ListEditPageLayoutsRelativeUrl
        {
            get
            {
                // The list id is URL-encoded into a path relative to the layouts folder.
                return "listedit.aspx?List=" + SPHttpUtility.UrlKeyValueEncode(this.List.ID);
            }
        }

        #endregion Properties

        #endregion Properties
    }
}
