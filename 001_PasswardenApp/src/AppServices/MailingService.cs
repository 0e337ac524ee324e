/*
 * Opens the user's mail client with prefilled messages for feedback, support and platform links.
 * Each public send method builds a subject and a body and hands them to ComposeEmail, which joins
 * them into one mailto URI and passes it to Win7Hepler.SendMAilToSupport. MakeBody builds the
 * diagnostic text for feedback and support mails from the injected device, application and account
 * services. SendPlatformMail skips that text and addresses the signed-in user instead. Exceptions
 * raised while composing are caught inside ComposeEmail, so the send methods complete without
 * reporting an error.
 */
using Microsoft.Win32;
using MetroLog;
using Passwarden.App.AppServices.DataServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;
using System;
using System.Diagnostics.Contracts;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32.SafeHandles;
using GalaSoft.MvvmLight.Ioc;

using Windows.ApplicationModel.Email;

using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Net.Mail;
using GalaSoft.MvvmLight;
using System.Globalization;

namespace Passwarden.App.AppServices
{
    public class MailingService : IMailingService
    {
        /// <summary>
        /// Device and application details are read only when a body is built, so each mail shows
        /// their values at send time.
        /// </summary>
        private readonly IDeviceInfo deviceInfo;
        private readonly IApplicationInfo applicationInfo;
        /// <summary>
        /// accountService.Login serves two roles: it is the username line in the diagnostic body
        /// and the recipient address in SendPlatformMail.
        /// </summary>
        private readonly AccountService accountService;

        /// <summary>
        /// A logger is fetched from the default log manager on each access rather than being kept
        /// in a field.
        /// </summary>
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<MailingService>();

        public MailingService(IDeviceInfo deviceInfo, IApplicationInfo applicationInfo, AccountService accountService)
        {
            this.deviceInfo = deviceInfo;
            this.applicationInfo = applicationInfo;
            this.accountService = accountService;
        }

        private const string content = "<!DOCTYPE html>\r\n<html>\r\n\t<head>\r\n\t<meta charset=\"utf-8\">\r\n\r\n\t<!-- Start of northwind Zendesk Widget script -->\r\n\t<script>/*<![CDATA[*/window.zEmbed||function(e, t) { var n, o, d, i, s, a =[], r = document.createElement(\"iframe\"); window.zEmbed = function(){ a.push(arguments)},window.zE = window.zE || window.zEmbed,r.src = \"javascript:false\",r.title = \"\",r.role = \"presentation\",(r.frameElement || r).style.cssText = \"display: none\",d = document.getElementsByTagName(\"script\"),d = d[d.length - 1],d.parentNode.insertBefore(r, d),i = r.contentWindow, s = i.document; try { o = s} catch (e) { n = document.domain,r.src = 'javascript:var d=document.open();d.domain=\"' + n + '\";void(0);',o = s} o.open()._l = function(){ var o = this.createElement(\"script\"); n && (this.domain = n),o.id = \"js-iframe-async\",o.src = e,this.t = +new Date,this.zendeskHost = t,this.zEQueue = a,this.body.appendChild(o)},o.write('<body onload=\"document._l();\">'),o.close()}\r\n\t\t(\"https://assets.zendesk.com/embeddable_framework/main.js\",\"northwind.example\");\r\n/*]]>*/</script>\r\n\t<!-- End of northwind Zendesk Widget script -->\r\n\t<script type = \"text/javascript\" >\r\n\t\tzESettings = {\r\n\t\t\twebWidget: {\r\n\t\t\t\tcontactForm: {\r\n\t\t\t\t\tfields: [\r\n\t\t\t\t\t\t{ id: 'description', prefill: { '*': '%2' }\r\n},\r\n\t\t\t\t\t],\r\n\t\t\t\t\ttags:['%3']\r\n\t\t\t\t},\r\n\t\t\t\tchat:\r\n{\r\n\tsuppress: true\r\n\t\t\t\t},\r\n\t\t\t\thelpCenter:\r\n{\r\n\tsuppress: true\r\n\t\t\t\t}\r\n\t\t\t}\r\n\t\t};\r\n\t</ script >\r\n\t</ head >\r\n\t< body >\r\n\t< script >\r\n\t\tfunction onDomModify() {\r\n\tvar launcherButton = document.getElementById('launcher');\r\n\tif (launcherButton)\r\n\t{\r\n\t\tlauncherButton.style.visibility = \"hidden\";\r\n\t}\r\n\r\n\tvar ticketForm = document.getElementById('webWidget');\r\n\tif (ticketForm)\r\n\t{\r\n\t\tvar inHeight = ticketForm.offsetHeight;\r\n\t\tticketForm.style.height = window.innerHeight;\r\n\t\tticketForm.style.minHeight = 460 + 'px';\r\n\t\tticketForm.style.width = window.innerWidth;\r\n\t\tvar conHeight = ticketForm.offsetHeight;\r\n\t\tticketForm.style.marginTop = ((conHeight - inHeight) / 2) + 'px';\r\n\r\n\t\tvar doc = ticketForm.contentWindow.document;\r\n\t\tvar divGroup;\r\n\t\tdivGroup = doc.querySelector('.src-component-container-ScrollContainer-footer > .src-component-button-ButtonGroup-container');\r\n\t\tif (divGroup)\r\n\t\t{\r\n\t\t\tvar cancelButton = divGroup.firstChild;\r\n\t\t\tif (cancelButton)\r\n\t\t\t{\r\n\t\t\t\tif (cancelButton.classList.contains('src-component-button-ButtonSecondary-button'))\r\n\t\t\t\t{\r\n\t\t\t\t\tcancelButton.style.visibility = \"hidden\";\r\n\t\t\t\t}\r\n\t\t\t}\r\n\t\t}\r\n\r\n\t\tdivGroup = doc.querySelector('.src-component-frame-Frame-right');\r\n\t\tif (divGroup)\r\n\t\t{\r\n\t\t\tvar closeButton = divGroup.getElementsByClassName('src-component-button-ButtonNav-button');\r\n\t\t\tif (closeButton[0])\r\n\t\t\t{\r\n\t\t\t\tcloseButton[0].style.visibility = \"hidden\";\r\n\t\t\t}\r\n\t\t}\r\n\t}\r\n\r\n\tvar helpCenterForm = document.getElementById('helpCenterForm');\r\n\tif (helpCenterForm)\r\n\t{\r\n\t\tvar doc = helpCenterForm.contentWindow.document;\r\n\t\tvar closeButton = doc.querySelector('.closeButton');\r\n\t\tif (closeButton)\r\n\t\t{\r\n\t\t\tcloseButton.style.visibility = \"hidden\";\r\n\t\t}\r\n\t}\r\n};\r\n\r\nzE(function() {\r\n\tzE.identify({\r\n\t\tname: '',\r\n\t\t\t\t\temail: '%1',\r\n\t\t\t\t\torganization: 'Northwind'\r\n\t\t\t\t});\r\n\r\n\twindow.addEventListener('DOMSubtreeModified', onDomModify, false);\r\n\twindow.addEventListener('DOMNodeInserted', onDomModify, false);\r\n\tzE.activate();\r\n});\r\n\t\t</ script >\r\n\t</ body >\r\n</ html >";

