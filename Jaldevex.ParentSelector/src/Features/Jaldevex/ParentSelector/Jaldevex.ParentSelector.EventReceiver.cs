using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;

namespace Jaldevex.ParentSelector.Features.Jaldevex.ParentSelector
{
    /// <summary>
    /// This class handles events raised during feature activation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be changed.
    /// </remarks>
    [Guid("00011fc2-5a4e-4afa-acc3-af8343f11999")]
    public class JaldevexEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Runs on every activation, but the farm property is written only on the first one, so
        /// later activations keep the original date.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Any failure, including missing rights, is swallowed so that activation never fails
            // over the date record.
            try
            {
                // Elevation is needed because farm properties can be changed only with farm-level
                // rights, which the activating user may lack.
                SPSecurity.RunWithElevatedPrivileges(
                    delegate()
                    {
                        var farm = SPFarm.Local;
                        if (!farm.Properties.ContainsKey(
                            "Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Date"
                            ))
                        {
                            farm.Properties.Add(
                                "Jaldevex_0fd392ce-bf1a-4084-9141-e0f136c05ea0_Date"
                            , Convert.ToString(DateTime.Now));
                            // Without Update the added property stays in memory only and is lost.
                            farm.Update();
                        }
                    });
            }
            catch (Exception)
            {
            }
        }
    }
}
