// Stand-in for the iPerceptions CollectionResult service: an HttpListener on 127.0.0.1 in the caller's
// own process. Both iPerceptions hosts are routed to it with WebRequest.RegisterPrefix, the addressed
// host kept as the first part of the local path; each valid post is recorded and answered "True".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace IPerceptions
{
    /// <summary>
    /// one post that the service took: the host it was addressed to, its form fields and its parsed Response
    /// </summary>
    public class CollectionResultPost
    {
        public string Host;
        public string SecurityToken;
        public Dictionary<string, string> Fields;
        public JObject Response;
    }

    public class CollectionResultService
    {
        private static readonly string[] Hosts = { "api.iperceptions.com", "staging-api.iperceptions.com" };
        private static CollectionResultService _active;

        private readonly List<CollectionResultPost> _posts = new List<CollectionResultPost>();
        private HttpListener _listener;
        private Uri _baseUri;

        static CollectionResultService()
        {
            Router router = new Router();
            foreach (string host in Hosts)
            {
                WebRequest.RegisterPrefix("https://" + host + "/", router);
            }
        }

        /// <summary>
        /// the posts recorded so far
        /// </summary>
        public List<CollectionResultPost> Posts
        {
            get
            {
                lock (_posts)
                {
                    return new List<CollectionResultPost>(_posts);
                }
            }
        }

        public void Start()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _baseUri = new Uri("http://127.0.0.1:" + port + "/");
            _listener = new HttpListener();
            _listener.Prefixes.Add(_baseUri.ToString());
            _listener.Start();
            _active = this;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                CollectionResultPost post = Read(context.Request);
                if (post != null)
                {
                    lock (_posts)
                    {
                        _posts.Add(post);
                    }
                }
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write(post != null ? "True" : "False");
                }
            }
        }

        /// <summary>
        /// the post of a valid request, else null
        /// </summary>
        private static CollectionResultPost Read(HttpListenerRequest request)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string token = request.Headers["SecurityToken"];
            if (!string.Equals(request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase) ||
                path.Length != 2 || path[1] != "CollectionResult" || string.IsNullOrEmpty(token))
            {
                return null;
            }

            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                body = reader.ReadToEnd();
            }

            // the fields are not URL-encoded: Response comes last and takes the rest
            Dictionary<string, string> fields = new Dictionary<string, string>();
            string rest = body;
            while (rest.Length > 0)
            {
                int eq = rest.IndexOf('=');
                if (eq < 0)
                {
                    return null;
                }
                string name = rest.Substring(0, eq);
                int amp = name == "Response" ? -1 : rest.IndexOf('&', eq);
                fields[name] = amp < 0 ? rest.Substring(eq + 1) : rest.Substring(eq + 1, amp - eq - 1);
                rest = amp < 0 ? string.Empty : rest.Substring(amp + 1);
            }

            string response;
            if (!fields.TryGetValue("Response", out response))
            {
                return null;
            }
            JObject parsed;
            try
            {
                parsed = JObject.Parse(response);
            }
            catch (Exception)
            {
                return null;
            }
            JObject metaData = parsed["MetaData"] as JObject;
            JToken surveyId = metaData == null ? null : metaData["SurveyId"];
            if (surveyId == null || surveyId.Type != JTokenType.Integer || (long)surveyId <= 0 ||
                !(parsed["Questionnaire"] is JArray))
            {
                return null;
            }

            return new CollectionResultPost { Host = path[0], SecurityToken = token, Fields = fields, Response = parsed };
        }

        /// <summary>
        /// sends a request for an iPerceptions host to the service that runs now
        /// </summary>
        private class Router : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(new Uri(_active._baseUri, uri.Host + uri.PathAndQuery));
            }
        }
    }
}
