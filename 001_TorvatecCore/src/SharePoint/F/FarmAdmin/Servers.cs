using Microsoft.SharePoint.Administration;
using System.Collections.Generic;

namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
	/// <summary>
	/// SharePoint Farm Server Information
	/// </summary>
    public class Servers
    {
	    /// <summary>
	    /// Gets the Number of SharePoint Frontend Servers
	    /// </summary>
	    public static int NumberFrontEndServers
        {
	        get
            {   
	            int numberOfFrontEndServers = 0;
	            SPFarm localFarm = SPFarm.Local;
	            SPServerCollection servers = localFarm.Servers;
		        foreach (SPServer oServer in servers)
                {
			        // Only servers whose role is Application or SingleServer are counted; every
			        // other role is skipped.
			        if (oServer.Role == SPServerRole.Application ||
					    oServer.Role == SPServerRole.SingleServer)
				        numberOfFrontEndServers++;			
		        }
	
		        return numberOfFrontEndServers;
	        }
        }

	    /// <summary>
	    /// Gets a List of Available Frontend Servers
	    /// </summary>
	    public static List<string> FrontEndServers
        {
	        get
            {
	            // The list is rebuilt from the farm's server collection on every read, so callers
	            // receive a new list each time and can change it freely.
	            List<string> frontEndServers =  new List<string>();
		        SPFarm localFarm = SPFarm.Local;	
		        SPServerCollection servers = localFarm.Servers;	
		        foreach (SPServer oServer in servers)
                {
			        // This uses the same role test as NumberFrontEndServers, so the count there
			        // matches the length of this list.
			        if (oServer.Role == SPServerRole.Application ||
					    oServer.Role == SPServerRole.SingleServer)
		                frontEndServers.Add(oServer.Address);			
		        }
  	
		        return frontEndServers;	
	        }	
        }

	    /// <summary>
	    /// EMail Server (SMTP Setting) From Central Admin
	    /// </summary>
	    public static string EmailServer
        { get { return SPAdministrationWebApplication.Local.OutboundMailServiceInstance.Server.Address; } }

	    /// <summary>
	    /// Outbound EMail Address From Central Admin
	    /// </summary>
	    public static string EmailOutboundAddress
        { get { return SPAdministrationWebApplication.Local.OutboundMailSenderAddress; } }	
    }
}
