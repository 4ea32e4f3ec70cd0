/*
 * Collects UI messages, each with a severity and an optional exception, in a list and renders them
 * as HTML blocks for a SharePoint page. Callers add entries through the AddMessage overloads, then
 * call GetOutputDataHtml. That method registers the core stylesheet and writes one block per entry
 * in insertion order. It appends the localized support text when StopFromContinuing finds an
 * Error, Warning or Restriction entry. Icon URLs come from AEPictures.Severity at 16 pixels, and
 * labels come from AELocalize keys. The only state is the entry list and the optional support
 * address, both held per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using System.Web.UI;
using ALTEVEL.SharePoint.Core.AEStyle;
using ALTEVEL.SharePoint.Core.AESolution;
using ALTEVEL.SharePoint.Core;

namespace ALTEVEL.SharePoint.Core.AELog
{
    /// <summary>Ae log message</summary>
    /// <remarks>2014</remarks>
    public class AEDialogMessage
    {
        /// <summary>Severity of the log entry</summary>
        public enum Severities
        {
            Info,
            Warning,
            Error,
            /// <summary>
            /// Info and Success are the only values that leave StopFromContinuing false. A new
            /// value here also needs cases in GetLogoImageUrl and both title methods, or it falls
            /// through to their defaults.
            /// </summary>
            Success ,
            Restriction
        }

        /// <summary>Defined the output data</summary>
        public class OutputScheama
        {
            internal Severities Severity;
            internal string Message;
            /// <summary>
            /// Null for entries added without an exception; the renderer then skips the details
            /// block for that entry.
            /// </summary>
            internal Exception Exception;
        }

        /// <summary>All stored output data</summary>
        protected readonly List<OutputScheama> outputData = new List<OutputScheama>();

        /// <summary>Support email</summary>
        protected string supportMail;

        /// <summary>Gets or sets the support email adress.</summary>
        /// <value>support@vendor.example</value>
        public string SupportMail
        {
            get
            {
                // A null or empty stored value, including one set through the setter, yields the
                // fixed fallback, so this getter never returns an empty address.
                if (string.IsNullOrEmpty(supportMail))
                {
                    //fallback
                    return "support@vendor.example";
                }

                return supportMail;
            }
            set
            {
                supportMail = value;
            }
        }

        /// <summary>Insert new trace log entry</summary>
        /// <param name="severity">Severity of the UI message</param>
        /// <param name="message">The UI message</param>
        public void AddMessage(Severities severity, string message)
        {               
            OutputScheama _newMessage = new OutputScheama();

            _newMessage.Severity = severity;
            _newMessage.Message = message;
            _newMessage.Exception = null;

            // Entries are kept in call order, and GetOutputDataHtml renders them in that same
            // order.
            outputData.Add(_newMessage);
        }

        /// <summary>Insert new trace log entry</summary>
        /// <param name="severity">Severity of the UI message</param>
        /// <param name="message">The UI message</param>
        /// <param name="ex">Exception</param>
        public void AddMessage(Severities severity, string message, Exception ex)
        {
            OutputScheama _newMessage = new OutputScheama();

            _newMessage.Severity = severity;
            _newMessage.Message = message;
            _newMessage.Exception = ex;

            outputData.Add(_newMessage);
        }

        /// <summary>Appends the message.</summary>
        /// <param name="dataSchema">The data schema.</param>
        public void AddMessage (List<OutputScheama> dataSchema)
        {
            // Appends the given entry objects themselves, not copies, for example the list from
            // another instance's GetOutputData. A null list makes AddRange throw
            // ArgumentNullException.
            outputData.AddRange(dataSchema);
        }

        /// <summary>Checks, if any trace log entries exists</summary>
        public bool LogEntriesExists
        {
            get
            {
                // Zero entries means GetOutputDataHtml returns an empty string without registering
                // anything on the page.
                if (GetOutputData.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>Gets the trace log data.</summary>
        public List<OutputScheama> GetOutputData
        {
            get
            {
                // Returns the stored list itself, so entries a caller adds to or removes from it
                // change this instance directly.
                return outputData;
            }
        }

        /// <summary>Converts the datatable to html</summary>
        public string GetOutputDataHtml(Page page)
        {
            //If log data exists, then write html
            if (LogEntriesExists)
            {
                // The stylesheet is registered only when there is at least one entry to render.
                AEResources resources = new AEResources("Torvatec.WebPart.AEME.F");
                resources.RegisterCoreStyleSheet(page);

                // Markup is written into this buffer and read after the using block ends;
                // StringWriter.ToString still returns the text after the writer is disposed.
                StringWriter strw = new StringWriter();

                using (HtmlTextWriter writer = new HtmlTextWriter(strw))
                {
                    foreach(OutputScheama dataEntry in GetOutputData)
                    {
                        Severities severity = dataEntry.Severity;
                        string message = dataEntry.Message;
                        Exception exception = dataEntry.Exception;
                       

                        // AddAttribute queues attributes for the next RenderBeginTag, so each
                        // AddAttribute must come directly before the tag it belongs to. Each entry
                        // becomes a wrapper div holding an image div with the icon, a message div
                        // and, for exceptions, a details div.
                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "raldadex-UIMsgWrapper");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);

                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "raldadex-UIMsgImage");
                        // The alt text is the enum name, for example "Warning", and it is placed
                        // on the surrounding div rather than on the img.
                        writer.AddAttribute(HtmlTextWriterAttribute.Alt, severity.ToString());
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        writer.AddAttribute(HtmlTextWriterAttribute.Src, GetLogoImageUrl(page, severity));
                        writer.RenderBeginTag(HtmlTextWriterTag.Img);
                        writer.RenderEndTag();
                        writer.RenderEndTag();

                        writer.AddAttribute(HtmlTextWriterAttribute.Class, "raldadex-UIMsg");
                        writer.RenderBeginTag(HtmlTextWriterTag.Div);
                        writer.Write(message);
                        writer.RenderEndTag();

                        if (exception != null)
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Class, "raldadex-UIMsgException");
                            writer.RenderBeginTag(HtmlTextWriterTag.Div);
                            // Exception details are HTML-encoded; the stack trace, inner exception and
                            // source are shown to site administrators only.
                            bool showInternals = Microsoft.SharePoint.SPContext.Current != null && Microsoft.SharePoint.SPContext.Current.Web.UserIsSiteAdmin;
                            // Outside a SharePoint context, showInternals is false and only the
                            // exception message follows the localized UIMsgDetails label. For an
                            // admin, the text reads "message | stack trace | inner exception |
                            // source".
                            writer.Write(AELocalize.GetLocalizedValuesFromCore("UIMsgDetails") + ": " + HttpUtility.HtmlEncode(exception.Message + (showInternals ? " | " + exception.StackTrace + " | " + exception.InnerException + " | " + exception.Source : string.Empty)));
                            writer.RenderEndTag();
                        }

                        // Closes the wrapper div, matching every RenderBeginTag in this iteration
                        // so that the next entry starts at the outer level.
                        writer.RenderEndTag();
                    }
                }

                //Append support-info, if an error occurs
                if (StopFromContinuing)
                {
                    // The support text is appended once, after all entry blocks and outside the
                    // writer, when any entry stops processing.
                    return strw.ToString() + GetSupportInfos;
                }

                return strw.ToString();
            }

            //Return empty string
            return string.Empty;
        }

        /// <summary>Gets a value indicating whether stops everything from continuing.</summary>
        public bool StopFromContinuing
        {
            get
            {
                // Returns true at the first Error, Warning or Restriction entry. A list of only
                // Info and Success entries, or an empty list, gives false. For example, entries
                // [Info, Warning, Error] stop at Warning and return true.
                foreach (OutputScheama schema in outputData)
                {
                    if (schema.Severity == Severities.Error)
                    {
                        return true;
                    }

                    if (schema.Severity == Severities.Warning)
                    {
                        return true;
                    }

                    if (schema.Severity == Severities.Restriction)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>Append support-info</summary>
        public string GetSupportInfos
        {
            get
            {
                // The localized AEBaseUIMessageSupportLink value is a format string whose {0}
                // receives SupportMail, so the fallback address applies when none was set.
                return string.Format(AELocalize.GetLocalizedValuesFromCore("AEBaseUIMessageSupportLink"), this.SupportMail);
            }
        }

        /// <summary>Gets the logo image (Url)</summary>
        /// <param name="page">The current page</param>
        /// <param name="severity">The severity</param>
        /// <returns>Image url</returns>
        private string GetLogoImageUrl(Page page, Severities severity)
        {
            // Maps this class's severities onto AEPictures.Severities, always at 16x16. A value
            // outside the enum, such as a cast integer, gets the Question image.
            switch (severity)
            {
                case Severities.Info:
                    return AEPictures.Severity(page, AEPictures.Severities.Info, AEPictures.ImageSize.Small16Pixel);
                case Severities.Warning:
                    return AEPictures.Severity(page, AEPictures.Severities.Warning, AEPictures.ImageSize.Small16Pixel);
                case Severities.Error:
                    return AEPictures.Severity(page, AEPictures.Severities.Error, AEPictures.ImageSize.Small16Pixel);
                case Severities.Success:
                    return AEPictures.Severity(page, AEPictures.Severities.Success, AEPictures.ImageSize.Small16Pixel);
                case Severities.Restriction:
                    return AEPictures.Severity(page, AEPictures.Severities.Restriction, AEPictures.ImageSize.Small16Pixel);
                default:
                    return AEPictures.Severity(page, AEPictures.Severities.Question, AEPictures.ImageSize.Small16Pixel);
            }
        }

        /// <summary>Get the losalized serverity title</summary>
        /// <param name="severity">The serverity</param>
        /// <returns>The localized serverity</returns>
        public string GetLocalizedSeverityTitle(Severities severity)
        {
            // Each defined severity maps to one core resource key; a value outside the enum
            // returns an empty string.
            switch (severity)
            {
                case Severities.Error:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityError");
                case Severities.Info:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityInfo");
                case Severities.Warning:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityWarning");
                case Severities.Success:
                    return AELocalize.GetLocalizedValuesFromCore("SeveritySuccess");
                case Severities.Restriction:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityRestriction");
                default:
                    return string.Empty;
            }
        }

        /// <summary>Get the losalized serverity title (even in solution runs as feature)</summary>
        /// <param name="severity">The serverity</param>
        /// <param name="web">The current site</param>
        /// <returns>The localized serverity</returns>
        public string GetLocalizedBaseSeverityTitle(Severities severity, Microsoft.SharePoint.SPWeb web)
        {
            // The language is looked up from the web's default site language separately in each
            // case. An undefined value returns a non-localized placeholder: (Severities)9 gives
            // "Translation not found [9]", since Enum.ToString prints the number.
            switch (severity)
            {
                case Severities.Error:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityError", ALTEVEL.SharePoint.Core.AEStyle.AELocalize.GetDefaultSiteLanguage(web));
                case Severities.Info:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityInfo", ALTEVEL.SharePoint.Core.AEStyle.AELocalize.GetDefaultSiteLanguage(web));
                case Severities.Warning:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityWarning", ALTEVEL.SharePoint.Core.AEStyle.AELocalize.GetDefaultSiteLanguage(web));
                case Severities.Success:
                    return AELocalize.GetLocalizedValuesFromCore("SeveritySuccess", ALTEVEL.SharePoint.Core.AEStyle.AELocalize.GetDefaultSiteLanguage(web));
                case Severities.Restriction:
                    return AELocalize.GetLocalizedValuesFromCore("SeverityRestriction", ALTEVEL.SharePoint.Core.AEStyle.AELocalize.GetDefaultSiteLanguage(web));
                default:
                    return string.Format("Translation not found [{0}]", severity.ToString());
            }
        }
    }
}
