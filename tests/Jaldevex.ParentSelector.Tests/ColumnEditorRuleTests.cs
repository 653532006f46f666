/*
 * Runs the column editor in process against farm properties and fresh lists. One theory sets or
 * removes a farm property holding a trial start date, then checks the trial result, whether the
 * editor's controls stay enabled, and the status text. The other builds lookup fields of several
 * kinds and asks which ones the converter accepts.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Jaldevex.ParentSelector.CONTROLTEMPLATES.Jaldevex.ParentSelector;
using Jaldevex.ParentSelectorCommon;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// The rules under J8 and J10, in process: the trial check of the column editor and which
    /// columns its converter offers.
    /// </summary>
    public class ColumnEditorRuleTests
    {
        const string TrialDate = "Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Date";

        /// <summary>
        /// The editor with the controls that its view would give it.
        /// </summary>
        class Editor : ParentSelectorFieldEditor
        {
            /// <summary>
            /// Each control that the trial check and the Enabled and Status properties read is
            /// given here, since no page builds them in process.
            /// </summary>
            public Editor()
            {
                LicenseStatus = new Literal();
                lblLicenseCheck = new HtmlInputHidden();
                DropDownField = new DropDownList();
                CheckUsePickerDialog = new CheckBox();
                CheckHierarchicalIntegrity = new CheckBox();
                CheckAllowMultiValue = new CheckBox();
                CheckUseFilterByView = new CheckBox();
                TextDefaultValue = new TextBox();
                CbxlDependentLookupFields = new CheckBoxList();
                listDatabaseMode = new RadioButtonList();
            }

            public bool Trial()
            {
                return CheckTrialLicense();
            }

            /// <summary>
            /// True only when all three of these controls are enabled, so the test sees whether the
            /// trial check left them on.
            /// </summary>
            public bool Enabled
            {
                get { return DropDownField.Enabled && CheckHierarchicalIntegrity.Enabled && listDatabaseMode.Enabled; }
            }

            public string Status
            {
                // A hidden literal reads as empty, which is what the case with no start date
                // expects.
                get { return LicenseStatus.Visible ? LicenseStatus.Text : ""; }
            }

            public bool CanConvert(SPList list, SPField field)
            {
                return CreateLookupConverterFieldHelper(null, list).CanFieldBeConvertedToJaldevexColumn(field);
            }
        }

        /// <summary>
        /// With -10 the start is ten days and a minute back and the message counts 20 days left;
        /// -31 is past that span, a start 2 days ahead is refused, and no date at all fails with no
        /// status.
        /// </summary>
        [Theory]
        [InlineData(-10, true, "Your trial license for the product will expire in 20 day(s).")]
        [InlineData(-31, false, "Trial license EXPIRED.")]
        [InlineData(2, false, "Invalid Trial License.")]
        [InlineData(null, false, "")]
        public void TrialDateDecidesTheEditor(int? startedDaysAgo, bool enabled, string status)
        {
            SPFarm farm = SPFarm.Local;
            // The property is cleared before and after each case, so a date from one case never
            // reaches the next.
            farm.Properties.Remove(TrialDate);
            if (startedDaysAgo.HasValue)
            {
                farm.Properties[TrialDate] = Convert.ToString(DateTime.Now.AddDays(startedDaysAgo.Value).AddMinutes(-1));
            }
            try
            {
                Editor editor = new Editor();
                Assert.Equal(enabled, editor.Trial());
                Assert.Equal(enabled, editor.Enabled);
                Assert.Contains(status, editor.Status);
            }
            finally
            {
                farm.Properties.Remove(TrialDate);
            }
        }

        [Fact]
        public void OnlyAStandardLookupToTheSameListCanBeConverted()
        {
            SPWeb web = SPWebService.ContentService.WebApplications[0].Sites["/"].RootWeb;
            // The Guid in each title keeps runs from clashing with lists that earlier runs left
            // behind.
            SPList list = web.Lists[web.Lists.Add("Convert " + Guid.NewGuid(), "", SPListTemplateType.GenericList)];
            SPList other = web.Lists[web.Lists.Add("Other " + Guid.NewGuid(), "", SPListTemplateType.GenericList)];
            SPField self = list.Fields.GetFieldByInternalName(list.Fields.AddLookup("Self", list.ID, false));
            SPField toOther = list.Fields.GetFieldByInternalName(list.Fields.AddLookup("Other", other.ID, false));
            SPField dependent = list.Fields.GetFieldByInternalName(list.Fields.AddDependentLookup("Self:ID", self.Id));
            ParentSelectorField parentSelector = (ParentSelectorField)list.Fields.CreateNewField("Jaldevex.ParentSelector", "Parent");
            // The new column looks up its own list, given as a braced Guid string, so it is a
            // same-list lookup that must itself not be offered.
            parentSelector.LookupList = list.ID.ToString("B");
            list.Fields.Add(parentSelector);

            Editor editor = new Editor();
            // Only the plain lookup to its own list is accepted; a lookup to another list, a
            // dependent lookup, this product's column and a non-lookup column are not.
            Assert.True(editor.CanConvert(list, self));
            Assert.False(editor.CanConvert(list, toOther));
            Assert.False(editor.CanConvert(list, dependent));
            Assert.False(editor.CanConvert(list, list.Fields.GetField("Parent")));
            Assert.False(editor.CanConvert(list, list.Fields.GetField("Title")));
        }
    }
}
