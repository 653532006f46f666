/*
 * Web control for converting list columns. It renders a div holding a table with a convert button
 * and, when the helper has no field, a drop-down of the list's convertible columns. Clicking the
 * button converts the selected column to a Jaldevex column, or converts an existing field to a
 * custom column; both go through ConvertFieldHelper. Child controls are built in
 * CreateChildControls and forced during OnLoad, so they exist before the click is raised.
 * OnPreRender then sets the button's enabled state and the drop-down's client-side toggle.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon
{
    internal class FieldConverter : WebControl
    {
        private Button _btnConvert;
        private DropDownList _columns;

        private ConvertFieldHelper _params;
        private HtmlTable _table;

        /// <summary>
        /// A null field on the helper selects the drop-down mode.
        /// </summary>
        private bool IsNewField {get { return null == _params.Field; }}

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        public FieldConverter(ConvertFieldHelper convertParams)
        {
            _params = convertParams;
        }

        private HtmlTableCell AddCell(HtmlTableRow row)
        {
            HtmlTableCell cell = new HtmlTableCell();
            cell.Attributes["class"] = "ms-authoringcontrols";
            row.Cells.Add(cell);
            return cell;
        }

        private HtmlTableCell AddRowWithCell()
        {
            HtmlTableRow row = new HtmlTableRow();
            _table.Rows.Add(row);
            return AddCell(row);
        }

        private void BtnConvert_Click(object sender, EventArgs e)
        {
            TryCatch.Run(delegate
            {
                if (IsNewField)
                {
                    // Index 0 is the prompt item added first, so only a real column choice goes on
                    // to conversion.
                    if (0 < _columns.SelectedIndex)
                    {
                        string internalName = _columns.SelectedValue;
                        SPField field = Utility.GetFieldByInternalName(_params.List.Fields, internalName);
                        if (null != field)
                        {
                            _params.ConvertToJaldevexColumn(field);
                        }
                    }
                }
                else
                {
                    _params.ConvertToCustomColumn(_params.Field);
                }
            });
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
            {
                _table = new HtmlTable();
                _table.ID = this.ID + "_tbl";
                _table.Attributes["class"] = "ms-authoringcontrols";
                _table.CellPadding = 1;
                _table.CellSpacing = 1;

                if (IsNewField)
                {
                    HtmlTableCell columnsCell = AddRowWithCell();
                    _columns = new DropDownList();
                    _columns.CssClass = "ms-input";
                    _columns.Items.Add(_params.Convert_ListColumns_SelectColumn);

                    Utility.GoToAllFields(
                        _params.List.Fields,
                        delegate(SPField field)
                        {
                            // Only fields the helper accepts as convertible are offered, with the
                            // title as text and the internal name as value.
                            if (null != field && _params.CanFieldBeConvertedToJaldevexColumn(field))
                            {
                                ListItem listItem = new ListItem(field.Title, field.InternalName);
                                _columns.Items.Add(listItem);
                            }
                        });
                    columnsCell.Controls.Add(_columns);
                }

                // With the drop-down present, the button joins the first row beside it; otherwise
                // it gets a new row of its own.
                HtmlTableCell btnCell = IsNewField ? AddCell(_table.Rows[0]) : AddRowWithCell();
                _btnConvert = new Button();
                // A fixed ID lets the posted-back click be matched to this button so that Click
                // fires.
                _btnConvert.ID = "BtnConvert";
                _btnConvert.Text = _params.Convert_ButtonText;
                _btnConvert.CausesValidation = false;
                _btnConvert.CssClass = "ms-ButtonHeightWidth2";
                _btnConvert.Click += new EventHandler(BtnConvert_Click);
                // The browser asks for confirmation first; choosing Cancel makes the handler
                // return false and stops the postback.
                _btnConvert.Attributes["onclick"] =
                    string.Format("return confirm('{0}')", _params.Convert_ConfirmMessage);
                btnCell.Controls.Add(_btnConvert);

                Controls.Add(_table);
            });
        }

        protected override void OnLoad(EventArgs e)
        {
            // The children are created before Load ends, so the button and drop-down take part in
            // loading posted data and in raising the click, which comes after Load.
            EnsureChildControls();
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(delegate
            {
                if (null == _params.Field)
                {
                    if (0 < _columns.SelectedIndex)
                    {
                        // An empty disabled attribute would still disable the button.
                        _btnConvert.Attributes.Remove("disabled");
                    }
                    else
                    {
                        // The server-side state mirrors the client script below, so the button
                        // starts disabled until a real column is chosen.
                        _btnConvert.Attributes["disabled"] = "disabled";
                    }

                    _columns.Attributes["onchange"] = string.Format(
                        "document.getElementById('{0}').disabled = ( 0 < this.selectedIndex ) ? '' : 'disabled';",
                        _btnConvert.ClientID);
                }
            });
        }
    }
}
