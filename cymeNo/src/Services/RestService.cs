/*
 * Sends HTTP requests for one server route, which is fixed by the type passed to the constructor.
 * The URL is built by formatting WebApiConstants.RestUrl or WeChatUrl with that type and a command
 * or parameter. Post and WeChatPost send JSON and report failures in a ResponseInfo instead of
 * throwing, once the URL is built. GetDataAsync and SaveDataAsync reduce the outcome to a string,
 * and DeleteDataAsync discards it. One HttpClient is reused for every request on the instance.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace cymeNo.Services
{
    public class RestService
    {
        HttpClient _client;
        JsonSerializerOptions _serializerOptions;

        HttpsClientHandlerService _httpsClientHandlerService;

        string type;

        public RestService(string type)
        {
            this.type = type;
            // Each service class creates its own RestService, so each service holds its own
            // HttpClient.
            _client = new HttpClient();

            _serializerOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };
        }

#region "RestApi"
        /// <summary>
        /// A null command or content becomes an empty string, so a null command still yields a URL
        /// with an empty second segment. On a response of any status, the body is read into
        /// ContentString and StatusCode holds the enum name, such as NotFound. If sending throws,
        /// IsSuccess stays false, StatusCode stays empty and ContentString holds the exception's
        /// full text. The Uri is built outside the try, so a malformed URL throws to the caller.
        /// </summary>
        public async Task<ResponseInfo> Post(string content, string command)
        {
            var info = new ResponseInfo();

            if (command == null)
                command = "";

            if (content == null)
                content = "";

            Uri uri = new Uri(string.Format(WebApiConstants.RestUrl, type, command));
            try
            {
                StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _client.PostAsync(uri, stringContent);
                info.IsSuccess = response.IsSuccessStatusCode;
                info.StatusCode = response.StatusCode.ToString();
                info.ContentString = await response.Content.ReadAsStringAsync();
                return info;
            }
            catch (Exception e)
            {
                info.ContentString = e.ToString();
                return info;
            }
        }
        #endregion

#region "CommonApi"
        /// <summary>
        /// Same as Post but aimed at WeChatUrl. A null command is not replaced here.
        /// </summary>
        public async Task<ResponseInfo> WeChatPost(string content, string command)
        {
            var info = new ResponseInfo();

            if (content == null)
                content = "";

            Uri uri = new Uri(string.Format(WebApiConstants.WeChatUrl, type, command));
            try
            {
                StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _client.PostAsync(uri, stringContent);
                info.IsSuccess = response.IsSuccessStatusCode;
                info.StatusCode = response.StatusCode.ToString();
                info.ContentString = await response.Content.ReadAsStringAsync();
                return info;
            }
            catch (Exception e)
            {
                info.ContentString = e.ToString();
                return info;
            }
        }
        #endregion

        /// <summary>
        /// Sends a GET to RestUrl formatted with the type and param. A failure status, an exception
        /// and an empty body all give the same empty string, so callers cannot tell them apart.
        /// </summary>
        public async Task<string> GetDataAsync(string param)
        {
            if (param == null)
                param = string.Empty;

            Uri uri = new Uri(string.Format(WebApiConstants.RestUrl, type, param));

            string content = "";

            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    content = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
            }
            return content;
        }

        /// <summary>
        /// An empty or null param POSTs to the bare route, while a non-empty one PUTs with param as
        /// the second URL segment; for example, "r1" becomes that segment. Returns "OK" on success,
        /// otherwise the response body or the exception message.
        /// </summary>
        public async Task<string> SaveDataAsync(string content, string param)
        {

            if (param == null)
                param = string.Empty;

            Uri uri = new Uri(string.Format(WebApiConstants.RestUrl, type, param));
            try
            {
                StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                if (param == string.Empty)
                    response = await _client.PostAsync(uri, stringContent);
                else
                    response = await _client.PutAsync(uri, stringContent);

                if (response.IsSuccessStatusCode)
                {
                    return "OK";
                }
                else
                {
                    string requestResult = await response.Content.ReadAsStringAsync();
                    return requestResult;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sends a DELETE with param as the second URL segment and ignores both the status and any
        /// exception, so the caller learns nothing of the outcome.
        /// </summary>
        public async Task DeleteDataAsync(string param)
        {
            if (param == null)
                param = string.Empty;
            Uri uri = new Uri(string.Format(WebApiConstants.RestUrl, type, param));

            try
            {
                var response = await _client.DeleteAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
