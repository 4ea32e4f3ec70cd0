using Microsoft.SharePoint;
using ALTEVEL.SharePoint.Core.AELog;


namespace ALTEVEL.SharePoint.Core.AESolution
{
    /// <summary>
    /// PropertyBag class to store special values to SharePoint.
    /// 
    /// Generic property bag that allows storing any type of value.
    /// Contains data access layer to use the property bag.
    /// 
    /// Using direct web context for values with: AEPropertyBag(web, log).
    /// Using site context for values using: AEPropertyBag(site, log).
    /// </summary>
    public abstract class AEPropertyBag
    {
        protected ALTEVEL.SharePoint.Core.AELog.AEUslLog aeUslLog;
        protected SPWeb web;
        private readonly StoreLevel level;

        /// <summary>
        /// The level on which the property bag can be stored.
        /// </summary>
        protected enum StoreLevel
        {
            Web,
            Site
        }

        /// <summary>
        /// Constructor to access the property bag from the web site level.
        /// </summary>
        /// <param name="webContext">The specified SPWeb.</param>
        public AEPropertyBag(SPWeb webContext, ALTEVEL.SharePoint.Core.AELog.AEUslLog uslLogging)
        {
            // Set global variables
            this.web = webContext;
            // The web level adds the web ID to the prefix, so each web keeps its own values.
            this.level = StoreLevel.Web;
            this.aeUslLog = uslLogging;
        }

        /// <summary>
        /// Constructor to access the property bag from the site collection level.
        /// </summary>
        /// <param name="siteContext">The specified site collection.</param>
        public AEPropertyBag(SPSite siteContext, ALTEVEL.SharePoint.Core.AELog.AEUslLog uslLogging)
        {
            // Set global variables
            this.web = siteContext.RootWeb;
            // The site level stores in the root web without a web ID, so one value is shared by
            // the whole site collection.
            this.level = StoreLevel.Site;
            this.aeUslLog = uslLogging;
        }

        /// <summary>
        /// Gets the constant prefix used to all property bag items.
        /// </summary>
        /// <value>The property bag prefix as string.</value>
        public string GetPropertyBagPrefix
        {
            get
            {
                // Example: member Theme gives "Torvatec.WebPart.AEME.F_<web guid>_Theme" at web
                // level and "Torvatec.WebPart.AEME.F_Theme" at site level.
                if (this.level == StoreLevel.Web)
                    return string.Format("{0}_{1}_", "Torvatec.WebPart.AEME.F", web.ID);
                else if (this.level == StoreLevel.Site)
                    return string.Format("{0}_", "Torvatec.WebPart.AEME.F");
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Check if the key/value exists.
        /// </summary>
        public bool KeyExists(System.Enum parameter)
        {
            // Concatenating an enum uses its member name, so renaming a member orphans values
            // stored under the old name.
            string key = string.Concat(GetPropertyBagPrefix, parameter);

            if (web.AllProperties.ContainsKey(key))
                return true;

            return false;
        }
        /// <summary>
        /// Stores a property bag item.
        /// </summary>
        /// <param name="parameter">The key of the specified item.</param>
        /// <param name="value">The value of the specified item.</param>
        public void Save(System.Enum parameter, string value)
        {
            try
            {
                // Unsafe updates are allowed only inside this try, and the finally block switches
                // them off again even when Update throws.
                string key = string.Concat(GetPropertyBagPrefix, parameter);

                // turn on unsafe updates
                web.AllowUnsafeUpdates = true;
                // if key existed, overwrite it
                if (web.AllProperties.Contains(key))
                {
                    web.AllProperties[key] = value;
                    
                }
                else
                {
                    web.AllProperties.Add(key, value);
                }
                // save values to property bag
                web.Update();

            }
            catch (System.Exception ex)
            {
               // Failures are logged and swallowed, so the caller gets no sign that the value was
               // not saved.
               aeUslLog.WriteException("Save()", ex, typeof(ALTEVEL.SharePoint.Core.AESolution.AEPropertyBag));
            }
            finally
            {
                web.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// Gets a property bag item of the specified key.
        /// </summary>
        /// <param name="parameter">The key of the specified item.</param>
        /// <returns>The value of the specified item as string.</returns>
        public string Get(System.Enum parameter)
        {
            try
            {
                // A missing key, a failed read and a stored empty string all return string.Empty;
                // use KeyExists to tell them apart.
                string key = string.Concat(GetPropertyBagPrefix, parameter);

                if (web.AllProperties.Contains(key))
                    return System.Convert.ToString(web.AllProperties[key]);
            }
            catch (System.Exception ex)
            {
                aeUslLog.WriteException("Get()", ex, typeof(ALTEVEL.SharePoint.Core.AESolution.AEPropertyBag));
            }

            return string.Empty;
        }

        /// <summary>
        /// Remove a property bag item.
        /// </summary>
        /// <param name="parameter">The key of the specified item.</param>
        public void Remove(SPWeb web, System.Enum parameter)
        {
            try
            {
                this.web.AllowUnsafeUpdates = true;

                // The key is built from this instance's level and web, not from the web argument.
                string key = string.Concat(GetPropertyBagPrefix, parameter);

                // Removing a key that does not exist raises no error here.
                this.web.AllProperties.Remove(key);
                this.web.Update();
            }
            catch (System.Exception ex)
            {
                aeUslLog.WriteException("Remove()", ex, typeof(ALTEVEL.SharePoint.Core.AESolution.AEPropertyBag));
            }
            finally 
            {
                this.web.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// Removes all property bag items.
        /// </summary>
        public void RemoveAll()
        {
            // Keys are collected first, because removing entries while enumerating AllProperties
            // would break the enumeration.
            System.Collections.Generic.List<string> removingList = new System.Collections.Generic.List<string>();
            string key;

            foreach (System.Collections.DictionaryEntry entry in web.AllProperties)
            {
                key = System.Convert.ToString(entry.Key);
                // At site level the prefix is also the start of the root web's web-level keys,
                // which are kept.
                if (key.StartsWith(GetPropertyBagPrefix) && !(this.level == StoreLevel.Site && key.StartsWith(string.Format("{0}_{1}_", "Torvatec.WebPart.AEME.F", web.ID))))
                    removingList.Add(entry.Key.ToString());
            }

            if (removingList.Count > 0)
            {
                for (int i = 0; i < removingList.Count; i++)
                {
                    web.AllProperties.Remove(removingList[i]);
                    // Each removal is saved with its own Update call, so a failure partway leaves
                    // the earlier removals saved.
                    web.Update();

                    aeUslLog.WriteInfo("Property Bag removed", removingList[i]);
                }
            }
            else
            {
                // An empty match only logs a message; nothing is written to the web.
                aeUslLog.WriteInfo("Removed Property Bag", "No application properties exists");
            }
        }
    }
}
