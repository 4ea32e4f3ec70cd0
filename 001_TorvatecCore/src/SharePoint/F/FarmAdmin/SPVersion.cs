using Microsoft.Win32;
using SPAdmin = Microsoft.SharePoint.Administration;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
	/// <summary>
	/// SharePoint Version-Build Class
	/// </summary>
    public partial class SPVersion
    {
	    #region SharePoint Version-Build

	    private static Hashtable SPVersionStringMap;
	    private static readonly object SPVersionStringMapLock = new object();

	    /// <summary>
	    /// SharePoint Base Edition
	    /// </summary>
	    public enum BaseEdition
	    {
		    /// <summary>
		    /// Foundation Edition
		    /// </summary>
		    Foundation = 0,
		    /// <summary>
		    /// Standard Edition
		    /// </summary>
		    Standard = 1,
		    /// <summary>
		    /// Enterprise Edition
		    /// </summary>
		    Enterprise = 2
	    }

	    /// <summary>
	    /// SharePoint Editions
	    /// </summary>
	    public enum Editions
	    {
		    /// <summary>
		    /// 2010 Foundation
		    /// </summary>
		    SharePointFoundation2010,
		    /// <summary>
		    /// 2010 Search Server Express
		    /// </summary>
		    SearchServerExpress2010,
		    /// <summary>
		    /// 2010 Server Standard Trial
		    /// </summary>
		    SharePointServer2010StandardTrial,
		    /// <summary>
		    /// 2010 Server Standard
		    /// </summary>
		    SharePointServer2010Standard,
		    /// <summary>
		    /// 2010 Server Enterprise Trial
		    /// </summary>
		    SharePointServer2010EnterpriseTrial,
		    /// <summary>
		    /// 2010 Server Enterprise
		    /// </summary>
		    SharePointServer2010Enterprise,
		    /// <summary>
		    /// 2010 Search Server Trial
		    /// </summary>
		    SearchServer2010Trial,
		    /// <summary>
		    /// 2010 Search Server
		    /// </summary>
		    SearchServer2010,
		    /// <summary>
		    /// 2010 Project Server Trial
		    /// </summary>
		    ProjectServer2010Trial,
		    /// <summary>
		    /// 2010 Project Server
		    /// </summary>
		    ProjectServer2010,
		    /// <summary>
		    /// 2010 Office Web Companions
		    /// </summary>
		    OfficeWebCompanions2010,
		    /// <summary>
		    /// 2013 Foundation
		    /// </summary>
		    SharePointFoundation2013,
		    /// <summary>
		    /// 2013 Server Standard
		    /// </summary>
		    SharePointServer2013Standard,
		    /// <summary>
		    /// 2013 Server Standard Trial
		    /// </summary>
		    SharePointServer2013StandardTrial,
		    /// <summary>
		    /// 2013 Server Enterprise
		    /// </summary>
		    SharePointServer2013Enterprise,
		    /// <summary>
		    /// 2013 Server Enterprise Trial
		    /// </summary>
		    SharePointServer2013EnterpriseTrial,
		    /// <summary>
		    /// 2013 Project Server
		    /// </summary>
		    ProjectServer2013,
		    /// <summary>
		    /// 2013 Project Server Trial
		    /// </summary>
		    ProjectServer2013Trial,
		    /// <summary>
		    /// 2013 Office Web Apps Server
		    /// </summary>
		    MicrosoftOfficeWebAppsServer2013
	    }

	    /// <summary>
	    /// Gets Installed Base Edition
	    /// </summary>
	    /// <returns>BaseEdition of Installed</returns>
	    public static BaseEdition GetInstalledEdition()
	    {
		    // Read SharePoint Version from Registry
		    List<Editions> localEditions = GetSPVersionRegistry();
		    // Every registry edition is turned into a base edition; the highest one present wins,
		    // with Foundation as the fallback when the list is empty.
		    List<BaseEdition> baseEditions = new List<BaseEdition>();
    		
		    // Convert Detailed Version to Base-Edition
		    for (int i = 0; i < localEditions.Count; i++)
			    baseEditions.Add(ConvertShortRegVersionToBaseEdition(localEditions[i]));
    		
		    if (baseEditions.Contains(BaseEdition.Enterprise))
			    return BaseEdition.Enterprise;
		    else if (baseEditions.Contains(BaseEdition.Standard))
			    return BaseEdition.Standard;
		    else
			    return BaseEdition.Foundation;		
	    }

	    /// <summary>
	    /// Gets Hashtable for SharePoint Version Mapping
	    /// </summary>
	    /// <returns></returns>
	    private static Hashtable GetSPVersionsFromString()
	    {
		    // The map is built lazily on first use and then reused; it is built under a lock, so a
		    // concurrent first use waits for the full map.
		    lock (SPVersionStringMapLock)
		    if (SPVersionStringMap == null)
		    {
			    SPVersionStringMap = new Hashtable();
			    SPVersionStringMap.Add(SharePointFoundation2010Key, Editions.SharePointFoundation2010);
			    SPVersionStringMap.Add(SearchServerExpress2010Key, Editions.SearchServerExpress2010);
			    SPVersionStringMap.Add(SharePointServer2010StandardTrialKey, Editions.SharePointServer2010StandardTrial);
			    SPVersionStringMap.Add(SharePointServer2010StandardKey, Editions.SharePointServer2010Standard);
			    SPVersionStringMap.Add(SharePointServer2010EnterpriseTrialKey, Editions.SharePointServer2010EnterpriseTrial);
			    SPVersionStringMap.Add(SharePointServer2010EnterpriseKey, Editions.SharePointServer2010Enterprise);
			    SPVersionStringMap.Add(SearchServer2010TrialKey, Editions.SearchServer2010Trial);
			    SPVersionStringMap.Add(SearchServer2010Key, Editions.SearchServer2010);
			    SPVersionStringMap.Add(ProjectServer2010TrialKey, Editions.ProjectServer2010Trial);
			    SPVersionStringMap.Add(ProjectServer2010Key, Editions.ProjectServer2010);
			    SPVersionStringMap.Add(OfficeWebCompanions2010Key, Editions.OfficeWebCompanions2010);
			    SPVersionStringMap.Add(SharePointFoundation2013Key, Editions.SharePointFoundation2013);
			    SPVersionStringMap.Add(SharePointServer2013StandardKey, Editions.SharePointServer2013Standard);
			    SPVersionStringMap.Add(SharePointServer2013StandardTrialKey, Editions.SharePointServer2013StandardTrial);
			    SPVersionStringMap.Add(SharePointServer2013EnterpriseKey, Editions.SharePointServer2013Enterprise);
			    SPVersionStringMap.Add(SharePointServer2013EnterpriseTrialKey, Editions.SharePointServer2013EnterpriseTrial);
			    SPVersionStringMap.Add(ProjectServer2013Key, Editions.ProjectServer2013);
			    SPVersionStringMap.Add(ProjectServer2013TrialKey, Editions.ProjectServer2013Trial);
			    SPVersionStringMap.Add(MicrosoftOfficeWebAppsServer2013Key, Editions.MicrosoftOfficeWebAppsServer2013);
		    }
		    return SPVersionStringMap;

	    }

	    /// <summary>
	    /// Gets a List of SPVersion from Registry
	    /// </summary>
	    /// <returns>List of Detailed SharePoint Version</returns>
	    private static List<Editions> GetSPVersionRegistry()
	    {   
		    List<Editions> localEditions = new List<Editions>();
		    string key = string.Empty;
		    int majorBuild;	

		    majorBuild = ProductVersionLong;	
    		
		    // Only the 2010 and 2013 product lines have a registry key here; any other year is
		    // logged and gives an empty list, which GetInstalledEdition turns into Foundation.
		    switch (majorBuild)
		    {
			    case 2010:
				    key = Microsoft14Key;
				    break;			

			    case 2013:
				    key = Microsoft150Key;
				    break;

			    default:
				    DiagnosticsLogService.TraceWarning("<GetProductEdition failed to Determine a Valid MajorBuild>", ProductVersionLong.ToString());
				    return localEditions;
		    }
    		
		    try
		    {
			    // The key is opened read-only. If it is missing, OpenSubKey returns null,
			    // GetValueNames then throws, and the outer catch logs it and an empty list is
			    // returned.
			    using (RegistryKey officeKey = Registry.LocalMachine.OpenSubKey(key, false))
			    {
				    foreach (string valueName in officeKey.GetValueNames())
				    {
					    // Each value is handled on its own, so one bad value, such as a non-string
					    // value that makes name null, is logged and skipped while the rest are
					    // still read.
					    try
					    {
						    string name = officeKey.GetValue(valueName) as string;
						    // Hashtable returns null for an unknown key instead of throwing, so
						    // unknown registry strings fall through to the warning branch.
						    if (GetSPVersionsFromString()[name] != null)
							    {
							    localEditions.Add((Editions)GetSPVersionsFromString()[name]);
							    DiagnosticsLogService.Trace("<Registry Version Read SPVersion>", GetSPVersionsFromString()[name].ToString());
							    }
						    else
						    {
							    DiagnosticsLogService.TraceWarning("<Version not included in the Switch!?>", name);						
						    }
					    }
					    catch (Exception ex)
					    {
						    DiagnosticsLogService.Trace(Resources.Constants.MSG_ERROR_REGKEY_COULDNOT_BE_FOUND, ex, typeof(SPVersion));
					    }
				    }
			    }
		    }
		    catch (Exception ex)
		    {
			    DiagnosticsLogService.Trace(Resources.Constants.MSG_ERROR_REGKEY_COULDNOT_BE_FOUND, ex, typeof(SPVersion));
		    }	    

		    return localEditions;
	    }

    #region Helper Methods

	    public static int ProductVersionLong 
	    {
		    get 
		    {
			    SPAdmin.SPFarm farm = SPAdmin.SPFarm.Local;
			    string buildVersion =  System.Convert.ToString(farm.BuildVersion);
			    // The first two characters of the build version are the major number, for example
			    // "15.0.4569.1000" gives 15, which becomes 2013.
			    return ConvertSPVersionShortToLong(int.Parse(buildVersion.Substring(0,2)));			
		    }		    
	    }

	    public static int ProductVersionShort 
	    {
		    get 
		    {   
			    SPAdmin.SPFarm farm = SPAdmin.SPFarm.Local;
			    string productVersionShort =  System.Convert.ToString(farm.BuildVersion).Substring(0,2);
			    // This gives the raw major number, for example 14 for a 2010 farm, without
			    // converting it to a year.
			    return System.Convert.ToInt16(productVersionShort); 
		    }
	    }	
	    public static string SPBuild 
	    { 
		    get 
		    {   
			    SPAdmin.SPFarm farm = SPAdmin.SPFarm.Local;
			    return System.Convert.ToString(farm.BuildVersion); 
		    }
	    }

	    /// <summary>
	    /// Converts Detailed Edition to Base-Edition
	    /// </summary>
	    /// <param name="edition"></param>
	    /// <returns></returns>
	    private static BaseEdition ConvertShortRegVersionToBaseEdition(Editions edition)
	    {
		    // Only the Server Standard and Enterprise editions, trial or not, rank above
		    // Foundation; Search, Project and Web Apps servers all count as Foundation.
		    switch (edition)
		    {
			case Editions.SharePointServer2010Enterprise:
			    return BaseEdition.Enterprise;
			case Editions.SharePointServer2010EnterpriseTrial:
			    return BaseEdition.Enterprise;
			case Editions.SharePointServer2010Standard:
			    return BaseEdition.Standard;
			case Editions.SharePointServer2010StandardTrial:
			    return BaseEdition.Standard;
			case Editions.SharePointServer2013Enterprise:
			    return BaseEdition.Enterprise;
			case Editions.SharePointServer2013EnterpriseTrial:
			    return BaseEdition.Enterprise;
			case Editions.SharePointServer2013Standard:
			    return BaseEdition.Standard;
			case Editions.SharePointServer2013StandardTrial:
			    return BaseEdition.Standard;
			default:
			    return BaseEdition.Foundation;
		    }
	    }

	    /// <summary>
	    /// Converts Short-Key to Long-Key
	    /// </summary>
	    /// <param name="shortVersion"></param>
	    /// <returns></returns>
	    public static int ConvertSPVersionShortToLong(int shortVersion)
	    {   
		    // Unknown majors give 0, which GetSPVersionRegistry treats as an invalid build.
		    switch (shortVersion)
		    {
			    case 11:
				    return 2003;
			    case 12:
				    return 2007;
			    case 14:
				    return 2010;
			    case 15:
				    return 2013;
			    default:
				    return 0;
		    }
	    }
        #endregion

	    #endregion

    }
}
