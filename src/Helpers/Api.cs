/*
 * Wraps the app's outgoing web calls: a general JSON request helper for the fleet API, a password
 * login that obtains a token, licence plate recognition from a photo, and postcode address lookup.
 * Post and GetToken each build a fresh HttpClient on the shared base address `url`. GetToken
 * stores the returned access token and user data through LocalData, and Post takes its Bearer
 * header from LocalData.GetToken. ReadPlate and GetAddresses use RestSharp against their own hosts
 * and return the deserialized data, or null when anything goes wrong. The nested classes are the
 * shapes that JSON responses are mapped onto.
 */
using Android.App;
using Android.Locations;
using Android.Widget;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Java.IO;
using Java.Security;

namespace TalvoLin.Droid.Helpers
{
    public class Api
    {
        static readonly string Username = "YOUR_USERNAME";
        static readonly string Password = "YOUR_PASSWORD";
        static readonly string ClientRef = "live";
        static readonly string ClientDescription = "live";
        static readonly string Key1 = "YOUR_KEY";
        static readonly string Version = "0.31.1";

        /// <summary>
        /// Base address for the relative endpoints used by Post and GetToken. The trailing slash
        /// makes a relative path such as "token" get appended instead of replacing the last path
        /// segment. The settings FLEET_API_URL, PLATE_READER_URL and ADDRESS_LOOKUP_URL point the
        /// calls at other hosts.
        /// </summary>
        private static readonly string url = System.Environment.GetEnvironmentVariable("FLEET_API_URL") ?? "https://fleetapi.example/";
        /// <summary>
        /// Base host for ReadPlate. The RestRequest resource "v2/recognize_bytes…" is resolved
        /// relative to it.
        /// </summary>
        private static readonly string plateReaderUrl = System.Environment.GetEnvironmentVariable("PLATE_READER_URL") ?? "https://api.openalpr.com";
        /// <summary>
        /// GetAddresses appends "find/" straight onto this string, so the trailing slash matters.
        /// An override without it would run the host and path together.
        /// </summary>
        private static readonly string addressLookupUrl = System.Environment.GetEnvironmentVariable("ADDRESS_LOOKUP_URL") ?? "https://api.getAddress.io/";

        /// <summary>
        /// Chooses the HttpClient verb that Post uses. Inside this class the unqualified name
        /// resolves to this enum, not to System.Net.Http.HttpMethod.
        /// </summary>
        public enum HttpMethod
        {
            Get,
            Post,
            Put,
            Delete
        };

        /// <summary>
        /// Result of Post and GetToken. isOK mirrors IsSuccessStatusCode, StatusCode holds the enum
        /// name (for example "OK" or "NotFound") rather than the number, and Content holds the raw
        /// body text.
        /// </summary>
        public class HttpClientResponse
        {
            public bool isOK { get; set; }
            public string Content { get; set; }
            public string StatusCode { get; set; }
        }

        /// <summary>
        /// Filled by RestSharp from the address lookup response in GetAddresses.
        /// </summary>
        public class PostcodeData {
            public double latitude { get; set; }
            public double longitude { get; set; }
            /// <summary>Addresses for the specific postode</summary>
            public List<string> addresses { get; set; }
        }

        /// <summary>
        /// Filled by ReadPlate. The results list holds the candidate plates, at most the ten asked
        /// for by topn=10.
        /// </summary>
        public class PlateData {           
            public List<results> results { get; set; }
        }

        /// <summary>
        /// One candidate plate reading. The confidence value is kept as text.
        /// </summary>
        public class results {
            public string plate { get; set; }
            public string confidence { get; set; }
        }

        public class VehicleData {
            public int VehicleDataId { get; set; }
            public string Make { get; set; }
            public string Model { get; set; }
            public string CarReg { get; set; }
            public string BodyStyle { get; set; }
            public string Colour { get; set; }
            public string Doors { get; set; }
            public string FuelType { get; set; }
            public string Gears { get; set; }
        }

        /// <summary>Handles retrieving data from all web APIs</summary>
        /// <param name="method">API Endpoint</param>
        /// <param name="data">Payload data</param>
        /// <param name="httpmethod">GET,POST,PUT,DELETE</param>
        /// <returns>isOK -> Is response a 422 error too, Content -> Error data passed from web API,StatusCode -> HTTP response code</returns>
        public async Task<HttpClientResponse> Post(string method, Object data, HttpMethod httpmethod = HttpMethod.Post)
        {
            HttpResponseMessage response = null;
            var responseClient = new HttpClientResponse();

            // A new client per call, disposed when the using block ends. The body is read inside
            // the block, before disposal.
            using (HttpClient http = new HttpClient())
            {
                http.BaseAddress = new Uri(url);
                http.DefaultRequestHeaders.Accept.Clear();
                http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // Every request sent through Post carries whatever token LocalData currently
                // holds.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", LocalData.GetToken());
                // Post has no try/catch, so a timeout (TaskCanceledException) or any network error
                // propagates to the caller instead of becoming an HttpClientResponse.
                http.Timeout = TimeSpan.FromSeconds(30);

                // data is only serialized for Post and Put; for Get and Delete it is ignored.
                switch (httpmethod)
                {                  
                    case HttpMethod.Get:
                        response = await http.GetAsync(method);
                        break;

                    case HttpMethod.Post:
                        if (data != null)
                        {
                            // Serialized with Json.NET default settings, sent as UTF-8 JSON.
                            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                            response = await http.PostAsync(method, content);
                        } else
                        {
                            // Null content sends the request with an empty body.
                            response = await http.PostAsync(method, null);
                        }
                        break;
                    case HttpMethod.Put:
                        if (data != null)
                        {
                            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                            response = await http.PutAsync(method, content);
                        } else
                        {
                            response = await http.PutAsync(method, null);
                        }
                        break;
                    case HttpMethod.Delete:
                        response = await http.DeleteAsync(method);
                        break;
                }


                // HTTP Controll
                var responseContent = response.Content.ReadAsStringAsync();
                // The body is kept whether or not the call succeeded, so on failure the caller
                // still receives the server's error payload in Content.
                responseClient.Content = responseContent.Result;
                responseClient.isOK = response.IsSuccessStatusCode;
                responseClient.StatusCode = response.StatusCode.ToString();
            }
            return responseClient;
        }

