using System;
using System.Web;
using System.Xml.XPath;
using System.Web.UI;

using DotNetNuke;
using DotNetNuke.Services.Mail;
using DotNetNuke.Common;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;

namespace branoRo.DNN.Modules.UrlMaster
{
	internal static class EmailController
	{
		#region Public Methods

		/// <summary>
		/// Null recipients throw an exception. An empty array sends nothing and still returns true.
		/// Each address gets its own separate message; false when a send answers with an error.
		/// </summary>
		internal static bool SendEmail(string[] toEmail, string fromEmail, string localResourceFile, string message)
		{
			if (toEmail == null)
			{
				throw new ArgumentNullException("toEmail[] must be a minimum zero length string array");
			}


			if (fromEmail == null)
			{
				// A null sender falls back to the host site's e-mail address.
				fromEmail = Globals.GetHostPortalSettings().Email;
			}

			string EmailSubject = UIController.GetResourceString(localResourceFile, "EmailSubject.Text", "Feedback from [WEBSITEURL]");
			string EmailIntro = UIController.GetResourceString(localResourceFile, "EmailIntro.Text", "Feedback submitted from [PAGEURL]");
			string EmailHeader = UIController.GetResourceString(localResourceFile, "EmailHeader.Text", "<style type='text/css'>body {font-family:Tahoma, Verdana;font-size:10px;}</style>");
			string EmailFooter = UIController.GetResourceString(localResourceFile, "EmailFooter.Text", "Sent : [DATETIME]");
			string EmailBody = Localization.GetString("EmailBody.Text", localResourceFile);
			// no body template, so use the message as it is
			if (EmailBody == "")
			{
				EmailBody = message;
			}
			else
			{
				// The message is placed before token replacement, so tokens typed in the message
				// are expanded too.
				EmailBody = EmailBody.Replace("[MESSAGE]", message);
			}

			// replace strings in email content
			EmailSubject = TokenReplace(EmailSubject);
			EmailIntro = TokenReplace(EmailIntro);
			EmailFooter = TokenReplace(EmailFooter);
			EmailBody = TokenReplace(EmailBody);

			// Header, intro, body and footer are joined with no separators between them.
			string msgBody = @"<html><head>" + EmailHeader + "</head><body>" + EmailIntro + EmailBody + EmailFooter + "</body></html>";


			bool sent = true;
			foreach (string Email in toEmail)
			{
				// SendMail answers with the error's text, or an empty string when the mail went.
				if (!string.IsNullOrEmpty(Mail.SendMail(fromEmail, Email, "", EmailSubject, msgBody, "", "HTML", "", "", "", "")))
				{
					sent = false;
				}
			}
			return sent;
		}


		#endregion


		#region Private Methods

		private static string TokenReplace(string text)
		{
			// [WEBSITEURL] and [PAGEURL]
			if ((text.Contains("[WEBSITEURL]") || text.Contains("[PAGEURL]")) && HttpContext.Current != null)
			{
				string pagurl = HttpContext.Current.Request.Url.AbsoluteUri;
				// [PAGEURL] gets the full address before the variable is cut down to the site root
				// below.
				text = text.Replace("[PAGEURL]", pagurl);
				if (pagurl.IndexOf('/', 8) > 0)
				{
					pagurl = pagurl.Substring(0, pagurl.IndexOf('/', 8));
				}
				text = text.Replace("[WEBSITEURL]", pagurl);

			}

			// [DNNVER]
			string dnnver = "04.08.00";
			text = text.Replace("[DNNVER]", dnnver);

			// [MODVER]
			string modver = UIController.GetProductVersion();
			text = text.Replace("[MODVER]", modver);

			// [DATETIME]
			text = text.Replace("[DATETIME]", DateTime.Now.ToString("dd MMM yyyy hh:mm tt"));

			// [DATE]
			text = text.Replace("[DATE]", DateTime.Now.ToString("dd MMM yyyy"));

			// [TIME]
			text = text.Replace("[TIME]", DateTime.Now.ToString("hh:mm tt"));


			return text;
		}

		#endregion
	}
}
