using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using ALTEVEL.SharePoint.Core.AELog;
using ALTEVEL.SharePoint.Core.AEUtilities;
using ALTEVEL.SharePoint.Core.AEStyle;

namespace ALTEVEL.SharePoint.Core.AESolution
{
    /// <summary>
    /// List deploy
    /// </summary>
    public class AELists
    {
        #region Properties

        /// <summary>
        /// Gets List Item FormUrl
        /// </summary>
        /// <param name="listContentType">SPWeb</param>
        /// <param name="form">Form type</param>
        /// <param name="redirectUrl">Tthe redirect URL</param>
        /// <returns>Tthe Formular URL</returns>
        public static string ListItemFormUrl(SPContentType listContentType, PAGETYPE form, string redirectUrl)
        {
            // Extra query parameters to add after the base form URL.
            Dictionary<string, string> param = new Dictionary<string, string>();

            // Dialog variants need IsDlg=1 so the form opens in dialog mode.
            if (form == PAGETYPE.PAGE_DISPLAYFORMDIALOG ||
                form == PAGETYPE.PAGE_EDITFORMDIALOG ||
                form == PAGETYPE.PAGE_NEWFORMDIALOG ||
                form == PAGETYPE.PAGE_DIALOGVIEW)
            {
                // Added before the page type is mapped below, since mapping loses the dialog case.
                param.Add("IsDlg", "1");
            }

            // DispForm
            if (form == PAGETYPE.PAGE_DISPLAYFORMDIALOG)
            {
                // Maps dialog page types onto the matching normal form, because the list's form
                // lookup works on the normal types.
                form = PAGETYPE.PAGE_DISPLAYFORM;
            }

            // EditForm
            if (form == PAGETYPE.PAGE_EDITFORMDIALOG)
            {
                form = PAGETYPE.PAGE_EDITFORM;
            }

            // NewForm
            if (form == PAGETYPE.PAGE_NEWFORMDIALOG)
            {
                form = PAGETYPE.PAGE_NEWFORM;
            }

            // A list without a form of this type gives no URL.
            SPForm urlForm = listContentType.ParentList.Forms[form];

            if (urlForm != null)
            {
                // The redirect URL is URL-encoded, so its own query stays in the Source value.
                string formUrl = string.Format("{0}?ContentTypeId={1}&Source={2}", urlForm.ServerRelativeUrl, listContentType.Id, System.Web.HttpUtility.UrlEncode(redirectUrl));

                if (param.Count == 0)
                {
                    // Without dialog parameters the plain URL is returned as it is.
                    return formUrl;
                }

                return AECommonOps.UrlAddRequestParameter(formUrl, param);
            }

            // An empty string means the list has no form for the requested type.
            return string.Empty;
        }

        /// <summary>
        /// Gets List Item FormUrl
        /// </summary>
        /// <param name="list">SPList</param>
        /// <param name="itemId">Tthe item Id</param>
        /// <param name="form">Form type</param>
        /// <param name="redirectUrl">Tthe redirect URL</param>
        /// <returns>Tthe Formular URL</returns>
        public static string ListItemFormUrl(SPList list, int itemId, PAGETYPE form, string redirectUrl)
        {
            // The redirect URL is URL-encoded, so its own query stays in the Source value.
            string formUrl = list.Forms[form].ServerRelativeUrl;
            string url = string.Format("{0}?ID={1}&Source={2}", formUrl, itemId, System.Web.HttpUtility.UrlEncode(redirectUrl));
            return url;
        }

        #endregion

        #region Lists Methods

        /// <summary>
        /// Delete this List
        /// </summary>
        /// <param name="currentWeb">Web</param>
        /// <param name="relativeRootListUrl">Listname</param>
        /// <example>AEDSSolution.Lists.DeleteList(web, "/Lists/MyList");</example>
        public static void DeleteList(SPWeb currentWeb, string relativeRootListUrl)
        {
            AELog.AEUslLog logSolution = new AELog.AEUslLog(Parameters.AssemblyName);

            // Path is the site-relative URL of the web followed by the given list path, such as
            // /Lists/MyList.
            SPList deleteList = currentWeb.GetList(AESites.GetSiteRelativeUrl(currentWeb) + relativeRootListUrl);
            // Deletion has to be allowed and saved first, otherwise Delete fails for lists marked
            // as not deletable.
            deleteList.AllowDeletion = true;

            // needs to be commited
            deleteList.Update();

            // Fails if no list exists at the path, since GetList is not guarded here.
            deleteList.Delete();

            logSolution.WriteInfo("List successfully deleted", relativeRootListUrl);
        }

