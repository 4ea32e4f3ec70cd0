/*
 * Builds an HTML table of timed trace rows for a SharePoint page request, turned on only for a
 * site administrator who adds AETrace=1 to the query string. The constructor decides whether
 * tracing is on, starts a stopwatch and writes opening sections on the solution, the browser and
 * site languages, and the identities in play. Callers then add rows through Writelog, which also
 * forwards each entry to the ASP.NET page trace. The rows build up in one string held by the
 * instance. GetLog wraps them in a table whose header names the target assembly, and ClearLog
 * empties them. Both stop and reset the stopwatch, so elapsed times start again from the next row.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;

namespace ALTEVEL.SharePoint.Core.AELog
{
    /// <summary>
    ///  SharePoint - Custom Trace Library (v1.0)
    /// </summary>
    public class AETrace
    {
        #region Properties

        /// <summary>
        /// Is the trace enabled
        /// </summary>
        protected bool isEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AETrace"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            // The setter allows tracing to be switched after construction, but turning it on later
            // does not create the timer, buffer or solution info. Rows written then have an empty
            // ms cell, and BaseInfo would have no solution info to read.
            set { this.isEnabled = value; }
        }

        /// <summary>
        /// Protected assembly for tracing
        /// </summary>
        protected Assembly targetAssembly;

        /// <summary>
        /// Internal info
        /// </summary>
        protected AEUtilities.SolutionInfo solutionInfo;

        /// <summary>
        ///  Logging string.
        /// </summary>
        protected string traceStringBuilder;

        /// <summary>
        /// Time Stamp.
        /// </summary>
        protected Stopwatch traceTimer;

        #endregion

        /// <summary>
        /// Initializes a new instance of the AETrace class.
        /// </summary>
        /// <param name="targetAssembly">Assbmly</param>
        /// <param name="targetNamespace">Namespace</param>
        public AETrace(Assembly targetAssembly, string targetNamespace)
        {
            // Both the current HTTP request and the SharePoint context are read here, so the
            // instance must be built while a SharePoint page request is being handled. The value
            // must be exactly "1": "true" or "01" leave tracing off.
            if (HttpContext.Current.Request.QueryString["AETrace"] == "1" && SPContext.Current.Web.UserIsSiteAdmin)
            {
                this.IsEnabled = true;
            }
            else
            {
                this.IsEnabled = false;
            }

            // The assembly is kept either way, so GetLog gives an empty report with tracing off;
            // the buffer and timer stay null then.
            this.targetAssembly = targetAssembly;
            if (this.IsEnabled)
            {
                // The buffer starts empty so that each row can be appended with string
                // concatenation.
                this.traceStringBuilder = string.Empty;

                // solution info
                this.solutionInfo = new AEUtilities.SolutionInfo(this.targetAssembly, targetNamespace);

                this.traceTimer = new Stopwatch();
                this.traceTimer.Reset();
                // The stopwatch starts before the opening sections, so their rows already carry
                // small elapsed values in milliseconds.
                this.traceTimer.Start();

                // If BaseInfo or BaseEnvironment throws, the sections after it are skipped and a
                // single Exception row is written instead. BaseAuthenticationInfo catches its own
                // failures, so they never reach this catch.
                try
                {
                    // some basic infos
                    this.BaseInfo();
                    this.BaseEnvironment();
                    this.BaseAuthenticationInfo();
                }
                catch (Exception ex)
                {
                    // add base ex
                    this.Writelog("System base caption", "Failure", ex, Level.Exception);
                }
            }
        }

        /// <summary>
        /// Writes the log information.
        /// </summary>
        /// <param name="title">Title </param>
        /// <param name="output">Text</param>
        /// <param name="exceptionInfo">Exception</param>
        /// <param name="severity">Nesting</param>
        public void Writelog(string title, object output, Exception exceptionInfo, Level severity)
        {
            // When tracing is off, nothing is appended to the builder and the call has no effect.
            var stringbuilder = new StringBuilder();

            if (this.IsEnabled)
            {
                string timerValue = string.Empty;

                try
                {
                    // The null check covers an instance switched on through IsEnabled after
                    // construction, which has no timer; its ms cell is then empty. The timer is
                    // also not running right after GetLog or ClearLog, so the first row after them
                    // has an empty ms cell.
                    if (this.traceTimer != null && this.traceTimer.IsRunning)
                    {
                        this.traceTimer.Stop();

                        // calc seconds
                        timerValue = Convert.ToString(this.traceTimer.ElapsedMilliseconds);
                    }
                }
                catch (Exception ex)
                {
                    // If reading the timer fails, the ms cell shows ERROR and that exception
                    // replaces the caller's exception in the row.
                    timerValue = "ERROR";
                    exceptionInfo = ex;
                }
                finally
                {
                    // The row is built in finally, so it is written whether or not the timer could
                    // be read.
                    var color = string.Empty;
                    switch (severity)
                    {
                        case Level.PageLifeCycle:
                            color = ConsoleColor.Black.ToString();
                            break;
                        case Level.Exception:
                            color = ConsoleColor.DarkRed.ToString();
                            break;
                        case Level.Method:
                            color = ConsoleColor.Blue.ToString();
                            break;
                        case Level.Information:
                            color = ConsoleColor.Gray.ToString();
                            break;
                        case Level.Successful:
                            color = ConsoleColor.Green.ToString();
                            break;
                        case Level.Unsuccessful:
                            color = ConsoleColor.Red.ToString();
                            break;
                        case Level.Event:
                            color = ConsoleColor.Magenta.ToString();
                            break;
                        case Level.Settings:
                            color = ConsoleColor.DarkCyan.ToString();
                            break;
                        // Reached only for values outside the declared Level members, which are
                        // shown like Information.
                        default:
                            color = ConsoleColor.Gray.ToString();
                            break;
                    }

                    // The colour name is lowercased to serve as a CSS colour, e.g. DarkRed becomes
                    // "darkred" and DarkCyan becomes "darkcyan".
                    stringbuilder.Append("<tr valign='top' style='color:" + color.ToLower() + "'>");
                    // The cells follow the header order in GetLog: ms, Severity, Title,
                    // Description. The ms value is the total since the stopwatch last started from
                    // zero, not the gap to the previous row.
                    stringbuilder.Append("<td>" + timerValue + "</td>");
                    stringbuilder.Append("<td>" + severity + "</td>");
                    stringbuilder.Append("<td>" + title + "</td>");
                    // The description cell is left open so the exception list below lands inside
                    // the same cell. A null output adds no text.
                    stringbuilder.Append("<td>" + output);

                    if (exceptionInfo != null)
                    {
                        // Each exception property becomes a list item. A null property such as
                        // HelpLink leaves that item blank after its label.
                        stringbuilder.Append("<ul><em>Exception Type: " + exceptionInfo.GetType() + "</em>");
                        stringbuilder.Append("<li>Base Exception: " + exceptionInfo.GetBaseException() + "</li>");
                        stringbuilder.Append("<li>Source: " + exceptionInfo.Source + "</li>");
                        stringbuilder.Append("<li>Instance: " + exceptionInfo.InnerException + "</li>");
                        stringbuilder.Append("<li>Message: " + exceptionInfo.Message + "</li>");
                        stringbuilder.Append("<li>Data: " + exceptionInfo.Data + "</li>");
                        stringbuilder.Append("<li>TargetSite: " + exceptionInfo.TargetSite + "</li>");
                        stringbuilder.Append("<li>StackTrace: " + exceptionInfo.StackTrace + "</li>");
                        stringbuilder.Append("<li>Helplink: " + exceptionInfo.HelpLink + "</li></ul>");
                    }

                    stringbuilder.Append("</td>");
                    stringbuilder.Append("</tr>");

                    // write move to integrated trace
                    HttpContext.Current.Trace.Write(title, Convert.ToString(output), exceptionInfo);
                    // The StringBuilder is turned into text by the concatenation and appended to
                    // the instance's running HTML.
                    this.traceStringBuilder += stringbuilder;
                }

                if (this.traceTimer != null)
                {
                    // Restarting here, after the stop at the top, leaves the time spent building
                    // the row out of the count. For example, rows at 3 and 5 ms mean about 2 ms of
                    // caller work between them.
                    this.traceTimer.Start();
                }
            }
        }

        #region Logging Messages

        /// <summary>
        /// Show the base info
        /// </summary>
        internal void BaseInfo()
        {
            // A Method row with an empty description serves as the section heading for the rows
            // below it.
            this.Writelog("Info", string.Empty, null, Level.Method);

            // Reads the solution info created in the constructor, which exists only when tracing
            // was enabled at construction.
            this.Writelog("Product Identifier", this.solutionInfo.IdentifierFull, null, Level.Information);
            this.Writelog("Product Title", this.solutionInfo.Title, null, Level.Information);
            this.Writelog("Product Description", this.solutionInfo.Description, null, Level.Information);
            this.Writelog("Company", this.solutionInfo.CompanyName, null, Level.Information);
            this.Writelog("Product Type", this.solutionInfo.Type, null, Level.Information);
            this.Writelog("Copyright", this.solutionInfo.Copyright, null, Level.Information);
            this.Writelog("Product Code", this.solutionInfo.Identifier, null, Level.Information);
            this.Writelog("Product Version", this.solutionInfo.ProductVersion, null, Level.Information);
            this.Writelog("Assembly Name", this.solutionInfo.AssemblyFullName, null, Level.Information);
            this.Writelog("Assembly Version", this.solutionInfo.AssemblyVersion, null, Level.Information);
            this.Writelog("Assembly File Version", this.solutionInfo.FileVersion, null, Level.Information);
            this.Writelog("Product Scope", this.solutionInfo.Scope, null, Level.Information);
            this.Writelog("Solution ID", this.solutionInfo.SolutionsId, null, Level.Information);
            this.Writelog("Feature ID", this.solutionInfo.FeatureId, null, Level.Information);
            this.Writelog("Company Weblink Link", "http://vendor.example", null, Level.Information);
            this.Writelog("Product Weblink", this.solutionInfo.ProductUrl, null, Level.Information);
            this.Writelog("Product Help Weblink", this.solutionInfo.ProductHelpUrl, null, Level.Information);
            this.Writelog("Product Welcome Weblink", this.solutionInfo.ProductWelcomepUrl, null, Level.Information);
            this.Writelog("Company Email", "support@vendor.example", null, Level.Information);
        }

        /// <summary>
        /// Some Environment infos
        /// </summary>
        private void BaseEnvironment()
        {
            this.Writelog("Environment", string.Empty, null, Level.Method);

            // Browser details come from the capabilities ASP.NET derives for the current request.
            HttpBrowserCapabilities currentBrowserInfo = HttpContext.Current.Request.Browser;

            this.Writelog("Current Browser", currentBrowserInfo.Browser, null, Level.Information);
            this.Writelog("Browser Type", currentBrowserInfo.Type, null, Level.Information);
            this.Writelog("Browser is crawler", currentBrowserInfo.Crawler, null, Level.Information);
            this.Writelog("Browser Version", currentBrowserInfo.Version, null, Level.Information);
            // The raw Accept-Language header is logged unchanged; if it is absent the cell is
            // empty.
            this.Writelog("Browser Default Language", HttpContext.Current.Request.Headers.Get("Accept-Language"), null, Level.Information);
            this.Writelog("Is Mobile Device", currentBrowserInfo.IsMobileDevice, null, Level.Information);
            // The string indexer reads a capability by name, so it also covers values that have no
            // typed property.
            this.Writelog("JavaScript Version", currentBrowserInfo["javascriptversion"], null, Level.Information);
            this.Writelog("JScript Version", currentBrowserInfo.JScriptVersion, null, Level.Information);
            this.Writelog("ECMA Script Version", currentBrowserInfo.EcmaScriptVersion, null, Level.Information);
            this.Writelog("Support Cookies", currentBrowserInfo.Cookies, null, Level.Information);
            this.Writelog("Support XMLHttp", currentBrowserInfo["supportsXmlHttp"], null, Level.Information);
            this.Writelog("Support TouchScreen", currentBrowserInfo["supportsTouchScreen"], null, Level.Information);

            // SharePoint log
            using (SPWeb currentWeb = SPContext.Current.Site.OpenWeb())
            {
                // The web's language LCID is turned into a CultureInfo for display. For example,
                // 1033 gives "1033 English (United States)".
                int lcid = (int)currentWeb.Language;
                System.Globalization.CultureInfo defaultCulture = new System.Globalization.CultureInfo(lcid);

                this.Writelog("Default Site Language", defaultCulture.LCID + " " + defaultCulture.DisplayName, null, Level.Information);
                this.Writelog("Multilingual SPSite", currentWeb.IsMultilingual.ToString(), null, Level.Information);

                // Each supported UI culture gets its own Installed Language row.
                var availableLanguages = currentWeb.SupportedUICultures;

                foreach (System.Globalization.CultureInfo language in availableLanguages)
                {
                    this.Writelog("Installed Language", language.LCID + " | " + language.DisplayName, null, Level.Information);
                }

                // This is the request thread's UI culture, which can differ from the site default
                // shown above.
                var currentLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture;
                this.Writelog("Current Language", currentLanguage.LCID, null, Level.Information);
                this.Writelog("Current language name", currentLanguage.DisplayName, null, Level.Information);
            }
        }

        /// <summary>
        /// Show the feature environment and user infos of current process
        /// </summary>
        private void BaseAuthenticationInfo()
        {
            // Failures in this section become one Exception row here, so the constructor's catch
            // is not reached from this method.
            try
            {
                this.Writelog("AuthenticationInfo()", string.Empty, null, Level.Method);

                this.Writelog("Authentication Mode", SPSecurity.AuthenticationMode, null, Level.Information);

                // When no SharePoint user is set, an Unsuccessful row with NULL is written in
                // place of the user details.
                if (SPContext.Current.Web.CurrentUser != null)
                {
                    this.Writelog("Current SP User", SPContext.Current.Web.CurrentUser.LoginName, null, Level.Information);
                    this.Writelog("Current SP User SiteAdmin", SPContext.Current.Web.CurrentUser.IsSiteAdmin, null, Level.Information);
                }
                else
                {
                    this.Writelog("Current SharePoint User", "NULL", null, Level.Unsuccessful);
                }

                if (System.Security.Principal.WindowsIdentity.GetCurrent() != null)
                {
                    this.Writelog("Current Process Identity", System.Security.Principal.WindowsIdentity.GetCurrent().Name, null, Level.Information);
                    this.Writelog("Current Process Identity Auth.", System.Security.Principal.WindowsIdentity.GetCurrent().AuthenticationType, null, Level.Information);
                }
                else
                {
                    this.Writelog("Current Process Identity", "NULL", null, Level.Unsuccessful);
                }

                // Rows written inside the delegate go into the same buffer. They show the identity
                // the elevated code runs as, next to the process identity written just before.
                SPSecurity.CodeToRunElevated runElevatedCode = new SPSecurity.CodeToRunElevated(() =>
                {
                    if (System.Security.Principal.WindowsIdentity.GetCurrent() != null)
                    {
                        this.Writelog("Elevated Process Identity", System.Security.Principal.WindowsIdentity.GetCurrent().Name, null, Level.Information);
                        this.Writelog("Elevated Process Identity Auth.", System.Security.Principal.WindowsIdentity.GetCurrent().AuthenticationType, null, Level.Information);
                    }
                    else
                    {
                        this.Writelog("Elevated Process Identity", "NULL", null, Level.Unsuccessful);
                    }
                });

                SPSecurity.RunWithElevatedPrivileges(runElevatedCode);

                // The thread principal is read after the elevated block has returned.
                if (System.Threading.Thread.CurrentPrincipal.Identity != null)
                {
                    this.Writelog("Current Thread", System.Threading.Thread.CurrentPrincipal.Identity.Name, null, Level.Information);
                    this.Writelog("Current Thread Auth.", System.Threading.Thread.CurrentPrincipal.Identity.AuthenticationType, null, Level.Information);
                }
                else
                {
                    this.Writelog("Current Thread", "NULL", null, Level.Unsuccessful);
                }
            }
            catch (Exception ex)
            {
                this.Writelog("AuthenticationInfo()", "Exception", ex, Level.Exception);
            }
        }
        #endregion

        #region Function Callbacks
        /// <summary>
        /// Gets the collected trace log as an HTML report and stops the timer.
        /// </summary>
        public string GetLog
        {
            // Reading the log stops and resets the stopwatch. The next Writelog then has an empty
            // ms cell and restarts the count from zero. The rows are not cleared, so a second read
            // returns them again.
            get
            {
                // stop timer
                if (this.traceTimer != null && this.traceTimer.IsRunning)
                {
                    this.traceTimer.Stop();
                    this.traceTimer.Reset();
                }

                // return log
                return "</br><p>" + string.Format("<h3>Trace Log Report [{0}]</h3>", this.targetAssembly.GetName().Name) + "</p>\r\n                         <table class='raldadex-traceTable' border='1'>\r\n                         <tr align='left' style='font-weight: bold'>\r\n                         <td style='width: 40px'>ms</td>\r\n                         <td style='width: 80px'>Severity</td>\r\n                         <td style='width: 200px'>Title</td>\r\n                         <td style='min-width:100px'>Description</td>\r\n                         </tr>" + this.traceStringBuilder + "</table>";
            }
        }

        /// <summary>
        /// Clears the log.
        /// </summary>
        public void ClearLog()
        {
            // stop timer
            if (this.traceTimer != null && this.traceTimer.IsRunning)
            {
                // The timer is reset just as in GetLog, so elapsed times restart from the next
                // row.
                this.traceTimer.Stop();
                this.traceTimer.Reset();
            }

            // Only the rows are dropped; the enabled flag, assembly and solution info stay as they
            // were.
            this.traceStringBuilder = string.Empty;
        }
        #endregion

        #region Enumerationen

        /// <summary>
        /// Optional nesting
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// PageLifeCycle
            /// </summary>
            PageLifeCycle,

            /// <summary>
            /// Method
            /// </summary>
            Method,

            /// <summary>
            /// The user triggered event
            /// </summary>
            Event,

            /// <summary>
            /// Ex
            /// </summary>
            Exception,

            /// <summary>
            /// Information
            /// </summary>
            Information,

            /// <summary>
            /// Success
            /// </summary>
            Successful,

            /// <summary>
            /// Not successful
            /// </summary>
            Unsuccessful,

            /// <summary>
            /// Setting
            /// </summary>
            Settings
        }
        #endregion
    }
}