        /// <summary>
        /// Sends the diagnostic body to the feedback address under a fixed subject, with withLogs
        /// set to false.
        /// </summary>
        public async Task SendLeaveFeedbackMail(bool negative = false)
        {
            var body = MakeBody(negative);
            await ComposeEmail("feedback@northwind.example", "Passwarden feedback", body.ToString(), false);
        }

        /// <summary>
        /// Uses the same diagnostic body as the feedback mail, but sends it to the support address
        /// with withLogs set to true.
        /// </summary>
        public async Task SendSupportMail()
        {
            var body = MakeBody();
            await ComposeEmail("support@northwind.example", "Northwind support message", body, true);
        }

        /// <summary>
        /// The recipient is the signed-in user's own login, so the user mails the platform's title
        /// and link to themselves; no diagnostic text is added.
        /// </summary>
        public async Task SendPlatformMail(OnBoardingPlatformItem platform)
        {
            
            await ComposeEmail(accountService.Login, $"Passwarden {platform.Title}", $"Passwarden {platform.Uri}", false);
        }

        /// <summary>
        /// Returns a text that is already URL-encoded for a mailto query, with one line each for
        /// platform, app version, device language and username.
        /// </summary>
        string MakeBody(bool negative = false)
        {
            // InstalledUICulture is the language the OS was installed with, not the current
            // thread's culture. The dash becomes an underscore, so en-US turns into en_US.
            string isoLang = System.Globalization.CultureInfo.InstalledUICulture.Name.Replace("-", "_");
            // Region code 001 (world) is rewritten to US, so en-001 becomes en_001 and then en_US.
            if (isoLang.Contains("001"))
            {
                isoLang = isoLang.Replace("001", "US");
            }
            // Line breaks are written as %0D%0A, the URL-encoded CR LF, because the text travels
            // inside a mailto query. The body starts with two empty lines before the diagnostic
            // block.
            return $"%0D%0A%0D%0APlatform: {deviceInfo.PlatformFull} {deviceInfo.PlatformVersion}%0D%0A" + $"App version: Passwarden {applicationInfo.Version}%0D%0A" +
                "Device language ISO: " + isoLang + "%0D%0A" +
                "Username: " + accountService.Login + "%0D%0A";
        }

        /// <summary>
        /// Subject and body are put into the URI exactly as given, so any line breaks must already
        /// be encoded, as MakeBody does.
        /// </summary>
        public async Task ComposeEmail(string mailAddress, string subject, string messageBody, bool withLogs = false)
        {
            // Any exception from the helper is caught and discarded, so the returned task
            // completes normally even when the helper fails.
            try
            {
                await Win7Hepler.SendMAilToSupport("mailto://" + mailAddress + "?subject=" + subject + "&body=" + messageBody);
            }
            catch (Exception ex)
            {
            }
        }

        private static async Task<EmailAttachment> PackLogs()
        {
            return null;
        }

        public static async Task SendSupportMailSa()
        {
        }
    }
}
