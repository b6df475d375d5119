// Small replacement of the rate-limit server (an authorize-and-report call per request): it counts hits per app key against a plan limit and answers the status XML that RateLimitService reads.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace RateLimit
{
    /// <summary>
    /// Listens on http://127.0.0.1:{port}/ and answers GET ?provider_key=..&amp;app_id=..&amp;app_key=..&amp;usage[hits]=n.
    /// A call with the right provider key and a known app id and key is authorized while the app
    /// key's hits stay within the plan limit, and its hits are then counted; any other call is
    /// answered not authorized with the reason.
    /// </summary>
    public sealed class RateLimitServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, int> hits = new Dictionary<string, int>();
        readonly Dictionary<string, string> applications = new Dictionary<string, string>();
        readonly string providerKey;
        readonly int limit;
        readonly DateTime start = DateTime.UtcNow;

        public RateLimitServer(int port, string providerKey, int limit)
        {
            this.providerKey = providerKey;
            this.limit = limit;
            Url = string.Format("http://127.0.0.1:{0}/", port);
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>Registers an application (its id and key) on the plan.</summary>
        public void AddApplication(string appId, string appKey)
        {
            lock (hits)
                applications[appId] = appKey;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var query = context.Request.QueryString;
                var body = Encoding.UTF8.GetBytes(Authorize(query["provider_key"], query["app_id"], query["app_key"], int.TryParse(query["usage[hits]"], out var used) ? used : 0));
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/xml";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        string Authorize(string provider, string appId, string appKey, int used)
        {
            lock (hits)
            {
                string reason = null;
                hits.TryGetValue(appKey ?? string.Empty, out var current);
                if (provider != providerKey)
                    reason = "provider key is invalid";
                else if (appId == null || !applications.TryGetValue(appId, out var key) || key != appKey)
                    reason = "application key is invalid";
                else if (current + used > limit)
                    reason = "usage limits are exceeded";
                else
                    hits[appKey] = current += used;

                return string.Format(
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><status><authorized>{0}</authorized>{1}<plan>Limited</plan>" +
                    "<usage_reports><usage_report metric=\"hits\" period=\"eternity\"><period_start>{2:yyyy-MM-dd HH:mm:ss} +0000</period_start><period_end></period_end>" +
                    "<current_value>{3}</current_value><max_value>{4}</max_value></usage_report></usage_reports></status>",
                    reason == null ? "true" : "false", reason == null ? string.Empty : "<reason>" + SecurityElement.Escape(reason) + "</reason>", start, current, limit);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
