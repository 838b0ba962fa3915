/*
 * Serves two HTTP endpoints: a GET that reads a template file under the process's current
 * directory and returns its text as JSON, and a POST that binds a mail request and forwards it to
 * Mailjet's v3.1 Send API. The GET checks the route parameter with ResolveTemplatePath before
 * reading. The POST awaits SendMail and returns Mailjet's status in a MailResponse.
 */
using System;
using System.Threading.Tasks;
using Nancy;
using Mailjet.Client;
using Mailjet.Client.Resources;
using Newtonsoft.Json.Linq;
using Nancy.ModelBinding;

namespace MailJet.Modules
{
    public class Mailjet : NancyModule
    {
        public Mailjet()
        {
            Get["/api/template/{fileName}"] = x =>
            {
                try
                {
                    string text = System.IO.File.ReadAllText(ResolveTemplatePath((string)x.fileName));
                    TemplateResponse result = new TemplateResponse
                    {
                        html = text
                    };
                    return Response.AsJson(result, HttpStatusCode.OK);
                }
                catch (Exception)
                {
                    // Any exception ends here, including the UnauthorizedAccessException from
                    // ResolveTemplatePath and a missing file; WithStatusCode replaces the OK given
                    // to AsJson with 500.
                    return Response.AsJson(new { messages = "Kunde inte läsa filen" }, HttpStatusCode.OK).WithStatusCode(HttpStatusCode.InternalServerError);
                }
            
                
            };

            
            // The true flag makes this an async route. The HTTP status is 200 whatever Mailjet
            // answers, so callers must read statusCode in the body.
            Post["/api/mailjet", true] = async (x, ctx) =>
            {
                var mail = this.Bind<MailModal>();
                MailResponse mailResponse = await SendMail(mail);
                return Response.AsJson(mailResponse, HttpStatusCode.OK);
            };
        }

        /// <summary>
        /// Joins fileName to the current directory and throws if the result falls outside it; with
        /// base /app/ and ../etc/x, the full path /etc/x fails the prefix test. The separator
        /// appended first stops a sibling such as /app2 from matching the prefix /app.
        /// </summary>
        private static string ResolveTemplatePath(string fileName)
        {
            string baseDir = System.IO.Path.GetFullPath(System.IO.Directory.GetCurrentDirectory());
            if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, fileName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException();
            }
            return fullPath;
        }

        /// <summary>
        /// Builds a new client on each call and sends one message from a fixed sender address to a
        /// single recipient. Mailjet's status code and error message are copied into the result as
        /// returned.
        /// </summary>
        public async Task<MailResponse> SendMail(MailModal mail)
        {
            MailjetClient client = new MailjetClient("YOUR_API_KEY", "YOUR_API_SECRET")
            {
                Version = ApiVersion.V3_1,
            };

            MailjetRequest request = new MailjetRequest
            {
                Resource = Send.Resource,
            }
           .Property("Messages", new JArray {
                 new JObject {
                  {"From", new JObject {
                   {"Email", "sender@mail.example"},
                   {"Name", mail.fromName}
                   }},
                  {"To", new JArray {
                   new JObject {
                    {"Email", mail.toMail},
                    {"Name", mail.toName}
                    }
                   }},
                  {"Subject", mail.subject},
                  {"TextPart", mail.textPart},
                  {"HTMLPart", mail.htmlPart},
                 }
            });

            MailjetResponse response = await client.PostAsync(request);

            return new MailResponse
            {
                statusCode = response.StatusCode,
                statusMessage = response.GetErrorMessage()
            };
        }
    

        public class TemplateResponse
        {
            public string html { get; set; }

        }

        public class MailResponse
        {
            public int statusCode { get; set; }
            public string statusMessage { get; set; }

        }

        public class MailModal
        {
            public string fromName { get; set; }
            public string toMail { get; set; }
            public string toName { get; set; }
            public string subject { get; set; }
            public string textPart { get; set; }
            public string htmlPart { get; set; }

        }
       
    }
}
