/*
 * Calls the license server over HTTP and turns each JSON reply into a LicenseState. The three
 * public activate methods build a Request and pass it, with a route string, to Send. Send runs
 * PostAsync on the thread pool and blocks until it has a result. PostAsync serializes the body,
 * posts it to the current base URL, size-checks and parses the reply, and copies token, error,
 * message, revoked and server time onto the state. Network, timeout and parse failures are caught
 * in Send and become an offline state whose DeviceId carries a readable cause from
 * DescribeNetworkError.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using StringTables;

namespace Expiration
{
    /// <summary>Один общий HttpClient на весь процесс (рекомендованный Microsoft подход).</summary>
    public static class LicenseService
    {
        public static string GetBaseUrl()
        {
            return baseUrl;
        }

        /// <summary>
        /// Takes effect on the next request, since PostAsync and DescribeNetworkError read the
        /// field each time instead of keeping their own copy.
        /// </summary>
        public static void SetBaseUrl(string h)
        {
            baseUrl = h;
        }

        private static readonly HttpClient httpClient = CreateHttpClient();
        private static string baseUrl = LazyStringTable.GetString60();
        private static HttpClient CreateHttpClient()
        {
            // The |= adds TLS 1.2 to the process-wide allowed protocols without removing any
            // already enabled; it runs once, when the static field is initialized.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // A request that runs past 15 seconds ends in TaskCanceledException, which Send
            // catches and DescribeNetworkError reports as a timeout.
            return new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        }

        [DataContract]
        private sealed class Request
        {
            /// <summary>
            /// EmitDefaultValue = false drops null key and license_id from the JSON, so
            /// ActivateByKey sends no license_id, ActivateByLicense sends no key and
            /// ActivateForDevice sends neither; device and version are always written.
            /// </summary>
            [DataMember(Name = "key", EmitDefaultValue = false)]
            public string Key { get; set; }

            [DataMember(Name = "license_id", EmitDefaultValue = false)]
            public string LicenseId { get; set; }

            [DataMember(Name = "device")]
            public string Device { get; set; } = LazyStringTable.GetString0();

            [DataMember(Name = "version")]
            public string Version { get; set; } = LazyStringTable.GetString0();
        }

        /// <summary>
        /// Filled by DataContractJsonSerializer, which doesn't run constructors, so members absent
        /// from the reply keep their defaults: strings null, Revoked null, ServerTime zero.
        /// </summary>
        [DataContract]
        private sealed class Response
        {
            [DataMember(Name = "token")]
            public string Token { get; set; }

            [DataMember(Name = "error")]
            public string Error { get; set; }

            [DataMember(Name = "message")]
            public string Message { get; set; }

            [DataMember(Name = "revoked")]
            public bool? Revoked { get; set; }

            [DataMember(Name = "server_time")]
            public long ServerTime { get; set; }
        }

        /// <summary>
        /// h is sent as key, i supplies the device through GetNormalizedKey and j is sent as
        /// version; the route is a table string.
        /// </summary>
        public static LicenseState ActivateByKey(string h, LicenseKey i, string j)
        {
            return Send(LazyStringTable.GetString48(), new Request { Key = h, Device = i.GetNormalizedKey(), Version = j });
        }
        public static LicenseState ActivateByLicense(string h, LicenseKey i, string j)
        {
            return Send(LazyStringTable.GetString49(), new Request { LicenseId = h, Device = i.GetNormalizedKey(), Version = j });
        }
        public static LicenseState ActivateForDevice(LicenseKey h, string i)
        {
            return Send(LazyStringTable.GetString50(), new Request { Device = h.GetNormalizedKey(), Version = i });
        }

        private static LicenseState Send(string h, Request i)
        {
            RequestRunner // разорвать захват лямбды
            j = new RequestRunner();
            j.Credential = h;
            j.RequestData = i;
            try
            {
                // Task.Run + GetAwaiter().GetResult() — НЕ Task.Result: тот оборачивает исключение
                // в AggregateException, и catch (HttpRequestException) никогда бы не сработал.
                return Task.Run(j.StartAsync).GetAwaiter().GetResult();
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is IOException
                                       || ex is SerializationException || ex is InvalidOperationException)
            {
                // Only the filtered exception types reach here, including the
                // InvalidOperationException that PostAsync throws for oversized or unparsable
                // replies; any other exception propagates to the caller.
                var net = new LicenseState();
                net.SetOffline(true); // не сервер
                net.DeviceId = LazyStringTable.GetString51() + DescribeNetworkError(ex);
                return net;
            }
        }
        /// <summary>
        /// Builds a one-line cause for a failed request, named after the server host: the host of
        /// the base URL when it parses as absolute, otherwise the raw base string. Timeouts are
        /// recognized first. Otherwise the exception chain is searched for a WebException whose
        /// Status picks the wording, and if none is found the innermost exception's message is
        /// appended.
        /// </summary>
        private static string DescribeNetworkError(Exception h)
        {
            string i;
            Uri j;
            // Выдёргиваем хост из адреса сервера.
            i = Uri.TryCreate(GetBaseUrl(), UriKind.Absolute, out j) ? j.Host : GetBaseUrl();

            // Таймаут — TaskCanceledException; ОС-ная причина тонет во внутреннем исключении.
            if (h is TaskCanceledException) return (i) + LazyStringTable.GetString52();

            // The WebException may be nested inside the HttpRequestException, so every
            // InnerException level is tried and the first match decides.
            for (Exception l = h; l != null; l = l.InnerException)
            {
                WebException m = l as WebException;
                if (m != null)
                {
                    string n;
                    switch (m.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure: n = LazyStringTable.GetString53() + (i) + LazyStringTable.GetString54(); break;
                        case WebExceptionStatus.ConnectFailure:   n = (i) + LazyStringTable.GetString55(); break;
                        case WebExceptionStatus.SecureChannelFailure:
                        case WebExceptionStatus.TrustFailure:     n = LazyStringTable.GetString56() + (i) + LazyStringTable.GetString57(); break;
                        // Other statuses pass the host and the status name as the first and second
                        // format arguments.
                        default:                                  n = String.Format(LazyStringTable.GetString58(), i, m.Status); break;
                    }
                    return (n);
                }
            }

            return (i) + LazyStringTable.GetString59() + h.GetBaseException().Message;
        }

        /// <summary>
        /// Each Send creates its own runner, so concurrent calls never share a route or body.
        /// </summary>
        private sealed class RequestRunner
        {
            public string Credential;
            public Request RequestData;

            public Task<LicenseState> StartAsync()
            {
                return PostAsync(Credential, RequestData);
            }
        }

        /// <summary>
        /// The awaits use ConfigureAwait(false) and run inside Task.Run, so no continuation needs
        /// the thread that Send blocks.
        /// </summary>
        private static async Task<LicenseState> PostAsync(string path, Request body)
        {
            // The content is disposed in finally even when posting or parsing throws; the response
            // is disposed by its own using block.
            StringContent co = new StringContent(SerializeRequest(body), Encoding.UTF8, LazyStringTable.GetString86());
            try
            {
                // Trailing slashes are trimmed from the base URL before a table string and the
                // route are appended, so a base with or without a final slash gives the same
                // address. The HTTP status isn't checked: error replies are parsed like successful
                // ones, and the status only shapes fallback error text.
                using (HttpResponseMessage res = await (httpClient).PostAsync(((GetBaseUrl().TrimEnd('/')) + LazyStringTable.GetString87() + path), co).ConfigureAwait(false))
                {
                    string text = await (res.Content).ReadAsStringAsync().ConfigureAwait(false);
                    // Bodies over 32768 characters are rejected before parsing; Send turns the
                    // exception into an offline state.
                    if ((text.Length > 32768)) throw new InvalidOperationException(LazyStringTable.GetString88());

                    Response parsed = ParseResponse(text);
                    // Reached when the body isn't valid JSON for Response, for example an HTML
                    // error page; the numeric status goes into the message.
                    if (parsed == null)
                        throw new InvalidOperationException(LazyStringTable.GetString89() + (((int)(res.StatusCode)).ToString()) + LazyStringTable.GetString90());

                    LicenseState answer = new LicenseState();
                    answer.SetLicenseKey(parsed.Token);
                    // Error text is set only when there is no token. The reply's error field wins;
                    // otherwise a table string plus the numeric status is used, so a 500 reply
                    // with body {} yields that string followed by 500.
                    answer.SetSignature(parsed.Token != null ? null : (parsed.Error ?? (LazyStringTable.GetString91() + ((int)(res.StatusCode)).ToString())));
                    // The server's message is stored in DeviceId.
                    answer.DeviceId = (parsed.Message ?? LazyStringTable.GetString0());
                    // A missing revoked member counts as false.
                    answer.SetActivated(parsed.Revoked ?? false);
                    // A server_time of zero or less, including an absent member, maps to null;
                    // otherwise it is read as Unix seconds in UTC, so 60 gives one minute past the
                    // epoch.
                    answer.SetExpiry(parsed.ServerTime > 0 ? (DateTimeOffset?)DateTimeOffset.FromUnixTimeSeconds(parsed.ServerTime) : null);
                    return (answer);
                }
            }
            finally { ((IDisposable)co).Dispose(); }
        }

        /// <summary>
        /// Produces the exact UTF-8 JSON text that PostAsync posts, with null key or license_id
        /// left out.
        /// </summary>
        private static string SerializeRequest(Request h)
        {
            using (MemoryStream i = new MemoryStream())
            {
                var j = new DataContractJsonSerializer(typeof(Request));
                j.WriteObject(i, h);
                return Encoding.UTF8.GetString(i.ToArray());
            }
        }

        /// <summary>
        /// Only SerializationException becomes null, which PostAsync reports with the status code;
        /// other exceptions propagate to Send's filter.
        /// </summary>
        private static Response ParseResponse(string h)
        {
            try
            {
                using (MemoryStream i = new MemoryStream(Encoding.UTF8.GetBytes(h)))
                {
                    return new DataContractJsonSerializer(typeof(Response)).ReadObject(i) as Response;
                }
            }
            catch (SerializationException)
            {
                return null;
            }
        }
    }
}
