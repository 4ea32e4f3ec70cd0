using System;
using Microsoft.SharePoint;

namespace ALTEVEL.SharePoint.Core.AESolution
{
    /// <summary>Content type lookups on lists</summary>
    public class AEContentTypes
    {
        /// <summary>
        /// Returns the list content type with the given id, or the closest one derived from it (a
        /// list copy of a site content type carries the site id as its prefix); null when none.
        /// </summary>
        public static SPContentType GetContentType(SPList list, string contentTypeId)
        {
            SPContentType found = null;

            foreach (SPContentType contentType in list.ContentTypes)
            {
                string id = contentType.Id.ToString();
                if (id.StartsWith(contentTypeId, StringComparison.OrdinalIgnoreCase) && (found == null || id.Length < found.Id.ToString().Length))
                {
                    found = contentType;
                }
            }

            return found;
        }

        /// <summary>Checks whether the list holds the content type or one derived from it</summary>
        public static bool ContentTypeExists(SPList list, string contentTypeId)
        {
            return GetContentType(list, contentTypeId) != null;
        }
    }
}
