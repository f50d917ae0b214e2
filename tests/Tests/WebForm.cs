/*
 * A small browser for the tests. Get, Post and PostFile all go through Send, which retries
 * SendOnce while the site restarts. SendOnce stores Url, Status, Location and Page from the last
 * response. Post, PostFile, Fields, Title and Text then read that state, so a Get must come before
 * any post. Fields reads the form with regular expressions, using Attributes for each tag. One
 * cookie container is shared by every request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Tests
{
    /// <summary>
    /// A browser for the Web Forms screens: it keeps the session cookie, reads a page's form
    /// fields (hidden, text, checked boxes, chosen options) and posts them back with changes and
    /// the button clicked, as a browser does.
    /// </summary>
    internal class WebForm
    {
        /// <summary>
        /// One container for every request, so a session cookie set by a response is sent back on
        /// the next request.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        internal string Url { get; private set; }
        internal string Page { get; private set; }
        internal int Status { get; private set; }
        internal string Location { get; private set; }

        internal WebForm Get(string url)
        {
            return Send(url, null, null);
        }

        /// <summary>
        /// Posts the current page's form with the changed fields and the button (its name); a
        /// control that posts back by itself is named in __EVENTTARGET instead.
        /// </summary>
        internal WebForm Post(Dictionary<string, string> changes, string button)
        {
            Dictionary<string, string> fields = Fields();
            // Both event fields are set to empty so the page's own values are not reposted; only
            // an entry in changes can name a control that posts back by itself.
            fields["__EVENTTARGET"] = "";
            fields["__EVENTARGUMENT"] = "";
            foreach (KeyValuePair<string, string> change in changes)
            {
                fields[change.Key] = change.Value;
            }
            if (button != null)
            {
                // The clicked button goes in by its name; Fields never adds submit inputs, so no
                // other button is posted.
                fields[button] = "x";
            }
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
            {
                // A change to null drops the field from the body, e.g. to post a checkbox as
                // unchecked.
                if (field.Value != null)
                {
                    body.Append((body.Length > 0 ? "&" : "") + HttpUtility.UrlEncode(field.Key) + "=" + HttpUtility.UrlEncode(field.Value));
                }
            }
            // The action attribute is HTML-encoded (a query's "&" appears as "&amp;"), so it is
            // decoded and then resolved against the url of the current page.
            string action = HttpUtility.HtmlDecode(Regex.Match(Page, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Send(new Uri(new Uri(Url), action).AbsoluteUri, Encoding.UTF8.GetBytes(body.ToString()), "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// Posts the current page's form as multipart/form-data, with a file in the file field.
        /// </summary>
        internal WebForm PostFile(string fileField, string fileName, string contentType, string content, string button)
        {
            Dictionary<string, string> fields = Fields();
            // Unlike Post, this keeps the page's __EVENTTARGET, and button must not be null, since
            // it is used as a dictionary key.
            fields[button] = "x";
            string boundary = "----test" + Guid.NewGuid().ToString("N");
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
            {
                // One part per field, with the value written raw; a null value gives an empty
                // part.
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            }
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + contentType + "\r\n\r\n" + content + "\r\n");
            body.Append("--" + boundary + "--\r\n");
            string action = HttpUtility.HtmlDecode(Regex.Match(Page, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Send(new Uri(new Uri(Url), action).AbsoluteUri, Encoding.UTF8.GetBytes(body.ToString()), "multipart/form-data; boundary=" + boundary);
        }

        /// <summary>
        /// A site that restarts (after a change of web.config, or when start.sh starts its web
        /// host again) refuses or keeps connections for a while: the request is tried again, as a
        /// user would reload the page, for up to two minutes.
        /// </summary>
        private WebForm Send(string url, byte[] body, string contentType)
        {
            // The two-minute deadline covers all tries together, not each one.
            DateTime giveUp = DateTime.Now.AddMinutes(2);
            while (true)
            {
                try
                {
                    return SendOnce(url, body, contentType);
                }
                catch (WebException ex) when ((ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.Timeout) && DateTime.Now < giveUp)
                {
                    // Pause before the next try; any other WebException, or one after the
                    // deadline, reaches the caller.
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        private WebForm SendOnce(string url, byte[] body, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // A try that runs past 40 seconds ends with a Timeout status, which Send tries again.
            request.Timeout = 40000;
            request.CookieContainer = cookies;
            // Redirects are not followed, so a test sees the 302 in Status and its target in
            // Location.
            request.AllowAutoRedirect = false;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An error status such as 404 or 500 still carries a page, which is read like any
                // other; a WebException with no response reaches Send.
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                // These are set only once a response has arrived, so a failed request leaves the
                // previous page in place.
                Url = url;
                Status = (int)response.StatusCode;
                Location = response.Headers["Location"];
                try
                {
                    Page = reader.ReadToEnd();
                }
                catch (IOException)
                {
                    // a change to web.config restarts the site while it answers
                    Page = "";
                }
            }
            return this;
        }

        /// <summary>
        /// The fields of the page's form, by name, as a browser would post them.
        /// </summary>
        internal Dictionary<string, string> Fields()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Page, "<input([^>]*)>"))
            {
                Dictionary<string, string> a = Attributes(input.Groups[1].Value);
                // As in HTML, an input without a type is a text box.
                string type = a.ContainsKey("type") ? a["type"] : "text";
                // Buttons, images and file inputs are skipped, and so are boxes that are not
                // checked, as a browser leaves them out.
                if (!a.ContainsKey("name") || type == "submit" || type == "button" || type == "image" || type == "file"
                    || ((type == "checkbox" || type == "radio") && !a.ContainsKey("checked")))
                {
                    continue;
                }
                // A checked box with no value attribute posts "on", as browsers do.
                fields[a["name"]] = a.ContainsKey("value") ? a["value"] : (type == "checkbox" || type == "radio" ? "on" : "");
            }
            foreach (Match select in Regex.Matches(Page, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            {
                Dictionary<string, string> a = Attributes(select.Groups[1].Value);
                MatchCollection options = Regex.Matches(select.Groups[2].Value, "<option([^>]*)>");
                string value = null;
                foreach (Match option in options)
                {
                    Dictionary<string, string> o = Attributes(option.Groups[1].Value);
                    // The first option is kept as the default until a selected one is found. For
                    // options a, b (selected), c, the value becomes a, then b, and the loop stops.
                    if (value == null || o.ContainsKey("selected"))
                    {
                        value = o.ContainsKey("value") ? o["value"] : "";
                    }
                    if (o.ContainsKey("selected"))
                    {
                        break;
                    }
                }
                // A select with no options, or without a name, posts nothing.
                if (a.ContainsKey("name") && value != null)
                {
                    fields[a["name"]] = value;
                }
            }
            foreach (Match area in Regex.Matches(Page, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                // This pattern only finds textareas that have a name attribute; both the name and
                // the content are decoded.
                fields[HttpUtility.HtmlDecode(area.Groups[1].Value)] = HttpUtility.HtmlDecode(area.Groups[2].Value);
            }
            return fields;
        }

        internal string Title
        {
            // Gives "" when the page has no title.
            get { return Regex.Match(Page, "<title>\\s*(.*?)\\s*</title>", RegexOptions.Singleline).Groups[1].Value; }
        }

        /// <summary>
        /// The page's text without markup, scripts and repeated white space.
        /// </summary>
        internal string Text
        {
            get
            {
                // Scripts are removed first so their code does not show up as text.
                string text = Regex.Replace(Page, "<script.*?</script>", "", RegexOptions.Singleline);
                // Tags become a space, not nothing, so the words on either side do not run
                // together.
                text = Regex.Replace(text, "<[^>]+>", " ");
                // Decoding comes before the white space is collapsed, so encoded spaces collapse
                // too.
                return Regex.Replace(HttpUtility.HtmlDecode(text), @"\s+", " ");
            }
        }

        private static Dictionary<string, string> Attributes(string tag)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            // Only double-quoted values are read. An attribute without a value, such as checked or
            // selected, maps to "", so ContainsKey still finds it. A repeated name keeps its last
            // value.
            foreach (Match m in Regex.Matches(tag, "([\\w-]+)(?:=\"([^\"]*)\")?"))
            {
                attributes[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
            }
            return attributes;
        }
    }
}
