// Stands in for SharePoint: setup of the in-memory farm for the host example and tests. Not SharePoint API.
//   ResetFarm()                                            a fresh SPFarm.Local (no sites, no solutions)
//   SetBuildVersion(string version)                        SPFarm.Local.BuildVersion
//   AddSolution(Guid solutionId, string displayName, bool deployed) -> SPSolution in SPFarm.Local.Solutions
//   CreateSite(string url) -> SPSite                       site collection with its root web and web part gallery
//   AddWeb(SPSite site, string name) -> SPWeb              sub web at the site's path + "/" + name
//   AddUser(SPSite site, string login, bool isSiteAdmin) -> SPUser   (an existing login gets the new admin flag)
//   SignIn(SPSite site, SPUser user)                       the site's signed-in user (CurrentUser; null = anonymous)
//   AddGroup(SPWeb web, string name, SPRoleType role, params SPUser[] members) -> SPGroup, granted role on the web
//   AddFile(SPList list, string name, byte[] content) -> SPListItem   (e.g. in site.GetCatalog(WebPartCatalog))
//   AddField(SPList list, string internalName) -> SPField
//   AddView(SPList list, string title) -> Guid             id for list.Views[id]
//   AddWorkflowTemplate(SPWeb web, Guid baseId, string name, string instantiationUrl) -> SPWorkflowTemplate
//   AddServer(string address, SPServerRole role)           a server of the farm (SPFarm.Local.Servers)
//   AddLanguage(SPWeb web, int lcid)                       a supported UI culture of the web (SupportedUICultures)
//   GetValue(SPUserResource resource, int lcid) -> string  the value set for that culture (null when none)
//   ActivateFeature(object parent, Guid featureId, Guid solutionId) -> SPFeatureReceiverProperties (parent: SPSite or SPWeb)
using System;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public static class SPStandIn
    {
        public static void ResetFarm()
        {
            SPFarm.Local = new SPFarm();
            Microsoft.SharePoint.WebPartPages.PersonalizationStore.Clear();
        }

        public static void SetBuildVersion(string version) => SPFarm.Local.BuildVersion = new Version(version);

        public static SPSolution AddSolution(Guid solutionId, string displayName, bool deployed)
        {
            SPSolution solution = new SPSolution(solutionId, displayName, deployed);
            SPFarm.Local.Solutions.L.Add(solution);
            return solution;
        }

        public static SPSite CreateSite(string url)
        {
            SPSite site = SPSite.Create(url);
            if (SPFarm.Local.Sites.Any(s => s.Path.Equals(site.Path, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A site collection already exists at " + url);
            SPFarm.Local.Sites.Add(site);
            return site;
        }

        public static SPWeb AddWeb(SPSite site, string name)
        {
            SPWeb web = new SPWeb(site.Root, SPSite.Combine(site.ServerRelativeUrl, name), site.RootWeb);
            site.Root.Webs.Add(web);
            return web;
        }

        public static SPUser AddUser(SPSite site, string login, bool isSiteAdmin)
        {
            if (!site.Root.Users.TryGetValue(login, out SPUser user)) site.Root.Users[login] = user = new SPUser(login);
            user.IsSiteAdmin = isSiteAdmin;
            return user;
        }

        public static void SignIn(SPSite site, SPUser user) => site.Root.SignedIn = user;

        public static SPGroup AddGroup(SPWeb web, string name, SPRoleType role, params SPUser[] members)
        {
            SPGroup group = new SPGroup(name);
            group.Members.AddRange(members);
            SPRoleAssignment assignment = new SPRoleAssignment(group);
            assignment.RoleDefinitionBindings.Add(web.RoleDefinitions.GetByType(role));
            web.RoleAssignments.Add(assignment);
            return group;
        }

        public static SPListItem AddFile(SPList list, string name, byte[] content) => list.Items.Add(name, content);

        public static SPField AddField(SPList list, string internalName)
        {
            SPField field = new SPField(internalName);
            list.Fields.Add(field);
            return field;
        }

        public static Guid AddView(SPList list, string title)
        {
            SPView view = new SPView(title);
            list.Views.L.Add(view);
            return view.ID;
        }

        public static SPWorkflowTemplate AddWorkflowTemplate(SPWeb web, Guid baseId, string name, string instantiationUrl)
        {
            SPWorkflowTemplate template = new SPWorkflowTemplate(baseId, name, instantiationUrl);
            web.WorkflowTemplates.L.Add(template);
            return template;
        }

        public static void AddServer(string address, SPServerRole role) => SPFarm.Local.Servers.L.Add(new SPServer(address, role));

        public static void AddLanguage(SPWeb web, int lcid) => web.UICultures.Add(new CultureInfo(lcid));

        public static string GetValue(SPUserResource resource, int lcid) => resource.Values.TryGetValue(lcid, out string value) ? value : null;

        public static SPFeatureReceiverProperties ActivateFeature(object parent, Guid featureId, Guid solutionId)
        {
            SPFeatureCollection features = parent is SPWeb web ? web.Features : ((SPSite)parent).Features;
            if (features[featureId] != null) throw new SPException("The feature " + featureId + " is already activated.");
            SPFeature feature = new SPFeature(featureId, parent, new SPFeatureDefinition(solutionId));
            features.L.Add(feature);
            return new SPFeatureReceiverProperties(feature);
        }
    }
}
