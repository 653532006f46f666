/*
 * Builds the settings page for a SharePoint lookup column and adds licence gating on top of the
 * CommonLookupFieldEditor base class. The base class reaches the page controls only through the
 * overridden properties at the end, each of which returns one of the protected control fields. On
 * OnInit, and again on first-load OnPreRender, a public RSA key is loaded and CheckLicense reads
 * encoded licence strings from the farm property bag and decodes them. The checks then set the
 * status banner, the hidden lblLicenseCheck value and the Enabled state of the main editing
 * controls. The checks share frm, myRsa, lsplit and licenselink, so the last decode and the last
 * check to run decide what the page shows. When the column is saved, OnSaveChange writes the
 * lookup list and the hierarchy-validation setting after the base save, and a nested helper
 * decides which plain lookup columns can be converted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Jaldevex.ParentSelectorCommon;
using Microsoft.SharePoint.Administration;
using System.Web.Hosting;
using Jaldevex.ParentSelectorPL;

namespace Jaldevex.ParentSelector.CONTROLTEMPLATES.Jaldevex.ParentSelector
{
    /// <summary>
    /// Licence state is applied by switching Enabled on the same eight controls (DropDownField,
    /// CheckUsePickerDialog, CheckHierarchicalIntegrity, CheckAllowMultiValue,
    /// CheckUseFilterByView, TextDefaultValue, CbxlDependentLookupFields, listDatabaseMode). Any
    /// method that touches one of them has to be weighed against the licence checks that run in
    /// OnInit and OnPreRender.
    /// </summary>
    public class ParentSelectorFieldEditor : CommonLookupFieldEditor
    {

        /// <summary>
        /// One instance serves every decode made by this control. LoadPublicFromXml must be called
        /// on it, as OnInit and OnPreRender do, before any check or date reader calls
        /// PublicDecryption.
        /// </summary>
        RSAEncryption myRsa = new RSAEncryption();

        /// <summary>
        /// Stays empty until first-load OnPreRender builds it. Every status banner places it in the
        /// href of its link, so a banner built during OnInit or on a postback has an empty link.
        /// </summary>
        string licenselink = "";
        /// <summary>
        /// Set to 1 by each check whose decoded ID matches this server, farm or site, whatever the
        /// dates turn out to be.
        /// </summary>
        int keyflag = 0;

        /// <summary>
        /// Holds the local farm as captured when the control is constructed. Its Properties bag is
        /// the only source of licence strings and of the trial date read below.
        /// </summary>
        SPFarm frm = SPFarm.Local;
        /// <summary>
        /// Holds the semicolon-split fields of whichever licence string was decoded most recently
        /// by any check or date reader in this class.
        /// </summary>
        string[] lsplit;

        /// <summary>
        /// HostingEnvironment.Impersonate() where the runtime has it. Mono throws
        /// NotImplementedException, having no Windows identity to revert to, and nothing is
        /// impersonated there.
        /// </summary>
        static IDisposable Impersonate()
        {
            // Only NotImplementedException is caught. Any other exception from Impersonate passes
            // to the caller.
            try
            {
                return HostingEnvironment.Impersonate();
            }
            catch (NotImplementedException)
            {
                // A C# using statement accepts a null resource and skips Dispose, so callers can
                // wrap their code in using (Impersonate()) on every runtime.
                return null;
            }
        }
        /// <summary>
        /// Decides which stored licence applies and lets the chosen check set lblLicenseCheck,
        /// LicenseStatus and the Enabled state of the editing controls. When several checks run,
        /// the last one to run decides the final page state.
        /// </summary>
        protected void CheckLicense()
        {
            // Farm property reads run under the application pool identity rather than the
            // requesting user.
            using (Impersonate())
            {

                // Records whether the most recent check passed. It is not returned, because the
                // visible outcome is the control and banner state that the checks leave behind.
                bool foundLicense = false;
                // Dates that are never read stay at DateTime.MinValue, so in the start-date
                // comparisons below a missing licence always loses to any real date.
                DateTime serverSD_time = DateTime.MinValue, serverED_time = DateTime.MinValue, farmSD_time = DateTime.MinValue, farmED_time = DateTime.MinValue, sitecollectionSD_time = DateTime.MinValue, sitecollectionED_time = DateTime.MinValue;
                // Set to 1 when a server key exists. It decides whether the farm and
                // site-collection keys are examined as the first choice or as fallbacks after a
                // failed server licence.
                int flag = 0;
                // Set to 1 in each branch that finds a licence key. It stays 0 only if no branch
                // below finds a key.
                int serverflag = 0;
                // The server key is formed from the local server's hyphenated ID, so each server
                // in the farm is looked up under its own property.
                SPServer server = SPServer.Local;
                // Server licences are keyed per server ID under "Licenses_" (plural). Farm and
                // site-collection keys use "License", the latter suffixed with the site ID.
                if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + Convert.ToString(server.Id)))
                {
                    serverflag = 1;
                    // The dates are read before the check runs, so they are already available if
                    // this licence fails and the fallback branch below has to compare start dates.
                    getServerLicenseDates("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + Convert.ToString(server.Id), out serverSD_time, out serverED_time);
                    foundLicense = CheckServerLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + Convert.ToString(server.Id));
                    flag = 1;
                }
                // Reached only when no server key exists. The site-collection key uses the ID of
                // the context site, so SPContext.Current must be set for this branch to run.
                if (flag == 0)
                {
                    SPSite site = SPContext.Current.Site;

                    if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License") && frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID)))
                    {
                        serverflag = 1;
                        // A key whose type or ID does not match keeps DateTime.MinValue from the
                        // date readers, so it loses every later start-date and end-date
                        // comparison.
                        getFarmLicenseDates("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License", out farmSD_time, out farmED_time);
                        getSiteCollectionLicenseDates("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID), out sitecollectionSD_time, out sitecollectionED_time);

                        // Both a farm and a site-collection licence exist. The one with the later
                        // start date is tried first, then the other. If neither passes, the one
                        // with the later end date is checked again, so its status message is the
                        // one left on the page.
                        if (farmSD_time >= sitecollectionSD_time)
                        {

                            // For example, a farm start date of 1 March and a site start date of 1
                            // February run the farm check first. If it fails, the site check runs.
                            // If that fails as well, the licence with the later end date is
                            // checked again.
                            foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"); 
                            if (!foundLicense)
                            {
                                foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                            }
                            if (!foundLicense)
                            {
                                // A tie on end dates goes to the farm licence.
                                if (farmED_time >= sitecollectionED_time)
                                    foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License");
                                else
                                    foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));                              
                            }
                        }
                        else
                        {
                            // The site-collection start date is later here, so its check runs
                            // first and the farm check is the fallback.
                            foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                            if (!foundLicense)
                            {
                                foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License");
                            }
                            if (!foundLicense)
                            {
                                // Same rule as the first branch: equal end dates re-run the farm
                                // check, so its failure message is the one left on the page.
                                if (farmED_time >= sitecollectionED_time)
                                    foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License");                             
                                else
                                    foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                            }
                        }
                    }
                    else if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"))
                    {
                        serverflag = 1;
                        // Only the farm key exists. One check runs and no dates are read, because
                        // nothing else competes with it.
                        foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License");
                    }
                    else if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID)))
                    {
                        serverflag = 1;
                        // Only the site-collection key exists. A single check decides the page
                        // state.
                        foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                    }
                }
                else if (flag == 1 && !foundLicense) // server level license found but expired
                {
                    // check for farm and site collection level license
                    int falg = 0;
                    // The server licence has already failed, and its dates are in serverSD_time
                    // and serverED_time for the comparisons below.
                    SPSite site = SPContext.Current.Site;

                    // When a farm key exists, the farm check runs next, then the site-collection
                    // check. If all of them fail, the licence with the latest start date is
                    // checked once more so that its message is the one shown.
                    if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"))
                    {
                        serverflag = 1;
                        getFarmLicenseDates("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License", out farmSD_time, out farmED_time);
                        // Because the farm dates were read just above, a farm key with the wrong
                        // type or ID still takes part in the comparisons below with
                        // DateTime.MinValue.
                        foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License");
                        if (!foundLicense)
                        {
                            if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID)))
                            {
                                serverflag = 1;
                                // Marks that site-collection dates were read, which allows the
                                // three-way comparison below.
                                falg = 1;
                                getSiteCollectionLicenseDates("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID), out sitecollectionSD_time, out sitecollectionED_time);

                                foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                            }
                        }
                        // falg is 1 only when a site-collection key was present and its dates were
                        // read. Without it, sitecollectionSD_time stays at DateTime.MinValue and
                        // only server and farm are compared.
                        if ((!foundLicense) && falg == 1)
                        {
                            // Ties go to the server licence, then to the farm licence.
                            if (serverSD_time >= farmSD_time && serverSD_time >= sitecollectionSD_time)
                                foundLicense = CheckServerLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + Convert.ToString(server.Id));
                            else if (farmSD_time >= sitecollectionSD_time)
                                foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License");
                            else
                                foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                        }
                        else if ((!foundLicense) && falg == 0)
                        {
                            // Here only server and farm compete. For example, a server start date
                            // of 1 May and a farm start date of 1 April re-run the server check,
                            // and an equal start date also favours the server.
                            if (serverSD_time >= farmSD_time)
                                foundLicense = CheckServerLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + Convert.ToString(server.Id));
                            else
                                foundLicense = CheckFarmLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License");
                        }

                    }
                    else if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID)))
                    {
                        // There is no farm key, so only the site-collection licence competes with
                        // the failed server licence. serverflag is already 1 from the server
                        // branch.
                        getSiteCollectionLicenseDates("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID), out sitecollectionSD_time, out sitecollectionED_time);

                        foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                        if (!foundLicense)
                        {
                            // A tie on start dates re-runs the server check.
                            if (serverSD_time >= sitecollectionSD_time)
                                foundLicense = CheckServerLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + Convert.ToString(server.Id));
                            else
                                foundLicense = CheckSiteCollectionLicense("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + Convert.ToString(site.ID));
                        }
                    }
                }
                // serverflag stays 0 only when no server, farm or site-collection key exists in
                // the farm properties. A present but failing licence never falls through to the
                // trial.
                if (serverflag == 0) // no license present, check trial
                {
                    // The trial check sets its own banner and control state. Its result is stored
                    // but changes nothing further in this method.
                    foundLicense = CheckTrialLicense();
                }
            }
        }

        /// <summary>
        /// The trial start date is read from the farm property bag. A missing value converts to
        /// DateTime.MinValue, which means the trial has not started.
        /// </summary>
        protected bool CheckTrialLicense()
        {
            // The result is false unless a running trial is found.
            bool foundLicense = false;
            DateTime trialED;
            using (Impersonate())
            {
                // Runs under Impersonate like the other farm reads. A stored value that is not a
                // date makes Convert.ToDateTime throw, and nothing in this method catches it.
                trialED = Convert.ToDateTime(frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Date"]);
                if (trialED != System.DateTime.MinValue)
                {
                    // The trial lasts 30 days from the stored date. For example, a date of the 1st
                    // expires after the 31st.
                    if (DateTime.Now > trialED.AddDays(30)) // Trial Expire
                    {
                        // More than 30 days have passed since the stored date. lblLicenseCheck is
                        // set to 1 and the banner uses the s4-status-s4 class with the "Very
                        // Important" title.
                        lblLicenseCheck.Value = "1";
                        LicenseStatus.Visible = true;
                        LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank' > Trial license EXPIRED. Please, click here to manage license. </a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                        // The same eight controls are disabled in every branch of this class that
                        // shows a failure message, and a later check that passes can enable them
                        // again.
                        DropDownField.Enabled = false;
                        CheckUsePickerDialog.Enabled = false;
                        CheckHierarchicalIntegrity.Enabled = false;
                        CheckAllowMultiValue.Enabled = false;
                        CheckUseFilterByView.Enabled = false;
                        TextDefaultValue.Enabled = false;
                        CbxlDependentLookupFields.Enabled = false;
                        listDatabaseMode.Enabled = false;
                        foundLicense = false;
                    }
                    else if (DateTime.Now < trialED)   // Invalid License
                    {
                        // A stored trial date that lies in the future is reported as invalid
                        // rather than as not yet started.
                        lblLicenseCheck.Value = "1";
                        LicenseStatus.Visible = true;
                        LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid Trial License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                        DropDownField.Enabled = false;
                        CheckHierarchicalIntegrity.Enabled = false;
                        CheckUsePickerDialog.Enabled = false;
                        CheckAllowMultiValue.Enabled = false;
                        CheckUseFilterByView.Enabled = false;
                        TextDefaultValue.Enabled = false;
                        CbxlDependentLookupFields.Enabled = false;
                        listDatabaseMode.Enabled = false;
                        foundLicense = false;
                    }
                    else              // Valid License
                    {

                        // Between the stored date and 30 days after it, the trial counts as valid
                        // and lblLicenseCheck becomes 0.
                        lblLicenseCheck.Value = "0";
                        // Time elapsed since the trial started. Only its whole days are used
                        // below.
                        TimeSpan timediff_trial = DateTime.Now.Subtract(trialED);

                        // Remaining days are 30 minus the whole days elapsed. For example, 10.5
                        // days elapsed gives 30 - 10 = 20.
                        int days = 30 - timediff_trial.Days;
                        LicenseStatus.Visible = true;
                        LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your trial license for the product will expire in " + days + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                        // A running trial enables all eight controls, including the hierarchy
                        // checkbox. A valid server licence leaves that checkbox disabled.
                        DropDownField.Enabled = true;
                        CheckHierarchicalIntegrity.Enabled = true;
                        CheckUsePickerDialog.Enabled = true;
                        CheckAllowMultiValue.Enabled = true;
                        CheckUseFilterByView.Enabled = true;
                        TextDefaultValue.Enabled = true;
                        CbxlDependentLookupFields.Enabled = true;
                        listDatabaseMode.Enabled = true;
                        foundLicense = true;
                    }
                }
                else  // trial not started
                {
                    // With no trial date the controls are disabled but no status message is shown.
                    LicenseStatus.Visible = false;
                    // lblLicenseCheck is a hidden input, so this value goes out with the rendered
                    // form. It is 1 in every locked state and 0 in every usable one.
                    lblLicenseCheck.Value = "1";
                    DropDownField.Enabled = false;
                    CheckHierarchicalIntegrity.Enabled = false;
                    CheckUsePickerDialog.Enabled = false;
                    CheckAllowMultiValue.Enabled = false;
                    CheckUseFilterByView.Enabled = false;
                    TextDefaultValue.Enabled = false;
                    CbxlDependentLookupFields.Enabled = false;
                    listDatabaseMode.Enabled = false;
                    foundLicense = false;
                }
            }
            // The return value reflects only the branch taken above. The page state has already
            // been set.
            return foundLicense;
        }

        /// <summary>
        /// Returns true only when the decoded licence is of type "Server", matches this server's ID
        /// without hyphens, and now lies between its start and end dates. Any exception disables
        /// editing and shows "Invalid License".
        /// </summary>
        protected bool CheckServerLicense(string str)
        {
            // Stays false unless the dates show the licence as valid.
            bool foundLicense = false;
            // Two try blocks apply. The outer one sees errors from the property read, and the
            // inner one swallows everything from decoding onward.
            using (Impersonate())
            {
                try
                {
                    // An empty key name returns false without touching the banner or the controls.
                    if (!string.IsNullOrEmpty(str))
                    {
                        // Convert.ToString turns a missing property into an empty string rather
                        // than null.
                        String LicenseStringRead = Convert.ToString(frm.Properties[str]);
                        // lsplit is shared by every check and overwritten on each decode.
                        // userCount reads lsplit[2] from whichever licence was decoded last.
                        lsplit = null;

                        //decode license
                        try
                        {
                            // Text that is not valid Base64 throws FormatException into the inner
                            // catch, which returns false and leaves the banner and controls as the
                            // previous check left them.
                            byte[] encryptedString_str = Convert.FromBase64String(LicenseStringRead);

                            byte[] str_decrypt = null;
                            // Uses the public key loaded in OnInit or OnPreRender. The result is
                            // read as UTF-8 text just below.
                            str_decrypt = myRsa.PublicDecryption(encryptedString_str); // Decrypt license
                            String str_enrypt = System.Text.Encoding.UTF8.GetString(str_decrypt);
                            // A decode that returns the input unchanged is treated as not a
                            // licence.
                            if (str_enrypt != LicenseStringRead)
                            {
                                // Licence fields are semicolon-separated. [0] is the type, [1] the
                                // ID without hyphens, [2] the user limit read by userCount, [4]
                                // the start date and [5] the end date.
                                lsplit = str_enrypt.Split(';');
                                // String.Split always returns at least one element, so this test
                                // passes for any string. Reading index 1, 4 or 5 can still go out
                                // of range and throw into the inner catch.
                                if (lsplit.Length > 0)
                                {
                                    // The type field is compared exactly and is case-sensitive. A
                                    // farm or site-collection string stored under a server key
                                    // fails here and returns false.
                                    if (lsplit[0] == "Server")
                                    {
                                        SPServer server = SPServer.Local;
                                        // Guid.ToString() gives the hyphenated form, so the
                                        // hyphens are removed before the case-sensitive comparison
                                        // with lsplit[1].
                                        if ((Convert.ToString(server.Id)).Replace("-", "") == lsplit[1])
                                        {
                                            // Set on an ID match, before the dates are examined.
                                            keyflag = 1;


                                            // Before the start date the licence is reported as
                                            // invalid.
                                            if (DateTime.Now < Convert.ToDateTime(lsplit[4]))  //license not started
                                            {
                                                // Before the start date, the "Invalid License."
                                                // banner is shown and all eight controls are
                                                // disabled.
                                                lblLicenseCheck.Value = "1";
                                                LicenseStatus.Visible = true;
                                                LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                DropDownField.Enabled = false;
                                                CheckHierarchicalIntegrity.Enabled = false;
                                                CheckUsePickerDialog.Enabled = false;
                                                CheckAllowMultiValue.Enabled = false;
                                                CheckUseFilterByView.Enabled = false;
                                                TextDefaultValue.Enabled = false;
                                                CbxlDependentLookupFields.Enabled = false;
                                                listDatabaseMode.Enabled = false;
                                                foundLicense = false;
                                            }
                                            else if (DateTime.Now < Convert.ToDateTime(lsplit[5]))   // Valid License
                                            {

                                                // Before the end date the licence is valid and the
                                                // hidden value becomes 0.
                                                lblLicenseCheck.Value = "0";
                                                // One day is added so that the count includes today.
                                                // For example, an end date 4.3 days away shows "5
                                                // day(s)".
                                                TimeSpan timediff_server = Convert.ToDateTime(lsplit[5]).Subtract(DateTime.Now);  // Valid License but will expire soon
                                                // A TimeSpan of exactly one day.
                                                TimeSpan addTime = new TimeSpan(1, 00, 00, 00, 000);
                                                timediff_server = timediff_server.Add(addTime);
                                                // A warning is shown only in the last 30 days.
                                                if ((Math.Abs(timediff_server.Days) <= 30) && (Math.Abs(timediff_server.Days) > 0))
                                                {
                                                    // The warning banner uses the s4-status-s3 class
                                                    // with the "Important" title, a lower level than the
                                                    // failure banners.
                                                    LicenseStatus.Visible = true;
                                                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your server license for the product will expire in " + Math.Abs(timediff_server.Days) + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                }
                                                else
                                                {
                                                    // With more than 30 days left, the banner is hidden.
                                                    // Any message an earlier check left in
                                                    // LicenseStatus.Text stays in place but is not
                                                    // rendered.
                                                    LicenseStatus.Visible = false;
                                                }


                                                // Unlike the site-collection and farm checks,
                                                // userCount is not called here, so no user limit
                                                // applies to a server licence.
                                                DropDownField.Enabled = true;
                                                // A valid server licence re-enables every editing
                                                // control except the hierarchy-integrity checkbox.
                                                CheckHierarchicalIntegrity.Enabled = false;
                                                CheckUsePickerDialog.Enabled = true;
                                                CheckAllowMultiValue.Enabled = true;
                                                CheckUseFilterByView.Enabled = true;
                                                TextDefaultValue.Enabled = true;
                                                CbxlDependentLookupFields.Enabled = true;
                                                listDatabaseMode.Enabled = true;
                                                // Only this branch returns true.
                                                foundLicense = true;

                                            }
                                            else if (DateTime.Now > Convert.ToDateTime(lsplit[5]))   //expired license
                                            {
                                                // After the end date, the licence is expired. If the
                                                // current time equals the end date exactly, none of
                                                // the three branches matches, so the controls are
                                                // left untouched and false is returned.
                                                lblLicenseCheck.Value = "1";
                                                LicenseStatus.Visible = true;
                                                LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your server license has been expired.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                DropDownField.Enabled = false;
                                                CheckHierarchicalIntegrity.Enabled = false;
                                                CheckUsePickerDialog.Enabled = false;
                                                CheckAllowMultiValue.Enabled = false;
                                                CheckUseFilterByView.Enabled = false;
                                                TextDefaultValue.Enabled = false;
                                                CbxlDependentLookupFields.Enabled = false;
                                                listDatabaseMode.Enabled = false;
                                                foundLicense = false;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached only when the property read or the key test fails, because decode
                    // and parse errors are swallowed by the inner catch.
                    lblLicenseCheck.Value = "1";
                    LicenseStatus.Visible = true;
                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                    DropDownField.Enabled = false;
                    CheckHierarchicalIntegrity.Enabled = false;
                    CheckUsePickerDialog.Enabled = false;
                    CheckAllowMultiValue.Enabled = false;
                    CheckUseFilterByView.Enabled = false;
                    TextDefaultValue.Enabled = false;
                    CbxlDependentLookupFields.Enabled = false;
                    listDatabaseMode.Enabled = false;
                }
            }
            return (foundLicense);
        }

        /// <summary>
        /// Unlike the server and farm checks, the licence type in lsplit[0] is never compared here.
        /// Only the site ID is checked against lsplit[1]. All errors are swallowed and return
        /// false.
        /// </summary>
        protected bool CheckSiteCollectionLicense(string str)
        {
            // Stays false unless the site-collection licence is within its dates.
            bool foundLicense = false;
            // Both catch blocks are empty. On any error the banner and controls keep whatever the
            // previous check set, and false is returned.
            try
            {
                // The impersonation scope sits inside the outer try, so an exception from
                // Impersonate itself is swallowed as well.
                using (Impersonate())
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        String LicenseStringRead = Convert.ToString(frm.Properties[str]);
                        // Cleared before decoding, so a failed decode leaves lsplit null.
                        lsplit = null;

                        //decode license
                        try
                        {
                            byte[] encryptedString_site = Convert.FromBase64String(LicenseStringRead);

                            byte[] site_decrypt = null;
                            site_decrypt = myRsa.PublicDecryption(encryptedString_site); // Decrypt license
                            String site_enrypt = System.Text.Encoding.UTF8.GetString(site_decrypt);
                            // As in the server check, a decode that returns the input unchanged is
                            // ignored.
                            if (site_enrypt != LicenseStringRead)
                            {
                                // The fields follow the same layout as the server licence.
                                lsplit = site_enrypt.Split(';');
                                if (lsplit.Length > 0)
                                {
                                    // A separate SPSite is opened on the current URL and closed
                                    // below. The context site is not disposed.
                                    SPSite site = new SPSite(SPContext.Current.Site.Url);
                                    // The ID of the reopened site is compared without hyphens and
                                    // case-sensitively, as in the server check.
                                    if ((Convert.ToString(site.ID)).Replace("-", "") == lsplit[1])
                                    {
                                        // Set on an ID match, before the dates are examined.
                                        keyflag = 1;


                                        // Before the start date, the "Invalid License." banner is
                                        // shown and all eight controls are disabled.
                                        if (DateTime.Now < Convert.ToDateTime(lsplit[4]))  //license not started
                                        {
                                            lblLicenseCheck.Value = "1";
                                            LicenseStatus.Visible = true;
                                            LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                            DropDownField.Enabled = false;
                                            CheckHierarchicalIntegrity.Enabled = false;
                                            CheckUsePickerDialog.Enabled = false;
                                            CheckAllowMultiValue.Enabled = false;
                                            CheckUseFilterByView.Enabled = false;
                                            TextDefaultValue.Enabled = false;
                                            CbxlDependentLookupFields.Enabled = false;
                                            listDatabaseMode.Enabled = false;
                                            foundLicense = false;
                                        }
                                        else if (DateTime.Now < Convert.ToDateTime(lsplit[5]))   // Valid License
                                        {
                                            // Uses the same one-day rounding as the server check.
                                            // For example, an end date 4.3 days away shows 5.
                                            TimeSpan timediff_site = Convert.ToDateTime(lsplit[5]).Subtract(DateTime.Now);  // Valid License but will expire soon
                                            TimeSpan addTime = new TimeSpan(1, 00, 00, 00, 000);
                                            timediff_site = timediff_site.Add(addTime);
                                            // With one day added, a future end date always gives
                                            // at least 1 day. The warning appears only when 30 or
                                            // fewer days remain.
                                            if ((Math.Abs(timediff_site.Days) <= 30) && (Math.Abs(timediff_site.Days) > 0))
                                            {
                                                LicenseStatus.Visible = true;
                                                LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your site collection license for the product will expire in " + Math.Abs(timediff_site.Days) + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                            }
                                            else
                                            {
                                                LicenseStatus.Visible = false;
                                            }
                                            // site collection user limit check
                                            userCount();

                                            // On this path lblLicenseCheck and the Enabled states
                                            // come only from userCount. If userCount throws, the
                                            // inner catch leaves foundLicense false, with the
                                            // banner already set.
                                            foundLicense = true;
                                        }
                                        else if (DateTime.Now > Convert.ToDateTime(lsplit[5]))   //expired license
                                        {
                                            // After the end date, the site-collection licence is
                                            // expired. As in the server check, a time exactly
                                            // equal to the end date matches no branch.
                                            lblLicenseCheck.Value = "1";
                                            LicenseStatus.Visible = true;
                                            LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your site collection license has been expired.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                            DropDownField.Enabled = false;
                                            CheckHierarchicalIntegrity.Enabled = false;
                                            CheckUsePickerDialog.Enabled = false;
                                            CheckAllowMultiValue.Enabled = false;
                                            CheckUseFilterByView.Enabled = false;
                                            TextDefaultValue.Enabled = false;
                                            CbxlDependentLookupFields.Enabled = false;
                                            listDatabaseMode.Enabled = false;
                                            foundLicense = false;
                                        }
                                    }
                                    // Closes the SPSite opened above, whether or not the ID
                                    // matched.
                                    site.Close();
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
            // True only on the valid-date path, even if userCount then disabled the controls
            // because the user limit was exceeded.
            return (foundLicense);
        }

        /// <summary>
        /// Counts the users in the root web's AllUsers, excluding domain groups, site admins and
        /// the two built-in accounts. Editing is enabled only while that count is within the limit
        /// in lsplit[2]. For example, a limit of 25 and 26 counted users disables the controls.
        /// </summary>
        protected void userCount()
        {
            // Holds the number of counted users, which is compared with the licence limit below.
            int count = 0;
            // The user enumeration runs under the application pool identity, like the farm reads.
            using (Impersonate())
            {
                // A separate SPSite and its root SPWeb are opened here and disposed by the using
                // blocks. The context objects are left alone.
                using (SPSite site = new SPSite(SPContext.Current.Site.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // Every entry is enumerated, so the time taken grows with the number of
                        // users in the site.
                        SPUserCollection userCollection = web.AllUsers;
                        foreach (SPUser user in userCollection)
                        {
                            // Domain groups, site collection administrators and the two listed
                            // built-in logins are not counted. The login comparison is exact and
                            // case-sensitive.
                            if ((!user.IsDomainGroup) && (user.IsSiteAdmin == false) && (user.LoginName != "NT AUTHORITY\\LOCAL SERVICE") && (user.LoginName != "NT AUTHORITY\\authenticated users"))
                            {
                                // For example, 26 counted users against a limit of 25 fail the
                                // test below.
                                count++;
                            }
                        }
                        // Convert.ToInt32 throws if lsplit has fewer than three fields or the
                        // field is not numeric.
                        if (count <= Convert.ToInt32(lsplit[2]))
                        {
                            // Within the limit, all eight controls are enabled, including the
                            // hierarchy checkbox. The banner is not changed, so an expiry warning
                            // set by the caller stays visible.
                            lblLicenseCheck.Value = "0";
                            DropDownField.Enabled = true;
                            CheckHierarchicalIntegrity.Enabled = true;
                            CheckUsePickerDialog.Enabled = true;
                            CheckAllowMultiValue.Enabled = true;
                            CheckUseFilterByView.Enabled = true;
                            TextDefaultValue.Enabled = true;
                            CbxlDependentLookupFields.Enabled = true;
                            listDatabaseMode.Enabled = true;
                        }
                        else
                        {
                            // Over the limit, the red banner replaces any expiry warning and all
                            // eight controls are disabled, even though the calling check still
                            // returns true.
                            lblLicenseCheck.Value = "1";
                            LicenseStatus.Visible = true;
                            LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>No. of users in the site collection exceeded the limit.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                            DropDownField.Enabled = false;
                            CheckHierarchicalIntegrity.Enabled = false;
                            CheckUsePickerDialog.Enabled = false;
                            CheckAllowMultiValue.Enabled = false;
                            CheckUseFilterByView.Enabled = false;
                            TextDefaultValue.Enabled = false;
                            CbxlDependentLookupFields.Enabled = false;
                            listDatabaseMode.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires type "Farm" and the farm ID without hyphens. There is no try/catch here, so
        /// decode or parse errors propagate to the caller.
        /// </summary>
        protected bool CheckFarmLicense(string str)
        {
            // Stays false unless the farm licence is within its dates.
            bool foundLicense = false;
            // This check opens no Impersonate scope of its own. Every call shown comes from inside
            // CheckLicense's scope.
            String LicenseStringRead = Convert.ToString(frm.Properties[str]);
            // An empty or missing value returns false without touching the controls.
            if (!string.IsNullOrEmpty(LicenseStringRead))
            {
                // Invalid Base64 throws here, and without a local catch the exception leaves
                // CheckLicense as well.
                byte[] encryptedString_farm = Convert.FromBase64String(LicenseStringRead);

                byte[] farm_decrypt = null;
                farm_decrypt = myRsa.PublicDecryption(encryptedString_farm); // Decrypt license
                String farm_enrypt = System.Text.Encoding.UTF8.GetString(farm_decrypt);
                // A decode that returns the input unchanged is ignored, as in the other checks.
                if (farm_enrypt != LicenseStringRead)
                {
                    lsplit = farm_enrypt.Split(';');
                    if (lsplit.Length > 0)
                    {
                        // Requires the exact, case-sensitive type "Farm".
                        if (lsplit[0] == "Farm")
                        {
                            // Compares against the farm's ID with hyphens removed. lsplit[1] is
                            // already a string, so Convert.ToString has no effect on it.
                            if ((Convert.ToString(frm.Id)).Replace("-", "") == Convert.ToString(lsplit[1]))
                            {

                                // Set on an ID match, before the dates are examined.
                                keyflag = 1;
                                // Before the start date, the "Invalid License" banner (without a
                                // full stop, unlike the other checks) is shown and all eight
                                // controls are disabled.
                                if (DateTime.Now < Convert.ToDateTime(lsplit[4]))  //license not started
                                {
                                    lblLicenseCheck.Value = "1";
                                    LicenseStatus.Visible = true;
                                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                    DropDownField.Enabled = false;
                                    CheckHierarchicalIntegrity.Enabled = false;
                                    CheckUsePickerDialog.Enabled = false;
                                    CheckAllowMultiValue.Enabled = false;
                                    CheckUseFilterByView.Enabled = false;
                                    TextDefaultValue.Enabled = false;
                                    CbxlDependentLookupFields.Enabled = false;
                                    listDatabaseMode.Enabled = false;
                                    foundLicense = false;
                                }
                                else if (DateTime.Now < Convert.ToDateTime(lsplit[5]))   // Valid License
                                {
                                    // Uses the same one-day rounding and 30-day warning window as
                                    // the other checks.
                                    TimeSpan timediff_farm = Convert.ToDateTime(lsplit[5]).Subtract(DateTime.Now);  // Valid License but will expire soon
                                    TimeSpan addTime = new TimeSpan(1, 00, 00, 00, 000);
                                    timediff_farm = timediff_farm.Add(addTime);
                                    if ((Math.Abs(timediff_farm.Days) <= 30) && (Math.Abs(timediff_farm.Days) > 0))
                                    {
                                        LicenseStatus.Visible = true;
                                        LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your farm license for the product will expire in " + Math.Abs(timediff_farm.Days) + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                    }
                                    else
                                    {
                                        LicenseStatus.Visible = false;
                                    }
                                    // The controls are enabled first, then userCount may disable
                                    // them again if the user limit stored in the farm licence is
                                    // exceeded.
                                    lblLicenseCheck.Value = "0";
                                    DropDownField.Enabled = true;
                                    CheckHierarchicalIntegrity.Enabled = true;
                                    CheckUsePickerDialog.Enabled = true;
                                    CheckAllowMultiValue.Enabled = true;
                                    CheckUseFilterByView.Enabled = true;
                                    TextDefaultValue.Enabled = true;
                                    CbxlDependentLookupFields.Enabled = true;
                                    listDatabaseMode.Enabled = true;
                                    // userCount reads lsplit[2], which still holds this farm
                                    // licence's fields, because nothing decodes another licence in
                                    // between.
                                    userCount();
                                    foundLicense = true;
                                }
                                else if (DateTime.Now > Convert.ToDateTime(lsplit[5]))   //expired license
                                {
                                    // After the end date, the farm licence is expired. A time
                                    // exactly equal to the end date matches no branch.
                                    lblLicenseCheck.Value = "1";
                                    LicenseStatus.Visible = true;
                                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your farm license has been expired.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                    DropDownField.Enabled = false;
                                    CheckHierarchicalIntegrity.Enabled = false;
                                    CheckUsePickerDialog.Enabled = false;
                                    CheckAllowMultiValue.Enabled = false;
                                    CheckUseFilterByView.Enabled = false;
                                    TextDefaultValue.Enabled = false;
                                    CbxlDependentLookupFields.Enabled = false;
                                    listDatabaseMode.Enabled = false;
                                    foundLicense = false;
                                }
                            }
                        }
                    }
                }
            }
            // True only on the valid-date path, even if userCount then disabled the controls.
            return (foundLicense);
        }

        /// <summary>
        /// Fills the start and end dates only when the licence type is "SiteCollection" and the ID
        /// matches this site. Otherwise, or on any error, both dates stay at DateTime.MinValue.
        /// </summary>
        protected void getSiteCollectionLicenseDates(string str,out DateTime sitecollectionSD,out DateTime sitecollectionED)
        {
            // Both defaults are assigned before the try, so the out parameters are set on every
            // path, as C# requires.
            sitecollectionSD = DateTime.MinValue;
            sitecollectionED = DateTime.MinValue;
            try
            {
                // The read is not wrapped in Impersonate here. It relies on the caller's scope in
                // CheckLicense.
                String LicenseStringRead = Convert.ToString(frm.Properties[str]);
                if (!string.IsNullOrEmpty(LicenseStringRead))
                {
                    byte[] encryptedString_farm = Convert.FromBase64String(LicenseStringRead);

                    byte[] farm_decrypt = null;
                    farm_decrypt = myRsa.PublicDecryption(encryptedString_farm); // Decrypt license
                    String farm_enrypt = System.Text.Encoding.UTF8.GetString(farm_decrypt);
                    if (farm_enrypt != LicenseStringRead)
                    {
                        // This overwrites the shared lsplit, so reading dates also changes what a
                        // later userCount would see until a check decodes again.
                        lsplit = farm_enrypt.Split(';');
                        if (lsplit.Length > 0)
                        {
                            if (lsplit[0] == "SiteCollection")
                            {
                                // A separate SPSite is opened on the context URL to get the site
                                // ID, then closed below.
                                SPSite site = new SPSite(SPContext.Current.Site.Url);
                                if ((Convert.ToString(site.ID)).Replace("-", "") == Convert.ToString(lsplit[1]))
                                {
                                    // Both fields are parsed with Convert.ToDateTime under the
                                    // current culture. If only the end date fails to parse, the
                                    // start date has already been assigned and stays set.
                                    sitecollectionSD = Convert.ToDateTime(lsplit[4]);
                                    sitecollectionED = Convert.ToDateTime(lsplit[5]);
                                }
                                // Closes the SPSite whether or not the ID matched.
                                site.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// new DateTime() equals DateTime.MinValue, so the three date readers share the same
        /// "absent" value. Dates are set only for a matching "Server" licence.
        /// </summary>
        protected void getServerLicenseDates(string str,out DateTime serverSD, out DateTime serverED)
        {
            // Both dates start at DateTime.MinValue and keep it unless the match below succeeds.
            serverSD = new DateTime();
            serverED = new DateTime();
            try
            {
                // An empty or missing value skips decoding, and the defaults are returned.
                String LicenseStringRead = Convert.ToString(frm.Properties[str]);
                if (!string.IsNullOrEmpty(LicenseStringRead))
                {
                    byte[] encryptedString_farm = Convert.FromBase64String(LicenseStringRead);

                    byte[] farm_decrypt = null;
                    farm_decrypt = myRsa.PublicDecryption(encryptedString_farm); // Decrypt license
                    String farm_enrypt = System.Text.Encoding.UTF8.GetString(farm_decrypt);
                    if (farm_enrypt != LicenseStringRead)
                    {
                        lsplit = farm_enrypt.Split(';');
                        if (lsplit.Length > 0)
                        {
                            // Only a "Server" licence yields dates. A farm licence stored under a
                            // server key returns DateTime.MinValue.
                            if (lsplit[0] == "Server")
                            {
                                SPServer server = SPServer.Local;
                                if ((Convert.ToString(server.Id)).Replace("-", "") == Convert.ToString(lsplit[1]))
                                {
                                    // If only the end date fails to parse, the start date stays
                                    // set and the end date keeps DateTime.MinValue.
                                    serverSD = Convert.ToDateTime(lsplit[4]);
                                    serverED = Convert.ToDateTime(lsplit[5]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Dates are filled only for a "Farm" licence whose ID matches this farm.
        /// </summary>
        protected void getFarmLicenseDates(string str,out DateTime farmSD, out DateTime farmED)
        {
            // Both dates start at DateTime.MinValue and keep it unless the match below succeeds.
            farmSD = new DateTime();
            farmED = new DateTime();
            try
            {
                String LicenseStringRead = Convert.ToString(frm.Properties[str]);
                if (!string.IsNullOrEmpty(LicenseStringRead))
                {
                    byte[] encryptedString_farm = Convert.FromBase64String(LicenseStringRead);

                    byte[] farm_decrypt = null;
                    farm_decrypt = myRsa.PublicDecryption(encryptedString_farm); // Decrypt license
                    String farm_enrypt = System.Text.Encoding.UTF8.GetString(farm_decrypt);
                    if (farm_enrypt != LicenseStringRead)
                    {
                        lsplit = farm_enrypt.Split(';');
                        if (lsplit.Length > 0)
                        {
                            // Only a "Farm" licence whose ID equals this farm's hyphen-free ID
                            // yields dates.
                            if (lsplit[0] == "Farm")
                            {
                                if ((Convert.ToString(frm.Id)).Replace("-", "") == Convert.ToString(lsplit[1]))
                                {
                                    // As with the other readers, a parse failure on the end date
                                    // leaves the start date already assigned.
                                    farmSD = Convert.ToDateTime(lsplit[4]);
                                    farmED = Convert.ToDateTime(lsplit[5]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Labels are localised only on the first load. On postback the text is restored from view
        /// state.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The base class builds its children first. The label texts below are then set over
            // whatever it produced.
            base.CreateChildControls();

            // TryCatch.Run wraps the body, so a missing control or resource here does not stop the
            // page from rendering.
            TryCatch.Run(delegate()
            {

                // localization
                if (!IsPostBack)
                {
                    (this.ifsLookupColumnSettings as InputFormSection).Title = Jaldevex_ParentSelector.txt_LookupColumnSettings;
                    (this.ifcDisplayColumn as InputFormControl).LabelText = Jaldevex_ParentSelector.txt_DisplayColumn;

                    (this.ifsLookupColumnSettings as InputFormSection).Description = Jaldevex_ParentSelector.txt_PropertiesGroupDescription;
                    // Each checkbox gets the same resource string as both its text and its
                    // tooltip.
                    this.CheckUsePickerDialog.Text = Jaldevex_ParentSelector.txt_UsePickerDialog;
                    this.CheckUsePickerDialog.ToolTip = Jaldevex_ParentSelector.txt_UsePickerDialog;
                    this.lbAvailableListColumns.Text = Jaldevex_ParentSelector.txt_AvailableListColumns;
                    this.lbShowInPickerDialog.Text = Jaldevex_ParentSelector.txt_ShowInPickerDialog;
                    this.CheckUseFilterByView.Text = Jaldevex_ParentSelector.txt_UseFilterByListView;
                    this.CheckUseFilterByView.ToolTip = Jaldevex_ParentSelector.txt_UseFilterByListView;
                    // InnerText replaces the content of the HTML button with encoded text.
                    this.ButtonUp.InnerText = Jaldevex_ParentSelector.txt_Up;
                    this.ButtonDown.InnerText = Jaldevex_ParentSelector.txt_Down;
                    this.CheckHierarchicalIntegrity.Text = Jaldevex_ParentSelector.txt_ValidateHierarchicalIntegrity;
                    this.CheckUseFilterByFolders.Text = Jaldevex_ParentSelector.txt_FilterBySubFolder;
                    // Heading shown above the document view-scope radio list.
                    this.LiteralItemsType.Text = Jaldevex_ParentSelector.txt_ViewScope;
                    (this.ifsCompatibilityMode as InputFormSection).Title = Jaldevex_ParentSelector.txt_CompatibilityMode;
                    // Description text for the compatibility-mode section, whose title is set just
                    // above.
                    this.LiteralCompatibilityModeDescription.Text = Jaldevex_ParentSelector.txt_CompatibilityMode_desc;
                    (this.FormDatabaseMode as InputFormControl).LabelText = Jaldevex_ParentSelector.txt_DatabaseViewMode;
                    (this.ifcDefaultValue as InputFormControl).LabelText = Jaldevex_ParentSelector.txt_DefaultValue;
                }

            });
        }

        /// <summary>
        /// The base class gets its conversion helper from this method, so this is where the nested
        /// subclass below is plugged in.
        /// </summary>
        protected override CommonLookupConvertFieldHelper CreateLookupConverterFieldHelper(CommonLookupField field, SPList list)
        {
            return new ParentSelectorConvertFieldHelper(field, list);
        }

        /// <summary>
        /// Supplies the resource strings and type names that the base converter uses, plus the rule
        /// for which existing columns qualify for conversion.
        /// </summary>
        private class ParentSelectorConvertFieldHelper : CommonLookupConvertFieldHelper
        {

            /// <summary>
            /// Passes the field and list to the base class, which exposes the list as List.
            /// </summary>
            public ParentSelectorConvertFieldHelper(CommonLookupField field, SPList list)
                : base(field, list)
            {
            }

            /// <summary>
            /// Only a standard lookup on the same web whose list is "Self" or this list's ID in
            /// brace format can be converted. Anything else, or a missing list, returns false.
            /// </summary>
            protected override bool CanFieldBeConvertedToJaldevexColumn(SPField field)
            {
                // False unless every test below passes.
                bool returnValue = false;

                // The base class's own rules run first. A null List also ends the check, because
                // the tests below compare against its parent web and ID.
                if (!base.CanFieldBeConvertedToJaldevexColumn(field) || (this.List == null))
                {
                    return returnValue;
                }

                // The as-cast gives null for any field that is not an SPFieldLookup, and such
                // fields are rejected just below.
                SPFieldLookup lookupField = field as SPFieldLookup;

                // The lookup's web must be this list's parent web, so a lookup into another web
                // does not qualify.
                if ((lookupField == null) || (!this.List.ParentWeb.ID.Equals(lookupField.LookupWebId)))
                {
                    return returnValue;
                }

                // Holds either "Self" or a list ID, as the comparison below expects.
                string lookupListID = lookupField.LookupList;

                // Both comparisons ignore case, because stored list IDs may differ in letter case
                // from Guid.ToString("B").
                if (string.IsNullOrEmpty(lookupListID) ||
                    (!lookupListID.Equals("Self", StringComparison.InvariantCultureIgnoreCase) &&
                     (!lookupListID.Equals(base.List.ID.ToString("B"), StringComparison.InvariantCultureIgnoreCase))))
                {
                    return returnValue;
                }

                // Reached only for a same-web lookup that points at this list.
                return true;
            }

            /// <summary>
            /// The conversion text properties below each return one resource string from
            /// Jaldevex_ParentSelector.
            /// </summary>
            protected override string Convert_ListColumns_SelectColumn
            {
                get { return Jaldevex_ParentSelector.Convert_ListColumns_SelectColumn; }
            }

            protected override string ConvertFrom_ButtonText
            {
                get { return Jaldevex_ParentSelector.ConvertFrom_ButtonText; }
            }

            protected override string ConvertFrom_ConfirmMessage
            {
                get { return Jaldevex_ParentSelector.ConvertFrom_ConfirmMessage; }
            }

            protected override string ConvertFrom_FormControlTitle
            {
                get { return Jaldevex_ParentSelector.ConvertFrom_FormControlTitle; }
            }

            protected override string ConvertFrom_FormSectionDescription
            {
                get { return Jaldevex_ParentSelector.ConvertFrom_FormSectionDescription; }
            }

            protected override string ConvertFrom_FormSectionTitle
            {
                get { return Jaldevex_ParentSelector.ConvertFrom_FormSectionTitle; }
            }

            protected override string ConvertTo_ButtonText
            {
                get { return Jaldevex_ParentSelector.ConvertTo_ButtonText; }
            }

            protected override string ConvertTo_ConfirmMessage
            {
                get { return Jaldevex_ParentSelector.ConvertTo_ConfirmMessage; }
            }

            protected override string ConvertTo_FormControlTitle
            {
                get { return Jaldevex_ParentSelector.ConvertTo_FormControlTitle; }
            }

            protected override string ConvertTo_FormSectionDescription
            {
                get { return Jaldevex_ParentSelector.ConvertTo_FormSectionDescription; }
            }

            protected override string ConvertTo_FormSectionTitle
            {
                get { return Jaldevex_ParentSelector.ConvertTo_FormSectionTitle; }
            }

            /// <summary>
            /// Type name returned to the base class for the single-value column.
            /// </summary>
            protected override string LookupFieldTypeName
            {
                get { return "Jaldevex.ParentSelector"; }
            }

            /// <summary>
            /// Type name returned to the base class for the multi-value column.
            /// </summary>
            protected override string LookupMultiFieldTypeName
            {
                get { return "Jaldevex.ParentSelectorMulti"; }
            }

        }

        /// <summary>
        /// The order of these arrays is taken as given by the base class, which receives them
        /// through STRINGS_DatabaseModes and STRINGS_DocumentViewModes.
        /// </summary>
        private string[] strings_DatabaseModes = { Jaldevex_ParentSelector.txt_DatabaseViewMode_ReadOnly, Jaldevex_ParentSelector.txt_DatabaseViewMode_Edit };
        /// <summary>
        /// Six view-scope labels, read from the resource class when the control is constructed.
        /// </summary>
        private string[] strings_DocumentViewModes = {  Jaldevex_ParentSelector.txt_ViewScope_ItemsAndFolders, Jaldevex_ParentSelector.txt_ViewScope_ItemsAndFoldersRecursive, Jaldevex_ParentSelector.txt_ViewScope_ItemsOnly, Jaldevex_ParentSelector.txt_ViewScope_ItemsOnlyRecursive, Jaldevex_ParentSelector.txt_ViewScope_FoldersOnly, Jaldevex_ParentSelector.txt_ViewScope_FoldersOnlyRecursive };
        /// <summary>
        /// The banner HTML is placed in this Literal's Text, and a Literal in its default mode
        /// renders that markup without encoding it.
        /// </summary>
        protected System.Web.UI.WebControls.Literal LicenseStatus;
        /// <summary>
        /// Carries the lock flag, "0" or "1", as a hidden form field.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden lblLicenseCheck;
        /// <summary>
        /// Declared as UserControl and cast to InputFormSection or InputFormControl where used. The
        /// as-cast yields null if the control is of another type.
        /// </summary>
        protected System.Web.UI.UserControl ifsLookupColumnSettings;
        protected System.Web.UI.UserControl ifcDisplayColumn;
        /// <summary>
        /// Dropdown of target columns. SetTargetColumn hides it when neither a list nor a content
        /// type is available.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList DropDownField;
        /// <summary>
        /// Read-only label shown in place of DropDownField when no field collection can be found.
        /// </summary>
        protected System.Web.UI.WebControls.Label LabelField;
        protected System.Web.UI.WebControls.CheckBox CheckAllowMultiValue;
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanDocLibWarning;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral3;
        protected System.Web.UI.WebControls.CheckBox cbxUnlimitedLengthInDocLib;
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanLengthWarning;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral4;
        /// <summary>
        /// Its Checked value is stored as ValidateHierarchicalIntegrity on save, but only when
        /// multiple values are not allowed.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox CheckHierarchicalIntegrity;
        protected System.Web.UI.WebControls.CheckBox CheckUsePickerDialog;
        protected System.Web.UI.HtmlControls.HtmlTable PickerDialogArea;
        protected System.Web.UI.HtmlControls.HtmlTableCell Td1;
        protected Microsoft.SharePoint.WebControls.GroupedItemPicker PickerShowFieldsPicker;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Label lbAvailableListColumns;
        protected System.Web.UI.WebControls.Label lbShowInPickerDialog;
        protected Microsoft.SharePoint.WebControls.SPHtmlSelect SelectCandidate;
        protected System.Web.UI.HtmlControls.HtmlButton AddButton;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;
        protected System.Web.UI.HtmlControls.HtmlButton RemoveButton;
        protected Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral2;
        protected Microsoft.SharePoint.WebControls.SPHtmlSelect SelectResult;
        protected System.Web.UI.HtmlControls.HtmlButton ButtonUp;
        protected System.Web.UI.HtmlControls.HtmlButton ButtonDown;
        protected System.Web.UI.WebControls.Label LabelRowLimit;
        protected System.Web.UI.WebControls.TextBox TextRowLimit;
        protected System.Web.UI.WebControls.CheckBox CheckUseFilterByView;
        protected System.Web.UI.HtmlControls.HtmlTableCell CellListViewFilter;
        protected System.Web.UI.WebControls.DropDownList DropDownView;
        protected System.Web.UI.UserControl ifcDefaultValue;
        protected System.Web.UI.WebControls.TextBox TextDefaultValue;
        protected System.Web.UI.UserControl FormFilterBySubFolder;
        protected System.Web.UI.WebControls.CheckBox CheckUseFilterByFolders;
        protected System.Web.UI.HtmlControls.HtmlTableCell CellSubFoldersFilter;
        protected System.Web.UI.WebControls.DropDownList DropDownFolders;
        protected System.Web.UI.UserControl FormDocumentItemTypes;
        protected System.Web.UI.WebControls.Literal LiteralItemsType;
        protected System.Web.UI.WebControls.RadioButtonList DocumentRadioItemTypes;
        protected System.Web.UI.UserControl ifcLabelDependentLookupFields;
        /// <summary>
        /// Dependent lookup fields. Licence failures disable this list along with the other editing
        /// controls.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBoxList CbxlDependentLookupFields;
        protected System.Web.UI.UserControl ifsCompatibilityMode;
        protected System.Web.UI.WebControls.Literal LiteralCompatibilityModeDescription;
        protected System.Web.UI.UserControl FormDatabaseMode;
        /// <summary>
        /// Database mode choice, labelled from strings_DatabaseModes. It is also one of the eight
        /// licence-gated controls.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList listDatabaseMode;

        /// <summary>
        /// With no field, the list comes from the current context. This is null outside a list, for
        /// example when editing a site column.
        /// </summary>
        private SPList GetList(SPField field)
        {
            // Stays null when there is no field and no context.
            SPList returnValue = null;

            // A new field has no ParentList, so the page context is used instead.
            if (field == null)
            {
                if (SPContext.Current != null)
                {
                    returnValue = SPContext.Current.List;
                }

                return returnValue;
            }

            // An existing field reports its own parent list, which can be null for a site column.
            return field.ParentList;
        }


        protected override void FillFieldsPicker()
        {
            // TryCatch.Run wraps the body, as in the other overrides here.
            TryCatch.Run(delegate()
            {
                // Nothing is filled when there is no context or context web.
                SPContext ctx = SPContext.Current;

                if ((ctx != null) && (ctx.Web != null))
                {
                    // Passes the context web ID and list ID as strings to the base overload that
                    // fills the picker.
                    FillFieldsPicker(ctx.Web.ID.ToString(), ctx.ListId.ToString());
                }
            });
        }
        protected override void InitializeWithField(CommonLookupField fieldLookup)
        {
            // The base initialisation runs first, and the settings below override what it set.
            base.InitializeWithField(fieldLookup);

            TryCatch.Run(delegate()
            {
                if (!IsPostBack)
                {
                    // A new field defaults to validating hierarchy. An existing one is cast to
                    // ParentSelectorField, which throws for any other lookup type.
                    CheckHierarchicalIntegrity.Checked = (fieldLookup != null) ? ((ParentSelectorField)fieldLookup).ValidateHierarchicalIntegrity : true;
                    // On first load, the target column is chosen before the view.
                    SetTargetColumn(fieldLookup);
                    // Both calls run only on first load. On postback the dropdowns keep their view
                    // state.
                    SetTargetListView(fieldLookup);
                }

                // Without a list, there are no views to filter by or items to pick from, so both
                // options are cleared and disabled.
                if (GetList(fieldLookup) == null)
                {
                    // Unchecking as well as disabling keeps a stale checked state from being saved
                    // for a column with no list.
                    CheckUseFilterByView.Checked = false;
                    CheckUseFilterByView.Enabled = false;
                    CheckUsePickerDialog.Checked = false;
                    CheckUsePickerDialog.Enabled = false;
                }
                else
                {
                    // With a list, both options are re-enabled here, independently of the licence
                    // checks.
                    CheckUseFilterByView.Enabled = true;
                    CheckUsePickerDialog.Enabled = true;
                }

                // A field with no LookupField starts with sub-folder filter 0.
                int subFolderFilter = (this.LookupField == null) ? 0 : this.LookupField.SubFolderFilter;
                // Uses the context list rather than GetList(fieldLookup), so a field's own parent
                // list is not used for the document filtering section.
                this.InitializeDocumentFilteringSection(SPContext.Current.List, subFolderFilter);
            });
        }
        /// <summary>
        /// The licence is checked in OnInit so that the Enabled states are set before the base
        /// class and child controls run. EnsureChildControls follows afterwards.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The base class's OnInit runs before the licence check.
            base.OnInit(e);

            // Loading the key and running the checks both happen under the application pool
            // identity.
            using (Impersonate())
            {
                // Only the modulus and exponent are loaded. PublicDecryption uses this key to read
                // licence strings.
                string publicAndPrivateKeyXML = "<RSAKeyValue><Modulus>sw+HyY6N7BTHknuw7cIWX20p+NrbgZwz+4u3E3+sfHw8qIGi6V9NE79dCOxMfNQ684S1TqDfPakQ9qZV0+5lpI/8M1tFlGY9BWT7T5j7eQDbRnFWPUqH259tjX8oli/1S4AjaN39IehWvDZQMo4+1+je9YIw+Xdgz3Tv1LHsp2s=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                // load public key only for decrypt
                myRsa.LoadPublicFromXml(publicAndPrivateKeyXML);
                // The status is hidden first so that only a check that finds something shows a
                // message.
                LicenseStatus.Visible = false;
                // Runs on every request, including postbacks. OnPreRender repeats it only on first
                // load.
                CheckLicense();
            }

            // Child controls are ensured after the licence state is set. CreateChildControls then
            // localises the labels on first load.
            this.EnsureChildControls();
        }

        /// <summary>
        /// On first load the licence link is built before the licence is checked again, because
        /// every status message embeds licenselink. During OnInit the link is still empty.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // The base class's PreRender work runs first, so the licence state set below is
            // applied last on first load.
            base.OnPreRender(e);

            // This is the same public key XML as in OnInit. It is loaded again below before the
            // re-check.
            string publicAndPrivateKeyXML = "<RSAKeyValue><Modulus>sw+HyY6N7BTHknuw7cIWX20p+NrbgZwz+4u3E3+sfHw8qIGi6V9NE79dCOxMfNQ684S1TqDfPakQ9qZV0+5lpI/8M1tFlGY9BWT7T5j7eQDbRnFWPUqH259tjX8oli/1S4AjaN39IehWvDZQMo4+1+je9YIw+Xdgz3Tv1LHsp2s=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

            using (Impersonate())
            {
                // On postback nothing here runs, so the state set in OnInit stands and licenselink
                // stays empty.
                if (!IsPostBack)
                {

                    // The context site is reopened by URL and disposed at the end of the using.
                    using (SPSite siteInContext = new SPSite(SPContext.Current.Site.Url))
                    {
                        // Local returns this farm's Central Administration web application.
                        SPAdministrationWebApplication app = SPAdministrationWebApplication.Local;
                        // The first site of the Central Administration web application hosts the
                        // licence management page.
                        using (SPSite site = app.Sites[0])
                        {
                            SPServer server = SPServer.Local;
                            // The server ID in its hyphenated form goes into the sv parameter of
                            // the link.
                            string serverId = server.Id.ToString();
                            // The site ID in its hyphenated form goes into the sid parameter of
                            // the link.
                            string siteId = siteInContext.ID.ToString();
                            // The link carries the site-collection and server IDs so that the
                            // management page can target this context.
                            licenselink = site.Url + "/_admin/Jaldevex.ParentSelectorPL/ProductLicense.aspx?fid=1b42a1b1-0b9d-4cea-a181-a0f914c0e47f&sid=" + siteId + "&sv=" + serverId;
                        }
                    }

                    // load public key only for decrypt
                    myRsa.LoadPublicFromXml(publicAndPrivateKeyXML);
                    

                    // The banner is hidden again so the re-run starts clean, now that licenselink
                    // is set.
                    LicenseStatus.Visible = false;
                    // Because this runs late in the page lifecycle, its control state replaces the
                    // state from OnInit and anything the base class set in between.
                    CheckLicense();
                }
            }
        }
        protected override void OnSaveChange(CommonLookupField fieldLookup, bool isNewField)
        {
            // The base save runs first, and the values below are written after it.
            base.OnSaveChange(fieldLookup, isNewField);
            // The base save runs first. These values are applied on top of it.
            TryCatch.Run(delegate()
            {
                // With a null field, nothing is written.
                if (fieldLookup != null)
                {
                    // A field with no parent list is stored as looking up "Self". Otherwise it
                    // stores the list ID in braces, which matches the "B" format that
                    // CanFieldBeConvertedToJaldevexColumn compares against.
                    string lookupListId = (fieldLookup.ParentList == null) ? ("Self") : ("{" + fieldLookup.ParentList.ID.ToString() + "}");

                    // A new field takes the lookup list through its property. An existing field
                    // has its "List" schema attribute written through the helper instead.
                    if (isNewField)
                    {
                        // A new field takes the list through its LookupList property.
                        fieldLookup.LookupList = lookupListId;
                    }
                    else
                    {
                        // An existing field has its "List" attribute rewritten through the helper
                        // instead.
                        fieldLookup.Helper.SetFieldAttributeValue("List", lookupListId);
                    }

                    // Hierarchy validation is stored only for single-value columns. A checked box
                    // is saved as false whenever multiple values are allowed.
                    bool enforceHierarchicalIntegrity = CheckHierarchicalIntegrity.Checked && (!CheckAllowMultiValue.Checked);
                    // isNewField is passed on, so the helper knows whether it is writing a new
                    // field or an existing one.
                    fieldLookup.Helper.SetPropertyValue("ValidateHierarchicalIntegrity", enforceHierarchicalIntegrity, isNewField);
                }
            });
        }

        protected override CommonLookupRelationshipsEditor LoadLookupRelationshipsEditor()
        {
            // Loads the relationships editor from its .ascx file by relative path. The direct cast
            // throws if that control is not a CommonLookupRelationshipsEditor.
            return (CommonLookupRelationshipsEditor)this.LoadControl("ParentSelectorRelationshipsEditor.ascx");
        }

        private void SetTargetColumn(CommonLookupField fieldLookup)
        {
            // Holds the field's parent list, or the context list when there is no field.
            SPList list = GetList(fieldLookup);
            SPFieldCollection fields = null;
            // Set to true only when the fields come from a content type.
            bool isCollect = false;

            // Without a list, target columns come from the current content type. If there is none,
            // a read-only label shows the stored lookup field name instead of the dropdown.
            if (list == null)
            {
                if (CurrentContentType != null)
                {
                    // With no list, the fields of the current content type are offered.
                    fields = CurrentContentType.Fields;
                    isCollect = true;
                }
                else
                {
                    // The dropdown is swapped for a label that shows the stored name, or an empty
                    // string for a new field.
                    DropDownField.Visible = false;
                    LabelField.Visible = true;
                    LabelField.Text = (fieldLookup == null) ? ("") : (fieldLookup.LookupField);
                }
            }
            else
            {
                // With a list, its full field collection is offered.
                fields = list.Fields;
            }
            // This still runs when fields is null. isCollect marks a content-type field
            // collection.
            SetTargetColumn(fields, (fieldLookup == null) ? ("") : (fieldLookup.LookupField), isCollect);
        }

        private void SetTargetListView(CommonLookupField fieldLookup)
        {
            SPList list = GetList(fieldLookup);
            // A new field passes an empty string as its view filter.
            SetTargetListView(list, (fieldLookup == null) ? string.Empty : fieldLookup.ListViewFilter);
        }

        /// <summary>
        /// Each property from here to the end hands one page control to the base class, which works
        /// with the controls only through these properties.
        /// </summary>
        protected override HtmlButton AddButtonControl
        {
            get { return this.AddButton; }
        }

        protected override Label AvailableListColumnsControl
        {
            get { return this.lbAvailableListColumns; }
        }

        protected override HtmlButton ButtonDownControl
        {
            get { return this.ButtonDown; }
        }

        protected override HtmlButton ButtonUpControl
        {
            get { return this.ButtonUp; }
        }

        protected override HtmlControl CellListViewFilterControl
        {
            get { return this.CellListViewFilter; }
        }

        protected override HtmlControl CellSubFoldersFilterControl
        {
            get { return this.CellSubFoldersFilter; }
        }

        protected override CheckBox CheckAllowMultiValueControl
        {
            get { return this.CheckAllowMultiValue; }
        }

        protected override CheckBoxList CheckListDependentLookupFieldsControl
        {
            get { return this.CbxlDependentLookupFields; }
        }

        protected override CheckBox CheckUseFilterByFoldersControl
        {
            get { return this.CheckUseFilterByFolders; }
        }

        protected override CheckBox CheckUseFilterByViewControl
        {
            get { return this.CheckUseFilterByView; }
        }

        protected override CheckBox CheckUsePickerDialogControl
        {
            get { return this.CheckUsePickerDialog; }
        }

        protected override RadioButtonList DatabaseModeControl
        {
            get { return this.listDatabaseMode; }
        }

        /// <summary>
        /// Makes the base class render these settings as their own section.
        /// </summary>
        protected override bool DisplayAsNewSection
        {
            // Always true, so the base class renders these settings as their own section.
            get { return true; }
        }

        protected override RadioButtonList DocumentRadioItemTypesControl
        {
            get { return this.DocumentRadioItemTypes; }
        }

        protected override DropDownList DropDownFieldControl
        {
            get { return this.DropDownField; }
        }

        protected override DropDownList DropDownFoldersControl
        {
            get { return this.DropDownFolders; }
        }

        protected override DropDownList DropDownViewControl
        {
            get { return this.DropDownView; }
        }

        protected override InputFormControl FormDocumentItemTypesControl
        {
            // The as-cast returns null if FormDocumentItemTypes is not an InputFormControl.
            get { return FormDocumentItemTypes as InputFormControl; }
        }

        protected override InputFormControl FormFilterBySubFolderControl
        {
            get { return FormFilterBySubFolder as InputFormControl; }
        }

        protected override InputFormControl FormLabelDependentLookupFieldsControl
        {
            get { return ifcLabelDependentLookupFields as InputFormControl; }
        }

        protected override Label LabelRowLimitControl
        {
            get { return this.LabelRowLimit; }
        }

        protected override Literal LiteralItemsTypeControl
        {
            get { return this.LiteralItemsType; }
        }

        protected override HtmlControl PickerDialogAreaControl
        {
            get { return this.PickerDialogArea; }
        }

        protected override GroupedItemPicker PickerShowFieldsPickerControl
        {
            get { return this.PickerShowFieldsPicker; }
        }

        protected override HtmlButton RemoveButtonControl
        {
            get { return this.RemoveButton; }
        }

        protected override SPHtmlSelect SelectCandidateControl
        {
            get { return this.SelectCandidate; }
        }

        protected override SPHtmlSelect SelectResultControl
        {
            get { return this.SelectResult; }
        }

        protected override Label ShowInPickerDialogControl
        {
            get { return this.lbShowInPickerDialog; }
        }

        protected override HtmlGenericControl SpanDocLibWarningControl
        {
            get { return this.SpanDocLibWarning; }
        }

        protected override HtmlGenericControl SpanLengthWarningControl
        {
            get { return this.SpanLengthWarning; }
        }

        /// <summary>
        /// Returns the array built at construction, so the base class receives the same instance on
        /// each call.
        /// </summary>
        protected override string[] STRINGS_DatabaseModes
        {
            get { return this.strings_DatabaseModes; }
        }

        protected override string[] STRINGS_DocumentViewModes
        {
            get { return this.strings_DocumentViewModes; }
        }

        protected override TextBox TextDefaultValueControl
        {
            get { return this.TextDefaultValue; }
        }

        protected override TextBox TextRowLimitControl
        {
            get { return this.TextRowLimit; }
        }

        protected override CheckBox UnlimitedLengthInDocLibControl
        {
            // Maps the cbxUnlimitedLengthInDocLib checkbox. Its field name differs from the
            // property name.
            get { return this.cbxUnlimitedLengthInDocLib; }
        }
    }
}
