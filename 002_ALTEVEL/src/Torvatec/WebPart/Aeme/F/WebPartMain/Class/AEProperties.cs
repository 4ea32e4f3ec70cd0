using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using System.Web.UI;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace Torvatec.WebPart.Aeme.F.WebPartMain.Class
{
    /// <summary>The class provides the methods to manage SharePoint properties settings</summary>
    /// <remarks>2014</remarks>
    internal class AEProperties
    {
        /// <summary>The property keys</summary>
        internal enum PropertyKey
        {
            DataSourceConfig,
            NavPosition,
            ShowBackButton,
            BackButtonImageUrl,
            ShowCloseButton,
            CloseButtonImageUrl
        }

        /// <summary>Save a property value to property bag</summary>
        /// <param name="web">The current web</param>
        /// <param name="parameter">The property key</param>
        /// <param name="value">The key value</param>
        /// <param name="sourceWebPartId">The source-webpart id</param>
        internal static void Save(SPWeb web, PropertyKey parameter, string sourceWebPartId, string value)
        {
            // The key holds the web id and the web part id, so each web part on each web keeps its
            // own values.
            string propertyBagKey = GetPropertyBagFullKey(web, parameter, sourceWebPartId);

            // Unsafe updates are needed for web.Update on a GET request; if Update throws, the
            // flag is left set to true.
            web.AllowUnsafeUpdates = true;

            if (web.AllProperties.Contains(propertyBagKey))
            {
                web.AllProperties[propertyBagKey] = value;
            }
            else
            {
                web.AllProperties.Add(propertyBagKey, value);
            }

            web.Update();

            web.AllowUnsafeUpdates = false;
        }

        /// <summary>Get property value from property bag</summary>
        /// <param name="web">The current web</param>
        /// <param name="parameter">The property key</param>
        /// <param name="sourceWebPartId">The source-webpart id</param>
        /// <returns>Value, if not exists string empty</returns>
        internal static string Get(SPWeb web, PropertyKey parameter, string sourceWebPartId)
        {
            //The value default value
            string returnValue = string.Empty;
            string propertyBagKey = GetPropertyBagFullKey(web, parameter, sourceWebPartId);

            //Get property value
            if (web.AllProperties.Contains(propertyBagKey))
            {
                // A stored null comes back as an empty string, the same as a missing key.
                returnValue = Convert.ToString(web.AllProperties[propertyBagKey]);
            }

            return returnValue;
        }

        /// <summary>Returns a value as XML-Stream (MemoryStream).</summary>
        /// <param name="web">The current web</param>
        /// <param name="property">The property key</param>
        /// <param name="sourceWebPartId">The source-webpart id</param>
        /// <returns>Value as XML-Stream</returns>
        internal static MemoryStream GetAsXmlStream(SPWeb web, PropertyKey property, string sourceWebPartId)
        {
            string value = AEProperties.Get(web, property, sourceWebPartId);

            // Returns null rather than an empty stream when nothing is stored, so callers must
            // check for null.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            byte[] valueBytes = Encoding.UTF8.GetBytes(value);
            return new MemoryStream(valueBytes);
        }

        /// <summary>Remove the property</summary>
        /// <param name="web">The current web</param>
        /// <param name="parameter">The property key to be removed</param>
        /// <param name="sourceWebPartId">The source-webpart id</param>
        internal static void Remove(SPWeb web, PropertyKey parameter, string sourceWebPartId)
        {

            web.AllowUnsafeUpdates = true;
            string propertyBagKey = GetPropertyBagFullKey(web, parameter, sourceWebPartId);
            // Removing a missing key does not fail; Update still runs.
            web.AllProperties.Remove(propertyBagKey);
            web.Update();
            web.AllowUnsafeUpdates = false;
        }

        /// <summary>Gets the property bag prefix</summary>
        /// <param name="web">The current website, to inherit the prefix</param>
        /// <returns>The inherited prefix</returns>
        protected static string GetPropertyBagPrefix(SPWeb web)
        {
            return "Torvatec.WebPart.AEME.F" + "_" + web.ID + "_";
        }

        /// <summary>The returns the property bag key</summary>
        /// <param name="web">The current website</param>
        /// <param name="sourceWebPartId">The ID of the source WebPart</param>
        /// <param name="parameter">The parameter associated with this bag</param>
        /// <returns>The property bag key</returns>
        internal static string GetPropertyBagFullKey(SPWeb web, PropertyKey parameter, string sourceWebPartId)
        {
            // Example: prefix "Torvatec.WebPart.AEME.F_{webId}_", part id "P1" and key NavPosition
            // give "Torvatec.WebPart.AEME.F_{webId}_P1_NavPosition".
            return string.Format("{0}{1}_{2}", GetPropertyBagPrefix(web), sourceWebPartId, parameter);
        }
    }
}
