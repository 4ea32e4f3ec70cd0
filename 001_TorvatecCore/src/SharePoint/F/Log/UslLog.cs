using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Torvatec.Core.SharePoint.F.Log
{
    /// <summary>
    /// Registers a diagnostics area in the platform's unified logging, named after the supplied
    /// assembly name, with three categories.
    /// </summary>
    public class UslLog : SPDiagnosticsServiceBase
    {
        #region ## definitions ###################################

        ///define traceArea
        private static UslLog _diagSvc;
        /// <summary>
        /// Used until the constructor overwrites it, and it is what ProvideAreas reads when the
        /// base class asks for areas.
        /// </summary>
        protected string areaName = "Torvatec";

        #endregion ## definitions ################################
        //--------------------------------------------------------

        #region ## constructor ##################################

        //get constructor to set the base SPDiagnosticsServiceBase class
        public UslLog(string assemblyName)
            : base("TorvatecLog", SPFarm.Local)
		{
            //set the variable assemblyName to the areaName variable
            areaName = assemblyName;
		}

        //new method of calling the constructor "UslLog"
        public UslLog LogSerivce(string assemblyName)
		{
			// The cache is static and shared by all callers. A call with another assemblyName
			// replaces it, so each caller logs under its own area. The check is not synchronised.
			if (_diagSvc == null || _diagSvc.areaName != assemblyName)
			{
                _diagSvc = new UslLog(assemblyName);
			}
            
			return _diagSvc;
		}

        #endregion ## constructor ###############################

        #region ## functions ##################################

        /// <summary>
        /// Returns the diagnostics area of this library with its Method, Exception and Warning categories
        /// </summary>
		protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
		{
			// Category names here must match the strings used in the Write methods. A mismatch
			// makes the category lookup fail at write time.
			List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>
			{
				new SPDiagnosticsArea(areaName, new List<SPDiagnosticsCategory>
				{
					new SPDiagnosticsCategory("Method", TraceSeverity.Verbose, EventSeverity.Information),
					new SPDiagnosticsCategory("Exception", TraceSeverity.Unexpected, EventSeverity.Error),
					new SPDiagnosticsCategory("Warning", TraceSeverity.High, EventSeverity.Warning)
				})
			};

			return areas;
		}

		public void WriteInfo(string methodName, string message)
		{
			// The area is looked up by areaName on every call. If the base class collected its
			// areas before areaName was set, the lookup uses "Torvatec".
			SPDiagnosticsCategory diagCategory = base.Areas[areaName].Categories["Method"];
			base.WriteTrace(0, diagCategory, TraceSeverity.Verbose, methodName + "-" + message);
		}

		public void WriteInfo(string methodName, string message, Type className)
		{
			// Output looks like "Load - Ns.Page-message".
			string msg = string.Format("{0} - {1}", methodName, className.FullName);
			SPDiagnosticsCategory diagCategory = base.Areas[areaName].Categories["Method"];
			base.WriteTrace(0, diagCategory, TraceSeverity.Verbose, msg + "-" + message);
		}

		public void WriteWarning(string methodName, string message)
		{
			SPDiagnosticsCategory diagCategory = base.Areas[areaName].Categories["Warning"];
			base.WriteTrace(0, diagCategory, TraceSeverity.High, methodName + "-" + message);
		}
		
        public void WriteWarning(string methodName, string message, Type className)
		{
			string msg = string.Format("{0} - {1}", methodName, className.FullName);
			SPDiagnosticsCategory diagCategory = base.Areas[areaName].Categories["Warning"];
			base.WriteTrace(0, diagCategory, TraceSeverity.High, msg + "-" + message);
		}

		public void WriteException(string methodName, Exception exception)
		{
			// Message and stack trace are separated by a newline. A null exception throws here.
			string msg = string.Format("{0}\n{1}", exception.Message, exception.StackTrace);
			SPDiagnosticsCategory diagCategory = base.Areas[areaName].Categories["Exception"];
			base.WriteTrace(0, diagCategory, TraceSeverity.Unexpected, methodName + "-" + msg);
		}

		public void WriteException(string methodName, Exception exception, Type className)
		{
			string source = string.Format("{0} - {1}", methodName, className.FullName);
			string msg = string.Format("{0}\n{1}", exception.Message, exception.StackTrace);
			SPDiagnosticsCategory diagCategory = base.Areas[areaName].Categories["Exception"];
			base.WriteTrace(0, diagCategory, TraceSeverity.Unexpected, source + "-" + msg);
		}

        #endregion ## functions ##############################
	}
}
