/*
 * Builds an HTML diagnostic table for a SharePoint page request, but only when the query string
 * asks for it and the user is a site administrator. Construction gathers solution, license,
 * browser, language and security details through Writelog. Each Writelog call appends one table
 * row, mirrors it to the ASP.NET trace and stamps it with milliseconds from a shared stopwatch.
 * The rows are held as one string until GetLog wraps them in a captioned table or ClearLog drops
 * them, and both of these stop and reset the stopwatch. On a disabled instance Writelog does
 * nothing, so callers can log without checking first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Reflection;
using System.Diagnostics;
using System.Web;
using System.Globalization;
using System.Threading;
using System.Security.Principal;
using Torvatec.Core.SharePoint.F.General;
using Torvatec.Core.SharePoint.F.License;
using Torvatec.Core.SharePoint.F.FarmAdmin;

namespace Torvatec.Core.SharePoint.F.Log
{
    /// <summary>
    /// State is per instance and tied to the current request: the constructor and the info
    /// gatherers read HttpContext.Current and SPContext.Current, so an instance can only be built
    /// during a live SharePoint request.
    /// </summary>
    public class TraceService
    {
        /// <summary>
        /// Each value sets the colour of a row's first cell in Writelog, and its name is printed in
        /// the row's Type column.
        /// </summary>
        public enum Level
        {
            PageLifeCycle,
            Method,
            Event,
            Exception,
            Information,
            Successful,
            Unsuccessful,
            Settings
        }

        #region ### definitions ##################################################################

        //###########################################################################################
        protected bool isEnabled;
        /// <summary>
        /// Kept so that GetLog can use the assembly's short name as the table caption.
        /// </summary>
        protected Assembly targetAssembly;
        /// <summary>
        /// Created only on the enabled path, and LogSolutionInfo and LogLicenseInfo read it, so
        /// they must not run before it is set.
        /// </summary>
        protected SolutionInfo solutionInfo;
        /// <summary>
        /// Despite its name this is a plain string holding the joined HTML of all rows written so
        /// far; it stays null on a disabled instance.
        /// </summary>
        protected string traceStringBuilder;
        /// <summary>
        /// Measures time since construction, paused while each row is built; it is null on a
        /// disabled instance, and every use checks for that.
        /// </summary>
        protected Stopwatch traceTimer;
        //###########################################################################################

        #endregion ### definitions ##################################################################

        #region ### constructor ##################################################################

        public TraceService(Assembly targetAssembly, string targetNamespace)
        {
            // Both conditions must hold: the query string carries trace=1 and the current user is
            // a site administrator. Because of &&, the admin check is only read when the query
            // value matches, and any other value, including a missing one, disables tracing.
            if (HttpContext.Current.Request.QueryString["trace"] == "1" && SPContext.Current.Web.UserIsSiteAdmin)
            {
                IsEnabled = true;
            }
            else
            {
                IsEnabled = false;
            }

            // The assembly is kept either way, so GetLog gives an empty report on a disabled
            // instance; the other fields are only initialised on the enabled path.
            this.targetAssembly = targetAssembly;
            if (IsEnabled)
            {
                traceStringBuilder = String.Empty;
                solutionInfo = new SolutionInfo(this.targetAssembly, targetNamespace);
                traceTimer = new Stopwatch();
                traceTimer.Reset();
                // Timing starts here, so the first row's timer value counts from construction.
                traceTimer.Start();

                // One try covers all four gatherers, so an exception in one skips the ones after
                // it and leaves a single Exception row in their place.
                try
                {
                    // The first two calls read solutionInfo, which is why it is set just above.
                    LogSolutionInfo();
                    LogLicenseInfo();
                    getBrowserInfo();
                    getSecurityInfo();
                }
                catch (Exception ex)
                {
                    Writelog("Exception getting information for log file!", "", ex, Level.Exception);
                }
            }
        }

        #endregion ### constructor #################################################################

        #region ### functions #####################################################################

        //###########################################################################################
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                // The setter is public, so a disabled instance can be switched on later; Writelog
                // then adds rows, but their timer cell is empty because no stopwatch was created.
                isEnabled = value;
            }
        }

        //###########################################################################################
        public void Writelog(string title, object output, Exception exceptionInfo, Level severity)
        {
            StringBuilder tempBuilder = new StringBuilder();

            // When disabled nothing is written, not even to the ASP.NET trace.
            if (IsEnabled)
            {
                string elapsedTime = String.Empty;
                try
                {
                    // Stop keeps the accumulated time and the Start below resumes it, so time
                    // spent building the row is left out. Example: a call 5 ms after construction
                    // shows 5, and a call 3 ms after that one returns shows 8. If the timer is not
                    // running, as after GetLog or ClearLog, the cell stays empty.
                    if (traceTimer != null && traceTimer.IsRunning == true)
                    {
                        traceTimer.Stop();
                        elapsedTime = Convert.ToString(traceTimer.ElapsedMilliseconds);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading the timer marks the cell, and the timer's exception
                    // replaces the one passed in, so the row shows that exception's details.
                    elapsedTime = "!ERROR!";
                    exceptionInfo = ex;
                }
                finally
                {
                    // The finally block writes the row whether or not reading the timer failed.
                    string levelColor = "";
                    // The enum name becomes a CSS colour by lowercasing it; for example,
                    // Level.Exception gives DarkRed, which is written as darkred. The default
                    // branch applies only to a value outside the defined names.
                    switch (severity)
                    {
                        case Level.PageLifeCycle:
                            levelColor = ConsoleColor.Black.ToString();
                            break;
                        case Level.Exception:
                            levelColor = ConsoleColor.DarkRed.ToString();
                            break;
                        case Level.Method:
                            levelColor = ConsoleColor.Blue.ToString();
                            break;
                        case Level.Information:
                            levelColor = ConsoleColor.Gray.ToString();
                            break;
                        case Level.Successful:
                            levelColor = ConsoleColor.Green.ToString();
                            break;
                        case Level.Unsuccessful:
                            levelColor = ConsoleColor.Red.ToString();
                            break;
                        case Level.Event:
                            levelColor = ConsoleColor.Magenta.ToString();
                            break;
                        case Level.Settings:
                            levelColor = ConsoleColor.DarkCyan.ToString();
                            break;
                        default:
                            levelColor = ConsoleColor.Gray.ToString();
                            break;
                    }

                    // The first cell carries only the background colour and no text, so the colour
                    // marks the row's level without printing anything.
                    tempBuilder.Append("<tr><td style=\"background-color: " + levelColor.ToLower() + ";\"></td>");
                    // Each row has five cells in the same order as the header GetLog writes:
                    // colour, timer, level, title, content.
                    tempBuilder.Append("<td valign=\"middle\">" + elapsedTime + "</td>");
                    tempBuilder.Append("<td valign=\"middle\">" + severity + "</td>");
                    // Title and content are HTML-encoded so that angle brackets and ampersands in
                    // them show as text instead of markup; a null output becomes an empty string
                    // through Convert.ToString.
                    tempBuilder.Append("<td valign=\"middle\">" + HttpUtility.HtmlEncode(title) + "</td>");
                    // The content cell is left open so the exception paragraphs below land in the
                    // same cell; it is closed after them.
                    tempBuilder.Append("<td valign=\"middle\">" + HttpUtility.HtmlEncode(Convert.ToString(output)));
                    if (exceptionInfo != null)
                    {
                        // Each exception property is encoded separately, and a null one such as a
                        // missing Source or HelpLink leaves its paragraph empty after the label.
                        tempBuilder.Append("<p><strong>Type: </strong>" + HttpUtility.HtmlEncode(Convert.ToString(exceptionInfo.GetType())) + "</p>");
                        tempBuilder.Append("<p><strong>Base Exception: </strong>" + HttpUtility.HtmlEncode(Convert.ToString(exceptionInfo.GetBaseException())) + "</p>");
                        tempBuilder.Append("<p><strong>Source: </strong>" + HttpUtility.HtmlEncode(exceptionInfo.Source) + "</p>");
                        tempBuilder.Append("<p><strong>InnerException: </strong>" + HttpUtility.HtmlEncode(Convert.ToString(exceptionInfo.InnerException)) + "</p>");
                        tempBuilder.Append("<p><strong>Message: </strong>" + HttpUtility.HtmlEncode(exceptionInfo.Message) + "</p>");
                        tempBuilder.Append("<p><strong>Data: </strong>" + HttpUtility.HtmlEncode(Convert.ToString(exceptionInfo.Data)) + "</p>");
                        tempBuilder.Append("<p><strong>TargetSite: </strong>" + HttpUtility.HtmlEncode(Convert.ToString(exceptionInfo.TargetSite)) + "</p>");
                        tempBuilder.Append("<p><strong>StackTrace: </strong>" + HttpUtility.HtmlEncode(exceptionInfo.StackTrace) + "</p>");
                        tempBuilder.Append("<p><strong>HelpLink: </strong>" + HttpUtility.HtmlEncode(exceptionInfo.HelpLink) + "</p>");
                    }
                    tempBuilder.Append("</td>");
                    tempBuilder.Append("</tr>");

                    // The same entry also goes to the ASP.NET page trace, with the title as
                    // category and the unencoded output as message.
                    HttpContext.Current.Trace.Write(title, Convert.ToString(output), exceptionInfo);
                    // Adding the StringBuilder to the string calls its ToString; on an instance
                    // switched on after construction the string is null, which counts as empty
                    // here.
                    traceStringBuilder = traceStringBuilder + tempBuilder;
                }
                // This resumes the timer without resetting it; if GetLog or ClearLog reset it
                // earlier, counting starts again from zero here.
                if (traceTimer != null)
                {
                    traceTimer.Start();
                }
            }
        }

        internal void LogSolutionInfo()
        {
            // A Method-level row marks where each section starts in the table.
            Writelog("Method", String.Empty, null, Level.Method);
            Writelog("IdentifierFull", solutionInfo.IdentifierFull, null, Level.Information);
            Writelog("Title", solutionInfo.Title, null, Level.Information);
            Writelog("Description", solutionInfo.Description, null, Level.Information);
            Writelog("CompanyName", solutionInfo.CompanyName, null, Level.Information);
            Writelog("Type", solutionInfo.Type, null, Level.Information);
            Writelog("Copyright", solutionInfo.Copyright, null, Level.Information);
            Writelog("Identifier", solutionInfo.Identifier, null, Level.Information);
            Writelog("ProductVersion", solutionInfo.ProductVersion, null, Level.Information);
            Writelog("AssemblyFullName", solutionInfo.AssemblyFullName, null, Level.Information);
            Writelog("AssemblyVersion", solutionInfo.AssemblyVersion, null, Level.Information);
            Writelog("FileVersion", solutionInfo.FileVersion, null, Level.Information);
            Writelog("Scope", solutionInfo.Scope, null, Level.Information);
            Writelog("MinCoreLibraryVersion", solutionInfo.MinCoreLibraryVersion, null, Level.Information);

            // Reads the core library state for the local farm, given the minimum version that the
            // solution declares.
            CoreLibrary cLib = new CoreLibrary(SPFarm.Local, solutionInfo.MinCoreLibraryVersion);
            Writelog("CurrentCoreLibraryVersion", cLib.CurrentVersionInstalled, null, Level.Information);
            Writelog("CoreLibraryWasDeployed", cLib.IsDeployed, null, Level.Information);

            Writelog("SolutionsId", solutionInfo.SolutionsId, null, Level.Information);
            Writelog("FeatureId", solutionInfo.FeatureId, null, Level.Information);
            Writelog("CompanyWeb", Properties.Resources.CompanyWeb, null, Level.Information);
            Writelog("ProductUrl", solutionInfo.ProductUrl, null, Level.Information);
            Writelog("ProductHelpUrl", solutionInfo.ProductHelpUrl, null, Level.Information);
            Writelog("ProductWelcomepUrl", solutionInfo.ProductWelcomepUrl, null, Level.Information);
            Writelog("CompanyEmail", Properties.Resources.CompanyEmail, null, Level.Information);
        }

        internal void LogLicenseInfo()
        {
            Writelog("getFarmInfo", String.Empty, null, Level.Method);
            // Writes one row per stored key for this solution's id, each titled Keys(name) so
            // several keys can be told apart.
            foreach(KeyValuePair<string, string> key in Key.GetAllProperties(SPFarm.Local, this.solutionInfo.SolutionsId))
            {
                Writelog(String.Format("Keys({0})", key.Key), key.Value, null, Level.Information);
            }

            // Validation is keyed by the solution's id and product code, and each property read
            // becomes one Information row.
            ValidatorV3 licV = new ValidatorV3(this.solutionInfo.SolutionsId, this.solutionInfo.ProductCode);
            Writelog(String.Format("LicensedEdition"), licV.LicensedEdition, null, Level.Information);
            Writelog(String.Format("LicensedFrontendServers"), licV.LicensedFrontendServers, null, Level.Information);
            Writelog(String.Format("ExpirationDate"), licV.ExpirationDate, null, Level.Information);
            Writelog(String.Format("InstallDate"), licV.InstallDate, null, Level.Information);
            Writelog(String.Format("IsEnabled"), licV.IsEnabled, null, Level.Information);
            Writelog(String.Format("Exception"), licV.ErrorMessageOutput, null, Level.Information);
            Writelog(String.Format("StatusTag"), licV.StatusTag(), null, Level.Information);
        }

        private void getBrowserInfo()
        {
            Writelog("getBrowserInfo", String.Empty, null, Level.Method);
            // Values come from ASP.NET's browser capabilities for this request; the indexed ones
            // are looked up by capability name.
            HttpBrowserCapabilities bInfo = HttpContext.Current.Request.Browser;
            Writelog("Browser", bInfo.Browser, null, Level.Information);
            Writelog("Type", bInfo.Type, null, Level.Information);
            Writelog("Crawler", bInfo.Crawler, null, Level.Information);
            Writelog("Version", bInfo.Version, null, Level.Information);
            Writelog("UserAgent", HttpContext.Current.Request.Headers.Get("User-Agent"), null, Level.Information);
            Writelog("IsMobile", bInfo.IsMobileDevice, null, Level.Information);
            Writelog("SilverLight", bInfo["SilverLight"], null, Level.Information);
            Writelog("JScriptVersion", bInfo.JScriptVersion, null, Level.Information);
            Writelog("ECMAScriptVersion", bInfo.EcmaScriptVersion, null, Level.Information);
            Writelog("Cookies", bInfo.Cookies, null, Level.Information);
            Writelog("VBScript", bInfo["VBScript"], null, Level.Information);
            Writelog("AcrobatPDFInContentAreaSupported", bInfo["AcrobatPDFInContentAreaSupported"], null, Level.Information);

            // OpenWeb returns a new SPWeb object that the caller must dispose, hence the using
            // block.
            using (SPWeb web = SPContext.Current.Site.OpenWeb())
            {
                // SPWeb.Language is an unsigned LCID, cast to int for the CultureInfo constructor;
                // for example, 1033 yields the English (United States) culture.
                int langWeb = (int)web.Language;
                CultureInfo cinfoWeb = new CultureInfo(langWeb);
                Writelog("SPWeb.Language", cinfoWeb.LCID + "(" + cinfoWeb.DisplayName, null, Level.Information);
                Writelog("SPWeb.IsMultilingual", web.IsMultilingual.ToString(), null, Level.Information);

                // Writes one row per UI language the web supports, each titled
                // WebSupportedLanguages.
                IEnumerable<CultureInfo> uiCultures = web.SupportedUICultures;
                foreach (CultureInfo uiCulture in uiCultures)
                {
                    Writelog("WebSupportedLanguages", uiCulture.LCID + "(" + uiCulture.DisplayName, null, Level.Information);
                }

                // The thread's UI culture is logged next to the web's language, so a mismatch
                // between the two shows in the table.
                CultureInfo threadCulture = Thread.CurrentThread.CurrentUICulture;
                Writelog("HTTPthreadLanguage", threadCulture.LCID, null, Level.Information);
                Writelog("HTTPthreadCultureInfo", threadCulture.DisplayName, null, Level.Information);
            }
        }

        private void getSecurityInfo()
        {
            try
            {
                Writelog("getSecurityInfo", String.Empty, null, Level.Method);
                Writelog("SPContext.Current.AuthenticationMode", SPSecurity.AuthenticationMode, null, Level.Information);

                // A null CurrentUser is logged as an Unsuccessful row instead of being
                // dereferenced.
                if (SPContext.Current.Web.CurrentUser != null)
                {
                    Writelog("SPContext.Current.Web.CurrentUser", SPContext.Current.Web.CurrentUser.LoginName, null, Level.Information);
                    Writelog("SPContext.Current.Web.CurrentUser.IsSiteAdmin", SPContext.Current.Web.CurrentUser.IsSiteAdmin, null, Level.Information);
                }
                else
                {
                    Writelog("SPContext.Current.Web.CurrentUser", "Not available!", null, Level.Unsuccessful);
                }

                // This identity is read before elevation, and the elevated delegate logs it again,
                // so the two sets of rows show which Windows account the code runs under in each
                // case.
                if (WindowsIdentity.GetCurrent() != null)
                {
                    Writelog("WindowsIdentity.GetCurrent().Name - Line 297", WindowsIdentity.GetCurrent().Name, null, Level.Information);
                    Writelog("WindowsIdentity.GetCurrent().AuthenticationType - Line 298", WindowsIdentity.GetCurrent().AuthenticationType, null, Level.Information);
                }
                else
                {
                    Writelog("WindowsIdentity.GetCurrent().Name - Line 297", "Not available!", null, Level.Unsuccessful);
                }

                SPSecurity.CodeToRunElevated elevated = new SPSecurity.CodeToRunElevated(elevatedGetSecurityInfo);
                // RunWithElevatedPrivileges runs elevatedGetSecurityInfo under the elevated
                // identity and then returns, so its rows fall between the normal identity rows and
                // the thread principal rows.
                SPSecurity.RunWithElevatedPrivileges(elevated);

                // The thread principal is read after the elevated block has returned.
                if (Thread.CurrentPrincipal.Identity != null)
                {
                    Writelog("Thread.CurrentPrincipal.Identity.Name - Line 310", Thread.CurrentPrincipal.Identity.Name, null, Level.Information);
                    Writelog("Thread.CurrentPrincipal.Identity.AuthenticationType - Line 311", Thread.CurrentPrincipal.Identity.AuthenticationType, null, Level.Information);
                }
                else
                {
                    Writelog("Thread.CurrentPrincipal.Identity.Name - Line 310", "Not available!", null, Level.Unsuccessful);
                }

            }
            catch (Exception ex)
            {
                // This catch stops a failure here from reaching the constructor's catch, so the
                // failure is logged once under this section's title and the constructor finishes
                // normally.
                Writelog("getSecurityInfo", "Default lebel (WW)", ex, Level.Exception);
            }
        }

        public string GetLog
        {
            get
            {
                // Reading the log stops and resets the timer, so the next Writelog shows an empty
                // timer cell and starts counting again from zero.
                if (traceTimer != null && traceTimer.IsRunning == true)
                {
                    traceTimer.Stop();
                    traceTimer.Reset();
                }

                // Header colours use ConsoleColor names as CSS colour names, which CSS matches
                // regardless of case; the five header cells line up with the five cells of each
                // row.
                string validHTML = "<table border=\"0\" width=\"100%\" style=\"font-size:11px;\">"
                    + String.Format("<caption>{0}</caption>", HttpUtility.HtmlEncode(targetAssembly.GetName().Name))
                    + "<thead>"
                    + "<tr><th align=\"left\" style=\"background-color:" + ConsoleColor.DarkGreen.ToString() + ";color:" + ConsoleColor.White.ToString() + "; width:10px;\">&nbsp;</th>"
                    + "<th align=\"left\" style=\"background-color:" + ConsoleColor.DarkGreen.ToString() + ";color:" + ConsoleColor.White.ToString() + "; width:50px;\"><strong>Timer</strong></th>"
                    + "<th align=\"left\" style=\"background-color:" + ConsoleColor.DarkGreen.ToString() + ";color:" + ConsoleColor.White.ToString() + "; \"><strong>Type</strong></th>"
                    + "<th align=\"left\" style=\"background-color:" + ConsoleColor.DarkGreen.ToString() + ";color:" + ConsoleColor.White.ToString() + "; \"><strong>Title</strong></th>"
                    + "<th align=\"left\" style=\"background-color:" + ConsoleColor.DarkGreen.ToString() + ";color:" + ConsoleColor.White.ToString() + "; width: 70%;\"><strong>Content</strong></th></tr></thead>"
                    + "<tbody>" + traceStringBuilder + "</tbody></table>";

                return validHTML;
            }
        }

        /// <summary>
        /// Drops every row written so far, including those gathered during construction, and resets
        /// the timer the same way GetLog does.
        /// </summary>
        public void ClearLog()
        {
            if (traceTimer != null && traceTimer.IsRunning == true)
            {
                traceTimer.Stop();
                traceTimer.Reset();
            }
            traceStringBuilder = String.Empty;
        }

        /// <summary>
        /// Runs inside RunWithElevatedPrivileges, called only by getSecurityInfo through the
        /// CodeToRunElevated delegate.
        /// </summary>
        private void elevatedGetSecurityInfo()
        {
            if (WindowsIdentity.GetCurrent() != null)
            {
                Writelog("WindowsIdentity.GetCurrent().Name - Line 357", WindowsIdentity.GetCurrent().Name, null, Level.Information);
                Writelog("WindowsIdentity.GetCurrent().AuthenticationType - Line 358", WindowsIdentity.GetCurrent().AuthenticationType, null, Level.Information);
            }
            else
            {
                Writelog("WindowsIdentity.GetCurrent().Name - Line 357", "Not available!", null, Level.Unsuccessful);
            }
        }
        #endregion ### functions ###################################################################
    }
}
