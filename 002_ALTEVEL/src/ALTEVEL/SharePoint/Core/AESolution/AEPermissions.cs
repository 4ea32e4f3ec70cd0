using System;
using System.Collections.Generic;
using ALTEVEL.SharePoint.Core.AELog;
using ALTEVEL.SharePoint.Core.AEUtilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;

namespace ALTEVEL.SharePoint.Core.AESolution
{
    /// <summary>
    /// Class to contain basic permission related methods to avoid duplicate code in all classes
    /// </summary>
    public class AEPermissions
    {
        #region class variables
        /// <summary>
        /// SharePoint Web
        /// </summary>
        protected SPWeb targetWeb;

        /// <summary>
        /// Reference to an Torvatec.SharePoint.Core.Logging.UslLog instance that abstracts away the actual logging
        /// implementation. More specifically in this solution template the Unified Solution Logging (USL)
        /// implementation.
        /// </summary>
        protected AEUslLog uslLog;

        /// <summary>
        /// Name of parent assembly
        /// </summary>
        protected string assemblyName;

        /// <summary>
        /// Get and Set Assembly Name
        /// </summary>
        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Sets necessary entitiies for this class
        /// </summary>
        public AEPermissions()
        {
            // Every instance logs under this fixed assembly name, whatever value AssemblyName is
            // given later.
            AssemblyName = "Torvatec.WebPart.AEME.F";

            uslLog = new AEUslLog(AssemblyName);

            // Requires a live SharePoint request context; outside one (timer job, feature
            // receiver) use the SPWeb overload instead.
            targetWeb = SPContext.Current.Web;
        }

