/*
 * Adds an edit link for the selected item of a single-value lookup field. During pre-render it
 * reads the field's settings, resolves the edit form URL of the list the lookup points to, and
 * registers client script on the field's text box or, when there is none, its drop-down. The
 * constructor only stores the controls, so OnPreRender must run once they exist and while the page
 * still accepts script registrations.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Jaldevex.ParentSelectorCommon.Common;

namespace Jaldevex.ParentSelectorCommon
{
    //
    // Сводка:
    //     Класс реализации редактируемого выпадающего списка: Поле с возможностью редактирования
    public class EditLinkImpl
    {
        #region Fields

        #region Fields - private
        /// <summary>
        /// Either input control may be null; OnPreRender binds to the text box first and uses the
        /// drop-down only when there is no text box.
        /// </summary>
        private DropDownList _list;
        private BaseFieldControl _lookupFieldControl;
        private TextBox _text;
        #endregion Fields - private

        #endregion Fields

        //
        // Сводка:
        //     Инициализирует новый экземпляр класса EditLinkImpl.
        //
        //
        // Параметры:
        //   list:
        //     тип DropDownList
        //
        //   text:
        //     тип TextBox
        //
        //   lookupField:
        //     текущий тип MultiLookupField/LookupField
        public EditLinkImpl(BaseFieldControl lookupField, DropDownList list, TextBox text)
        {
            _lookupFieldControl = lookupField;
            _list = list;
            _text = text;
        }

        //
        // Сводка:
        //     Регистрирует скрипты ссылки на редактирование выбранного элемента lookup поля.
        public void OnPreRender()
        {
            // The control's Field must be a CommonLookupField, or this cast throws.
            CommonLookupField lookupField = (CommonLookupField)((FieldMetadata)_lookupFieldControl).Field;

            bool useEdit = lookupField.LookupEditItem;
            bool allowMultipleValues = lookupField.AllowMultipleValues;
            bool usePickerDialog = lookupField.UsePickerDialog;

            // The link is set up only for a single-value lookup that uses no picker dialog and has
            // editing turned on; every other combination registers nothing.
            if (useEdit && !allowMultipleValues && !usePickerDialog)
            {
                WebResourceManager.RegisterScriptResource(_lookupFieldControl, typeof(EditLinkImpl), "Jaldevex.ParentSelectorCommon.editlookup.js");

                string urlEdit = "";
                // urlEdit is set inside the callback; if the callback yields no URL it stays empty
                // and the script steps below are skipped.
                CommonLookupField.OpenLookupWeb(lookupField, delegate(SPWeb web, SPList list, SPField field) {
                    urlEdit = Utility.Url.GetListFormUrl(web, list, PAGETYPE.PAGE_EDITFORM, true);
                });

                if (!String.IsNullOrEmpty(urlEdit))
                {
                    WebControl ctrl = this._text;
                    if (ctrl == null && this._list != null)
                    {
                        ctrl = this._list;
                        string attrOnchange = ctrl.Attributes["onchange"];
                        // Prepending the call keeps any existing onchange handler, which still
                        // runs after the link update.
                        ctrl.Attributes["onchange"] = "Lookup_UpdateEditLink(this);" + (string.IsNullOrEmpty(attrOnchange) ? "" : attrOnchange);
                    }
                    if (ctrl != null)
                    {
                        // The third argument is false only after a postback in which the field
                        // control failed validation.
                        string script = string.Format("Lookup_RegisterItemEditMode('{0}','{1}', {2});", ctrl.ClientID, urlEdit,
                            ((_lookupFieldControl.Page.IsPostBack && !_lookupFieldControl.IsValid) ? "false" : "true"));
                        WebResourceManager.RegisterControlConstructionCode(ctrl, typeof(EditLinkImpl), script);
                    }
                    WebResourceManager.RegisterStartupScript(_lookupFieldControl, typeof(EditLinkImpl), "LookupEditInDialog", "window.Lookup_OpenInDialog=true;");
                }
            }
        }
    }
}
