using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

using ALTEVEL.SharePoint.Core.AELog;
using ALTEVEL.SharePoint.Core.AEUtilities;
using System.Reflection;
using Torvatec.WebPart.Aeme.F.Class.Base;

namespace Torvatec.WebPart.Aeme.F.Features.Main
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("b354d072-bfdc-4fce-ad43-0eba61a06553")]
    public class MainEventReceiver : SPFeatureReceiver
    {

        //---------------
        #region Activate
        //---------------
        /// <summary>
        /// Occurs after a Feature is activated.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Every handler builds its own logger under the same source name so all feature events
            // are grouped together.
            AEUslLog logger = new AEUslLog("Torvatec.WebPart.AEME.F");
            try
            {
                // The cast yields null when the feature is not site scoped; the resulting
                // exception is caught and logged rather than failing activation.
                SPSite site = properties.Feature.Parent as SPSite;
                // Handlers catch all exceptions and only log them, so a failure here never stops
                // the feature operation.
                // The root web belongs to the site and is not disposed here.
                SPWeb web = site.RootWeb;
                {

                    logger.WriteInfo("FeatureActivated", "Starting", GetType().BaseType);
                    logger.WriteInfo("Executed by User", web.CurrentUser.LoginName);
                    logger.WriteInfo("Activated on Web", web.Url);
                }
            }
            catch (Exception ex)
            {
                logger.WriteException("FeatureActivated()", ex, GetType().BaseType);
            }
        }
        #endregion

        //-----------------
        #region Deactivate
        //-----------------
        /// <summary>
        /// Occurs when a Feature is deactivated.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            AEUslLog logger = new AEUslLog("Torvatec.WebPart.AEME.F");
            try
            {
                SPSite site = properties.Feature.Parent as SPSite;
                // The root web belongs to the site and is not disposed here.
                SPWeb web = site.RootWeb;
                {

                    logger.WriteInfo("FeatureDeactivating", "Starting");
                    logger.WriteInfo("Executed by User", web.CurrentUser.LoginName);
                    logger.WriteInfo("Deactivating on Web", web.Url);

                    // On deactivation the web part definition file is removed from the site
                    // collection gallery; the file name is the main web part namespace plus
                    // ".webPart".
                    AEBaseFeatureCleanUp.RemoveWebPartFromGallery(site, string.Format(@"{0}.webPart", "Torvatec.WebPart.Aeme.F.WebPartMain"));
                }
            }
            catch (Exception ex)
            {
                // A failed gallery removal is only logged, so deactivation still completes and the
                // gallery entry may remain.
                logger.WriteException("FeatureDeactivating", ex, GetType().BaseType);
            }
        }
        #endregion


        //-------------
        #region Install
        //-------------
        /// <summary>
        /// Occurs after a Feature is installed.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            AEUslLog logger = new AEUslLog("Torvatec.WebPart.AEME.F");
            // Unlike the other handlers this one has no catch, so an empty workspace aborts
            // installation.
            string workspace = AEBaseCommon.GetWorkspace;
            logger.WriteInfo("Using Build Workspace", workspace);
            // The workspace is logged before the check so an empty value is still recorded before
            // the exception.
            if (string.IsNullOrEmpty(workspace)) throw new Exception(string.Format("Error workspace build | {0}", "Could not resolve the build workspace configuration"));
        }
        #endregion


        //---------------
        #region Uninstall
        //---------------
        /// <summary>
        /// Occurs when a Feature is uninstalled.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // Uninstalling only logs; the solution information created below is not used
            // afterwards.
            AEUslLog logger = new AEUslLog("Torvatec.WebPart.AEME.F");
            try
            {
                logger.WriteInfo("FeatureUninstalling", "Starting");
                //Get SolutionInfo for sln
                SolutionInfo solutionInfo = new SolutionInfo(Assembly.GetExecutingAssembly(), "Torvatec.WebPart.Aeme.F");
            }
            catch (Exception ex)
            {
                logger.WriteException("FeatureUninstalling", ex, GetType().BaseType);
            }
        }
        #endregion


        //--------------------
        #region FeatureUpgrading
        //-------------------

        public override void FeatureUpgrading(SPFeatureReceiverProperties properties, string upgradeActionName, IDictionary<string, string> parameters)
        {
            AEUslLog logger = new AEUslLog("Torvatec.WebPart.AEME.F");

            try
            {
                // Same site scope assumption as activation; failures are logged and do not stop
                // the upgrade.
                SPSite site = properties.Feature.Parent as SPSite;
                // The root web belongs to the site and is not disposed here.
                SPWeb web = site.RootWeb;
                {
                    logger.WriteInfo("FeatureUpgrading", "Starting");
                    logger.WriteInfo("Executed by User", web.CurrentUser.LoginName);
                    logger.WriteInfo("Activated on Web", web.Url);
                }
            }
            catch (Exception ex)
            {
                logger.WriteException("FeatureUpgrading()", ex, GetType().BaseType);
            }
        }
        #endregion
    }
}
