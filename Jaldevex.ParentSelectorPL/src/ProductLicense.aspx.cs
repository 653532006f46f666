/*
 * Serves a SharePoint layouts page that shows a product's name, version and description from a
 * farm feature definition, and lets an administrator activate license keys at farm, server or site
 * collection scope. A key is Base64 text that is decrypted with a fixed RSA public key into fields
 * separated by semicolons: field 0 is the scope type, field 1 the target ID without dashes, field
 * 2 a licensed user count, and fields 4 and 5 the start and end of the validity window. Accepted
 * keys are stored as local farm properties that share one fixed prefix. The farm key has no
 * suffix, a server key adds _Licenses_ and a server ID, and a site collection key adds _License_
 * and a site collection ID. Every request rebuilds the three license grids from those properties,
 * and a successful activation rebuilds them again and reports through a client-side message call.
 */
#region Assembly and NameSpaces
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Security.Cryptography;
using System.Text;
using System.Net.Mail;

#endregion

namespace Jaldevex.ParentSelectorPL.Layouts.Jaldevex.ParentSelectorPL
{
    public partial class ProductLicense : LayoutsPageBase
    {
        #region PreDefinedVariables
        /// <summary>
        /// Holds the fid query string value from the current request; Page_Load parses it as a
        /// Guid, so a missing or malformed value throws there.
        /// </summary>
        string _featureID = "";
        /// <summary>
        /// Used by activation and by all three grid builders; Page_Load loads the public key into
        /// it on every request before any of them run.
        /// </summary>
        RSAEncryption myRsa = new RSAEncryption();
        /// <summary>
        /// Local farm whose property bag holds every stored license key; every read, add and Update
        /// on this page, including those inside the elevated delegates, goes through this one
        /// instance.
        /// </summary>
        SPFarm frm = SPFarm.Local;
        SPServer server = SPServer.Local;
        DateTime fsd = DateTime.MinValue;
        #endregion

        #region Methods

