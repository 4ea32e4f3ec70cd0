using Microsoft.SharePoint.Administration;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torvatec.Core.SharePoint.F.FarmAdmin
{	
	/// <summary>
	/// SharePoint Farm Key Value Store (SPPersistedObject.Properties). This is where we keep track of solution deployments and install dates.
	/// </summary>
    public partial class Key
    {   
	    /// <summary>
	    /// Enum Type for Suffix Key
	    /// </summary>
	    public enum PropertyKeySuffix
	    {
		    /// <summary>
		    /// Registration
		    /// </summary>
		    Registration,
            /// <summary>
            /// Version
            /// </summary>
		    Version,
            /// <summary>
            /// Assembly
            /// </summary>
		    Assembly,
            /// <summary>
            /// Licenses Key
            /// </summary>
		    LicenseKey,
            /// <summary>
            /// Install Date
            /// </summary>
		    InstallDate,
            /// <summary>
            /// Install Checksum of MSI File
            /// </summary>
            InstallCheckSum,
            /// <summary>
            /// Solution id of Wsp
            /// </summary>
            SolutionId,
        }	        

	    /// <summary>
	    /// Set Property from Farm to Current Solution
	    /// </summary>
	    /// <param name="currentFarm">Current Farm</param>
	    /// <param name="solutionID">Solution ID</param>
	    /// <param name="suffix">Which Key</param>
	    /// <param name="value">Which Value</param>
	    public static void Set(SPFarm currentFarm, Guid solutionID, Key.PropertyKeySuffix suffix, string value)
        {
	        // The key is "<prefix>.<solution id>.<suffix name>", so each solution gets one farm
	        // property per suffix and Set overwrites rather than duplicates it.
	        string searchString = Key.GetKeyNameSpace(solutionID, suffix);

	        // Add on an existing key would throw, so the key is checked first and an existing
	        // value is replaced through the indexer instead.
	        if (!currentFarm.Properties.ContainsKey(searchString))
	        {
		        currentFarm.Properties.Add(searchString, value);
		        // The value is written to the trace log as well, so anything stored here,
		        // including a licence key, ends up in the log.
		        DiagnosticsLogService.Trace("--> Added KeyValue " + searchString, value);
	        }
	        else
	        {
		        currentFarm.Properties[searchString] = value;
		        DiagnosticsLogService.Trace("--> Set KeyValue " + searchString, value);
	        }
        }

	    /// <summary>
	    /// Gets a Key Value from the Solution
	    /// </summary>
	    /// <param name="currentFarm">Curent Farm</param>
	    /// <param name="solutionID">Solution ID</param>
	    /// <param name="suffix">Which Key</param>
	    /// <returns></returns>
	    public static string Get(SPFarm currentFarm, Guid solutionID, Key.PropertyKeySuffix suffix)
        {
	        // A missing key and a key stored with a null value both come back as an empty string,
	        // so callers cannot tell them apart.
	        string returnValue = string.Empty;
	        string searchString = Key.GetKeyNameSpace(solutionID, suffix);

	        if (currentFarm.Properties.ContainsKey(searchString))
		        returnValue = Convert.ToString(currentFarm.Properties[searchString]);	        

	        return returnValue;
        }

        /// <summary>
        /// Gets all registered Farm Solution Key Values
        /// </summary>
        /// <param name="currentFarm"></param>
        /// <returns>Dictionary of all registered Farm Solution Key Values</returns>
        public static Dictionary<string, string> GetAllProperties(SPFarm currentFarm, Guid solutionId)
        {
            // The filter has no trailing dot and matching is a plain ordinal prefix test, so every
            // suffix key of this solution matches, as does any other key that starts with the same
            // text.
            string filter = string.Format("{0}.{1}", FarmRegTorvatecKeyPrefix, solutionId);
            Dictionary<string, string> dic = new Dictionary<string, string>();

            foreach (DictionaryEntry item in currentFarm.Properties)
            {
                // Farm property keys are objects, so they are turned into strings before the
                // prefix test; a null value comes back as an empty string.
                if (Convert.ToString(item.Key).StartsWith(filter))
                    dic.Add(Convert.ToString(item.Key),Convert.ToString(item.Value));
            }
            return dic;
        }

	    /// <summary>
	    /// Get the Property Key CombinationString for Lookup Actions
	    /// </summary>
	    /// <param name="solutionID">Solution ID</param>
	    /// <param name="type">Which of The Solution Properties</param>
	    /// <returns></returns>
	    public static string GetKeyNameSpace(Guid solutionID, Key.PropertyKeySuffix type)
	    {
		    string returnValue = string.Empty;
		    // The enum member name is used as the last segment, so renaming a PropertyKeySuffix
		    // member orphans values already stored under the old name.
		    returnValue = string.Format("{0}.{1}.{2}", FarmRegTorvatecKeyPrefix , solutionID, type);		

	        return returnValue;
	    }
    }
}
