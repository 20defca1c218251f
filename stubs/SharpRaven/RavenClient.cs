// Stands in for SharpRaven.RavenClient of the SharpRaven (Sentry) client: the ViewModelLocator builds it from the DSN
// (scheme://publickey[:secret]@host[:port]/projectid) and LoggerExtensions.LogExceptionSentry calls Capture, which posts
// the event as JSON to the Sentry server's store endpoint and throws when that fails.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly string dsn;

        /// <summary>Keeps the DSN; a missing or malformed one makes Capture throw, not the constructor.</summary>
        public RavenClient(string dsn)
        {
            this.dsn = dsn;
        }

        /// <summary>Sends the event and returns its id; throws if the server cannot be reached or refuses it.</summary>
        public string Capture(SentryEvent @event)
        {
            var ex = @event.Exception;
            var id = Guid.NewGuid().ToString("N");
            var chain = new List<Exception>();
            for (var e = ex; e != null; e = e.InnerException)
                chain.Insert(0, e);
            var body = new Dictionary<string, object>
            {
                ["event_id"] = id,
                ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                ["level"] = "error",
                ["platform"] = "csharp",
                ["message"] = ex.Message,
                ["exception"] = new { values = chain.Select(e => new
                {
                    type = e.GetType().FullName,
                    value = e.Message,
                    stacktrace = new { frames = Frames(e) }
                }) },
                ["extra"] = new { stack_trace = ex.ToString() }
            };
            var json = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));

            var uri = new Uri(dsn ?? throw new InvalidOperationException("No Sentry DSN configured."));
            var user = uri.UserInfo.Split(new[] { ':' }, 2);
            var project = uri.AbsolutePath.Trim('/');
            if (user[0].Length == 0 || project.Length == 0)
                throw new InvalidOperationException("The Sentry DSN needs a public key and a project id: " + dsn);
            var path = project.Substring(0, project.LastIndexOf('/') + 1);
            var request = (HttpWebRequest)WebRequest.Create($"{uri.Scheme}://{uri.Host}:{uri.Port}/{path}api/{project.Substring(path.Length)}/store/");
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = 10000;
            request.UserAgent = "SharpRaven-standin/1.0";
            request.Headers["X-Sentry-Auth"] = "Sentry sentry_version=7, sentry_client=SharpRaven-standin/1.0, sentry_timestamp="
                + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ", sentry_key=" + Uri.UnescapeDataString(user[0]) + (user.Length > 1 ? ", sentry_secret=" + Uri.UnescapeDataString(user[1]) : "");
            using (var stream = request.GetRequestStream())
                stream.Write(json, 0, json.Length);
            using (var response = (HttpWebResponse)request.GetResponse()) // throws WebException on failure or a non-2xx answer
            using (var reader = new StreamReader(response.GetResponseStream()))
                reader.ReadToEnd();
            return id;
        }

        // Sentry lists frames oldest call first.
        private static IEnumerable<object> Frames(Exception e) =>
            (new StackTrace(e, true).GetFrames() ?? new StackFrame[0]).Reverse().Select(f => new
            {
                function = f.GetMethod() is var m && m != null ? m.DeclaringType?.FullName + "." + m.Name : "?",
                filename = f.GetFileName(),
                lineno = f.GetFileLineNumber()
            }).ToList();
    }
}
