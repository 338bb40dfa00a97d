// Stand-in of the POS host program and of the card-payment cloud: loads a restaurant, starts the plug-in and sends it JSON-RPC lines.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;

namespace Host
{
    public sealed class ConsoleLog : ILog
    {
        public void Error(string message) => Console.WriteLine($"ERROR {message}");
        public void Error(string message, Exception exception) => Console.WriteLine($"ERROR {message}: {exception}");
        public void Warn(string message) => Console.WriteLine($"WARN {message}");
        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));
    }

    public sealed class Cloud : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private WebSocket socket;

        public Cloud(string url)
        {
            listener.Prefixes.Add("http" + url.Substring(url.IndexOf(':')));
            listener.Start();
        }

        public string ResellerId { get; private set; }

        public async Task<IFrontPlugin> StartPluginAsync(Restaurant restaurant)
        {
            PluginContext.Log = new ConsoleLog();
            PluginContext.Operations = restaurant;
            var connection = listener.GetContextAsync();
            var pluginType = Assembly.Load("Resto.Front.Api.DojoPaymentPlugin").GetExportedTypes()
                .Single(t => typeof(IFrontPlugin).IsAssignableFrom(t));
            var plugin = (IFrontPlugin)Activator.CreateInstance(pluginType);
            var context = await connection;
            ResellerId = context.Request.Headers["ResellerId"];
            socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            return plugin;
        }

        public async Task<string> SendAsync(string line)
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(line), WebSocketMessageType.Text, true, CancellationToken.None);
            if ((string)JObject.Parse(line)["method"] == "ErrorNotification")
                return null;
            using var answer = new MemoryStream();
            var buffer = new byte[8192];
            WebSocketReceiveResult received;
            do
            {
                received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                answer.Write(buffer, 0, received.Count);
            } while (!received.EndOfMessage);
            return Encoding.UTF8.GetString(answer.ToArray());
        }

        public void Dispose()
        {
            socket?.Dispose();
            listener.Close();
        }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var url = Environment.GetEnvironmentVariable("DOJO_TABLES_URL") ?? "ws://127.0.0.1:5117/";
            Environment.SetEnvironmentVariable("DOJO_TABLES_URL", url);
            using var cloud = new Cloud(url);
            using var plugin = await cloud.StartPluginAsync(Restaurant.Load(args[0]));
            Console.WriteLine($"Connected: reseller {cloud.ResellerId}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var answer = line.Trim().Length > 0 ? await cloud.SendAsync(line) : null;
                if (answer != null)
                    Console.WriteLine(answer);
            }
        }
    }
}