        #region PageLoad
        /// <summary>
        /// Runs on every request, before control event handlers such as btnActivate_Click. It loads
        /// the key, shows the feature details, fills the selection lists on the first request only,
        /// rebuilds the dialog links, and finally rebinds all three grids from the property bag as
        /// it stands before any activation in this postback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs first so that a script manager is on the page before anything else is set up;
            // see AddScriptManager.
            AddScriptManager();
            string strPublicKey = "<RSAKeyValue><Modulus>sw+HyY6N7BTHknuw7cIWX20p+NrbgZwz+4u3E3+sfHw8qIGi6V9NE79dCOxMfNQ684S1TqDfPakQ9qZV0+5lpI/8M1tFlGY9BWT7T5j7eQDbRnFWPUqH259tjX8oli/1S4AjaN39IehWvDZQMo4+1+je9YIw+Xdgz3Tv1LHsp2s=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            // Expected to be a feature definition ID; when the query string has no fid, the Guid
            // constructor below throws.
            _featureID = Request.QueryString["fid"];
            // Must run before every PublicDecryption call, including those in the grid builders at
            // the end of this method and those in the click handler that follows it.
            myRsa.LoadPublicFromXml(strPublicKey);
            Guid guidFeatureId = new Guid(_featureID);
            SPFeatureDefinition featureDef = null;
            SPFeatureDefinitionCollection collFeatures = SPFarm.Local.FeatureDefinitions;
            // Scans all farm feature definitions; featureDef stays null when none matches. The
            // property loop below then throws, so the page needs fid to name a feature that is
            // installed in the farm.
            foreach (SPFeatureDefinition def in collFeatures)
            {
                if (def.Id == guidFeatureId)
                    featureDef = def;
            }
            // Only these three property names are shown. Other properties are ignored, and a
            // property that is absent leaves its label unchanged.
            foreach (SPFeatureProperty property in featureDef.Properties)
            {
                if (property.Name == "ProductName")
                    lblProductName.Text = property.Value;
                if (property.Name == "Description")
                    lblDescription.Text = property.Value;
                if (property.Name == "Version")
                    lblVersion.Text = property.Value;
            }
            // First request only: the web application and site lists are filled here. The site
            // collection table stays hidden and both lists stay disabled until the license type
            // changes to Site Collection.
            if (!IsPostBack)
            {
                Label1.Visible = true;
                // Must run before loadSiteCollectionList, which reads
                // ddlWebApplication.SelectedItem; once the list is filled, its first entry serves
                // as the selection.
                loadWebAppList();
                tblSitecollections.Visible = false;
                ddlWebApplication.Enabled = false;
                ddlSiteCollection.Enabled = false;
                loadSiteCollectionList();
            }
            // Both links open the same details dialog through the client function ShowDialog. A
            // list with no selected item contributes the literal text null to the query string, so
            // an empty site collection list gives SiteColl=null and two empty lists give null for
            // both.
            if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
            }
            else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
            }
            else
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=null&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=null&SiteColl=null')"; 
            }
            // Rebound on every request so that a postback without activation still shows current
            // data; a successful activation rebinds again after it writes.
            getFarmLicenses();
            getServerLicenses();
            getSiteCollectionLicenses();
        }
        #endregion Page Load

        #region AddScriptManager
        /// <summary>
        /// Reuses the ScriptManager already on the page if there is one; otherwise it inserts a new
        /// one at index 0 of the form so that it comes before the UpdatePanel that depends on it.
        /// Any failure, such as a page without a form, is swallowed and the page continues without
        /// one.
        /// </summary>
        protected void AddScriptManager()
        {
            try
            {
                // Gets the current ScriptManager.

                ScriptManager sM = ScriptManager.GetCurrent(Page);
                if (sM == null)
                {
                    sM = new ScriptManager();

                    // Add the ScriptManager in the Page.
                    Page.Form.Controls.AddAt(0, sM);
                }

            }
            catch
            {

            }
        }
        #endregion

        #region btnActivate_Click
        /// <summary>
        /// Works in two passes. The first compares the entered text with keys already stored for
        /// the chosen scope and stops with AlreadyActivated on an exact match. The second decodes
        /// and decrypts the key, checks its target ID and date window, and then adds or overwrites
        /// the matching farm property under elevated privileges. Outcomes reach the browser as the
        /// message codes Activated, NotRegistered or AlreadyActivated.
        /// </summary>
        protected void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty box is reported in the status label rather than through the dialog
                // message, and nothing else runs.
                if (string.IsNullOrEmpty(txtLicenseKey.Text))
                {
                    Label1.Visible = true;
                    Label1.Text = "Please enter license key";
                    Label1.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    Label1.Visible = true;
                    Label1.Text = "";
                    // Set to 1 when the duplicate check finds a match, so the shared test after
                    // the Farm and Server branches can return before activation.
                    int alreadyActivated = 0;
                    if (ddlLicenseType.SelectedItem.Text == "Farm" || ddlLicenseType.SelectedItem.Text == "Server")
                    {
                        if (ddlLicenseType.SelectedItem.Text == "Farm")
                        {
                            // The farm license is stored under the bare prefix with no suffix, so
                            // only one farm key exists at a time.
                            if (frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"))
                            {
                                string validLicense = Convert.ToString(frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"]);
                                if (validLicense == txtLicenseKey.Text)
                                {
                                    // Message code for the client function message, run only once
                                    // sp.ui.dialog.js has loaded. The new Guid key keeps this
                                    // registration from being dropped as a duplicate of another
                                    // startup script with the same type and key.
                                    string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                    // Clearing the box and returning skips the decryption pass
                                    // entirely, so entering a key that is already active never
                                    // rewrites the property.
                                    txtLicenseKey.Text = "";
                                    return;
                                }
                            }
                        }
                        else if (ddlLicenseType.SelectedItem.Text == "Server")
                        {
                            // Sized to the whole property bag because the number of matching names
                            // is unknown until the scan ends; unused slots stay null and the loop
                            // below skips them.
                            string[] licenseServerProperties = new string[frm.Properties.Count];
                            int j = 0;
                            foreach (DictionaryEntry x in frm.Properties)
                            {
                                // Matches server key names, that is, the prefix followed by
                                // _Licenses_ and a server ID.
                                if (Convert.ToString(x.Key).Contains("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses"))
                                {
                                    licenseServerProperties[j] = Convert.ToString(x.Key);
                                    j++;
                                }
                            }

                            // The entered text is compared with every stored server key, because
                            // the target server is only known after decryption.
                            foreach (string license in licenseServerProperties)
                            {
                                string s = license;
                                if (s != null)
                                {
                                    string validLicense = Convert.ToString(frm.Properties[s]);
                                    if (validLicense == txtLicenseKey.Text)
                                    {
                                        string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                        txtLicenseKey.Text = "";
                                        alreadyActivated = 1;
                                        break;
                                    }
                                }
                            }
                        }
                        // Shared exit for the Farm and Server duplicate checks; the Farm branch
                        // has already returned on its own, so only a Server match reaches this
                        // with the flag set.
                        if (alreadyActivated == 1)
                        {
                            return;
                        }
                    }
                    else if (ddlLicenseType.SelectedItem.Text == "Site Collection")
                    {
                        // Any failure in this duplicate check, such as a site URL that cannot be
                        // opened, is swallowed, and activation still runs.
                        try
                        {
                            // The same null-padded collection as for servers; the trailing
                            // underscore in the match text keeps out both the bare farm key and
                            // the _Licenses_ names.
                            string[] licenseSCProperties = new string[frm.Properties.Count];
                            int j = 0;
                            foreach (DictionaryEntry x in frm.Properties)
                            {
                                if (Convert.ToString(x.Key).Contains("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_"))
                                {
                                    licenseSCProperties[j] = Convert.ToString(x.Key);
                                    j++;
                                }
                            }
                            foreach (string license in licenseSCProperties)
                            {
                                string s = license;
                                if (s != null)
                                {
                                    // Splitting a site collection key name on underscores gives
                                    // four parts, because the prefix GUID and the dashed site ID
                                    // contain only dashes: the name part, the GUID, License, and
                                    // the site ID. Part 3 is therefore the dashed site collection
                                    // ID, which can be compared directly with the string form of
                                    // SPSite.ID.
                                    string[] y = s.Split('_');
                                    if (y.Length == 4)
                                    {
                                        // Drops the last character of the web application entry,
                                        // its trailing slash, so that appending the site
                                        // collection path, which starts with a slash, gives a full
                                        // URL; see loadSiteCollectionList for how that path was
                                        // cut.
                                        string webApp = ddlWebApplication.SelectedItem.Text.Substring(0, ddlWebApplication.SelectedItem.Text.Length - 1);
                                        string siteColl = webApp + ddlSiteCollection.SelectedItem.Text;
                                        // Opened only to read its ID and then closed at once;
                                        // because this sits inside the loop, the site is opened
                                        // once for every stored key with four name parts.
                                        SPSite MyOsite = new SPSite(siteColl);
                                        string siteCollectionID = Convert.ToString(MyOsite.ID);
                                        MyOsite.Close();
                                        if (y[3].ToString() == siteCollectionID)
                                        {
                                            // A stored key for the selected site collection counts
                                            // as a duplicate only when its value equals the
                                            // entered text; a different value falls through to
                                            // activation, which overwrites it.
                                            if (txtLicenseKey.Text == Convert.ToString(frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + y[3]]))
                                            {
                                                string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                                txtLicenseKey.Text = "";
                                                alreadyActivated = 1;
                                                break;
                                            }
                                        }
                                    }

                                }
                            }
                            if (alreadyActivated == 1)
                            {
                                return;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }


                    // Second pass. Each branch Base64-decodes the key, decrypts it with the public
                    // key and splits the UTF-8 text on semicolons. The dates in fields 4 and 5 are
                    // parsed with Convert.ToDateTime, so they follow the server's current culture.
                    string licenseKey = txtLicenseKey.Text;
                    string decryptedData = string.Empty;
                    try
                    {
                        if (ddlLicenseType.SelectedItem.Text == "Server")
                        {
                            // A comma-separated entry holds several server keys that are activated
                            // together. Parts are processed in order, and v records how the loop
                            // ended: 0 means every part went through, 1 gives NotRegistered and 2
                            // gives AlreadyActivated.
                            if (licenseKey.Contains(","))
                            {
                                string[] licenses = licenseKey.Split(',');
                                int v = 0;
                                foreach (string fd in licenses)
                                {
                                    string skey = fd;
                                    
                                    // A part that is not valid Base64 or fails to decrypt throws
                                    // and jumps to the catch below, which reports NotRegistered
                                    // for the whole entry; parts stored earlier in the loop stay
                                    // stored.
                                    byte[] privatecipherText = Convert.FromBase64String(skey);
                                    byte[] privateplainText = null;
                                    privateplainText = myRsa.PublicDecryption(privatecipherText);
                                    decryptedData = Encoding.UTF8.GetString(privateplainText);

                                    string[] str = decryptedData.Split(';');

                                    // A part whose type field is not Server is skipped and leaves
                                    // v unchanged.
                                    if (ddlLicenseType.SelectedItem.Text == "Server" && str[0].ToString() == "Server")
                                    {
                                        SPSecurity.CodeToRunElevated elevator = null;
                                        SPSecurity.CodeToRunElevated elevator1 = null;
                                        string sev = "";
                                        int y = 0;
                                        // Matches the dashless ID from the key against each farm
                                        // server, and sev keeps the dashed form used in the
                                        // property name. For example, a field of 32 hex digits
                                        // matches the server whose Id prints as the same digits in
                                        // 8-4-4-4-12 groups.
                                        foreach (SPServer server in frm.Servers)
                                        {
                                            if (str[1].ToString() == Convert.ToString(server.Id).Replace("-", ""))
                                            {
                                                sev = Convert.ToString(server.Id);
                                                y = 1;
                                            }
                                        }

                                        if (y == 1)
                                        {

                                            // With no key stored yet for this server, the part is
                                            // added only when the current time lies inside its
                                            // window, both ends included; outside the window the
                                            // loop stops with v = 1.
                                            if (!frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + sev))
                                            {
                                                if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                                {
                                                    elevator = new SPSecurity.CodeToRunElevated(
                                                    delegate
                                                    {
                                                        // Runs with elevated privileges because writing farm
                                                        // properties and calling Update needs rights the
                                                        // current user may lack. The delegate captures this
                                                        // iteration's skey and sev, and it runs to
                                                        // completion before the loop continues.
                                                        frm.Properties.Add("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + sev, skey);
                                                        frm.Update();
                                                    });
                                                    SPSecurity.RunWithElevatedPrivileges(elevator);
                                                }
                                                else
                                                {
                                                    v = 1;
                                                    break;
                                                }


                                            }
                                            else
                                            {
                                                // If the stored key equals this part, the loop stops
                                                // with v = 2; a different stored key is replaced
                                                // only when the new part lies inside its window.
                                                if (skey != Convert.ToString(frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + sev]))
                                                {
                                                    if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                                    {
                                                        elevator1 = new SPSecurity.CodeToRunElevated(
                                                        delegate
                                                        {
                                                            frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + sev] = skey;
                                                            frm.Update();
                                                        });
                                                        SPSecurity.RunWithElevatedPrivileges(elevator1);
                                                    }
                                                    else
                                                    {
                                                        v = 1;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    v = 2;
                                                    break;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // The key names a server that is not in this farm.
                                            v = 1;
                                            break;
                                        }
                                    }
                                }
                                // The grids are rebound here because Page_Load bound them before
                                // the new properties existed.
                                if (v == 0)
                                {
                                    getFarmLicenses();
                                    getServerLicenses();
                                    getSiteCollectionLicenses();
                                    txtLicenseKey.Text = "";
                                    string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                }

                                else if (v == 1)
                                {
                                    string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                }
                                else if (v == 2)
                                {
                                    string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "AlreadyActivated");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                }
                            }
                            else
                            {
                                // A single server key goes through the same ID and window checks
                                // as the comma path, but its type field is not compared. The
                                // property add or overwrite, the grid refresh and the Activated
                                // message all happen inside the elevated delegate.
                                SPSecurity.CodeToRunElevated elevator = null;
                                SPSecurity.CodeToRunElevated elevator1 = null;
                                byte[] cipherText = Convert.FromBase64String(licenseKey);
                                byte[] plainText = null;
                                plainText = myRsa.PublicDecryption(cipherText);
                                decryptedData = Encoding.UTF8.GetString(plainText);
                                string[] str = decryptedData.Split(';');
                                int y = 0;
                                string sev = "";

                                // If more than one server matched, the last one would win; y only
                                // records that at least one did.
                                foreach (SPServer server in frm.Servers)
                                {
                                    if (str[1].ToString() == Convert.ToString(server.Id).Replace("-", ""))
                                    {
                                        sev = Convert.ToString(server.Id);
                                        y = 1;
                                    }
                                }

                                if (y == 1)
                                {

                                    if (!frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + sev))
                                    {

                                        // The window check includes both ends: a key whose end
                                        // falls later in the current moment's day still activates,
                                        // while one whose start has not yet arrived gets
                                        // NotRegistered.
                                        if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                        {
                                            elevator = new SPSecurity.CodeToRunElevated(
                                           delegate
                                           {
                                               frm.Properties.Add("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + sev, licenseKey);
                                               frm.Update();
                                               getFarmLicenses();
                                               getServerLicenses();
                                               getSiteCollectionLicenses();
                                               txtLicenseKey.Text = "";
                                               string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                               Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                           });
                                            SPSecurity.RunWithElevatedPrivileges(elevator);
                                        }
                                        else
                                        {
                                            string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                        }
                                    }

                                    else
                                    {
                                        // An existing key for this server is replaced by the
                                        // entered one whenever the new key lies inside its window;
                                        // the duplicate check earlier has already returned if the
                                        // two were equal.
                                        if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                        {
                                            elevator1 = new SPSecurity.CodeToRunElevated(
                                            delegate
                                            {
                                                frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses_" + sev] = licenseKey;
                                                frm.Update();
                                                txtLicenseKey.Text = "";
                                                getFarmLicenses();
                                                getServerLicenses();
                                                getSiteCollectionLicenses();
                                                string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                            });
                                            SPSecurity.RunWithElevatedPrivileges(elevator1);
                                        }
                                        else
                                        {
                                            string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                        }
                                    }
                                }
                                else
                                {
                                    string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                    Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                }
                            }
                        }
                        else if (ddlLicenseType.SelectedItem.Text == "Farm")
                        {
                            // Farm scope: field 1 must equal the local farm ID without dashes. The
                            // value stored is the entered Base64 text itself, not the decrypted
                            // fields, so the grid builders decrypt it again on every request.
                            byte[] cipherText = Convert.FromBase64String(licenseKey);
                            byte[] plainText = null;
                            plainText = myRsa.PublicDecryption(cipherText);
                            decryptedData = Encoding.UTF8.GetString(plainText);
                            string[] str = decryptedData.Split(';');

                            if (str[1].ToString() == Convert.ToString(frm.Id).Replace("-", ""))
                            {
                                // Add is used only when the name is absent, because adding a name
                                // that already exists to the property table throws; otherwise the
                                // indexer overwrites the value.
                                if (!frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"))
                                {
                                    if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                    {
                                        SPSecurity.CodeToRunElevated elevator = new SPSecurity.CodeToRunElevated(
                                        delegate
                                        {
                                            // Writes the entered text, which equals licenseKey
                                            // here, and refreshes the grids inside the elevated
                                            // delegate so that the Activated message follows a
                                            // completed Update.
                                            frm.Properties.Add("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License", txtLicenseKey.Text);
                                            frm.Update();
                                            getFarmLicenses();
                                            getServerLicenses();
                                            getSiteCollectionLicenses();
                                            txtLicenseKey.Text = "";
                                            string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                        });
                                        SPSecurity.RunWithElevatedPrivileges(elevator);
                                    }
                                    else
                                    {
                                        string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                    }
                                }

                                else
                                {
                                    if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                    {
                                        SPSecurity.CodeToRunElevated elevator1 = new SPSecurity.CodeToRunElevated(
                                        delegate
                                        {
                                            frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"] = txtLicenseKey.Text;
                                            frm.Update();
                                            txtLicenseKey.Text = "";
                                            getFarmLicenses();
                                            getServerLicenses();
                                            getSiteCollectionLicenses();
                                            string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                            Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                        });
                                        SPSecurity.RunWithElevatedPrivileges(elevator1);
                                    }
                                    else
                                    {
                                        string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                    }
                                }

                            }
                            else
                            {
                                // The key was issued for a different farm ID, or its field 1 does
                                // not hold a farm ID.
                                string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                            }
                        }
                        else if (ddlLicenseType.SelectedItem.Text == "Site Collection")
                        {
                            SPSecurity.CodeToRunElevated elevator = null;
                            SPSecurity.CodeToRunElevated elevator1 = null;
                            // Site collection scope: the target is the site collection chosen in
                            // the two lists, so the key must carry that site's ID in field 1. A
                            // key for any other site collection gets NotRegistered even if that
                            // site exists.
                            byte[] cipherText = Convert.FromBase64String(licenseKey);
                            byte[] plainText = null;
                            plainText = myRsa.PublicDecryption(cipherText);
                            decryptedData = Encoding.UTF8.GetString(plainText);
                            string[] str = decryptedData.Split(';');
                            // The same URL rebuild as in the duplicate check: the web application
                            // entry without its trailing slash, followed by the site path shown in
                            // the list.
                            string webApp = ddlWebApplication.SelectedItem.Text.Substring(0, ddlWebApplication.SelectedItem.Text.Length - 1);
                            string siteColl = webApp + ddlSiteCollection.SelectedItem.Text;
                            SPSite MyOsite = new SPSite(siteColl);
                            string siteCollectionID = Convert.ToString(MyOsite.ID);
                            MyOsite.Close();

                            if (str[1].ToString() == siteCollectionID.Replace("-", ""))
                            {
                                // The property name uses the dashed site ID, which matches the
                                // four-part split read by the duplicate check.
                                if (!frm.Properties.ContainsKey("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + siteCollectionID))
                                {

                                    if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                    {
                                        elevator = new SPSecurity.CodeToRunElevated(
                                       delegate
                                       {
                                           // As with the other scopes, the encrypted text is
                                           // stored, and getSiteCollectionLicenses later finds the
                                           // site again by decrypting it.
                                           frm.Properties.Add("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + siteCollectionID, txtLicenseKey.Text);
                                           frm.Update();
                                           getFarmLicenses();
                                           getServerLicenses();
                                           getSiteCollectionLicenses();
                                           txtLicenseKey.Text = "";
                                           string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                           Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                       });
                                        SPSecurity.RunWithElevatedPrivileges(elevator);
                                    }
                                    else
                                    {
                                        string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                    }
                                }

                                else
                                {
                                    if (DateTime.Now >= Convert.ToDateTime(str[4]) && DateTime.Now <= Convert.ToDateTime(str[5]))
                                    {
                                        elevator1 = new SPSecurity.CodeToRunElevated(
                                       delegate
                                       {
                                           frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_" + siteCollectionID] = txtLicenseKey.Text;
                                           frm.Update();
                                           txtLicenseKey.Text = "";
                                           getFarmLicenses();
                                           getServerLicenses();
                                           getSiteCollectionLicenses();
                                           string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "Activated");
                                           Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                       });
                                        SPSecurity.RunWithElevatedPrivileges(elevator1);
                                    }
                                    else
                                    {
                                        string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                                    }
                                }
                            }
                            else
                            {
                                string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                                Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Base64, decryption, missing-field, date-parsing and SharePoint errors
                        // from every branch end here, and all of them are reported as
                        // NotRegistered.
                        string errorMessage = ex.Message;
                        string scriptmsg = string.Format("function display() {{ message('{0}'); }};  SP.SOD.executeOrDelayUntilScriptLoaded(display, 'sp.ui.dialog.js'); ", "NotRegistered");
                        Page.ClientScript.RegisterStartupScript(typeof(LayoutsPageBase), Guid.NewGuid().ToString(), scriptmsg, true);
                    }
                }
            }

            catch (Exception)
            {

            }
            finally
            {

            }


        }
        #endregion

        #region loadWebAppList
        /// <summary>
        /// Adds one entry for each web application of every web service in the farm, using the URL
        /// of its Default zone; a web application without a Default-zone alternate URL is left out.
        /// The entry is the Uri string, which for a root address ends in a slash, and other methods
        /// rely on that slash when they trim or measure the entry. Entries are appended without
        /// clearing, so a caller that reloads must clear the list first.
        /// </summary>
        protected void loadWebAppList()
        {
            SPFarm farm = SPFarm.Local;
            foreach (SPService service in farm.Services)
            {
                SPWebService webservice = service as SPWebService;
                if (webservice != null)
                {
                    foreach (SPWebApplication webApp in webservice.WebApplications)
                    {
                        foreach (SPAlternateUrl alternateUrl in webApp.AlternateUrls)
                        {
                            if (alternateUrl.UrlZone == SPUrlZone.Default)
                            {
                                ddlWebApplication.Items.Add(alternateUrl.Uri.ToString());
                                // Only the first Default-zone URL of each web application is
                                // taken.
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region loadSiteCollectionList
        /// <summary>
        /// Rebuilds the site collection list for the selected web application, showing each site's
        /// path relative to it. The path is cut by length: for a 10-character entry ending in a
        /// slash, Substring(9) of a site URL made of the same first 9 characters plus /sites/a
        /// gives /sites/a, while the root site, whose URL is exactly those 9 characters, gives an
        /// empty string that is shown as /. The web application list must have a selected item;
        /// when it is empty, SelectedItem is null and the Lookup line throws.
        /// </summary>
        protected void loadSiteCollectionList()
        {
            ddlSiteCollection.Items.Clear();
            SPWebApplication webApp = SPWebApplication.Lookup(new Uri(ddlWebApplication.SelectedItem.Text));
            SPSiteCollection col = webApp.Sites;
            if (col != null)
            {
                foreach (SPSite site in col)
                {
                    int wLength = ddlWebApplication.SelectedItem.Text.Length;
                    string siteCollectionUrl = site.Url.Substring(wLength - 1);
                    if (siteCollectionUrl == "")
                    {
                        ddlSiteCollection.Items.Add("/");
                    }
                    else
                    {
                        ddlSiteCollection.Items.Add(siteCollectionUrl);
                    }
                    // Each SPSite enumerated from the collection is closed once its URL is read,
                    // so the loop does not leave every site object open.
                    site.Close();
                }
            }
        }
        #endregion

        #region ddlWebApplication_SelectedIndexChanged
        /// <summary>
        /// Reloads the site list for the new web application, whose first site then serves as the
        /// selection, and rebuilds both dialog links to name it. With no site collections, the
        /// links carry SiteColl=null; with no web application selected, neither branch runs and the
        /// links keep their previous target.
        /// </summary>
        protected void ddlWebApplication_SelectedIndexChanged(object sender, EventArgs e)
        {
            loadSiteCollectionList();
            if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
            }
            else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
            }
           
        }
        #endregion

        #region ddlSiteCollection_SelectedIndexChanged
        /// <summary>
        /// Page_Load has already built these links from the posted selection earlier in this
        /// request, so this handler produces the same target again.
        /// </summary>
        protected void ddlSiteCollection_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
            }
            else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
            {
                link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
            }
        }
        #endregion

        #region ddlLicenseType_SelectedIndexChanged
        /// <summary>
        /// Switching to Site Collection shows the selection table, enables both lists and reloads
        /// them from scratch; Clear comes first because loadWebAppList only appends, and without it
        /// entries would repeat on each switch. The first link is hidden in that mode, which leaves
        /// link1. Any other type hides the table and disables the lists but keeps their contents.
        /// </summary>
        protected void ddlLicenseType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlLicenseType.SelectedItem.Text == "Site Collection")
            {
                link.Visible = false;
                tblSitecollections.Visible = true;
                ddlWebApplication.Enabled = true;
                ddlSiteCollection.Enabled = true;
                ddlWebApplication.Items.Clear();
                ddlSiteCollection.Items.Clear();
                loadWebAppList();
                loadSiteCollectionList();
                if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem != null)
                {
                    link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                    link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=" + ddlSiteCollection.SelectedItem.Text + "')";
                }
                else if (ddlWebApplication.SelectedItem != null && ddlSiteCollection.SelectedItem == null)
                {
                    link.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                    link1.NavigateUrl = "javascript: ShowDialog('" + SPContext.Current.Site.RootWeb.Url + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + ddlWebApplication.SelectedItem.Text + "&SiteColl=null')";
                }
            }
            else
            {
                link.Visible = true;
                tblSitecollections.Visible = false;
                ddlWebApplication.Enabled = false;
                ddlSiteCollection.Enabled = false;
            }
        }
        #endregion

        #region getFarmLicenses
        /// <summary>
        /// Builds the farm grid, which has at most one row, from the bare-prefix property. The
        /// stored text is decrypted, and a row is added only when the type field is Farm and field
        /// 1 equals this farm's ID without dashes. Field 2 supplies the user count. The status is
        /// Invalid License before the start date in field 4, a count of remaining days before the
        /// end date in field 5, and License Expired after it.
        /// </summary>
        protected void getFarmLicenses()
        {
            #region Farm Licenses
            DataTable dt = new DataTable();
            dt.Columns.Add("Farm ID");
            dt.Columns.Add("No. of End Users Licensed");
            dt.Columns.Add("Status");
            string[] farmData = null;


            string daysRemaining = "";
            if (frm.Properties.Contains("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"))
            {
                string license = Convert.ToString(frm.Properties["Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License"]);
                byte[] cipherText = Convert.FromBase64String(license);
                byte[] plainText = null;
                plainText = myRsa.PublicDecryption(cipherText);
                string decryptedData = Encoding.UTF8.GetString(plainText);
                // A decryption result equal to the stored text is treated as not decrypted and
                // produces no row.
                if (decryptedData != license)
                {
                    farmData = decryptedData.Split(';');
                    if (farmData.Length > 0)
                    {
                        if (farmData[0] == "Farm")
                        {
                            if (Convert.ToString(frm.Id).Replace("-", "") == Convert.ToString(farmData[1]))
                            {
                                if (DateTime.Now < Convert.ToDateTime(farmData[4]))
                                {
                                    dt.Rows.Add(Convert.ToString(frm.Id), Convert.ToString(farmData[2]), "Invalid License");
                                }
                                else
                                {
                                    if (DateTime.Now < Convert.ToDateTime(farmData[5]))
                                    {
                                        // One day is added before whole days are taken, so a
                                        // partial day counts as a full one. An end 2.5 days away
                                        // becomes 3.5 days and shows as 3 Day(s) left, and an end
                                        // 3 hours away shows 1.
                                        TimeSpan span = Convert.ToDateTime(farmData[5]).Subtract(DateTime.Now);
                                        TimeSpan additionalDay = new TimeSpan(1, 0, 0, 0, 0);
                                        span = span.Add(additionalDay);
                                        daysRemaining = Convert.ToString(Math.Abs(span.Days));
                                        dt.Rows.Add(Convert.ToString(frm.Id), Convert.ToString(farmData[2]), daysRemaining + " Day(s) left");
                                    }
                                    else if (DateTime.Now > Convert.ToDateTime(farmData[5]))
                                    {
                                        dt.Rows.Add(Convert.ToString(frm.Id), Convert.ToString(farmData[2]), "License Expired");
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // Bound even when no row was added, so the grid shows an empty table instead of data
            // left from earlier.
            gvFarm.DataSource = dt;
            gvFarm.DataBind();

            #endregion
        }
        #endregion

        #region getServerLicenses
        /// <summary>
        /// Builds one row for each stored server key, found by the _Licenses text in the property
        /// name. Each key is decrypted and must have the type Server. The name and ID are filled
        /// only when an application-role server in the farm has the matching ID; otherwise the row
        /// still appears, with both cells empty. Failures on one key are swallowed, so the
        /// remaining keys are still listed.
        /// </summary>
        protected void getServerLicenses()
        {

            #region Server Licenses
            DataTable dt1 = new DataTable();
            dt1.Columns.Add("Server Name");
            dt1.Columns.Add("Server ID");
            dt1.Columns.Add("Status");
            // Null-padded to the property count, as in the click handler; the loop below skips the
            // empty slots.
            string[] licenseServerProperties = new string[frm.Properties.Count];
            int j = 0;
            string daysRemaining = "";
            foreach (DictionaryEntry x in frm.Properties)
            {
                if (Convert.ToString(x.Key).Contains("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Licenses"))
                {
                    licenseServerProperties[j] = Convert.ToString(x.Key);
                    j++;
                }
            }
            foreach (string license in licenseServerProperties)
            {
                if (!string.IsNullOrEmpty(license))
                {
                    // The stored value is the Base64 key text written by btnActivate_Click.
                    string licenseServer = Convert.ToString(frm.Properties[license]);
                    string[] serverData = null;
                    string ServerName = "";
                    string ServerID = "";

                    try
                    {

                        byte[] cipherText = Convert.FromBase64String(licenseServer);
                        byte[] plainText = null;
                        plainText = myRsa.PublicDecryption(cipherText);
                        string decryptedData = Encoding.UTF8.GetString(plainText);
                        if (decryptedData != licenseServer)
                        {
                            serverData = decryptedData.Split(';');
                            if (serverData.Length > 0)
                            {
                                if (serverData[0] == "Server")
                                {
                                    foreach (SPServer server in frm.Servers)
                                    {

                                        // Only servers whose role is Application can supply a name
                                        // and ID; a key that names a server with another role
                                        // gives a row with empty cells.
                                        if (server.Role == SPServerRole.Application)
                                            if (Convert.ToString(server.Id).Replace("-", "") == serverData[1])
                                            {
                                                ServerName = server.Name;
                                                ServerID = Convert.ToString(server.Id);
                                            }
                                    }

                                    // The same date rules and remaining-day arithmetic as the farm
                                    // grid.
                                    if (DateTime.Now < Convert.ToDateTime(serverData[4]))
                                    {
                                        dt1.Rows.Add(ServerName, ServerID, "Invalid License");
                                    }
                                    else
                                    {
                                        if (DateTime.Now < Convert.ToDateTime(serverData[5]))
                                        {
                                            TimeSpan span = Convert.ToDateTime(serverData[5]).Subtract(DateTime.Now);
                                            TimeSpan additionalDay = new TimeSpan(1, 0, 0, 0, 0);
                                            span = span.Add(additionalDay);
                                            daysRemaining = Convert.ToString(Math.Abs(span.Days));
                                            dt1.Rows.Add(ServerName, ServerID, daysRemaining + " Day(s) left");
                                        }
                                        else if (DateTime.Now > Convert.ToDateTime(serverData[5]))
                                        {
                                            dt1.Rows.Add(ServerName, ServerID, "License Expired");
                                        }
                                    }
                                }
                            }
                        }

                    }

                    catch (Exception)
                    {

                    }
                }
            }
            // Bound even when empty, so stale rows from the earlier binding in this request are
            // replaced.
            gvServers.DataSource = dt1;
            gvServers.DataBind();
            #endregion
        }
        #endregion

        #region getSiteCollectionLicenses
        /// <summary>
        /// Builds one row for each stored site collection key, found by the _License_ text in the
        /// name. For each key it walks every site collection of every content web application to
        /// find the one whose ID without dashes equals field 1, and takes that site's root web
        /// title, its URL and the user count from field 2. With no match, those cells stay empty
        /// and zero but the row is still added. The status follows the same date rules as the farm
        /// and server grids.
        /// </summary>
        protected void getSiteCollectionLicenses()
        {
            #region Site Collection Licenses
            DataTable dt2 = new DataTable();
            dt2.Columns.Add("Site Collection Title");
            dt2.Columns.Add("Site Collection Url");
            dt2.Columns.Add("No. of End Users Licensed");
            dt2.Columns.Add("Status");
            string[] licenseSCProperties = new string[frm.Properties.Count];
            int j = 0;
            string daysRemaining = "";
            foreach (DictionaryEntry x in frm.Properties)
            {
                if (Convert.ToString(x.Key).Contains("Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_License_"))
                {
                    licenseSCProperties[j] = Convert.ToString(x.Key);
                    j++;
                }
            }
            foreach (string license in licenseSCProperties)
            {
                if (!string.IsNullOrEmpty(license))
                {
                    string licenseSC = Convert.ToString(frm.Properties[license]);
                    string[] licenseSiteDetails = null;
                    string siteCollTitle = "";
                    string siteCollUrl = "";
                    int noOfUsers = 0;

                    try
                    {

                        byte[] cipherText = Convert.FromBase64String(licenseSC);
                        byte[] plainText = null;
                        plainText = myRsa.PublicDecryption(cipherText);
                        string decryptedData = Encoding.UTF8.GetString(plainText);
                        // A decryption result equal to the stored text is treated as not decrypted
                        // and produces no row, as in getFarmLicenses.
                        if (decryptedData != licenseSC)
                        {
                            licenseSiteDetails = decryptedData.Split(';');
                            if (licenseSiteDetails.Length > 0)
                            {
                                // This scan opens every site collection in the farm once for each
                                // stored key, so its cost grows with both counts.
                                foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
                                {
                                    foreach (SPSite site in webApp.Sites)
                                    {
                                        // A site that fails to open or read is skipped, and
                                        // finally disposes each SPSite whether or not it matched.
                                        try
                                        {
                                            if (Convert.ToString(site.ID).Replace("-", "") == licenseSiteDetails[1])
                                            {
                                                // The root web is opened only to read its title and
                                                // is closed straight afterwards.
                                                SPWeb w = site.OpenWeb();
                                                siteCollTitle = w.Title;
                                                siteCollUrl = site.Url;
                                                // A non-numeric field 2 throws here, and the inner
                                                // catch then skips this site, leaving the title and
                                                // URL as far as they were filled.
                                                noOfUsers = Convert.ToInt32(licenseSiteDetails[2]);
                                                w.Close();
                                            }
                                        }
                                        catch (Exception)
                                        { }
                                        finally
                                        {
                                            site.Dispose();
                                        }
                                    }
                                }


                                // Runs after the scan whether or not a site matched, so every key
                                // that decrypts and parses gets a row.
                                if (DateTime.Now < Convert.ToDateTime(licenseSiteDetails[4]))
                                {
                                    dt2.Rows.Add(siteCollTitle, siteCollUrl, noOfUsers, "Invalid License");
                                }
                                else
                                {
                                    if (DateTime.Now < Convert.ToDateTime(licenseSiteDetails[5]))
                                    {
                                        TimeSpan span = Convert.ToDateTime(licenseSiteDetails[5]).Subtract(DateTime.Now);
                                        TimeSpan additionalDay = new TimeSpan(1, 0, 0, 0, 0);
                                        span = span.Add(additionalDay);
                                        daysRemaining = Convert.ToString(Math.Abs(span.Days));
                                        dt2.Rows.Add(siteCollTitle, siteCollUrl, noOfUsers, daysRemaining + " Day(s) left");
                                    }
                                    else if (DateTime.Now > Convert.ToDateTime(licenseSiteDetails[5]))
                                    {
                                        dt2.Rows.Add(siteCollTitle, siteCollUrl, noOfUsers, "License Expired");
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                }
            }
            // Bound even when empty, so stale rows from the earlier binding in this request are
            // replaced.
            gvSiteCollections.DataSource = dt2;
            gvSiteCollections.DataBind();

            #endregion
        }
        #endregion

        #region gvSiteCollections_RowDataBound
        /// <summary>
        /// Colors the last cell of each data row, which holds the Status column in all three tables
        /// built above. It turns green for a remaining-day count, the only status that contains
        /// left, and red for Invalid License or License Expired. Header and footer rows are left
        /// alone. DataItem is a DataRowView because the grids are bound to DataTables.
        /// </summary>
        protected void gvSiteCollections_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView drv = e.Row.DataItem as DataRowView;
                if (drv["Status"].ToString().Contains("left"))
                {
                    e.Row.Cells[e.Row.Cells.Count - 1].ForeColor = System.Drawing.Color.Green;
                }
                else if (drv["Status"].ToString().Contains("Invalid License") || drv["Status"].ToString().Contains("License Expired"))
                {
                    e.Row.Cells[e.Row.Cells.Count - 1].ForeColor = System.Drawing.Color.Red;
                }
            }
        }
        #endregion
        #endregion Methods
    }
}
