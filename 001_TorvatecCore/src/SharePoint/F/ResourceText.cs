using Torvatec.Core.SharePoint.F.Resources;

namespace Torvatec.Core.SharePoint.F
{
    /// <summary>
    /// Texts of the library, looked up in its Resource resource
    /// </summary>
    public class ResourceText
    {
        /// <summary>
        /// Gets the translation of a text, or the text itself when the resource has none
        /// </summary>
        /// <param name="text">The text, which is also its resource name</param>
        public static string Get(string text)
        {
            return ResourceText.GetString(text) ?? text;
        }

        /// <summary>
        /// Gets the resource string of a key; null when the resource has no such key
        /// </summary>
        /// <param name="key">The resource name</param>
        public static string GetString(string key)
        {
            return Resource.ResourceManager.GetString(key, Resource.Culture);
        }
    }
}
