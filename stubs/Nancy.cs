// Stand-in for Nancy and Nancy.Hosting.Self, on HttpListener.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        NotFound = 404,
        InternalServerError = 500
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Body { get; set; }

        public Response WithStatusCode(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
            return this;
        }

        public Response AsJson(object model, HttpStatusCode statusCode)
        {
            return new Response { StatusCode = statusCode, Body = JsonConvert.SerializeObject(model) };
        }
    }

    public class RouteBuilder : Dictionary<string, Func<object, CancellationToken, Task<object>>>
    {
        public new Func<dynamic, object> this[string path]
        {
            set { base[path] = (x, ct) => Task.FromResult(value(x)); }
        }

        public Func<dynamic, CancellationToken, Task<object>> this[string path, bool runAsync]
        {
            set { base[path] = value; }
        }
    }

    public abstract class NancyModule
    {
        public RouteBuilder Get { get; } = new RouteBuilder();
        public RouteBuilder Post { get; } = new RouteBuilder();
        public Response Response { get; } = new Response();
        public string RequestBody { get; set; }
    }
}

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        public static T Bind<T>(this NancyModule module) where T : new()
        {
            // Only the JSON body is read, whereas Nancy binding also draws on route captures,
            // query string and form fields.
            return JsonConvert.DeserializeObject<T>(module.RequestBody) ?? new T();
        }
    }
}

namespace Nancy.Hosting.Self
{
    public class UrlReservations
    {
        public bool CreateAutomatically { get; set; }
    }

    public class HostConfiguration
    {
        public UrlReservations UrlReservations { get; set; }
    }

    public class NancyHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// The configuration is ignored, so no URL reservation is made even with
        /// CreateAutomatically set, unlike the Nancy self host.
        /// </summary>
        public NancyHost(HostConfiguration configuration, params Uri[] baseUris)
        {
            foreach (Uri baseUri in baseUris)
            {
                listener.Prefixes.Add(baseUri.ToString());
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    _ = Handle(await listener.GetContextAsync());
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static async Task Handle(HttpListenerContext context)
        {
            Response response = new Response { StatusCode = HttpStatusCode.InternalServerError };
            try
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                foreach (Type type in typeof(NancyHost).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(NancyModule))))
                {
                    NancyModule module = (NancyModule)Activator.CreateInstance(type);
                    module.RequestBody = body;
                    foreach (KeyValuePair<string, Func<object, CancellationToken, Task<object>>> route in context.Request.HttpMethod == "POST" ? module.Post : module.Get)
                    {
                        // The first match in enumeration order wins, whereas Nancy scores
                        // candidates and prefers the most specific route.
                        Match match = Regex.Match(context.Request.Url.AbsolutePath, "^" + Regex.Replace(route.Key, "{(\\w+)}", "(?<$1>[^/]+)") + "$");
                        if (match.Success)
                        {
                            IDictionary<string, object> parameters = new ExpandoObject();
                            foreach (Group group in match.Groups.Values.Skip(1))
                            {
                                parameters[group.Name] = Uri.UnescapeDataString(group.Value);
                            }
                            response = (Response)await route.Value(parameters, CancellationToken.None);
                            return;
                        }
                    }
                }
                response.StatusCode = HttpStatusCode.NotFound;
            }
            finally
            {
                context.Response.StatusCode = (int)response.StatusCode;
                // Every reply is labelled JSON whatever its body, whereas Nancy takes the content
                // type from the response.
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.Close(Encoding.UTF8.GetBytes(response.Body ?? ""), false);
            }
        }
    }
}
