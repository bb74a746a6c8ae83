/*
 * Prepares a shared HttpClient before each request with no timeout, Basic authorization carrying
 * the user's token as given, JSON as the only accepted type, and a fixed User-Agent that replaces
 * any earlier one.
 */
using gind_csharp_utils;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace gind_csharp_driver_rest
{
    public class HTTPClientUtil
    {
        public static void setHTTPHeader(HttpClient client, SystemUser user)
        {
            // HttpClient refuses property changes once it has sent a request, so the timeout is
            // assigned only when it differs, which lets the same client pass through here on every
            // call.
            if (client.Timeout != System.Threading.Timeout.InfiniteTimeSpan)
            {
                client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            }
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", user.getToken());

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Remove("User-Agent");
            client.DefaultRequestHeaders.Add("User-Agent", "Gind");
        }
    }
}
