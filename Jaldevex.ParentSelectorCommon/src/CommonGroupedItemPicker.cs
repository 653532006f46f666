/*
 * Builds a picker whose data lives in a child enabler control. The picker lays out two
 * multi-select boxes and two buttons in a one-row table, then tells the enabler the ids of those
 * four elements. Children are created through EnsureChildControls, either in OnInit or on first
 * use by any member, so the same enabler serves every call. Each public method and property only
 * forwards to the enabler. The mutating methods, Focus and FindByKey run their work inside
 * TryCatch.Run.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;
using Jaldevex.ParentSelectorCommon.Common;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// Two multi-select lists with Add and Remove buttons. The enabler holds the choices and the
    /// selection.
    /// </summary>
    public class CommonGroupedItemPicker : Control
    {
        /// <summary>
        /// Assigned only in CreateChildControls. Every member calls EnsureChildControls before
        /// touching it.
        /// </summary>
        private CommonGroupedItemPickerEnabler _pickerEnabler;

        /// <summary>
        /// Children are built in OnInit so the enabler exists before postback data is processed.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            TryCatch.Run(delegate
            {
                // EnsureChildControls calls CreateChildControls only while ChildControlsCreated is
                // false, so later accessor calls reuse the enabler built here.
                EnsureChildControls();
            });
        }

        /// <summary>
        /// Each accessor calls EnsureChildControls, so the picker can be used before OnInit.
        /// </summary>
        public List<CommonPickerItem> Choices
        {
            get
            {
                EnsureChildControls();
                return _pickerEnabler.Choices;
            }
        }

        /// <summary>
        /// Stored on the enabler as is; this control applies no ordering itself.
        /// </summary>
        public IComparer<CommonPickerItem> Comparer
        {
            get
            {
                EnsureChildControls();
                return _pickerEnabler.Comparer;
            }
            set
            {
                EnsureChildControls();
                _pickerEnabler.Comparer = value;
            }
        }

        /// <summary>
        /// Kept on the enabler, while the two select boxes below are still built at a fixed 143 by
        /// 125.
        /// </summary>
        public int MinimumWidth
        {
            get
            {
                EnsureChildControls();
                return _pickerEnabler.MinimumWidth;
            }
            set
            {
                EnsureChildControls();
                _pickerEnabler.MinimumWidth = value;
            }
        }

        /// <summary>
        /// SelectedIds is a list and SelectedTokens an array; both are read straight from the
        /// enabler without copying here.
        /// </summary>
        public List<string> SelectedIds
        {
            get
            {
                EnsureChildControls();
                return _pickerEnabler.SelectedIds;
            }
        }
        public string[] SelectedTokens
        {
            get
            {
                EnsureChildControls();
                return _pickerEnabler.SelectedTokens;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
            {
                // Added to Controls before the table, under a fixed id.
                _pickerEnabler = new CommonGroupedItemPickerEnabler();
                _pickerEnabler.ID = "MultiLookupPicker";
                Controls.Add(_pickerEnabler);

                // One row with five cells: candidates, spacer, buttons, spacer, results.
                HtmlTableEx tbl = new HtmlTableEx(1, 5);
                tbl.Attributes["class"] = "ms-long";
                tbl.Border = 0;

                // Candidates go in cell 0 and results in cell 4; cells 1 and 3 carry only left
                // padding as spacers.
                BuildSelectElement(tbl.Rows[0].Cells[0], "SelectCandidate");
                tbl.Rows[0].Cells[1].Style["padding-left"] = "10px";

                HtmlButton btnAdd = new HtmlButton();
                btnAdd.Attributes["class"] = "ms-ButtonHeightWidth";
                btnAdd.ID = "AddButton";
                // Button captions are looked up by resource key, so their text can change without
                // code changes.
                btnAdd.InnerText = ResourceUtility.GetResourceString("multipages_gip_add");
                tbl.Rows[0].Cells[2].Controls.Add(btnAdd);
                // Two line breaks place the Remove button below the Add button in the same cell.
                tbl.Rows[0].Cells[2].Controls.Add(new LiteralControl("<br/>"));
                tbl.Rows[0].Cells[2].Controls.Add(new LiteralControl("<br/>"));

                HtmlButton btnRemove = new HtmlButton();
                btnRemove.Attributes["class"] = "ms-ButtonHeightWidth";
                btnRemove.ID = "RemoveButton";
                btnRemove.InnerText = ResourceUtility.GetResourceString("multipages_gip_remove");
                tbl.Rows[0].Cells[2].Controls.Add(btnRemove);

                tbl.Rows[0].Cells[3].Style["padding-left"] = "10px";

                BuildSelectElement(tbl.Rows[0].Cells[4], "SelectResult");
                Controls.Add(tbl);

                // These ids must match the ids given to the select elements and buttons above.
                _pickerEnabler.CandidateControlId = "SelectCandidate";
                _pickerEnabler.ResultControlId = "SelectResult";
                _pickerEnabler.AddButtonId = "AddButton";
                _pickerEnabler.RemoveButtonId = "RemoveButton";
            });
        }

        private void BuildSelectElement(HtmlTableCell cell, String selectId)
        {
            cell.Attributes["class"] = "ms-input";
            // Multiple is set so that several items can be selected at once in either box.
            SPHtmlSelect htmlSelect = new SPHtmlSelect();
            htmlSelect.ID = selectId;
            htmlSelect.Width = 143;
            htmlSelect.Height = 125;
            htmlSelect.Multiple = true;
            cell.Controls.Add(htmlSelect);
        }

        /// <summary>
        /// Group is passed through unchanged; any grouping of choices is left to the enabler.
        /// </summary>
        public void AddChoice(string id, string name, string description, string group)
        {
            TryCatch.Run(delegate
            {
                EnsureChildControls();
                _pickerEnabler.AddChoice(id, name, description, group);
            });
        }

        public void AddSelectedItem(string id, string name)
        {
            TryCatch.Run(delegate
            {
                EnsureChildControls();
                _pickerEnabler.AddSelectedItem(id, name);
            });
        }

        /// <summary>
        /// Forwards to the enabler, which decides what gets emptied.
        /// </summary>
        public void Clear()
        {
            TryCatch.Run(delegate
            {
                EnsureChildControls();
                _pickerEnabler.Clear();
            });
        }

        /// <summary>
        /// Matches ids ignoring case. Returns null for an empty key or when nothing matches.
        /// </summary>
        public CommonPickerItem FindByKey(string key)
        {
            CommonPickerItem result = null;
            TryCatch.Run(delegate
            {
                if (!string.IsNullOrEmpty(key))
                {
                    // Reading Choices calls EnsureChildControls, so a lookup also works before
                    // OnInit.
                    List<CommonPickerItem> choices = Choices;
                    for (int i = 0; i < choices.Count; i++)
                    {
                        CommonPickerItem item = choices[i];
                        // The first match in list order wins. For example, key "abc" matches an
                        // item whose id is "ABC".
                        if (key.Equals(item.Id, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = item;
                            // Leaves the delegate only; result is then returned below.
                            return;
                        }
                    }
                }
            });
            return result;
        }

        public override void Focus()
        {
            TryCatch.Run(delegate
            {
                EnsureChildControls();
                // Looked up by the same id given to the candidate box in CreateChildControls.
                // SPHtmlSelect derives from HtmlSelect, so the cast holds.
                HtmlSelect select = (HtmlSelect)FindControl("SelectCandidate");
                if (select != null)
                {
                    // Focus goes to the candidate list, never to the result list.
                    select.Focus();
                }
            });
        }
    }
}
