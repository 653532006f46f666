/*
 * Edits the relationship settings of a SharePoint lookup field: referential integrity, delete
 * behavior and IsRelationship. InitializeWithField decides which parts are shown and stores those
 * flags in ViewState so that later postbacks keep them. GetDeleteBehaviorInternal gives the
 * initial control states, taken from the field on first load and from the posted form afterwards.
 * OnSaveChange reads the posted values EnforceRI, ChooseRelationshipDeleteBehavior and
 * IsRelationship, and copies them onto the field only for the parts that are visible. It relies on
 * the flags that InitializeWithField set.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;


namespace Jaldevex.ParentSelectorCommon
{
    public class CommonLookupRelationshipsEditor : UserControl
    {
        #region controls
        /// <summary>
        /// This can be null. GetDeleteBehaviorInternal then falls back to no delete behavior with
        /// IsRelationship true.
        /// </summary>
        protected SPFieldLookup fldLookup;
        protected Microsoft.SharePoint.WebControls.InputFormSection inputSectionLookupRelationships;
        #endregion

        #region members

        protected string m_allowMultiValClientId;
        #endregion

        #region private methods
        /// <summary>
        /// A behavior is taken from the form only when EnforceRI is "on" and the choice is Cascade
        /// or Restrict. For example, EnforceRI "on" with Restrict gives Restrict and true. If
        /// EnforceRI is missing, the result is None and false even when Restrict was posted.
        /// </summary>
        private void GetDeleteBehaviorFromRequestForm(out SPRelationshipDeleteBehavior deleteBehavior, out bool bRIEnforced)
        {
            // Set the default value
            deleteBehavior = SPRelationshipDeleteBehavior.None;
            bRIEnforced = false;
            string sEnforceRI = Request.Form["EnforceRI"];
            string sDeleteBehavior = Request.Form["ChooseRelationshipDeleteBehavior"];
            if (!string.IsNullOrEmpty(sEnforceRI) && Utility.StsCompareStrings(sEnforceRI, "on"))
            {
                bRIEnforced = true;
            }
            if (bRIEnforced)
            {
                if (!string.IsNullOrEmpty(sDeleteBehavior) &&
                    (Utility.StsCompareStrings(sDeleteBehavior, "Cascade") ||
                    Utility.StsCompareStrings(sDeleteBehavior, "Restrict")))
                {
                    deleteBehavior = (SPRelationshipDeleteBehavior)
                        Enum.Parse(typeof(SPRelationshipDeleteBehavior), sDeleteBehavior);
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// When RI is not enforced, Restrict is reported as checked, so the behavior choice always
        /// has a selection. A field with Cascade gives enforce true, cascade true and restrict
        /// false. A field with None gives enforce false and restrict true.
        /// </summary>
        protected void GetDeleteBehaviorInternal(
            out bool bCascadeDeleteChecked, out bool bRestrictDeleteChecked, out bool bEnforceRI, out bool bIsRelationship)
        {
            SPRelationshipDeleteBehavior deleteBehavior = SPRelationshipDeleteBehavior.None;
            string sEnforceRI;
            string sDeleteBehavior;
            string sIsRelationship;

            if (!Page.IsPostBack)
            {
                // Populate the dialog based on the field
                deleteBehavior = (fldLookup == null) ? SPRelationshipDeleteBehavior.None : fldLookup.RelationshipDeleteBehavior;
                bEnforceRI = (deleteBehavior != SPRelationshipDeleteBehavior.None);
                bCascadeDeleteChecked = (deleteBehavior == SPRelationshipDeleteBehavior.Cascade);
                bRestrictDeleteChecked = ((deleteBehavior == SPRelationshipDeleteBehavior.Restrict) || !bEnforceRI);
                // Default for IsRelationship is true
                bIsRelationship = (fldLookup == null) ? true : fldLookup.IsRelationship;
            }
            else // post back
            {
                sEnforceRI = Request.Form["EnforceRI"];
                sDeleteBehavior = Request.Form["ChooseRelationshipDeleteBehavior"];
                // A checkbox that is not ticked posts nothing, so a null or empty value maps to
                // false.
                bEnforceRI = (!string.IsNullOrEmpty(sEnforceRI) && Utility.StsCompareStrings(sEnforceRI, "on"));
                bCascadeDeleteChecked = (!string.IsNullOrEmpty(sDeleteBehavior) && Utility.StsCompareStrings(sDeleteBehavior, "Cascade"));
                bRestrictDeleteChecked = (!string.IsNullOrEmpty(sDeleteBehavior) && Utility.StsCompareStrings(sDeleteBehavior, "Restrict"));

                if (!bEnforceRI)
                {
                    bRestrictDeleteChecked = true;
                }

                sIsRelationship = Request.Form["IsRelationship"];
                bIsRelationship = (!string.IsNullOrEmpty(sIsRelationship) && Utility.StsCompareStrings(sIsRelationship, "on"));
            }
        }

        public void InitializeWithField(SPFieldLookup lookupField, string allowMultiValClientId, bool bTargetListChanged)
        {
            fldLookup = lookupField;
            m_allowMultiValClientId = allowMultiValClientId;

            // On a plain postback this is skipped, and the visibility flags keep their ViewState
            // values from the earlier request.
            if (!Page.IsPostBack || bTargetListChanged)
            {
                inputSectionLookupRelationships.Visible = true;
                IsRIPanelVisible = true;
                IsRelationshipCheckboxVisible = true;

                // RI settings
                if ((this.IsHidden) || (SPContext.Current.List == null))
                {
                    IsRIPanelVisible = false;
                    IsRelationshipCheckboxVisible = false;
                }
                else if (lookupField != null)
                {
                    if (!SPUtility.DoesFieldSupportIsRelationship(lookupField))
                    {
                        IsRelationshipCheckboxVisible = false;
                        IsRIPanelVisible = false;
                    }

                    // The RI panel is hidden when the lookup targets a list in another web or
                    // counts related items. The IsRelationship checkbox can still show.
                    if (lookupField.LookupWebId != SPContext.Current.Web.ID || lookupField.CountRelated)
                    {
                        // Hide RI settings
                        IsRIPanelVisible = false;
                    }

                    // Once the field already is a relationship, the checkbox is hidden, so
                    // OnSaveChange leaves IsRelationship as it is.
                    if (lookupField.IsRelationship)
                    {
                        IsRelationshipCheckboxVisible = false;
                    }
                }
                else
                {
                    // When no field is given, only the checkbox is hidden. The RI panel stays
                    // visible.
                    IsRelationshipCheckboxVisible = false;
                }

                if (!IsRelationshipCheckboxVisible && !IsRIPanelVisible)
                {
                    inputSectionLookupRelationships.Visible = false;
                }
            }
        }
        public void OnSaveChange(SPFieldLookup lookupField)
        {
            // If the section is hidden, the field is left unchanged. This method only sets
            // properties and does not call Update on the field.
            if (this.inputSectionLookupRelationships.Visible)
            {
                string sIsRelationship = Request.Form["IsRelationship"];
                bool bIsRelationship = true;
                SPRelationshipDeleteBehavior deleteBehavior = SPRelationshipDeleteBehavior.None;
                bool bRIEnforced = false;

                if (IsRIPanelVisible)
                {
                    // Get relationship delete behavior from user selection
                    GetDeleteBehaviorFromRequestForm(out deleteBehavior, out bRIEnforced);
                    // Enforcing RI needs an indexed lookup field. The indexed fields of the
                    // current list are counted first, and an SPException is thrown if the list is
                    // already at SPFieldIndexCollection.Capacity before this field is marked
                    // indexed.
                    if (bRIEnforced && !lookupField.Indexed)
                    {
                        // Index checking
                        int cntIndexed = 0;
                        foreach (SPField field in SPContext.Current.List.Fields)
                        {
                            if (field.Indexed)
                            {
                                cntIndexed++;
                            }
                        }
                        if (cntIndexed >= SPFieldIndexCollection.Capacity)
                        {
                            throw new SPException(
                                SPResource.GetString(
                                    "TooManyIndexedFieldsFromFldEdit",
                                    new object[] { SPFieldIndexCollection.Capacity }));
                        }
                        lookupField.Indexed = true;
                    }
                    // This is assigned even when the result is None, so unticking EnforceRI clears
                    // a behavior set earlier.
                    lookupField.RelationshipDeleteBehavior = deleteBehavior;
                }

                if (IsRelationshipCheckboxVisible)
                {
                    // Set IsRelationship field.
                    if (!string.IsNullOrEmpty(sIsRelationship) && Utility.StsCompareStrings(sIsRelationship, "on"))
                    {
                        bIsRelationship = true;
                    }
                    else
                    {
                        bIsRelationship = false;
                    }
                    // When relationship delete behvior is set, set IsRelationship as true.
                    if (deleteBehavior != SPRelationshipDeleteBehavior.None)
                    {
                        bIsRelationship = true;
                    }
                    lookupField.IsRelationship = bIsRelationship;
                }
            }
        }


        /// <summary>
        /// This defaults to false. It has to be set before InitializeWithField for that call to
        /// hide both parts.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                if (this.ViewState["IsHidden"] == null)
                {
                    return false;
                }

                return (bool)this.ViewState["IsHidden"];
            }

            set
            {
                this.ViewState["IsHidden"] = value;
            }
        }

        /// <summary>
        /// This defaults to false when ViewState has no entry. The same rule holds for
        /// IsRIPanelVisible below.
        /// </summary>
        protected bool IsRelationshipCheckboxVisible
        {
            get
            {
                if (this.ViewState["IsRelationshipCheckboxVisible"] == null)
                {
                    return false;
                }

                return (bool)this.ViewState["IsRelationshipCheckboxVisible"];
            }

            set
            {
                this.ViewState["IsRelationshipCheckboxVisible"] = value;
            }
        }

        protected bool IsRIPanelVisible
        {
            get
            {
                if (this.ViewState["IsRIPanelVisible"] == null)
                {
                    return false;
                }

                return (bool)this.ViewState["IsRIPanelVisible"];
            }

            set
            {
                this.ViewState["IsRIPanelVisible"] = value;
            }
        }

        #endregion
    }
}
