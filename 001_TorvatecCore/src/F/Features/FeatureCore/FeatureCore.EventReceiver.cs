using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebControls;
using System.Collections.Generic;
using RaldaDex.Class;

namespace Torvatec.Core.F.Features.FeatureCore
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("353d0566-bfda-45d3-869a-d9a5c33d21f1")]
    public class FeatureCoreEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Each handler logs a start entry and a finish entry. The finally block writes "Finished"
        /// even when the try block throws.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                Usl.WriteInfo("FeatureActivated", "Starting");
            }
            catch (Exception ex)
            {
                // Only the logging calls sit inside the try block, so this catch mostly records a
                // failure in the logger itself.
                Usl.WriteException("FeatureActivated", ex);
            }
            finally
            {
                Usl.WriteInfo("FeatureActivated()", "Finished");
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                Usl.WriteInfo("FeatureDeactivating", "Starting");
            }
            catch (Exception ex)
            {
                Usl.WriteException("FeatureDeactivating", ex);
            }
            finally
            {
                Usl.WriteInfo("FeatureDeactivating()", "Finished");
            }
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            try
            {
                Usl.WriteInfo("FeatureInstalled", "Starting");
            }
            catch (Exception ex)
            {
                Usl.WriteException("FeatureInstalled", ex);
            }
            finally
            {
                Usl.WriteInfo("FeatureInstalled()", "Finished");
            }
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            try
            {
                Usl.WriteInfo("FeatureUninstalling", "Starting");
            }
            catch (Exception ex)
            {
                Usl.WriteException("FeatureUninstalling", ex);
            }
            finally
            {
                Usl.WriteInfo("FeatureUninstalling", "Finished");
            }
        }

        /// <summary>
        /// Records who ran the upgrade and on which site. The upgrade action name and parameters
        /// are not logged.
        /// </summary>
        public override void FeatureUpgrading(SPFeatureReceiverProperties properties, string upgradeActionName, IDictionary<string, string> parameters)
        {
            try
            {
                Usl.WriteInfo("FeatureUpgrading", "Starting");
                // The parent is cast to SPWeb. If the feature is scoped elsewhere, web is null and
                // the next line throws, which the catch then logs. The web belongs to the platform
                // and is not disposed here.
                var web = properties.Feature.Parent as SPWeb;
                {
                    // The method name parameter carries a label here, so the entry reads "Executed
                    // by User : login".
                    Usl.WriteInfo("Executed by User", web.CurrentUser.LoginName);
                    Usl.WriteInfo("Upgrading on Web", web.Url);
                }
            }
            catch (Exception ex)
            {
                Usl.WriteException("FeatureUpgrading()", ex);
            }
            finally
            {
                Usl.WriteInfo("FeatureUpgrading()", "Finished");
            }
        }
    }
}
