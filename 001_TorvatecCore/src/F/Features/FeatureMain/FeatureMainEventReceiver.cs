namespace Torvatec.Core.F.Features.FeatureMain
{
    #region Using

    using Torvatec.Core.F.Class;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Torvatec.Core.SharePoint.F.FarmAdmin;
    using Torvatec.Core.SharePoint.F.General;
    using Torvatec.Core.SharePoint.F.License;
    using Torvatec.Core.F.Properties;

    #endregion Using

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("a898ccf0-03fe-4d28-a42d-04fc8b4016ce")]
    public class FeatureMainEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Feature activated event
        /// </summary>
        /// <param name="properties">Feature properties for event</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                AEBaseLog.WriteInfo("FeatureActivated", "activating...");

            }
            catch (Exception ex)
            {
                AEBaseLog.WriteException("FeatureActivated", ex);
            }
        }

        /// <summary>
        /// Feature deactivating event
        /// </summary>
        /// <param name="properties">Feature properties for event</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                AEBaseLog.WriteInfo("FeatureDeactivating", "deactivating...");   
            }
            catch (Exception ex)
            {
                AEBaseLog.WriteException("FeatureUpgrading", ex); 
            }
        }

        /// <summary>
        ///  Feature installed event
        /// </summary>
        /// <param name="properties">Feature properties for event</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            AEBaseLog.WriteInfo("FeatureInstalled", "installing...");
            string buildConfig = string.Empty;
            #if DOTNET35
                buildConfig = "DOTNET35";
            #endif

            #if DOTNET40
                buildConfig = "DOTNET40";
            #endif
                AEBaseLog.WriteInfo("buildConfig", buildConfig);
                Compatibility requiredCompatibility = new Compatibility(buildConfig,Resources.Compatibility);
                AEBaseLog.WriteInfo("installedSPVersion", string.Format("Installed SP Version: {0}, Installed SP Edition: {1}", SPVersion.ProductVersionLong, SPVersion.GetInstalledEdition().ToString()));
                AEBaseLog.WriteInfo("IsCompatible", requiredCompatibility.GetResultMessage());

                if (!requiredCompatibility.IsCompatible)
                {
                    // throw an exception to prevent the installation in an incompatible environment
                    throw new SPException(requiredCompatibility.GetResultMessage());
                }

            try
            {
                //// solution information in build time
                SolutionInfo farmSol = new SolutionInfo(Assembly.GetExecutingAssembly(), "AnTorvatecCore");
                var solId = farmSol.SolutionsId;
                var pCode = farmSol.ProductCode;
                var pVersion = farmSol.ProductVersion;
                var aName = Assembly.GetExecutingAssembly().FullName;

                var nonRelias = string.Empty;
                AEBaseLog.WriteInfo("Solution-ID:", solId.ToString());
                AEBaseLog.WriteInfo("AssemblyName:", aName);
                AEBaseLog.WriteInfo("NonRealisePart:", nonRelias);
                AEBaseLog.WriteInfo("ProductCode:", pCode);
                AEBaseLog.WriteInfo("ProductVersion:", pVersion);
                
                Initialize.Set(solId, aName, pVersion, nonRelias);
            }
            catch (Exception ex)
            {
                AEBaseLog.WriteException("FeatureInstalled", ex, GetType().BaseType);
                throw new Exception("Solution-ID needed! " + ex.Message);
            }
        }

        /// <summary>
        ///  Feature uninstalling event
        /// </summary>
        /// <param name="properties">Feature properties for event</param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            AEBaseLog.WriteInfo("FeatureUninstalling", "uninstalling...");

            SPFarm farm = SPFarm.Local;
            
            Assembly assembly = Assembly.GetExecutingAssembly();
            AEBaseLog.WriteInfo("AssemblyName:", assembly.GetName().FullName);
            var solutions = new Solutions(farm);
            bool hasCoreDependency = solutions.HasCoreDependency(properties.Definition.SolutionId);
            if (!hasCoreDependency)
                AEBaseLog.WriteInfo("WriteCheckedDependencyError", "No core dependency found");
            else
                AEBaseLog.WriteWarning("Error wrile retracting! Core assemblies are used by another feature or solution.", solutions.ReturnMessage);

            AEBaseLog.WriteInfo("Initialize.Reset entrys", "Try to reset to regedit");

            Initialize.Reset(properties.Definition.SolutionId);
        }

        /// <summary>
        ///  Feature upgrading event.
        /// </summary>
        /// <param name="properties">Feature properties for event</param>
        public override void FeatureUpgrading(
            SPFeatureReceiverProperties properties,
            string upgradeActionName,
            IDictionary<string, string> parameters)
        {
            try
            {
                AEBaseLog.WriteInfo("FeatureUpgrading", "upgrading");
                SPSite site = properties.Feature.Parent as SPSite;

                 // The root web belongs to the site and is not disposed here.
                 SPWeb web = site.RootWeb;
                 {
                    AEBaseLog.WriteInfo("CurrentUser:", web.CurrentUser.LoginName);
                    AEBaseLog.WriteInfo("Web URL:", web.Url);
                 }

                 var solInfo = new SolutionInfo(Assembly.GetExecutingAssembly(), "AnTorvatecCore");
                 Initialize.Set(properties.Definition.SolutionId, solInfo.AssemblyFullName, solInfo.ProductVersion, string.Empty);
            }
            catch (Exception ex)
            {
                AEBaseLog.WriteException("FeatureUpgrading", ex);
            }
        }
    }
}
