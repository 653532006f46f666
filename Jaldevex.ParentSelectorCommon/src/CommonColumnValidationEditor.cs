/*
 * User control that edits a field's validation formula and message, and hands both texts to a
 * field helper on save.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;


namespace Jaldevex.ParentSelectorCommon
{
    public class CommonColumnValidationEditor : UserControl
    {
        protected InputFormSection ifsColumnValidation;
        protected InputFormTextBox VldFormula;
        protected InputFormTextBox VldMessage;

        public void InitializeWithField(SPField field)
        {
            // The values are loaded only on the first request, so text typed by the user survives
            // postbacks.
            if (!Page.IsPostBack)
            {
                if (null != field)
                {
                    VldFormula.Text = field.ValidationFormula;
                    VldMessage.Text = field.ValidationMessage;
                }
                // The section starts collapsed when there is no field or when the field has no
                // formula.
                ifsColumnValidation.Collapsed = null == field || string.IsNullOrEmpty(field.ValidationFormula);
            }
        }

        public void SaveChanges(CommonFieldHelper fieldHelper, bool isNewField)
        {
            fieldHelper.SetFieldValidationValue(VldFormula.Text, VldMessage.Text);
        }
    }
}
