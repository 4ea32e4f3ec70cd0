/*
 * Exercises AEPermissions on SPStandIn sites. A web admin grants a group a role on a list, and
 * checks then run as a signed-in reader. Members are also called by name through Invoke, and the
 * two static redirect guards are checked for the errors and status codes they produce. Each test
 * makes its user current before it creates AEPermissions, and the assertions then expect results
 * for that user.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ALTEVEL.SharePoint.Core.AESolution;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Torvatec.Tests.Altevel
{
    public class PermissionsTests : AltevelTest
    {
        /// <summary>
        /// Short aliases let the InlineData attributes below name these permissions, because
        /// attribute arguments must be compile-time constants.
        /// </summary>
        const SPBasePermissions View = SPBasePermissions.ViewListItems, Add = SPBasePermissions.AddListItems;

        /// <summary>
        /// Adds a user who is not a site admin and makes that user current. It returns the user so
        /// a caller can put it straight into a group.
        /// </summary>
        SPUser SignIn(string login)
        {
            SPUser user = SPStandIn.AddUser(Site, login, false);
            SPStandIn.SignIn(Site, user);
            return user;
        }

        [Fact]
        public void APageChecksItsUsers_AndGrantsAGroupOnAList()
        {
            SPList docs = NewList(Web, "Docs");
            SPUser reader = SPStandIn.AddUser(Site, @"TORVATEC\reader", false);
            SPGroup team = SPStandIn.AddGroup(Web, "Team", SPRoleType.Reader, reader);
            // Opening the page gives HttpContext.Current a request before the parameterless
            // AEPermissions is built.
            Open("http://127.0.0.1/Pages/a.aspx");

            var admin = new AEPermissions();
            Assert.True(admin.IsBuiltInAdmin);
            admin.AddPermissionToList(docs, team, SPRoleType.Contributor);
            SPStandIn.SignIn(Site, reader);
            var user = new AEPermissions(Web);

            Assert.False(user.IsBuiltInAdmin);
            // The list and item checks see the Contributor grant on Docs. The web-level checks see
            // only the Reader role the group holds on the web, so Add passes on Docs but fails on
            // the web.
            Assert.True(user.HasPermissions(docs, Add));
            Assert.True(user.HasPermissions(SPStandIn.AddFile(docs, "a.txt", null), SPBasePermissions.EditListItems));
            Assert.True(user.HasPermissions(View));
            Assert.False(user.HasPermissions(Add));
            // The grant is logged with the list title and the role name.
            Assert.Equal("Break inheritance and add permisson to list: Docs : Role: Contributor", Messages()[0]);
        }

        /// <summary>
        /// Administrator expects IsBuiltInAdmin to be true and Editor expects false. The user's
        /// group is removed from Docs, so the list itself denies View, and a true list check can
        /// come only from the admin result.
        /// </summary>
        [Theory]
        [InlineData(SPRoleType.Administrator, true)]
        [InlineData(SPRoleType.Editor, false)]
        public void IsBuiltInAdmin_HoldsForWebAdmins_WhosePermissionChecksSkipTheList(SPRoleType role, bool admin)
        {
            SPList docs = NewList(Web, "Docs");
            SPGroup group = SPStandIn.AddGroup(Web, "G", role, SignIn(@"TORVATEC\user"));
            var permissions = new AEPermissions(Web);

            // Removes the group's assignment from Docs, so the user has no grant left on that
            // list.
            Invoke(permissions, "RemovePermissionGroups", docs, new List<SPGroup> { group });

            Assert.False(docs.DoesUserHavePermissions(Web.CurrentUser, View));
            Assert.Equal(admin, permissions.IsBuiltInAdmin);
            Assert.Equal(admin, permissions.HasPermissions(docs, View));
            // The web-level View check passes for both roles, because each role includes View on
            // the web.
            Assert.True(permissions.HasPermissions(View));
        }

        [Fact]
        public void ListPermissions_WorkflowRoleByName_AndRemovingNoGroupsStillBreaksInheritance()
        {
            SPList docs = NewList(Web, "Docs"), other = NewList(Web, "Other");
            SPUser user = SignIn(@"TORVATEC\user");
            SPGroup flow = SPStandIn.AddGroup(Web, "Flow", SPRoleType.Reader, user);
            var permissions = new AEPermissions(Web);

            // The workflow role is named by its display name, "Contribute", not by an SPRoleType
            // value.
            Invoke(permissions, "AddPermissionWorkflowExectoList", docs, "Contribute", flow);
            // A null group list still breaks inheritance on Other, as the second expected message
            // shows.
            Invoke(permissions, "RemovePermissionGroups", other, null);
            // Late is added after Other stopped inheriting, so its Contributor role never reaches
            // Other. The Reader grant still gives View there, but not Add.
            SPStandIn.AddGroup(Web, "Late", SPRoleType.Contributor, user);

            Assert.True(docs.DoesUserHavePermissions(user, Add));
            Assert.False(other.DoesUserHavePermissions(user, Add));
            Assert.True(other.DoesUserHavePermissions(user, View));
            Assert.Equal(new[] { "Break inheritance and add permisson to list: Docs : Role: Contribute", "Permission inheritance removed from list : Other" }, Messages());
        }

        /// <summary>
        /// Reader includes View, so that case passes and keeps status 200. Add is not in Reader, so
        /// that case throws UnauthorizedAccessException and the response is 403.
        /// </summary>
        [Theory]
        [InlineData(View, false)]
        [InlineData(Add, true)]
        public void RedirectIfPermissionNotMatch_AnswersAccessDenied(SPBasePermissions needed, bool denied)
        {
            SPStandIn.AddGroup(Web, "Readers", SPRoleType.Reader, SignIn(@"TORVATEC\user"));
            Open("http://127.0.0.1/Pages/a.aspx");

            Exception error = Record.Exception(() => AEPermissions.RedirectIfPermissionNotMatch(HttpContext.Current, needed));

            Assert.Equal(denied, error is UnauthorizedAccessException);
            Assert.Equal(denied ? 403 : 200, HttpContext.Current.Response.StatusCode);
        }

        /// <summary>
        /// The call value picks the web and the feature state. Null and a subweb both fail the
        /// root-web rule. No activation, or an Offline definition, fails the feature rule. Only an
        /// Online definition on the root web passes without an exception.
        /// </summary>
        [Theory]
        [InlineData("null", "Restriction: Pages are only accessible from the root site collection url")]
        [InlineData("subweb", "Restriction: Pages are only accessible from the root site collection url")]
        [InlineData("nofeature", "Restriction: Feature is not enabled on this site collection url")]
        [InlineData("offline", "Restriction: Feature is not enabled on this site collection url")]
        [InlineData("online", null)]
        public void RedirectIfCrossSiteUrlCall_ShowsAnErrorOffTheRootWebOrWithoutTheOnlineSiteFeature(string call, string error)
        {
            Guid feature = Guid.NewGuid();
            // Only the offline and online cases activate the feature, and they differ only in the
            // definition status.
            if (call == "offline" || call == "online")
                SPStandIn.ActivateFeature(Site, feature, Guid.NewGuid()).Definition.Status = call == "online" ? SPObjectStatus.Online : SPObjectStatus.Offline;
            SPWeb web = call == "null" ? null : call == "subweb" ? SPStandIn.AddWeb(Site, "sub") : Web;

            Exception e = Record.Exception(() => AEPermissions.RedirectIfCrossSiteUrlCall(web, feature));

            // The value is null when nothing was thrown or when the exception is not an
            // SPException; the online case expects null.
            Assert.Equal(error, (e as SPException)?.Message);
        }
    }
}
