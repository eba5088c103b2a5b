/*
 * Builds authenticated calls to the service host: every request or WebClient carries AppId, a
 * Unix-style timestamp from DateUtils, and a Token that is the hex MD5 of AppId + AppKey +
 * timestamp. Execute and ExecuteAsync send a RestRequest, then both pass the response to
 * CreateResult, which turns the JSON body into an ActionResult.
 */
using System.Threading.Tasks;
using Hymn.Utils;
using Newtonsoft.Json;
using RestSharp;
using System.Net;

namespace Hymn.ViewModels
{
    public class BaseViewModel : PropertyChangedBase
    {
        /// <summary>
        /// The token, GetCode and the headers read these statics at call time, so a change affects
        /// only requests built afterwards.
        /// </summary>
        public static string AppId = "YOUR_APP_ID";
        public static string AppKey = "YOUR_APP_KEY";

        protected RestClient DefaultClient()
        {
            return new RestClient(Global.ServiceHost);
        }

        /// <summary>
        /// Without a client, each call creates a fresh one from DefaultClient.
        /// </summary>
        protected async Task<ActionResult> ExecuteAsync(RestRequest request, RestClient client = null)
        {
            if (client == null)
                client = DefaultClient();
            var response = await client.ExecuteAsync(request);
            return CreateResult(response);
        }

        protected ActionResult Execute(RestRequest request, RestClient client = null)
        {
            if (client == null)
                client = DefaultClient();

            var response = client.Execute(request);
            return CreateResult(response);
        }
        
        /// <summary>
        /// Never returns null: a null deserialization or any thrown exception becomes an
        /// ActionResult with RETCODE_UNKONWN and a message.
        /// </summary>
        private ActionResult CreateResult(IRestResponse response)
        {
             ActionResult r = null;
            try
            {
                r = JsonConvert.DeserializeObject<ActionResult>(response.Content);
                if (r == null)
                {
                    r = new ActionResult();
                    r.Code = ActionResult.RETCODE_UNKONWN;
                    r.Msg = "Http response is null.";
                }
            }
            catch (System.Exception ex)
            {
                r = new ActionResult();
                r.Code = ActionResult.RETCODE_UNKONWN;
                r.Msg = ex.Message;
            }

            return r;
        }

        public static string GetCode(int timestamp)
        {
            // Takes the four characters at indexes 10–13 of the hash string, so that string must
            // be at least 14 characters long.
            return MD5.GetMd5String($"{AppId}{AppKey}{timestamp}").Substring(10, 4);
        }
        
        protected RestRequest NewRestRequest(string resource, Method method = Method.GET)
        {
            // The timestamp is fixed when the request is built, not when it is sent.
            int timeStamp = DateUtils.GetTimestamp();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes($"{AppId}{AppKey}{timeStamp}");
            string token = ToHexString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(bytes, 0, bytes.Length));
                            
            RestRequest request = new RestRequest(resource, method);
            request.AddHeader("AppId", AppId); 
            request.AddHeader("TimeStamp", $"{timeStamp}"); 
            request.AddHeader("Token", token); 
            return request;
        }
        
        /// <summary>
        /// The headers match NewRestRequest's, with caching turned off and a JSON content type.
        /// </summary>
        public static WebClient GetWebClient()
        {
            WebClient wc = new WebClient {Encoding = System.Text.Encoding.UTF8, 
            CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore),
            Headers = {{"Content-Type", "application/json"}}
            };
            int timeStamp = DateUtils.GetTimestamp();                
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes($"{AppId}{AppKey}{timeStamp}");  
            string token = ToHexString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(bytes, 0, bytes.Length));
            wc.Headers.Add("AppId", AppId); 
            wc.Headers.Add("TimeStamp", $"{timeStamp}"); 
            wc.Headers.Add("Token", token);    
            return wc;
        }
        
        /// <summary>
        /// Uppercase hex with no padding, so {0x0A, 0xFF} gives "AFF", not "0AFF"; an MD5 token can
        /// therefore be from 16 to 32 characters long.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            string hex = "";
            for (int x = 0; x < bytes.Length; x++)
            {
                hex += bytes[x].ToString("X");
            }

            return hex;
        }
    }

}
