/*
 * Checks the core page helpers (script loading, trace, layout paths, URL building, localization
 * and dialog messages) against a page opened through the inherited Open for a given URL. Most
 * asserts compare whole strings, so they fix how query values are encoded and which prefix a path
 * gets: Layouts plus the Asm folder for core files, or the folder name given to AESites. Theories
 * cover the branches of the small URL and text helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using ALTEVEL.SharePoint.Core.AELog;
using ALTEVEL.SharePoint.Core.AESolution;
using ALTEVEL.SharePoint.Core.AEStyle;
using ALTEVEL.SharePoint.Core.AEUtilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Xunit;
using Severity = ALTEVEL.SharePoint.Core.AELog.AEDialogMessage.Severities;
using Target = ALTEVEL.SharePoint.Core.Layouts.AE.SharePoint.Core.RedirectHandler.Target;

namespace Torvatec.Tests.Altevel
{
    public class PageHelperTests : AltevelTest
    {
        /// <summary>
        /// The layouts root at the server root. Paths built for a site collection under /sites/a
        /// carry that prefix in front of it.
        /// </summary>
        const string Layouts = "/_Layouts/15/";

        [Fact]
        public void AWebPartLoadsItsScripts_AndBuildsItsLinks()
        {
            // IsDlg=1 in the query is what makes IsDialog true further down.
            Page page = Open("http://127.0.0.1/Pages/home.aspx?IsDlg=1");
            ClientScriptManager scripts = page.ClientScript;

            var loader = new AEScripts(new AEUslLog(Asm), page);
            loader.LoadJQuery();
            loader.LoadCustomScriptByLink("app", "/app.js");
            loader.EnsureSubmissionCall();

            // After the three loader calls, the modal-dialog, default-script and submission keys
            // are registered under typeof(Page), while jQuery and the custom include are under
            // typeof(AEScripts). Each key is checked with its own type.
            Assert.True(scripts.IsStartupScriptRegistered(typeof(Page), "RaldaDex_EnsureSPModalDialog"));
            Assert.True(scripts.IsClientScriptIncludeRegistered(typeof(Page), "RaldaDex_DefaultScript"));
            Assert.True(scripts.IsClientScriptIncludeRegistered(typeof(AEScripts), "RaldaDex_JQuery"));
            Assert.True(scripts.IsClientScriptIncludeRegistered(typeof(AEScripts), "app"));
            Assert.True(scripts.IsStartupScriptRegistered(typeof(Page), "RaldaDex_EnsureSubmissionCall"));
            // Each loader call logs one message, in call order, and LoadJQuery names the file it
            // loaded.
            Assert.Equal(new[] { "JQuery library loaded : jquery-1.11.3.js", "Load and register java script with key app : /app.js", "EnsureSubmissionCall : _spBodyOnLoadFunctionNames" }, Messages());
            Assert.True(AECommonOps.IsDialog(page));
            // RedirectUrl URL-encodes the whole target, query included, into AERedirect:
            // /x.aspx?a=1&b=2 becomes %2fx.aspx%3fa%3d1%26b%3d2. The Target member's name goes
            // into AETarget.
            Assert.Equal(Layouts + Asm + "/RedirectHandler.aspx?AERedirect=%2fx.aspx%3fa%3d1%26b%3d2&AETarget=Main", AECommonOps.RedirectUrl("/x.aspx?a=1&b=2", Target.Main));
            Assert.Equal(Layouts + "STYLES/Part/a.css", new AESites("Part").GetStyleFromSiteLayout("a.css"));
            Assert.Equal(Layouts + "images/" + Asm + "/AELogo32x32.gif", AEPictures.TorvatecInternal(page, AEPictures.Internals.Logo, AEPictures.ImageSize.Middle32Pixel));
            Assert.Equal(Layouts + "images/" + Asm + "/Help16x16.png", AEPictures.HelpIcon);
        }

        [Fact]
        public void Scripts_AreLoggedHtmlEncoded_ToUslAndTrace()
        {
            // AETrace=1 in the query turns tracing on, so the trace collects a row for the script.
            Page page = Open("http://127.0.0.1/Pages/home.aspx?AETrace=1");
            var trace = new AETrace(WebPartAssembly, "Torvatec.WebPart.Aeme.F");

            new AEScripts(new AEUslLog(Asm), trace, page).LoadCustomScript("k", "if (a < b) go();");

            Assert.True(page.ClientScript.IsStartupScriptRegistered(typeof(AEScripts), "k"));
            // The script text is HTML-encoded both in the log message and in the trace row, so <
            // becomes &lt;.
            Assert.Equal("Load and register java script with key k : if (a &lt; b) go();", Messages().Single());
            Assert.Contains("<td>Load and register java script with key k</td><td>if (a &lt; b) go();</td>", trace.GetLog);
        }

        [Fact]
        public void Trace_WithoutTheFlag_GivesAnEmptyReport()
        {
            Open("http://127.0.0.1/Pages/home.aspx");
            var trace = new AETrace(WebPartAssembly, "Torvatec.WebPart.Aeme.F");

            // Without AETrace the trace is off, yet GetLog still gives the report heading and a
            // closed, empty table.
            Assert.False(trace.IsEnabled);
            Assert.Contains("<h3>Trace Log Report [" + Asm + "]</h3>", trace.GetLog);
            Assert.EndsWith("</tr></table>", trace.GetLog);
        }

        [Fact]
        public void Sites_BuildLayoutsPaths_UnderTheSiteCollection()
        {
            SPWeb web = SPStandIn.CreateSite("http://127.0.0.1/sites/a").RootWeb;
            var sites = new AESites("Part");
            // The site is created before Open, so the request falls under /sites/a. The overloads
            // without a web then give the same paths as those given the web.
            Open("http://127.0.0.1/sites/a/default.aspx");

            Assert.Equal("/sites/a/_Layouts/15/", AESites.GetRelativeLayoutSystemRoot(web));
            Assert.Equal("/sites/a/_Layouts/15/Part/a.js", sites.GetFileFromSiteLayout(web, "a.js"));
            Assert.Equal("/sites/a/_Layouts/15/Part/a.js", sites.GetFileFromSiteLayout("a.js"));
            Assert.Equal("/sites/a/_Layouts/15/images/Part/i.png", sites.GetImageFromSiteLayout(web, "i.png"));
            Assert.Equal("/sites/a/_Layouts/15/images/Part/i.png", sites.GetImageFromSiteLayout("i.png"));
            // These two roots carry no /sites/a prefix even with the request under it.
            Assert.Equal("/_Layouts/15/images/Part/", sites.GetImageSiteLayoutRoot());
            Assert.Equal("/_Layouts/15/images/", AESites.GetRelativeLayoutSystemImageRoot());
            // Control templates come back as an app-relative ~ path, not a server-relative one.
            Assert.Equal("~/_controltemplates/15/Part/c.ascx", sites.GetFileFromSiteControlTemplate("c.ascx"));
        }

        /// <summary>
        /// null passes through as null, and a slash is appended only when the URL does not already
        /// end with one.
        /// </summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData("/a", "/a/")]
        [InlineData("/a/", "/a/")]
        public void EndingSlash_AddsAMissingSlashOnly(string url, string expected) => Assert.Equal(expected, AESites.EndingSlash(url));

        /// <summary>
        /// The key is matched without regard to case (isdlg works), and only the value 1 counts.
        /// </summary>
        [Theory]
        [InlineData("isdlg=1", true)]
        [InlineData("IsDlg=0", false)]
        [InlineData("a=1", false)]
        public void IsDialog_WantsIsDlgOne(string query, bool dialog) =>
            Assert.Equal(dialog, AECommonOps.IsDialog(Open("http://127.0.0.1/p.aspx?" + query)));

        [Theory]
        [InlineData("http://127.0.0.1/", "http://127.0.0.1/Pages/p.aspx?a=1&b=2", "http://127.0.0.1/Pages/p.aspx?b=2")]
        [InlineData("http://127.0.0.1/sites/a", "http://127.0.0.1/sites/a/Pages/p.aspx?a=1", "http://127.0.0.1/sites/a/Pages/p.aspx")]
        public void UrlRemoveQueryStringByKey_KeepsTheRequestPath(string site, string request, string expected)
        {
            // A site other than the fixture's default one is created first, so the request falls
            // under it. The result keeps the full request URL minus key a, and drops the ? when a
            // was the only key.
            if (site != Site.Url + "/") SPStandIn.CreateSite(site);
            Open(request);

            Assert.Equal(expected, AECommonOps.UrlRemoveQueryStringByKey(SPContext.Current, HttpContext.Current, "a"));
        }

        [Fact]
        public void UrlAddRequestParameter_ToTheRequest_OverwritesAndAppends()
        {
            Page page = Open("http://127.0.0.1/p.aspx?a=1&c=4");

            // Compared as Uri: the existing a is overwritten in place and b is appended after c.
            // Null parameters give the request URL unchanged.
            Assert.Equal(new Uri("http://127.0.0.1/p.aspx?a=2&c=4&b=3"), new Uri(AECommonOps.UrlAddRequestParameter(page, new Dictionary<string, string> { { "a", "2" }, { "b", "3" } })));
            Assert.Equal("http://127.0.0.1/p.aspx?a=1&c=4", AECommonOps.UrlAddRequestParameter(page, null));
            // The landing page gets the current request's path and query, URL-encoded, as its
            // source parameter.
            Assert.Equal("/land.aspx?source=%2fp.aspx%3fa%3d1%26c%3d4", AECommonOps.UrlAddRedirectSourceToLandingPage(page, "/land.aspx"));
        }

        /// <summary>
        /// Values are URL-encoded (a&amp;b becomes a%26b). A URL without ? starts the query, one
        /// with ? continues it with &amp;, and an empty URL stays empty.
        /// </summary>
        [Theory]
        [InlineData("/p.aspx", "/p.aspx?k=a%26b&m=1")]
        [InlineData("/p.aspx?x=1", "/p.aspx?x=1&k=a%26b&m=1")]
        [InlineData("", "")]
        public void UrlAddRequestParameter_ToAUrl_StartsOrContinuesTheQuery(string url, string expected) =>
            Assert.Equal(expected, AECommonOps.UrlAddRequestParameter(url, new Dictionary<string, string> { { "k", "a&b" }, { "m", "1" } }));

        /// <summary>
        /// Text from &lt; up to the next &gt; is dropped, a lone &gt; is dropped too, and an
        /// unclosed &lt; drops the rest of the string.
        /// </summary>
        [Theory]
        [InlineData("<b>bold</b> text", "bold text")]
        [InlineData("a > b", "a  b")]
        [InlineData("open <tag", "open ")]
        public void RemoveHtmlTags_DropsEverythingBetweenBrackets(string html, string text) => Assert.Equal(text, AECommonOps.RemoveHtmlTags(html));

        [Theory]
        [InlineData(true, "javascript:RaldaDex_ModalDialogWithRefresh('Bob\\u0027s list', '/u')")]
        [InlineData(false, "javascript:RaldaDex_ModalDialog('Bob\\u0027s list', '/u')")]
        public void ModalDialogLink_CallsTheCoreScript(bool refresh, string link) => Assert.Equal(link, AECommonOps.ModalDialogLink("/u", "Bob's list", refresh));

        [Fact]
        public void Localize_ReadsTheCallersResource_InTheSiteLanguages()
        {
            var titles = new AELocalize("Titles");
            // The web counts as multilingual only once a second language is added. The default
            // site language stays 1033 throughout.
            Assert.False(AELocalize.IsMuiEnabled(Web));
            SPStandIn.AddLanguage(Web, 1031);

            Assert.True(AELocalize.IsMuiEnabled(Web));
            Assert.True(titles.IsMuiLanguageInstalled(Web, 1031));
            Assert.False(titles.IsMuiLanguageInstalled(Web, 1036));
            Assert.Equal(1033u, AELocalize.GetDefaultSiteLanguage(Web));
            // With a language, GetSPResource reads that language's value. Without one, or through
            // the default-language call, it gives the default value. A missing key gives the
            // unresolved $Resources token.
            Assert.Equal("Zustand", titles.GetSPResource("Status", 1031));
            Assert.Equal("Status", titles.GetSPResourceInDefaultSiteLang(Web, "Status"));
            Assert.Equal("Status", titles.GetSPResource("Status"));
            Assert.Equal("$Resources:None", titles.GetSPResource("None"));
            Assert.Equal("No workflow form found.", AELocalize.GetLocalizedValuesFromCore("WorkflowHandlerValidationNoWorkflowFormFound", 1031));
        }

        /// <summary>
        /// Info and Success alone let the dialog continue. One Warning, Error or Restriction among
        /// the messages sets StopFromContinuing, even after an Info added first. Both title methods
        /// give the severity's enum name.
        /// </summary>
        [Theory]
        [InlineData(Severity.Info, false)]
        [InlineData(Severity.Success, false)]
        [InlineData(Severity.Warning, true)]
        [InlineData(Severity.Error, true)]
        [InlineData(Severity.Restriction, true)]
        public void DialogMessage_StopsOnWarningErrorOrRestriction_AndTitlesItsSeverity(Severity severity, bool stop)
        {
            var messages = new AEDialogMessage();
            messages.AddMessage(Severity.Info, "first");
            messages.AddMessage(severity, "second");

            Assert.Equal(stop, messages.StopFromContinuing);
            Assert.Equal(severity.ToString(), messages.GetLocalizedSeverityTitle(severity));
            Assert.Equal(severity.ToString(), messages.GetLocalizedBaseSeverityTitle(severity, Web));
        }

        [Fact]
        public void DialogMessage_Html_ShowsEachMessageWithItsImage_AndTheSupportLinkWhenStopping()
        {
            Page page = Open("http://127.0.0.1/p.aspx");
            var messages = new AEDialogMessage { SupportMail = "help@example.test" };
            // An empty message list gives empty HTML and adds no stylesheet. Once messages exist,
            // the core CSS registration is added to the page header.
            Assert.Equal("", messages.GetOutputDataHtml(page));
            Assert.Empty(page.Header.Controls);
            messages.AddMessage(Severity.Success, "<b>saved</b>");
            messages.AddMessage(Severity.Error, "failed", new InvalidOperationException("boom"));

            string html = messages.GetOutputDataHtml(page);

            Assert.Equal(Layouts + "STYLES/" + Asm + "/RaldaDexCore.css", ((CssRegistration)page.Header.Controls[0]).Name);
            // Each message block carries its severity name as the image alt text and the severity
            // image URL attribute-encoded.
            Assert.Contains("alt=\"Success\">\n\t\t<img src=\"" + HttpUtility.HtmlAttributeEncode(AEPictures.Severity(page, AEPictures.Severities.Success, AEPictures.ImageSize.Small16Pixel)) + "\" />", html);
            // Message text goes in unencoded, so <b> stays markup.
            Assert.Contains("<div class=\"raldadex-UIMsg\">\n\t\t<b>saved</b>", html);
            // For the default user, the exception detail is its message followed by " | " and
            // more. The Error stops the dialog, so the support line with SupportMail closes the
            // HTML.
            Assert.Contains("<div class=\"raldadex-UIMsgException\">\n\t\tDetails: boom | ", html);
            Assert.EndsWith("</div>To request support contact us under help@example.test;", html);

            // A visitor who is no site administrator sees the exception's message, encoded, and nothing more.
            SPStandIn.SignIn(Site, SPStandIn.AddUser(Site, "visitor", false));
            // A new message list without SupportMail, rendered on a page reopened after sign-in so
            // the visitor is the current user.
            messages = new AEDialogMessage();
            messages.AddMessage(Severity.Error, "failed", new InvalidOperationException("a < b"));
            Assert.Contains("<div class=\"raldadex-UIMsgException\">\n\t\tDetails: a &lt; b\n\t</div>", messages.GetOutputDataHtml(Open("http://127.0.0.1/p.aspx")));
        }

        [Theory]
        [InlineData(AEPictures.Severities.Info)]
        [InlineData(AEPictures.Severities.Warning)]
        [InlineData(AEPictures.Severities.Error)]
        [InlineData(AEPictures.Severities.Success)]
        [InlineData(AEPictures.Severities.Restriction)]
        [InlineData(AEPictures.Severities.Important)]
        [InlineData(AEPictures.Severities.Question)]
        public void Pictures_Severity_IsTheEmbeddedImageOfThatName(AEPictures.Severities severity)
        {
            Page page = Open("http://127.0.0.1/p.aspx");

            // The image is the embedded web resource named from the severity's enum name and the
            // 64x64 suffix that Large64Pixel selects. Renaming an enum member changes the resource
            // it looks up.
            Assert.Equal(page.ClientScript.GetWebResourceUrl(typeof(AEPictures), "Torvatec.SharePoint.Core.Images.Severity" + severity + "64x64.png"),
                AEPictures.Severity(page, severity, AEPictures.ImageSize.Large64Pixel));
        }
    }
}
