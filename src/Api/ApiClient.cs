/*
 * Sends incoming-call phone numbers to the server as JSON POSTs and turns every outcome into an
 * ApiResult, network failures included. SendIncomingCall builds the body and hands it to Post,
 * which performs the HTTP exchange and passes the status code and body text to Classify. Classify
 * picks a result kind from the status code first and from the JSON "status" flag second. TestKey
 * reuses the same path with a dummy number. ConfigureNetwork changes process-wide settings, so it
 * belongs before the first request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using mirazo.Config;
using mirazo.Core;

namespace mirazo.Api
{
    internal static class ApiClient
    {
        /// <summary>
        /// Built once, when the class is first used, from the running application's product
        /// version.
        /// </summary>
        private static readonly string UserAgent =
            "Welronex.CallerID/" + System.Windows.Forms.Application.ProductVersion;

        /// <summary>
        /// Both settings are process-wide. Turning off Expect: 100-continue lets the POST body go
        /// out without waiting for an interim server reply.
        /// </summary>
        public static void ConfigureNetwork()
        {
            ServicePointManager.Expect100Continue = false;
            // Setting these flags throws NotSupportedException on a runtime that does not know one
            // of them. The warning is logged and the previous protocol setting stays in place.
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException)
            {
                Logger.Warn("TLS 1.2 bu sistemde desteklenmiyor");
            }
        }

        public static ApiResult SendIncomingCall(string apiKey, string telefon)
        {
            var serializer = new JavaScriptSerializer();
            string body = serializer.Serialize(new Dictionary<string, string>
            {
                { "telefon", telefon }
            });
            return Post(ServerConfig.GelenAramaUrl, apiKey, body, serializer);
        }

        /// <summary>
        /// A 422 means the server accepted the key and only rejected the number "0", so it is
        /// reported as Success. Any other outcome, including 401 Unauthorized or a network failure,
        /// is returned unchanged.
        /// </summary>
        public static ApiResult TestKey(string apiKey)
        {
            var probe = SendIncomingCall(apiKey, "0");
            if (probe.Kind == ApiResultKind.InvalidInput)
            {
                return ApiResult.Of(ApiResultKind.Success, probe.HttpStatus, "Anahtar geçerli");
            }
            return probe;
        }

        /// <summary>
        /// Returns early only for failures with no HTTP response. Every response reaches Classify,
        /// including 4xx/5xx ones that HttpWebRequest raises as WebException.
        /// </summary>
        private static ApiResult Post(string url, string apiKey, string body, JavaScriptSerializer serializer)
        {
            int status;
            string responseText;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json";
                request.UserAgent = UserAgent;
                request.Timeout = 5000;
                request.ReadWriteTimeout = 5000;
                // A redirect status is not followed; it reaches Classify and, not being 200, ends
                // as Rejected.
                request.AllowAutoRedirect = false;
                request.Headers["X-Api-Key"] = apiKey;

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    status = (int)response.StatusCode;
                    responseText = ReadBody(response);
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                // No response object means no HTTP answer arrived (timeout, DNS, connect or TLS
                // failure). Status 0 marks this, and the result is Transient so the dispatcher
                // retries.
                if (response == null)
                {
                    return ApiResult.Of(ApiResultKind.Transient, 0, DescribeNetworkError(ex.Status));
                }
                using (response)
                {
                    status = (int)response.StatusCode;
                    responseText = ReadBody(response);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("API isteği oluşturulamadı", ex);
                return ApiResult.Of(ApiResultKind.Transient, 0, ex.Message);
            }

            return Classify(status, responseText, serializer);
        }

        /// <summary>
        /// Checks run in this order: 401, 422, 429, 5xx, any other non-200, unparsable body, false
        /// "status" flag, then Success. Example: 503 with {"msg":"down"} gives Transient "down";
        /// 200 with {"status":false} gives Rejected; 201 gives Rejected as unexpected.
        /// </summary>
        private static ApiResult Classify(int status, string responseText, JavaScriptSerializer serializer)
        {
            var json = TryParse(responseText, serializer);
            string message = ExtractMessage(json);

            if (status == 401) return ApiResult.Of(ApiResultKind.Unauthorized, status, message ?? "API anahtarı eksik veya geçersiz.");
            if (status == 422) return ApiResult.Of(ApiResultKind.InvalidInput, status, message ?? "Parametre hatası.");
            if (status == 429) return ApiResult.Of(ApiResultKind.Transient, status, "Çok fazla istek (429)");
            if (status >= 500)
            {
                return ApiResult.Of(ApiResultKind.Transient, status, message ?? ("Sunucu hatası (" + status + ")"));
            }
            if (status != 200)
            {
                return ApiResult.Of(ApiResultKind.Rejected, status, message ?? ("Beklenmeyen yanıt (" + status + ")"));
            }
            // A 200 whose body is empty or is not a JSON object cannot be confirmed, so it is
            // rejected.
            if (json == null)
            {
                return ApiResult.Of(ApiResultKind.Rejected, status, "Sunucu yanıtı okunamadı");
            }
            if (!GetBool(json, "status"))
            {
                return ApiResult.Of(ApiResultKind.Rejected, status, message ?? "İşlem reddedildi.");
            }

            var result = ApiResult.Of(ApiResultKind.Success, status, message);
            object data;
            // If "data" is missing or is not an object, the Success result keeps Kayitli and
            // Yonlendirildi false and CariAdi null.
            var dataMap = json.TryGetValue("data", out data) ? data as IDictionary<string, object> : null;
            if (dataMap != null)
            {
                result.Kayitli = GetBool(dataMap, "kayitli");
                object cari;
                result.CariAdi = dataMap.TryGetValue("cari_adi", out cari) && cari != null ? Convert.ToString(cari) : null;
                result.Yonlendirildi = GetBool(dataMap, "yonlendirildi");
            }
            return result;
        }

        /// <summary>
        /// Any read failure yields an empty string, which TryParse turns into null, so Classify
        /// falls back to its default messages.
        /// </summary>
        private static string ReadBody(HttpWebResponse response)
        {
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream == null) return string.Empty;
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null for empty text, invalid JSON, or JSON whose top level is not an object,
        /// such as an array.
        /// </summary>
        private static IDictionary<string, object> TryParse(string text, JavaScriptSerializer serializer)
        {
            if (string.IsNullOrEmpty(text)) return null;
            try
            {
                return serializer.DeserializeObject(text) as IDictionary<string, object>;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// "msg" may be a plain string or an object mapping field names to error lists. The object
        /// form is flattened into one space-separated string: {"telefon":["a","b"]} gives "a b". A
        /// missing or null "msg" returns null, and callers then use their default text.
        /// </summary>
        private static string ExtractMessage(IDictionary<string, object> json)
        {
            object raw;
            if (json == null || !json.TryGetValue("msg", out raw) || raw == null)
            {
                return null;
            }
            var text = raw as string;
            if (text != null) return text;

            var map = raw as IDictionary<string, object>;
            if (map != null)
            {
                var parts = new List<string>();
                foreach (object value in map.Values)
                {
                    var list = value as System.Collections.IEnumerable;
                    // Strings are enumerable as characters, so they are excluded here and added
                    // whole.
                    if (list != null && !(value is string))
                    {
                        foreach (object item in list) parts.Add(Convert.ToString(item));
                    }
                    else
                    {
                        parts.Add(Convert.ToString(value));
                    }
                }
                return string.Join(" ", parts.ToArray());
            }

            return Convert.ToString(raw);
        }

        /// <summary>
        /// A missing or null key reads as false. True comes from a bool, a nonzero int, or the text
        /// "1" or "true" in any case. Example: the number 2 is true, but the string "2" is false.
        /// </summary>
        private static bool GetBool(IDictionary<string, object> json, string key)
        {
            object raw;
            if (!json.TryGetValue(key, out raw) || raw == null) return false;
            if (raw is bool) return (bool)raw;
            if (raw is int) return (int)raw != 0;
            string text = Convert.ToString(raw);
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string DescribeNetworkError(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.Timeout:
                    return "Zaman aşımı";
                case WebExceptionStatus.NameResolutionFailure:
                    return "Sunucu adresi çözülemedi";
                case WebExceptionStatus.ConnectFailure:
                    return "Sunucuya bağlanılamadı";
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                    return "Güvenli bağlantı kurulamadı";
                default:
                    // The enum name is included so that unlisted statuses stay identifiable in
                    // logs.
                    return "Ağ hatası (" + status + ")";
            }
        }
    }
}
