// Stand-in for the Mailjet.Api client and Send API: it prints the messages instead of sending them.
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Mailjet.Client
{
    public enum ApiVersion
    {
        V3_1
    }

    public class MailjetRequest
    {
        public string Resource { get; set; }
        public JObject Body { get; } = new JObject();

        public MailjetRequest Property(string name, JToken value)
        {
            Body[name] = value;
            return this;
        }
    }

    public class MailjetResponse
    {
        public int StatusCode { get; set; }
        public string ErrorMessage { get; set; }

        public string GetErrorMessage()
        {
            return ErrorMessage;
        }
    }

    public class MailjetClient
    {
        /// <summary>
        /// Key and secret are ignored, so bad credentials are never rejected, unlike the real
        /// client, which authenticates each call with them.
        /// </summary>
        public MailjetClient(string apiKey, string apiSecret)
        {
        }

        public ApiVersion Version { get; set; }

        public Task<MailjetResponse> PostAsync(MailjetRequest request)
        {
            foreach (JToken address in request.Body.SelectTokens("Messages[*]..Email"))
            {
                if (!MailAddress.TryCreate((string)address, out _))
                {
                    return Task.FromResult(new MailjetResponse { StatusCode = 400, ErrorMessage = $"\"{address}\" is not a valid email address" });
                }
            }
            Console.WriteLine(request.Body["Messages"]);
            return Task.FromResult(new MailjetResponse { StatusCode = 200 });
        }
    }
}

namespace Mailjet.Client.Resources
{
    public static class Send
    {
        public const string Resource = "send";
    }
}
