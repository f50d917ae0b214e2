/*
 * Rewrites, redirects or answers each request at BeginRequest, using the settings of the portal
 * whose alias matches the request url and the UrlAction that
 * UrlMasterController.ProcessTestRequest works out. Redirects and plain 404/500 answers end the
 * request at once. A 404/500 that has a page to show is rewritten to that page, and its status is
 * parked in the request's Items so that OnPostRequestHandlerExecute can apply it after the page
 * handler has run. 404s are written to the data provider's log when the settings ask for it and a
 * portal was found.
 */
using System;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Services.Exceptions;
using branoRo.DNN.Modules.UrlMaster.Entities;
using branoRo.UrlMaster.Services.UrlRewrite;

namespace branoRo.DNN.Modules.UrlMaster
{
    /// <summary>
    /// The rewriter that web.config's httpModules (or system.webServer/modules) names: each
    /// request is rewritten to its page, redirected, or answered with a 404 (logged when the
    /// settings say so) as UrlMasterController works it out.
    /// </summary>
    public class UrlRewriteModule : IHttpModule
    {
        /// <summary>
        /// Key in HttpContext.Items shared by OnBeginRequest, which stores the 404 or 500 status,
        /// and OnPostRequestHandlerExecute, which applies it; both must use the same key.
        /// </summary>
        private const string StatusItemKey = "urlMasterStatus";

        public void Init(HttpApplication application)
        {
            // BeginRequest rewrites before a handler is chosen, while PostRequestHandlerExecute
            // runs after the page handler, so the parked status is applied last over what the
            // handler set.
            application.BeginRequest += OnBeginRequest;
            application.PostRequestHandlerExecute += OnPostRequestHandlerExecute;
        }

        public void Dispose()
        {
        }

        private void OnBeginRequest(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            HttpContext context = application.Context;
            HttpRequest request = context.Request;
            PortalAliasInfoHolder holder = new PortalAliasInfoHolder(request.Url);
            // With no settings the request goes on untouched: no rewrite, redirect or status.
            // holder.PortalId is -1 when no alias matched.
            FriendlyUrlSettings settings = UrlMasterController.GetCurrentSettings(false, true, holder.PortalId);
            if (settings == null)
            {
                return;
            }
            UrlAction result = new UrlAction(request.Url.Scheme + "://", request.ApplicationPath, request.PhysicalApplicationPath);
            List<string> messages;
            UrlMasterController.ProcessTestRequest(request.HttpMethod, request.Url, result, request.QueryString, settings, out messages);
            // A recorded exception is logged but does not stop the request; the action that was
            // set is still carried out.
            if (result.Ex != null)
            {
                Exceptions.LogException(result.Ex);
            }
            switch (result.Action)
            {
                case UrlAction.ActionType.Redirect301:
                    // Response.Redirect would send a 302, so a 301 is set by hand with its
                    // Location; CompleteRequest then skips the rest of the pipeline.
                    context.Response.StatusCode = 301;
                    context.Response.RedirectLocation = result.FinalUrl;
                    application.CompleteRequest();
                    break;
                case UrlAction.ActionType.Redirect302:
                case UrlAction.ActionType.Redirect302Now:
                    // endResponse false avoids ending the response with a thread abort, and
                    // CompleteRequest ends the pipeline instead. Both 302 kinds are handled alike
                    // here.
                    context.Response.Redirect(result.FinalUrl, false);
                    application.CompleteRequest();
                    break;
                case UrlAction.ActionType.Output404:
                case UrlAction.ActionType.Output500:
                    int status = result.Action == UrlAction.ActionType.Output404 ? 404 : 500;
                    // Only 404s are logged, and only when a portal was identified (portalId 0 or
                    // more).
                    if (status == 404 && settings.Log404s && result.portalId >= 0)
                    {
                        Log404(request, result, settings);
                    }
                    // With a RewritePath the error page is shown, and its status is applied after
                    // the handler, so the page still answers 404 or 500.
                    if (result.RewritePath != null)
                    {
                        context.Items[StatusItemKey] = status;
                        context.RewritePath("~/" + result.RewritePath);
                    }
                    else
                    {
                        // With no page to show, a plain text body is written with the status and
                        // the pipeline is ended.
                        context.Response.StatusCode = status;
                        context.Response.Write(status == 404 ? "404 - Not Found" : "500 - Internal Server Error");
                        application.CompleteRequest();
                    }
                    break;
                default:
                    // Any other action rewrites to the given page path under the application root;
                    // with no RewritePath the request goes on unchanged.
                    if (result.RewritePath != null)
                    {
                        context.RewritePath("~/" + result.RewritePath);
                    }
                    break;
            }
        }

        /// <summary>
        /// A 404 or 500 page that was rewritten to a page keeps its status.
        /// </summary>
        private void OnPostRequestHandlerExecute(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            // Only requests rewritten to an error page carry the key; all others keep the status
            // their handler set.
            if (context.Items[StatusItemKey] != null)
            {
                context.Response.StatusCode = (int)context.Items[StatusItemKey];
            }
        }

        /// <summary>
        /// Records one 404 under a new Guid, with the absolute and raw urls, the referrer, the user
        /// agent and the client address and name, each "" when missing; Max404LogSize is handed to
        /// Save404Log with the entry.
        /// </summary>
        private static void Log404(HttpRequest request, UrlAction result, FriendlyUrlSettings settings)
        {
            Site404LogInfo entry = new Site404LogInfo(null);
            entry.Site404Id = Guid.NewGuid();
            entry.RequestDateTime = DateTime.Now;
            entry.PortalId = result.portalId;
            entry.PortalAliasId = result.PortalAliasId;
            entry.TabId = result.TabId;
            entry.Url = request.Url.AbsoluteUri;
            entry.OriginalUrl = request.RawUrl;
            entry.Referer = request.UrlReferrer == null ? "" : request.UrlReferrer.AbsoluteUri;
            entry.UserAgent = request.UserAgent ?? "";
            entry.HostAddress = request.UserHostAddress ?? "";
            entry.HostName = request.UserHostName ?? "";
            DataProvider.Instance().Save404Log(entry, settings.Max404LogSize);
        }

        /// <summary>
        /// The portal of the request's alias (-1 when no alias fits).
        /// </summary>
        private class PortalAliasInfoHolder
        {
            internal readonly int PortalId = -1;

            internal PortalAliasInfoHolder(Uri url)
            {
                DotNetNuke.Entities.Portals.PortalAliasInfo alias = RewriteController.GetAliasForUrl(url.Authority + url.AbsolutePath);
                if (alias != null)
                {
                    PortalId = alias.PortalID;
                }
            }
        }
    }
}
