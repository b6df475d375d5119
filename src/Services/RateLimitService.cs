using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using act.web.api.Models;

namespace act.web.api.Services
{
    public class RateLimitService : IRateLimitService
    {
        /// <summary>
        /// Built once and shared by all instances, because constructing an XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer authSerializer = new XmlSerializer(typeof(ThrottleAPIResponse));

        public RateLimitService(string app_id, string app_key, string provider_id, string url)
        {
            // If any setting is missing, throttling is off and the other properties stay null.
            // Authorize then never calls the service.
            if( String.IsNullOrEmpty(app_id) ||
                String.IsNullOrEmpty(app_key) ||
                String.IsNullOrEmpty(provider_id) ||
                String.IsNullOrEmpty(url) )
            {
                this.RateLimited = false;
                return;
            }

            this.RateLimited = true;

            this.AppID = app_id;
            this.AppKey = app_key;
            this.ProviderID = provider_id;

            // Makes the base ready for appended parameters. For example, "h/x" becomes "h/x?",
            // "h/x?a=1" becomes "h/x?a=1&", and "h/x?" stays as it is.
            if(!url.EndsWith("?") && url.Contains("?"))
            {
                url += "&";
            }
            else if( !url.Contains("?") )
            {
                url += "?";
            }

            this.Url = url;
        }
        public string AppID { get; protected set; }
        public string AppKey { get; protected set; }
        public string ProviderID { get; protected set; }
        public string Url { get; protected set; }
        public bool RateLimited { get; protected set; }

       public ThrottleAPIResponse Authorize()
       {
            ThrottleAPIResponse throttleResponse;
            if (RateLimited)
            {
                using (HttpClient client = new HttpClient())
                {
                    // usage%5Bhits%5D is the URL-encoded form of usage[hits]. Each call reports
                    // one hit.
                    string url = string.Format(Url + "provider_key={0}&app_id={1}&app_key={2}&usage%5Bhits%5D=1", ProviderID, AppID, AppKey);
                    // Blocks the calling thread until the response arrives.
                    HttpResponseMessage httpResponse = client.GetAsync(url).Result;
                    throttleResponse = authSerializer.Deserialize(httpResponse.Content.ReadAsStreamAsync().Result) as ThrottleAPIResponse;
                }
            }
            else
            {
                //overriding the response to get unlimited access
                throttleResponse = new ThrottleAPIResponse
                {
                    Authorized = true,
                    Plan = "Unlimited",
                    Usages = new System.Collections.Generic.List<ThrottleAPIResponse.UsageItem>()
                    {
                        new ThrottleAPIResponse.UsageItem()
                        {
                            CurrentValue = 0,
                            MaxValue = 9999,
                            Metric = "Hits",
                            Period = "",
                            PeriodEnd = "",
                            PeriodStart = ""
                        }
                    }
                };
            }
            return throttleResponse;
        }
    }
}