        /// <summary>
        /// Checks that a list with a given listname exists
        /// </summary>
        /// <param name="currentWeb">Web</param>
        /// <param name="relativeRootListUrl">List root relative URL</param>
        /// <returns>Return whether list exists</returns>
        /// <example>AEDSSolution.Lists.ListExists(web, ListTasks.ListRootServerRelativeUrl)</example>
        public static bool ListExists(SPWeb currentWeb, string relativeRootListUrl)
        {
            // Compares the root folder text with the given URL exactly, so case or a leading slash
            // must match.
            foreach (SPList loop in currentWeb.Lists)
            {
                if (loop.RootFolder.ToString() == relativeRootListUrl)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Set the allow delete flag
        /// </summary>
        /// <param name="currentWeb">Web</param>
        /// <param name="relativeRootListUrl">Lstname</param>
        /// <param name="allowDelete">Visibility</param>
        /// <example> AEDSSolution.Lists.SetListAllowDelete(web, FormsLibraryConfig.ListRootServerRelativeUrl, true);</example>
        public static void SetListAllowDelete(SPWeb currentWeb, string relativeRootListUrl, bool allowDelete)
        {
            // Does nothing when the list is missing.
            if (ListExists(currentWeb, relativeRootListUrl))
            {
                // Set whether the list may be deleted
                SPList existingList = currentWeb.GetList(AESites.GetSiteRelativeUrl(currentWeb) + relativeRootListUrl);

                existingList.AllowDeletion = allowDelete;
                existingList.Update();
            }
        }

        #endregion

        #region Content types

        /// <summary>
        /// Remove content type from List
        /// </summary>
        /// <param name="list">Type of the List</param>
        /// <param name="baseContentTypeId">Content type</param>
        /// <example> AEDSSolution.Lists.RemoveContentTypes(currentWeb.Lists[FormsLibraryConfig.ListRootServerRelativeUrl], FormsLibraryContentTypesIds.DocumentLibraryDocumentContentTypeId);</example>
        public static void RemoveContentTypes(SPList list, SPContentTypeId baseContentTypeId)
        {
            AELog.AEUslLog logSolution = new AELog.AEUslLog(Parameters.AssemblyName);

            // remove content type from list
            list.ContentTypes.Delete(AEContentTypes.GetContentType(list, baseContentTypeId.ToString()).Id);
            // Saves the list after removing the content type.
            list.Update();

            logSolution.WriteInfo(string.Format("Content type {0} removed from list", baseContentTypeId), list.Title);
        }

        /// <summary>
        /// Removes the default content types.
        /// </summary>
        /// <param name="list">The list</param>
        public static void RemoveDefaultContentTypes(SPList list)
        {
            AELog.AEUslLog logSolution = new AELog.AEUslLog(Parameters.AssemblyName);

            // Name is read before deletion so it can still be logged afterwards.
            string ctDelete = list.ContentTypes[0].Name;

            // remove content type from list
            list.ContentTypes[0].Delete();
            // Always removes the first content type in the list, whichever it is.
            list.Update();

            logSolution.WriteInfo(string.Format("Default content type {0} removed from list", ctDelete), list.Title);
        }

        /// <summary>
        /// Adds the content type.
        /// </summary>
        /// <param name="currentWeb">Web</param>
        /// <param name="list">the List</param>
        /// <param name="contentType">Content type</param>
        /// <example>AEDSSolution.Lists.AddContentType(currentWeb, documentLibrary, currentWeb.ContentTypes[constants.ListContentTypes.DocumentLibraryDocumentContentTypeId]);</example>
        public static void AddContentType(SPWeb currentWeb, SPList list, SPContentType contentType)
        {
            AELog.AEUslLog logSolution = new AELog.AEUslLog(Parameters.AssemblyName);

            // Adding a content type already on the list only writes a warning.
            if (AEContentTypes.ContentTypeExists(list, contentType.Id.ToString()))
            {
                logSolution.WriteWarning(string.Format("Content type {0} already exists in the list", contentType.Name), list.Title);
                return;
            }

            // No Update call follows; the list's content type collection saves the change.
            list.ContentTypes.Add(contentType);

            logSolution.WriteInfo(string.Format("Content type {0} added to list", contentType.Name), list.Title);
        }

        #endregion

        /// <summary>
        /// Adds the view field.
        /// </summary>
        /// <param name="list">the List</param>
        /// <param name="field">the field</param>
        /// <param name="listView">The list view</param>
        /// <example>AEDSSolution.Lists.AddViewField(documentLibrary, documentLibrary.Fields["DocumentApproved"], documentLibrary.DefaultView.ID);</example>
        public static void AddViewField(SPList list, SPField field, Guid listView)
        {
            // Fails if the view id is not on the list.
            SPView view = list.Views[listView];
            view.ViewFields.Add(field);
            view.Update();
        }

        #region Fields & Content types & Event receivers

        /// <summary>
        /// Updates the field the title.
        /// </summary>
        /// <param name="web">the Web</param>
        /// <param name="field">the  field</param>
        /// <param name="resxBaseFilename">The name of the resx file without the extension. If the file is include in project the .cs files needs to have the same namespace as the solution)</param>
        /// <param name="resxKey">The resx key</param>
        public static void UpdateFieldTitle(SPWeb web, SPField field, string resxBaseFilename, string resxKey)
        {
            AELog.AEUslLog logSolution = new AELog.AEUslLog(Parameters.AssemblyName);
            logSolution.WriteInfo("Change field title", field.InternalName);

            // Resource manager for the field title
            AELocalize locManager = new AELocalize(resxBaseFilename);

            // Base resource
            field.Title = string.Format("$Resources:{0}, {1}", resxBaseFilename, resxKey);
            // The title is first set to a $Resources token, then a text is written for each site
            // language.
            field.Update();

            // each language
            foreach (CultureInfo loopLanguage in AELocalize.GetSiteLanguages(web))
            {
                // The LCID goes through a string to become the unsigned id the resource lookup
                // needs.
                field.TitleResource.SetValueForUICulture(loopLanguage, locManager.GetSPResource(resxKey, uint.Parse(loopLanguage.LCID.ToString())));

                field.TitleResource.Update();
            }
        }

        /// <summary>
        /// Changes the content type display name and the localized display names.
        /// </summary>
        /// <param name="web">the Web</param>
        /// <param name="listContentType">the List Content Type</param>
        /// <param name="resxBaseFilename">The name of the resx file without the extension. If the file is include in project the .cs files needs to have the same namespace as the solution)</param>
        /// <param name="resxKey">The resx key</param>
        public static void UpdateContentTypeTitle(SPWeb web, SPContentType listContentType, string resxBaseFilename, string resxKey)
        {
            AELog.AEUslLog logSolution = new AELog.AEUslLog(Parameters.AssemblyName);
            logSolution.WriteInfo("Change content type display name", listContentType.Name);

            // Set the display name of the content type
            AELocalize locManager = new AELocalize(resxBaseFilename);

            // Base resource
            string defaultCultureResource = locManager.GetSPResource(resxKey);
            logSolution.WriteInfo("Setting base name", defaultCultureResource);
            // The base name is the resource text for the default culture.
            listContentType.Name = locManager.GetSPResource(resxKey);
            listContentType.Update();

            // each language
            foreach (CultureInfo loopLanguage in AELocalize.GetSiteLanguages(web))
            {
                // Each site language gets its own localized name.
                string specificCultureResource = locManager.GetSPResource(resxKey, uint.Parse(loopLanguage.LCID.ToString()));
                logSolution.WriteInfo("Setting localized name", specificCultureResource);

                listContentType.NameResource.SetValueForUICulture(loopLanguage, specificCultureResource);
                listContentType.NameResource.Update();
            }

            logSolution.WriteInfo("Change content type name", listContentType.Name);
        }

        #endregion

        #region Event receivers

        /// <summary>
        /// Adds the event receiver.
        /// </summary>
        /// <param name="list">the Web</param>
        /// <param name="name">The name.</param>
        /// <param name="productAssembly">The product assembly.</param>
        /// <param name="namespaceToReceiverCode">The namespace to receiver code.</param>
        /// <param name="type">The type.</param>
        /// <param name="syncType">Type of the synchronize.</param>
        /// <param name="sequenceNumber">The sequence number.</param>
        /// <example>FormsLibraryERSolution.Lists.AddEventReceiver(documentLibrary, FormsLibraryERDocumentItemAdded.Name, Assembly.GetExecutingAssembly(), FormsLibraryERDocumentItemAdded.Namespace, SPEventReceiverType.ItemAdded, SPEventReceiverSynchronization.Synchronous, 100);</example>
        public static void AddEventReceiver(SPList list, string name, Assembly productAssembly, string namespaceToReceiverCode, SPEventReceiverType type, SPEventReceiverSynchronization syncType, int sequenceNumber)
        {
            // Add Event Receiver to the list
            AELog.AEUslLog logSolution = new AELog.AEUslLog(Parameters.AssemblyName);

            // add new receiver
            SPEventReceiverDefinition newEvent = list.EventReceivers.Add();
            // The receiver class is found through the assembly full name and the given class name.
            newEvent.Assembly = productAssembly.FullName;
            newEvent.Class = namespaceToReceiverCode;
            newEvent.Name = name;
            newEvent.Type = type;
            newEvent.SequenceNumber = sequenceNumber;
            newEvent.Synchronization = syncType;
            // Saving the definition registers the receiver; calling again adds a second copy.
            newEvent.Update();

            logSolution.WriteInfo(string.Format("Add EventReceiver [{0}] to list", newEvent.Name), list.RootFolder.ServerRelativeUrl);
        }

        #endregion
    }
}
