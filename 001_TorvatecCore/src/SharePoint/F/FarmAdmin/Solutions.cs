using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Torvatec.Core.SharePoint.F.FarmAdmin
{
	/// <summary>
	/// SharePoint Farm Torvatec Solutions Reader for Dependencies and InstallationState Information
	/// </summary>
    public partial class Solutions : IDisposable
    {
	    #region SharePoint Torvatec Solution Dependency Checker
	    /// <summary>
	    /// This view is built once in the constructor and wraps a snapshot; farm changes after
	    /// construction are not reflected.
	    /// </summary>
	    protected DataView getTorvatecSolutions;
	    protected string returnMessage;
	    protected Guid solutionID;

	    public Solutions(SPFarm thisFarm)
	    {
		    // The columns are added in the same order as the values passed to Rows.Add below,
		    // because that call assigns values by position.
		    using (DataTable table = new DataTable())
		    {
			    DataColumn column;

			    column = new DataColumn(SolutionIDKey, typeof(System.Guid));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionStateKey, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionState, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionDisplayName, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionRegistration, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionVersion, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionAssembly, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionLicenseKey, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionInstallDate, typeof(string));
			    table.Columns.Add(column);

			    column = new DataColumn(SolutionInstallCheck, typeof(string));
			    table.Columns.Add(column);

			    foreach (SPSolution solution in thisFarm.Solutions)
			    {
				    Guid solutionID = solution.SolutionId;
				    // Status goes into the SolutionStateKey column and DeploymentState into the
				    // SolutionState column, in that crossed order.
				    string solutionStatus = solution.Status.ToString();
				    string deploymentState = solution.DeploymentState.ToString();
				    string displayName = solution.DisplayName;

				    // Only solutions that have a Registration key in the farm properties get a
				    // row; all other farm solutions are left out.
				    if (thisFarm.Properties.ContainsKey(Key.GetKeyNameSpace(solutionID, Key.PropertyKeySuffix.Registration)))
				    {

					    string Registration = Key.Get(thisFarm, solutionID, Key.PropertyKeySuffix.Registration);
					    string SolutionVersion = Key.Get(thisFarm, solutionID, Key.PropertyKeySuffix.Version);
					    string Asm = Key.Get(thisFarm, solutionID, Key.PropertyKeySuffix.Assembly);
					    string LicenseKey = Key.Get(thisFarm, solutionID, Key.PropertyKeySuffix.LicenseKey);

					    string InstallDate = Key.Get(thisFarm, solutionID, Key.PropertyKeySuffix.InstallDate);
					    string InstallCheck = Key.Get(thisFarm, solutionID, Key.PropertyKeySuffix.InstallCheckSum);

					    // Keys that are missing come back from Key.Get as empty strings, not
					    // DBNull, so "is null" filters on these columns match only when a value is
					    // stored as null.
					    table.Rows.Add(
						    solutionID,
						    solutionStatus,
						    deploymentState,
						    displayName,
						    Registration,
						    SolutionVersion,
						    Asm,
						    LicenseKey,
						    InstallDate,
						    InstallCheck);
				    }
			    }
			    getTorvatecSolutions = new DataView(table);
		    }
	    }
        
        /// <summary>
	    /// Get a Dataview of Torvatec Solutions
	    /// </summary>
	    public DataView GetTorvatecSolutions
	    {	
		    get
                {	
                    // The view is set read-only and its sort is set again on each read, so callers
                    // always get the same settings back.
                    getTorvatecSolutions.AllowDelete = false;
                    getTorvatecSolutions.AllowEdit = false;
                    getTorvatecSolutions.AllowNew = false;
                    getTorvatecSolutions.Sort = "SolutionDisplayName Desc";
                    return getTorvatecSolutions;
                }
        }
            
	    /// <summary>
	    /// Check if a Solution has a Dependency to another Solution
	    /// </summary>
	    /// <param name="coreSolutionID"></param>
	    /// <returns></returns>
	    public bool HasCoreDependency(Guid coreSolutionID)
        {
                // The id is stored so that ReturnMessage can list the dependants of the last
                // solution checked.
                solutionID = coreSolutionID;
                // This keeps rows whose licence key column is null or equals the given id, and the
                // filter stays on the shared view afterwards.
                string rowFilter = string.Format("{0} is null or {0} = '{1}'", SolutionLicenseKey, coreSolutionID);
                GetTorvatecSolutions.RowFilter =  rowFilter ;
                if (GetTorvatecSolutions.Count == 0)
                    return false;
                else
                    return true;
        }        
        
        /// <summary>
	    /// Gets a Returnmessage for the Dependency Message
	    /// </summary>
	    public string ReturnMessage
	    {
		    get
            {   
			    StringBuilder sb = new StringBuilder();

			    // This resets the row filter on the shared view to the dependency filter as a side
			    // effect.
			    foreach (KeyValuePair<string, string> item in CoreDependentSolutions(solutionID)) 
			    {				
				    string Msg = string.Format("--> {0} {1}",item.Key, item.Value);
				    DiagnosticsLogService.Trace("<ReturnCheck Solution Deployment State>", Msg);				
				    sb.Append(Msg + "\n");		
			    }
                // The resource string is expected to have a {0} placeholder, which receives the
                // newline-separated list.
                returnMessage = string.Format(ResourceText.GetString("MSG_DEPENDENCY_CHECK"), sb);
                return returnMessage;
            }
	    }

	    /// <summary>
	    /// Build a Dictionary of Solutions that has a Dependency to Core
	    /// </summary>
	    /// <param name="coreSolutionID"></param>
	    /// <returns></returns>
	    public Dictionary<string,string> CoreDependentSolutions(Guid coreSolutionID)
	    {
		    Dictionary<string, string> dependentSolutions = new Dictionary<string,string>();
		    // The display name is the dictionary key, so two matching rows with the same display
		    // name make Add throw.
		    string rowFilter = string.Format("{0} is null or {0} = '{1}'",SolutionLicenseKey, coreSolutionID);
		    GetTorvatecSolutions.RowFilter =  rowFilter;	    	

		    foreach (DataRowView dr in GetTorvatecSolutions)
			    dependentSolutions.Add(dr[Solutions.SolutionDisplayName].ToString(), dr[Solutions.SolutionStateKey].ToString());

		    return dependentSolutions;
	    }
        #endregion

	    #region IDisposable Members

	    /// <summary>
	    /// The view is released only when called from Dispose; later calls do nothing because of
	    /// the isDisposed flag.
	    /// </summary>
	    protected virtual void Dispose(bool disposeManagedResources)
	    {
		    if (this.isDisposed == false)
                    {
                        if (disposeManagedResources && getTorvatecSolutions != null)
                        {
                            getTorvatecSolutions.Dispose();
                            getTorvatecSolutions = null;
                        }
                    }

                    this.isDisposed = true;
	    }

	    bool isDisposed;
	    /// <summary>
	    /// Disposes this instance.
	    /// </summary>
	    public void Dispose()
	    {
	            this.Dispose(true);
	    }

	    #endregion
    }
}
