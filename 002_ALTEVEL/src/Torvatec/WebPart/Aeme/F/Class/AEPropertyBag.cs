/*
 * Stores and reads string values in a web's AllProperties bag. Each key is built from a fixed
 * prefix, the web's ID and a PropertyKey name. The static Save, Get, Remove and RemoveAll methods
 * work on whichever SPWeb is passed in. An instance holds one web and turns its stored value into
 * a validated UTF-8 XML stream through GetConfigXmlStream. Failures are logged rather than thrown,
 * so callers see an empty string, a null stream or text gathered in UserDialogErrorOutput.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ALTEVEL.SharePoint.Core.AELog;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI.WebControls;
using System.Text;
using System.Web.UI;

namespace Torvatec.WebPart.Aeme.F.Class
{
    /// <summary>
    /// Gets Sets Remove ConfigXMLSource from SPWeb.AllProperties as Web Scoped Property
    /// </summary>
    internal class AEPropertyBag
    {
        #region PrivateVariables
        /// <summary>
        /// Web whose bag GetConfigXmlStream reads; the constructor sets it.
        /// </summary>
        private SPWeb web;
        /// <summary>
        /// Collects error text for the user; read it through UserDialogErrorOutput so each message
        /// starts on a new line.
        /// </summary>
        private StringBuilder userDialogErrorOutput = new StringBuilder();
        #endregion

        #region Enums
        /// <summary>
        /// Keys stored in the property bag
        /// </summary>
        internal enum PropertyKey
        {
            /// <summary>
            /// The member's name, not its number, becomes the end of the stored key, so renaming a
            /// member leaves values saved under the old name unreachable.
            /// </summary>
            KeySample1 = 0,
            KeySample2 = 1
        }
        #endregion

        #region Constructor
        /// <summary>
        /// property bag
        /// </summary>
        internal AEPropertyBag(SPWeb webContext)
        {
            Web = webContext;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Error message in Dialog Output
        /// </summary>
        internal StringBuilder UserDialogErrorOutput
        {
            // A builder that holds text gets a newline appended before it is returned, so the
            // caller's next Append starts a new line: "Error A", then Append("Error B"), gives
            // "Error A", a newline, then "Error B". An empty builder, or one holding only
            // newlines, is replaced by a new one. Every read of a non-empty builder adds one more
            // newline.
            get
            {
                // The emptiness test reads a copy without newlines; the builder keeps its own.
                var str = Convert.ToString(userDialogErrorOutput).Replace(Environment.NewLine, string.Empty);

                if (!string.IsNullOrEmpty(str))
                    return userDialogErrorOutput.AppendLine();
                else 
                return userDialogErrorOutput = new StringBuilder();
            }
            set
            {
                userDialogErrorOutput = value;
            }
        }
        #endregion

        #region Private properties
        /// <summary>
        /// SPWeb
        /// </summary>
        protected SPWeb Web
        {
            get
            {
                return web;
            }
            set
            {
                web = value;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Generate Prefix string for property bag
        /// </summary>
        /// <param name="web"></param>
        /// <returns></returns>
        internal static string GetPropertyBagPrefix(SPWeb web)
        {
            // Keys are scoped by web ID, e.g. "Torvatec.WebPart.AEME.F_<web guid>_KeySample1", so
            // webs never share values.
            return @"Torvatec.WebPart.AEME.F" + "_" + web.ID + "_";
        }

        /// <summary>
        /// Get ConfigStream from Property Bag
        /// </summary>
        /// <returns>MemoryStream</returns>
        internal MemoryStream GetConfigXmlStream(PropertyKey key)
        {
            AEUslLog uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");
            MemoryStream myConfigStream = null;

            try
            {
                // Get catches its own errors and returns an empty string, so a failed read and a
                // missing key both end here with a null stream.
                var stringXml = Get(Web, key);
                if (string.IsNullOrEmpty(stringXml))
                    return myConfigStream;

                // The XML is validated before any bytes are produced; invalid XML is logged,
                // reported to the user and gives null rather than a stream.
                AEXmlValidator validator = new AEXmlValidator(stringXml, AEXmlValidator.InputType.String);
                if (!validator.Validate())
                {
                    uslLog.WriteWarning("GetConfigXMLStream() Error", "Stored XML Source is corrupt");
                    UserDialogErrorOutput.Append("Error in stored XML: The source is corrupt and needs validation");
                    myConfigStream = null;
                }
                else
                {
                    // The stream wraps the UTF-8 bytes of the stored text and starts at position
                    // 0.
                    byte[] strArr = Encoding.UTF8.GetBytes(stringXml);
                    myConfigStream = new MemoryStream(strArr);
                }
            }
            catch(Exception ex)
            {
                // The message uses HTML line breaks because it is shown to the user in a dialog.
                UserDialogErrorOutput.Append("Exception Error in GetConfigXMLStream() </br>" + 
                    "Source: " + ex.Source + " </br>" +
                    "Message: " + ex.Message);
                uslLog.WriteException("MemoryStream()", ex, typeof(AEPropertyBag));
            }
            // Null means no stored value, invalid XML or an exception, so callers must check for
            // null before reading.
            return myConfigStream;
        }

        /// <summary>
        /// Saves a string to the web all properties bag
        /// </summary>
        internal static void Save(SPWeb web, PropertyKey parameter, string value)
        {
            AEUslLog uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");
            try
            {
                // The key layout matches Get's, so a value saved here is found there only for the
                // same web.
                string prefix = GetPropertyBagPrefix(web);
                var key = prefix + parameter;
                // Lets the update go through outside a validated form post; finally sets it back
                // to false even when Update throws.
                web.AllowUnsafeUpdates = true;
                
                // An existing key is overwritten through the indexer; Add is used only for a new
                // key.
                if (web.AllProperties.Contains(key))
                {
                    web.AllProperties[key] = value;
                }
                else
                {
                    web.AllProperties.Add(key, value);
                }
                // Changes to AllProperties are persisted only by this Update call.
                web.Update();
            }
            catch (Exception ex)
            {
                uslLog.WriteException("Save()", ex, typeof(AEPropertyBag));
            }
            finally
            {
                web.AllowUnsafeUpdates = false;
            }

        }

        /// <summary>
        /// Gets the string value from the current web all properties
        /// </summary>
        internal static string Get(SPWeb web, PropertyKey parameter)
        {
            String value = String.Empty;
            AEUslLog uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");
            try
            {
                string prefix = GetPropertyBagPrefix(web);
                string key = prefix + parameter;
                if (web.AllProperties.Contains(key))
                {
                    // Convert.ToString turns a stored null into an empty string, so a null value
                    // reads the same as a missing key.
                    value = Convert.ToString(web.AllProperties[key]);
                }
            }
            catch (Exception ex)
            {
                uslLog.WriteException("Get()", ex, typeof(AEPropertyBag));
            }
            return value;
        }

        /// <summary>
        /// Removed an item from the web all properties
        /// </summary>
        ///
        internal static void Remove(SPWeb web, PropertyKey parameter)
        {
            AEUslLog uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");
            try
            {
                web.AllowUnsafeUpdates = true;
                string prefix = GetPropertyBagPrefix(web);
                string key = prefix + parameter;
                web.AllProperties.Remove(key);
                web.Update();
            }
            catch (Exception ex)
            {
                uslLog.WriteException("Remove()", ex, typeof(AEPropertyBag));
            }
            finally
            {
                web.AllowUnsafeUpdates = false;
            }

        }

        /// <summary>
        /// Remove all items from the current web all properties
        /// </summary>

        internal static void RemoveAll(SPWeb web)
        {
            AEUslLog uslLog = new AEUslLog("Torvatec.WebPart.AEME.F");
            try
            {
                // Only keys with this web's prefix are matched, so other entries in the bag stay
                // untouched.
                string prefix = GetPropertyBagPrefix(web);
                // Keys are gathered first and removed afterwards because the property table cannot
                // change while it is being enumerated.
                List<string> deleteKeys = new List<string>();
                foreach (DictionaryEntry entry in web.AllProperties)
                {
                    var str = Convert.ToString(entry.Key);
                    if (str.StartsWith(prefix))
                        deleteKeys.Add(entry.Key.ToString());
                }

                if (deleteKeys.Count > 0)
                {
                    web.AllowUnsafeUpdates = true;
                    for (int i = 0; i < deleteKeys.Count; i++)
                    {
                        web.AllProperties.Remove(deleteKeys[i]);
                        // Each removal is saved and logged on its own, so an exception partway
                        // through keeps the earlier removals.
                        web.Update();
                        uslLog.WriteInfo("Removed Property Bag", deleteKeys[i]);
                    }
                }
                else
                {
                    uslLog.WriteInfo("Removed Property Bag", "No application properties exists");
                }
            }
            catch(Exception ex)
            {
                uslLog.WriteException("RemoveAll()", ex, typeof(AEPropertyBag));
            }
            finally
            {
                web.AllowUnsafeUpdates = false;
            }
        }
        #endregion
    }
}