        /// <summary>
        /// User defined constructor
        /// </summary>
        /// <param name="web"></param>
        public AEPermissions(SPWeb web)
        {
            AssemblyName = "Torvatec.WebPart.AEME.F";

            uslLog = new AEUslLog(AssemblyName);

            // The caller keeps ownership of the web; this class never disposes it.
            targetWeb = web;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Check for site privilegs
        /// </summary>
        public Boolean IsBuiltInAdmin
        {
            get
            {
                // Site collection or web administrators pass every permission check in this class
                // without any per-object test.
                if (targetWeb.UserIsSiteAdmin)
                    return true;
                if (targetWeb.UserIsWebAdmin)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Check for permission as per SPBasePermissions values
        /// </summary>
        /// <param name="currentList">Currently executing SPList</param>
        /// <param name="permission">SPBasePermissions value</param>
        /// <returns></returns>
        public bool HasPermissions(SPList currentList, SPBasePermissions permission)
        {
            // Administrators short-circuit here, so the list's own permission check is reached
            // only for other users.
            if (this.IsBuiltInAdmin)
            {
                return true;
            }
            // The check uses the current user of the list's parent web, which can differ from
            // targetWeb.
            if (currentList.DoesUserHavePermissions(currentList.ParentWeb.CurrentUser,
                    permission))
                return true;

            return false;
        }

        /// <summary>
        /// Specify permission as per SPBasePermissions values
        /// </summary>
        /// <param name="permission"></param>
        /// <returns></returns>
        public bool HasPermissions(SPBasePermissions permission)
        {
            if (this.IsBuiltInAdmin)
            {
                return true;
            }
            // Checked by login name against targetWeb rather than against the list or item.
            if (targetWeb.DoesUserHavePermissions(targetWeb.CurrentUser.LoginName, permission))
                return true;

            return false;
        }

        /// <summary>
        /// Specify permission as per SPBasePermissions values
        /// </summary>
        /// <param name="currentItem"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        public bool HasPermissions(SPListItem currentItem, SPBasePermissions permission)
        {
            if (this.IsBuiltInAdmin)
            {
                return true;
            }
            // The user comes from targetWeb while the permission is tested on the item, so both
            // should belong to the same web.
            if (currentItem.DoesUserHavePermissions(targetWeb.CurrentUser, permission))
                return true;

            return false;
        }

        /// <summary>
        /// Redirect user to Access Denied page if user does not have permission
        /// </summary>
        /// <param name="currentContext"></param>
        /// <param name="basePermission"></param>
        public static void RedirectIfPermissionNotMatch(HttpContext currentContext, SPBasePermissions basePermission)
        {
            // Unlike the instance checks, site and web administrators get no bypass here; only the
            // base permission counts.
            SPWeb currentWeb = SPContext.GetContext(currentContext).Web;

            if (!currentWeb.DoesUserHavePermissions(basePermission))
            {
                // HandleAccessDenied ends the response by redirecting to the access denied page.
                SPUtility.HandleAccessDenied(new UnauthorizedAccessException());
            }
        }

        /// <summary>
        /// Redirect to error page if accessing pages and feature from sub sites
        /// </summary>
        /// <param name="web">Site Reference</param>
        /// <param name="featureId">Feture Id of the feature where the page is deployed</param>
        public static void RedirectIfCrossSiteUrlCall(SPWeb web, Guid featureId)
        {
            string strActivatedAtRootSiteOnlyMsg = "Restriction: Pages are only accessible from the root site collection url";
            string strActivatedAtCurrentSiteOnlyMsg = "Restriction: Feature is not enabled on this site collection url";
            // The null and root checks share one message because both mean the page was not opened
            // from the root site collection url.
            if (web is null)
                SPUtility.TransferToErrorPage(strActivatedAtRootSiteOnlyMsg);
            if (!web.IsRootWeb)
                SPUtility.TransferToErrorPage(strActivatedAtRootSiteOnlyMsg);

            SPSite currentSite = web.Site;
            // The feature is looked up at site collection scope, so only site-scoped features are
            // found.
            SPFeature feature = currentSite.Features[featureId];
            if (feature is null)
                SPUtility.TransferToErrorPage(strActivatedAtCurrentSiteOnlyMsg);
            // A feature that is activated but whose definition is not Online is treated as not
            // enabled.
            if (feature.Definition.Status != SPObjectStatus.Online)
                SPUtility.TransferToErrorPage(strActivatedAtCurrentSiteOnlyMsg);
        }

        #region Permissions
        /// <summary>
        /// Add Permission to a SPList
        /// </summary>
        /// <param name="list">Target list to apply permissions</param>
        /// <param name="group">Group to add permision to</param>
        /// <param name="role">SPRoleType</param>
        public void AddPermissionToList(SPList list, SPGroup group, SPRoleType role)
        {
            // Inheritance is broken copying existing assignments and clearing child scopes, so
            // current access is kept before the group is added.
            list.BreakRoleInheritance(true, true);
            SPRoleAssignment roleAssignment = new SPRoleAssignment(group);
            SPRoleDefinition roleDefinition = list.ParentWeb.RoleDefinitions.GetByType(role);
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
            list.RoleAssignments.Add(roleAssignment);
            list.Update();
            uslLog.WriteInfo("Break inheritance and add permisson to list: " + list.Title, "Role: " + role.ToString());
        }

        /// <summary>
        /// Add Permission to a workflow to list
        /// </summary>
        /// <param name="list">Target list to apply permissions</param>
        /// <param name="workflowName">Workflow to be used</param>
        /// <param name="group">Group to add permision to</param>
        internal void AddPermissionWorkflowExectoList(SPList list, string workflowName, SPGroup group)
        {
            list.BreakRoleInheritance(true, true);
            SPRoleAssignment roleAssignment = new SPRoleAssignment(group);
            // The role definition is looked up by name, so workflowName must match an existing
            // role definition on the parent web.
            SPRoleDefinition roleDefinition = list.ParentWeb.RoleDefinitions[workflowName];
            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
            list.RoleAssignments.Add(roleAssignment);
            list.Update();
            uslLog.WriteInfo("Break inheritance and add permisson to list: " + list.Title, "Role: " + roleDefinition.Name);
        }

        /// <summary>
        /// Remove user permission groups from List
        /// </summary>
        /// <param name="list">Name of list</param>
        /// <param name="groupsToRemove">List of groups</param>
        internal void RemovePermissionGroups(SPList list, List<SPGroup> groupsToRemove)
        {
            // Inheritance is broken even when groupsToRemove is null, leaving the list with a
            // unique copy of its parent's permissions.
            list.BreakRoleInheritance(true, true);
            uslLog.WriteInfo("Permission inheritance removed from list", list.Title);
            if (groupsToRemove is null)
                return;

            foreach (SPGroup grp in groupsToRemove)
            {
                // Removing a group that has no assignment on the list is not checked beforehand.
                list.RoleAssignments.Remove(grp);
                uslLog.WriteInfo("SPGroup removed from list", list.Title);
            }
            list.Update();
        }
        #endregion
        #endregion
    }
}
