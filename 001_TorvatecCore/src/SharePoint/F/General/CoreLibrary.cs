/*
 * Works out whether the core solution is installed, deployed, registered and current enough on a
 * farm, and decides which Action is needed along with a message for the user. All of this happens
 * once, in the constructor: it scans the farm's solutions for CoreSolutionID, checks the
 * registration state through Initialize, reads the stored version through Key and compares it with
 * the required minimum in IsUpdateRequired. The read-only properties then return that snapshot,
 * and the final message is logged in every case, including when the check fails.
 */
using System;
using Microsoft.SharePoint.Administration;
using Torvatec.Core.SharePoint.F.FarmAdmin;
using Torvatec.Core.SharePoint.F.License;

namespace Torvatec.Core.SharePoint.F.General
{
    /// <summary>
    /// Results do not change after construction, so a fresh instance is needed to see later changes
    /// to the farm.
    /// </summary>
    public class CoreLibrary
    {
        protected string returnMessage;
        /// <summary>
        /// Set only on the registered path, so it stays null when the solution is missing,
        /// undeployed or never registered.
        /// </summary>
        protected string currentVersionInstalled;
        protected Action requiredAction;
        protected bool isAdded;
        protected bool isDeployed;
        /// <summary>
        /// Keeps its default value unless a matching solution is found and deployed.
        /// </summary>
        protected SPSolutionDeploymentState deploymentState;

        public CoreLibrary(SPFarm thisFarm, string minimumCoreProductVersion)
        {
            // These defaults stand when no solution in the farm has CoreSolutionID: the loop ends
            // without a match and the result is Install with the not-installed message.
            returnMessage = string.Format(ResourceText.Get("Solution {0}-{1} is not installed."),
                CoreLibrary.CoreSolutionName, CoreLibrary.CoreSolutionID);
            requiredAction = Action.Install;

            try
            {
                foreach (SPSolution thisSolution in thisFarm.Solutions)
                {
                    if (thisSolution.Id == CoreLibrary.CoreSolutionID)
                    {
                        isAdded = true;

                        if (thisSolution.Deployed)
                        {
                            isDeployed = true;
                            deploymentState = thisSolution.DeploymentState;

                            // The version is read only when a registration key exists; a deployed
                            // solution with no registration means Initialize.Set never ran, which
                            // is treated as an unfinished install.
                            if (Initialize.GetRegistrationStatus(thisFarm, CoreLibrary.CoreSolutionID) != Initialize.RegistrationStatus.NeverInstalled)
                            {
                                // This must be assigned before IsUpdateRequired runs, because that
                                // method reads CurrentVersionInstalled rather than taking the
                                // version as an argument.
                                currentVersionInstalled = Key.Get(thisFarm, CoreLibrary.CoreSolutionID, Key.PropertyKeySuffix.Version);

                                if (IsUpdateRequired(minimumCoreProductVersion))
                                {
                                    requiredAction = Action.Update;
                                    returnMessage = string.Format(ResourceText.Get("Solution {0}-{1} requires an update from version {2} to {3}."),
                                        CoreLibrary.CoreSolutionName, CoreLibrary.CoreSolutionID, CurrentVersionInstalled, minimumCoreProductVersion);
                                }
                                else
                                {
                                    requiredAction = Action.Nothing;
                                    returnMessage = string.Format(ResourceText.Get("Solution {0}-{1} is correctly installed and functioning (core library version {2})."),
                                        CoreLibrary.CoreSolutionName, CoreLibrary.CoreSolutionID, CurrentVersionInstalled);
                                }
                            }
                            else
                            {
                                requiredAction = Action.Repair;
                                returnMessage = string.Format(ResourceText.Get("Solution {0}-{1} requires completing installation."),
                                    CoreLibrary.CoreSolutionName, CoreLibrary.CoreSolutionID);
                            }
                        }
                        else
                        {
                            // The solution was added but is not deployed; this gives Repair but
                            // reuses the not-installed wording.
                            requiredAction = Action.Repair;
                            returnMessage = string.Format(ResourceText.Get("Solution {0}-{1} is not installed."),
                                CoreLibrary.CoreSolutionName, CoreLibrary.CoreSolutionID);
                        }

                        // Solution IDs are unique in the farm, so the scan stops at the first
                        // match.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure sends the result back to Install, including a null or malformed
                // version string thrown from IsUpdateRequired; isAdded and isDeployed keep
                // whatever was set before the throw.
                requiredAction = Action.Install;
                returnMessage = string.Format(ResourceText.Get("An unexpected condition occurred while checking the installation status of {0}-{1}.  Exception: {2}"),
                    CoreLibrary.CoreSolutionName, CoreLibrary.CoreSolutionID, e.Message);

            }

            // Runs on every path, so each construction leaves one log entry with the final
            // message.
            DiagnosticsLogService.WriteEvent("returnMessage=", ReturnMessage);
        }

        public string ReturnMessage
        {
            get { return returnMessage; }
        }

        public bool IsAdded
        {
            get { return isAdded; }
        }

        public bool IsDeployed
        {
            get { return isDeployed; }
        }

        public SPSolutionDeploymentState DeploymentState
        {
            get { return deploymentState; }
        }

        public string CurrentVersionInstalled
        {
            get { return currentVersionInstalled; }
        }

        public Action RequiredAction
        {
            get { return requiredAction; }
        }

        /// <summary>
        /// Builds a new Guid on each call from the same constant, so every caller compares against
        /// an equal value.
        /// </summary>
        public static Guid CoreSolutionID
        {
            get { return new Guid("E1699B95-4464-4069-B168-FADAA30ABBA9"); }
        }

        public static string CoreSolutionName
        {
            get { return "Torvatec.Core.SP"; }
        }

        internal bool IsUpdateRequired(string minimumCoreProductVersion)
        {
            string currentInstalled = CurrentVersionInstalled;

            if (new Version(minimumCoreProductVersion) > new Version(currentInstalled))
            {
                DiagnosticsLogService.WriteEvent("Current Version Installed greater than specified version.",
                    string.Format("Yes need to update  CoreLibInstalled {0}, CoreMinRequirments {1}", currentInstalled, minimumCoreProductVersion));
                return true;
            }
            else
            {
                DiagnosticsLogService.WriteEvent("Current Version Installed greater than specified version.",
                        string.Format("No need to update only in Repair mode CoreLibInstalled {0}, CoreMinRequirments {1}", currentInstalled, minimumCoreProductVersion));
                return false;
            }
        }

        /// <summary>
        /// The outcome the constructor reports for the core solution; Nothing means no action is
        /// required.
        /// </summary>
        public enum Action
        {
            Nothing,
            Install,
            Update,
            Repair
        }
    }
}