        /// <summary>Send API credentials and get JWT authentication token</summary>
        /// <param name="username">Tech username</param>
        /// <param name="password">Tech password</param>
        /// <returns>Token for future requests</returns>
        public async Task<HttpClientResponse> GetToken(string username, string password)
        {
            // Placeholder that the awaited PostAsync result replaces.
            HttpResponseMessage response = new HttpResponseMessage();
            var responseClient = new HttpClientResponse();

            try {
                using (HttpClient http = new HttpClient())
                {
                    http.BaseAddress = new Uri(url);
                    http.DefaultRequestHeaders.Accept.Clear();
                    http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // A shorter timeout than Post. Here every exception, including a timeout, is
                    // caught below.
                    http.Timeout = TimeSpan.FromSeconds(12);

                    // OAuth-style password grant form. Escaping keeps an '&' or '=' in the
                    // credentials from splitting fields; for example, "a&b" is sent as "a%26b". A
                    // null argument is sent as an empty string.
                    var content = new StringContent(string.Format("grant_type=password&username={0}&password={1}", Uri.EscapeDataString(username ?? string.Empty), Uri.EscapeDataString(password ?? string.Empty)), Encoding.UTF8, "application/x-www-form-urlencoded");
                    response = await http.PostAsync("token", content);

                    // HTTP Controll
                    var responseContent = await response.Content.ReadAsStringAsync();

                    // On a non-success status nothing is set, so the caller gets isOK false with
                    // StatusCode and Content null. On success, Content also stays null, because
                    // the token is kept only in local storage.
                    if (response.IsSuccessStatusCode)
                    {
                        LoginResponse data = JsonConvert.DeserializeObject<LoginResponse>(responseContent);
                        // Saved under the key "token", the same key name that LocalData.GetToken
                        // presumably reads for Post's Bearer header.
                        LocalData.AddData("token", data.access_token); // add token to local storage

                        if (data != null)
                        {
                            // The user data from the login response is stored under "UserData".
                            LocalData.AddData("UserData", data.userdata);

                            responseClient.isOK = response.IsSuccessStatusCode;
                            responseClient.StatusCode = response.StatusCode.ToString();
                        }
                    }
                }
            }
            catch (Exception ex) {
                responseClient.isOK = false;
                // Any exception, not only a timeout, is reported as "RequestTimeout", with the
                // full exception text in Content.
                responseClient.StatusCode = HttpStatusCode.RequestTimeout.ToString();
                responseClient.Content = ex.ToString();
            }
            return responseClient;
        }

        /// <summary>
        /// Reads the photo at imagePath, downsizes it to 800 by 600 at quality 90 via ImageHelper,
        /// and posts it as base64 to the plate reader. A missing file, a network error or a
        /// non-success status all end in a null return.
        /// </summary>
        public async Task<PlateData> ReadPlate(string imagePath, string country)
        {
            try
            {
                // Read image from path to bytes
                byte[] bytes = System.IO.File.ReadAllBytes(imagePath);
                // Resize bytes
                bytes = ImageHelper.ResizeImage(bytes, 800, 600, 90);
                // Convert image bytes to string
                string imageBase64 = System.Convert.ToBase64String(bytes);

                // Start an async request
                var client = new RestClient(plateReaderUrl);

                // The country value is inserted into the query exactly as given.
                // recognize_vehicle=0 and return_image=0 ask for plate text only.
                RestRequest request = new RestRequest("v2/recognize_bytes?secret_key=YOUR_OPENALPR_SECRET_KEY&recognize_vehicle=0&country=" + country + "&return_image=0&topn=10", Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // The base64 image string is the entire JSON body.
                request.AddJsonBody(imageBase64);                
                IRestResponse<PlateData> response = await client.ExecuteTaskAsync<PlateData>(request);

                if (response.IsSuccessful)
                {
                    return response.Data;
                }
            }
            catch (Exception ex)
            {
            }
            // Reached after a non-success response or a swallowed exception.
            return null;
        }

        /// <summary> Check if postcode exists and get addresses within the postcode. 
        /// This can be integrated with HERE mapping but they don't have any coordinates for all address.</summary>
        /// <param name="postcode">Postcode to find addresses for. Example AB1 2CD</param>
        public async Task<PostcodeData> GetAddresses(string postcode)
        {
            try
            {
                // The key and the trimmed, lower-cased postcode go into the client base URL, so
                // the request resource is empty. For example, " AB1 2CD " becomes "ab1 2cd", and
                // the inner space is kept. A null postcode throws here and ends in a null return.
                var client = new RestClient(addressLookupUrl + "find/" + postcode.Trim().ToLower() + "?api-key=YOUR_GETADDRESS_API_KEY");
                RestRequest request = new RestRequest("", Method.GET);
                request.AddHeader("Content-Type", "application/json");
                IRestResponse<PostcodeData> response = await client.ExecuteTaskAsync<PostcodeData>(request);

                if (response.IsSuccessful) {
                    return response.Data;
                }
            }
            catch (Exception ex)
            {
            }
            // Returned for a non-success status or any exception, so callers cannot tell an
            // unknown postcode from a failed call.
            return null;
        }
    }
}
