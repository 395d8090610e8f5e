// Stand-in for the exhibition's cloud API server: Kestrel on 127.0.0.1 serving the API, the admin link, the product catalog and the files they name.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// The cloud API on one loopback port: /api/{action}/ (the token checked on all but token),
    /// /admin/site/{action}, /catalog/..., /files/{name} from the data folder and /uploads/{name}
    /// for what pushcontent stored (in a temporary folder, removed on Stop).
    /// </summary>
    public class CloudApiServer
    {
        private readonly WebApplication _app;
        private readonly string _filesFolder;

        public int Port { get; private set; }
        public string UploadFolder { get; private set; }
        public CloudStore Store { get; private set; }

        public CloudApiServer(string dataFolder, int port)
        {
            Port = port;
            _filesFolder = Path.Combine(dataFolder, "files");
            UploadFolder = Directory.CreateTempSubdirectory("lanrolin-uploads-").FullName;
            Store = new CloudStore(dataFolder, $"http://127.0.0.1:{port}/", UploadFolder);

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // The client lets videos of up to 200 MB go up.
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(options => options.MultipartBodyLengthLimit = 256L * 1024 * 1024);
            _app = builder.Build();
            _app.Urls.Add($"http://127.0.0.1:{port}");
            _app.Run(HandleAsync);
        }

        public void Start()
        {
            _app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Blocks until the process is asked to stop (Ctrl+C, SIGTERM).
        /// </summary>
        public void WaitForShutdown()
        {
            _app.WaitForShutdown();
        }

        public void Stop()
        {
            // Off the caller's thread: a test calls this on the engine loop's thread, which the stop would wait for.
            Task.Run(async () =>
            {
                await _app.StopAsync().ConfigureAwait(false);
                await _app.DisposeAsync().ConfigureAwait(false);
            }).Wait();
            Directory.Delete(UploadFolder, true);
        }

        private async Task HandleAsync(HttpContext context)
        {
            string[] path = context.Request.Path.Value.Trim('/').Split('/');
            if (path.Length == 2 && (path[0] == "files" || path[0] == "uploads"))
            {
                string file = Path.Combine(path[0] == "files" ? _filesFolder : UploadFolder, Path.GetFileName(path[1]));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }

                context.Response.ContentType = "application/octet-stream";
                await context.Response.SendFileAsync(file);
                return;
            }

            IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            Func<string, string> arg = name => form != null && form.ContainsKey(name) ? (string)form[name] : (string)context.Request.Query[name];
            JObject reply;
            try
            {
                lock (Store)
                {
                    reply = path[0] == "api" && path.Length == 2 ? Store.Api(path[1], arg, form?.Files["file"])
                        : path[0] == "admin" && path.Length == 3 && path[1] == "site" ? Store.Admin(path[2], arg)
                        : path[0] == "catalog" ? Store.Catalog(path.Skip(1).ToArray())
                        : throw new CloudStore.Failure("Not found", 404);
                }
            }
            catch (Exception exception)
            {
                CloudStore.Failure failure = exception as CloudStore.Failure;
                if (failure == null)
                {
                    Console.WriteLine("[cloud] " + exception);
                }

                // A refused upload must reach the client as an HTTP error: that is all it reads.
                context.Response.StatusCode = failure == null ? 500
                    : failure.StatusCode == 200 && path.Length == 2 && path[1] == "pushcontent" ? 400 : failure.StatusCode;
                reply = new JObject { ["status"] = false, ["data"] = null, ["message"] = exception.Message };
            }

            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(reply.ToString(Formatting.None));
        }
    }
}
