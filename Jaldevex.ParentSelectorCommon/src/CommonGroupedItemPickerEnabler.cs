/*
 * Keeps the choices and the selected ids of a two-list picker, and carries the selection between
 * requests in a hidden field named by the control's UniqueID. OnInit reads that field back on
 * postback, before the page adds choices and the default selection. OnPreRender splits the choices
 * between the candidate and result lists. It then registers the move script, which is given the
 * client ids of both lists, both buttons and the hidden field. Render writes the field, so the
 * next postback finds the selection under the same form key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Jaldevex.ParentSelectorCommon.Common;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// Holds the choices and the selection of a grouped item picker: it fills the candidate and
    /// result lists, registers the move script and keeps the selected ids in a posted field.
    /// </summary>
    public class CommonGroupedItemPickerEnabler : Control
    {
        /// <summary>
        /// Joins and splits the ids in the hidden field, so an id that contains this pair would
        /// come back as two ids.
        /// </summary>
        private const string Separator = ";#";
        private readonly List<CommonPickerItem> _choices = new List<CommonPickerItem>();
        private List<string> _selectedIds = new List<string>();
        private bool _posted;

        public string CandidateControlId { get; set; }
        public string ResultControlId { get; set; }
        public string AddButtonId { get; set; }
        public string RemoveButtonId { get; set; }
        public IComparer<CommonPickerItem> Comparer { get; set; }
        public int MinimumWidth { get; set; }

        public List<CommonPickerItem> Choices
        {
            get { return _choices; }
        }

        public List<string> SelectedIds
        {
            get { return _selectedIds; }
        }

        /// <summary>
        /// The names of the selected items, in their order.
        /// </summary>
        public string[] SelectedTokens
        {
            // Ids with no matching choice are left out here, while the result list still shows
            // them under their bare id.
            get { return _selectedIds.Select(id => FindChoice(id)).Where(c => c != null).Select(c => c.Name).ToArray(); }
        }

        public void AddChoice(string id, string name, string description, string group)
        {
            // A repeated id is ignored, so the first name and group given for an id are kept.
            if (FindChoice(id) == null)
            {
                _choices.Add(new CommonPickerItem(id, name, description, group));
            }
        }

        /// <summary>
        /// Selects an item, unless the selection came with the postback.
        /// </summary>
        public void AddSelectedItem(string id, string name)
        {
            // The choice is added even on postback so the result list can show its name; only the
            // default selection is skipped then.
            AddChoice(id, name, "", "");
            if (!_posted && !_selectedIds.Contains(id))
            {
                _selectedIds.Add(id);
            }
        }

        public void Clear()
        {
            _choices.Clear();
            _selectedIds.Clear();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Reading the form here, before choices are added, lets the posted selection replace
            // any default the page sets later.
            string posted = Page.Request.Form[UniqueID];
            if (Page.IsPostBack && posted != null)
            {
                _posted = true;
                // "3;#7" gives ids 3 and 7; empty entries are dropped, so an empty field means
                // nothing is selected.
                _selectedIds = posted.Split(new string[] { Separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            HtmlSelect candidates = (HtmlSelect)NamingContainer.FindControl(CandidateControlId);
            HtmlSelect results = (HtmlSelect)NamingContainer.FindControl(ResultControlId);
            // Candidates are the choices not yet selected, sorted only when a comparer is set;
            // results keep the order of the selection.
            List<CommonPickerItem> unselected = _choices.Where(c => !_selectedIds.Contains(c.Id)).ToList();
            if (Comparer != null)
            {
                unselected.Sort(Comparer);
            }
            candidates.Items.Clear();
            results.Items.Clear();
            foreach (CommonPickerItem item in unselected)
            {
                candidates.Items.Add(new System.Web.UI.WebControls.ListItem(item.Name, item.Id));
            }
            foreach (string id in _selectedIds)
            {
                CommonPickerItem item = FindChoice(id);
                // A selected id with no choice is still listed, with the id itself as its text.
                results.Items.Add(new System.Web.UI.WebControls.ListItem(item == null ? id : item.Name, id));
            }
            if (MinimumWidth > 0)
            {
                candidates.Style["min-width"] = results.Style["min-width"] = MinimumWidth + "px";
            }
            WebResourceManager.RegisterCommonScriptResource(this, WebResourceManager.EResourceScript.MoveManager);
            // The four control ids must name controls in this control's naming container, which
            // the script ties to the hidden field.
            WebResourceManager.RegisterControlConstructionCode(this, typeof(CommonGroupedItemPickerEnabler), string.Format(
                "ABMoveMgr_Init('{0}','{1}','{2}','{3}','{4}');", candidates.ClientID, results.ClientID,
                NamingContainer.FindControl(AddButtonId).ClientID, NamingContainer.FindControl(RemoveButtonId).ClientID, ClientID));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The encoded value keeps a quote or angle bracket in an id from breaking the input
            // tag.
            writer.Write("<input type=\"hidden\" name=\"{0}\" id=\"{1}\" value=\"{2}\"/>", UniqueID, ClientID,
                HttpUtility.HtmlAttributeEncode(string.Join(Separator, _selectedIds.ToArray())));
        }

        private CommonPickerItem FindChoice(string id)
        {
            return _choices.Find(c => c.Id == id);
        }
    }
}
