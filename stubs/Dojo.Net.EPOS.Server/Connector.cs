// Stand-in of the card-payment SDK's connection: JSON-RPC 2.0 over a WebSocket to the cloud at DOJO_TABLES_URL, answered by an ITablesAPIServer.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dojo.Net.EPOS.Server.Exceptions;
using Dojo.Net.EPOS.Server.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Dojo.Net.EPOS.Server.Exceptions
{
    public enum TablesErrorCode
    {
        BillNoSuchBill, SessionNoSuchSession, SessionAlreadyLocked, SessionNotLocked,
        TableNoSuchTable, PaymentAlreadyRecorded, PaymentNotRecorded
    }

    public class TablesException : Exception
    {
        public TablesException(TablesErrorCode code, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Code = code;
        }
        public TablesErrorCode Code { get; }
    }
}

namespace Dojo.Net.EPOS.Server
{
    public interface ITablesAPIServer
    {
        Task<ListSessionsResponse> AcceptMessageAsync(ListSessionsRequest request);
        Task<GetSessionResponse> AcceptMessageAsync(GetSessionRequest request);
        Task<ListTablesResponse> AcceptMessageAsync(ListTablesRequest request);
        Task<GetTableResponse> AcceptMessageAsync(GetTableRequest request);
        Task<GetBillItemsResponse> AcceptMessageAsync(GetBillItemsRequest request);
        Task<ListBillItemsResponse> AcceptMessageAsync(ListBillItemsRequest request);
        Task<GetFullBillResponse> AcceptMessageAsync(GetFullBillRequest request);
        Task<LockSessionResponse> AcceptMessageAsync(LockSessionRequest request);
        Task<UnlockSessionResponse> AcceptMessageAsync(UnlockSessionRequest request);
        Task<RecordPaymentResponse> AcceptMessageAsync(RecordPaymentRequest request);
        Task AcceptMessageAsync(ErrorNotificationRequest request);
    }

    public class DojoTablesConnector
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        });
        private readonly string resellerToken;
        private readonly string clientId;

        public DojoTablesConnector(string resellerId, string resellerToken, string clientiD, bool isSandbox)
        {
            ResellerId = resellerId;
            this.resellerToken = resellerToken;
            clientId = clientiD;
        }

        public string ResellerId { get; set; }

        public async Task StartAsync(ITablesAPIServer server, CancellationToken cancellationToken)
        {
            var url = Environment.GetEnvironmentVariable("DOJO_TABLES_URL")
                ?? throw new InvalidOperationException("DOJO_TABLES_URL is not set");
            using var socket = new ClientWebSocket();
            socket.Options.SetRequestHeader("Authorization",
                "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + resellerToken)));
            socket.Options.SetRequestHeader("ResellerId", ResellerId);
            await socket.ConnectAsync(new Uri(url), cancellationToken);
            var buffer = new byte[8192];
            while (true)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult received;
                do
                {
                    received = await socket.ReceiveAsync(buffer, cancellationToken);
                    message.Write(buffer, 0, received.Count);
                } while (!received.EndOfMessage);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancellationToken);
                    return;
                }
                var answer = await AnswerAsync(server, JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
                if (answer != null)
                {
                    await socket.SendAsync(Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)),
                        WebSocketMessageType.Text, true, cancellationToken);
                }
            }
        }

        private static async Task<JObject> AnswerAsync(ITablesAPIServer server, JObject message)
        {
            var type = typeof(Request<>).Assembly.GetType($"{typeof(Request<>).Namespace}.{message["method"]}Request");
            try
            {
                var method = typeof(ITablesAPIServer).GetMethod(nameof(ITablesAPIServer.AcceptMessageAsync),
                    new[] { type ?? throw new MissingMethodException($"No method {message["method"]}") });
                var task = (Task)method.Invoke(server, new[] { message.ToObject(type, Serializer) });
                await task;
                return method.ReturnType == typeof(Task) ? null
                    : JObject.FromObject(method.ReturnType.GetProperty("Result").GetValue(task), Serializer);
            }
            catch (Exception e)
            {
                var tables = e as TablesException;
                return JObject.FromObject(new
                {
                    jsonrpc = "2.0",
                    id = message["id"],
                    error = new { code = tables == null ? -32603 : -32000, message = e.Message, data = tables?.Code }
                }, Serializer);
            }
        }
    }
}
