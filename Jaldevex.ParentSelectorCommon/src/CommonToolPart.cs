using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon {
    #region class CommonToolPart definition

    /// <summary>
    /// The CommonToolPart permits to set up all the parameters that could be use in the web part
    /// built particularly with this framework library.
    /// </summary>
    public abstract class CommonToolPart : ToolPart {
        #region Protected Abstract Properties

        /// <summary>
        /// Read in the constructor, so overrides must not depend on state set by a derived
        /// constructor.
        /// </summary>
        protected abstract String Caption { get; }

        protected abstract String MainErrorText { get; }

        #endregion Protected Abstract Properties

        #region Fields - private

        private Boolean _isValid = true;

        #endregion Fields - private

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CommonToolPart class.
        /// </summary>
        public CommonToolPart() {
            // Calls the abstract Caption during base construction, before the derived class's
            // constructor body has run.
            Title = Caption;
        }

        #endregion Constructors

        #region Properties

        #region Properties - public

        /// <summary>
        /// Validate throws when this is false. It starts as true.
        /// </summary>
        public Boolean IsValid {
            get {
                return this._isValid;
            }
            set {
                this._isValid = value;
            }
        }

        #endregion Properties - public

        #region Properties - protected

        protected virtual CommonWebPart ParentWebPart {
            get {
                // Throws InvalidCastException if the edited web part is not a CommonWebPart.
                return (CommonWebPart)WebPartToEdit;
            }
        }

        #endregion Properties - protected

        #endregion Properties

        /// <summary>
        /// Методы для создания окна выбора
        /// </summary>
		#region methods to build window
        protected Control AddSectionBody() {
            System.Web.UI.HtmlControls.HtmlGenericControl divUserSectionBody = new HtmlGenericControl("div");
            divUserSectionBody.Attributes["class"] = "UserSectionBody";
            this.Controls.Add(divUserSectionBody);

            System.Web.UI.HtmlControls.HtmlGenericControl divUserControlGroup = new HtmlGenericControl("div");
            divUserControlGroup.Attributes["class"] = "UserControlGroup";
            divUserSectionBody.Controls.Add(divUserControlGroup);

            return (divUserControlGroup);
        }

        /// <summary>
        /// The text is set as InnerHtml, so markup in it is rendered as HTML.
        /// </summary>
        protected Control AddSectionDescription(Control ctrlBody, String text) {
            System.Web.UI.HtmlControls.HtmlGenericControl divDescription = new HtmlGenericControl();
            divDescription.Attributes["class"] = "ms-descriptiontext";
            divDescription.InnerHtml = text;
            ctrlBody.Controls.Add(divDescription);

            return (divDescription);
        }

        protected Control AddSectionHead(String title) {
            System.Web.UI.HtmlControls.HtmlGenericControl div = new HtmlGenericControl("div");
            div.Attributes["class"] = "UserSectionHead";
            div.InnerHtml = title;
            this.Controls.Add(div);

            return (div);
        }
		#endregion methods to build window

        /// <summary>
        /// Выполняется перед применением "Contained web part" настроек 
        /// </summary>
        protected virtual void BeforeApplyChanges() {
            // Throws before the changes are applied whenever IsValid is false.
            this.Validate(true);
        }

        /// <summary>
        /// Выполняет валидацию введенных значений
        /// </summary>
        /// <param name="throwError">Указывает, выбрасывать ли исключение после валидации
        /// True -> генерируется исключение в случае невалидности
        /// False -> не генерируется
        /// </param>
        protected virtual void Validate(Boolean throwError) {
            // An invalid state throws WebPartPageUserException with MainErrorText when throwError
            // is true.
            if (!IsValid && throwError) {
                throw (new WebPartPageUserException(this.MainErrorText));
            }
        }
    }
    #endregion
}
