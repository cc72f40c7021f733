/*
 * Sends and receives JSON messages over a websocket in a request, response and notify scheme, with
 * each message tagged by method_type. Outgoing requests carry a fresh GUID id, and the caller
 * waits in _pendings until a response with that id arrives. Incoming requests and notifications go
 * to handlers that subclasses register by method name. For a request, the handler's (result,
 * error) pair is sent back as a response. Socket events are raised again as ConnectionOpened,
 * ConnectionClosed and ConnectionError on pool threads. A close or failure faults every call still
 * waiting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using VisionExchangeApp.Infrastructures.Websocket;

namespace VisionExchangeApp.Infrastractures.Rpc
{
    /// <summary>
    /// Subclasses supply the socket and build their calls on the protected RegisterHandler, Invoke
    /// and Notify.
    /// </summary>
    public abstract class RpcClient
    {
        private IWebsocketClient _socket;
        private readonly ILogger _logger;

        /// <summary>
        /// Nothing sets these, so both stay false: unknown members are ignored and null values are
        /// kept.
        /// </summary>
        public bool EnforceMissingMemberHandling { get; private set; }
        public bool IgnoreNullValues { get; private set; }

        /// <summary>
        /// Maps a method name to the handler for incoming requests and notifications. The handler
        /// returns (result, error), and its string argument is always passed an empty string here.
        /// It is read on the message thread without a lock.
        /// </summary>
        private Dictionary<string, Func<string, JObject, Tuple<JObject, JObject>>> _handlers = new Dictionary<string, Func<string, JObject, Tuple<JObject, JObject>>>();
        /// <summary>
        /// Locked on itself, since the close and fail handlers run on pool threads.
        /// </summary>
        private Dictionary<string, TaskCompletionSource<Tuple<JObject, JObject>>> _pendings = new Dictionary<string, TaskCompletionSource<Tuple<JObject, JObject>>>();

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler ConnectionOpened = delegate { };
        public event EventHandler ConnectionClosed = delegate { };
        public event EventHandler ConnectionError = delegate { };

        protected RpcClient(IWebsocketClient socket, ILogger logger)
        {
            this._socket = socket;
            this._logger = logger;
        }

        /// <summary>
        /// Socket handlers are subscribed before the open starts, so the Opened event and the first
        /// messages reach this class. The access token is sent in an Authorization header as
        /// "Bearer " followed by the token.
        /// </summary>
        public Task Connect(string uri, string accessToken)
        {
            _logger.Information("Socket connection open");

            _socket.Opened += OnOpened;
            _socket.Closed += OnClosed;
            _socket.MessageReceived += OnMessageReceived;
            _socket.Failed += OnFailed;

            return _socket.OpenTaskAsync(uri, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Authorization", "Bearer " + accessToken) });
        }

        public async Task Close()
        {
            _logger.Information("Socket connection close");
            // The handlers are removed only once the close is done, so that its Closed event still
            // reaches OnClosed and the pending calls fail.
            await _socket.CloseTaskAsync();

            _socket.Opened -= OnOpened;
            _socket.Closed -= OnClosed;
            _socket.MessageReceived -= OnMessageReceived;
            _socket.Failed -= OnFailed;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a name that is already registered, so each
        /// name maps to exactly one handler.
        /// </summary>
        protected void RegisterHandler(string method, Func<string, JObject, Tuple<JObject, JObject>> handler)
        {
            _handlers.Add(method, handler);
        }

        /// <summary>
        /// Sends a request and waits until a response with the same id completes the task, giving
        /// (result, error). A socket close or failure faults the task with a plain Exception
        /// instead.
        /// </summary>
        protected async Task<Tuple<JObject, JObject>> Invoke(
            string method, JObject args)
        {
            JObject json = new JObject();
            String id = Guid.NewGuid().ToString();
            json.Add("id", id);
            json.Add("method", method);
            json.Add("method_type", "request");
            json.Add("params", args);
            var taskSource = new TaskCompletionSource<Tuple<JObject, JObject>>();
            // The pending entry is added before the send, so a response that arrives before
            // SendTaskAsync returns still finds its task.
            lock (_pendings) _pendings.Add(id, taskSource);
            String message = JsonConvert.SerializeObject(json);
            await _socket.SendTaskAsync(message);
            return await taskSource.Task;
        }

        /// <summary>
        /// An id is sent, but no pending entry is made, so nothing waits for a reply. The
        /// Dictionary serializes to the same JSON object shape as Invoke's JObject.
        /// </summary>
        protected async Task Notify(string method, JObject args)
        {
            Dictionary<string, Object> json = new Dictionary<string, Object>();
            String id = Guid.NewGuid().ToString();
            json.Add("id", id);
            json.Add("method_type", "notify");
            json.Add("method", method);
            json.Add("params", args);
            await _socket.SendTaskAsync(JsonConvert.SerializeObject(json));
        }

        /// <summary>
        /// Parses the message text into a JObject, then branches on its method_type.
        /// </summary>
        private void OnMessageReceived(object sender, WebsocketClientMessageReceivedEventArgs args)
        {
            String text = args.Message;

            JObject json;
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            using (StreamReader reader = new StreamReader(stream))
            using (JsonTextReader jsonReader = new JsonTextReader(reader))
            {
                var serializer = new JsonSerializer()
                {
                    MissingMemberHandling = EnforceMissingMemberHandling ? MissingMemberHandling.Error : MissingMemberHandling.Ignore,
                    NullValueHandling = IgnoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include
                };
                json = serializer.Deserialize<JObject>(jsonReader);
            }

            String methodType = json["method_type"].ToString();
            switch (methodType)
            {
                // Runs the handler for the named method and sends back a response with the same id
                // and method, plus the handler's result and error.
                case "request":
                    {
                        JObject response = new JObject();
                        try
                        {
                            String method = json["method"].ToString();
                            JObject parameters = json["params"].ToObject<JObject>();
                            String id = json["id"].ToString();
                            response.Add("method", method);
                            response.Add("id", id);
                            response.Add("method_type", "response");
                            Tuple<JObject, JObject> pair = _handlers[method].Invoke("", parameters);
                            response.Add("result", pair.Item1);
                            response.Add("error", pair.Item2);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Failed to processing a request message");
                            // Any failure, including an unregistered method raising
                            // KeyNotFoundException, adds this error instead. Fields added before
                            // the failure stay in the reply.
                            response.Add("error", new JObject(RpcErrorCode.Failed));
                        }
                        // The send is not awaited, so the message handler returns without waiting
                        // for the reply to go out.
                        _socket.SendTaskAsync(JsonConvert.SerializeObject(response));
                        break;
                    }
                case "response":
                    {
                        try
                        {
                            String id = json["id"].ToString();
                            // A missing or null error or result is passed on as null.
                            JObject error = json["error"]?.ToObject<JObject>();
                            JObject result = json["result"]?.ToObject<JObject>();
                            TaskCompletionSource<Tuple<JObject, JObject>> taskSource;
                            // An id with no pending entry leaves taskSource null and the response
                            // is dropped. One example is a late reply after a close has cleared
                            // the table.
                            lock (_pendings) _pendings.Remove(id, out taskSource);
                            taskSource?.SetResult(new Tuple<JObject, JObject>(result, error));
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Failed to processing a response message");
                            // A malformed response closes the whole connection, and that Close is
                            // not awaited.
                            Close();
                        }
                        break;
                    }
                // Notifications use the same handlers as requests, but no reply is sent.
                case "notify":
                    {
                        try
                        {
                            String method = json["method"].ToString();
                            JObject parameters = json["params"].ToObject<JObject>();
                            // The returned pair is discarded. An unregistered method throws and
                            // closes the connection.
                            _handlers[method].Invoke("", parameters);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Failed to processing a notify message");
                            Close();
                        }
                        break;
                    }
                default:
                    {
                        _logger.Warning("Invalid method type");
                        break;
                    }
            }
        }

        /// <summary>
        /// Raises ConnectionOpened on a pool thread, apart from the socket's callback.
        /// </summary>
        private void OnOpened(object sender, WebsocketClientOpenedEventArgs args)
        {
            Task.Factory.StartNew(()=>{
                ConnectionOpened(this, EventArgs.Empty);
            });
        }
        /// <summary>
        /// Under the lock, faults every waiting Invoke call with a plain Exception and empties the
        /// table, then raises ConnectionClosed.
        /// </summary>
        private void OnClosed(object sender, WebsocketClientClosedEventArgs args)
        {
            Task.Factory.StartNew(() =>
            {
                lock (_pendings)
                {
                    foreach (var kvp in _pendings)
                    {
                        kvp.Value.SetException(new Exception());
                    }
                    _pendings.Clear();
                }
                ConnectionClosed(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Takes the same steps as OnClosed, but raises ConnectionError.
        /// </summary>
        private void OnFailed(object sender, WebsocketClientFailedEventArgs args)
        {
            Task.Factory.StartNew(() => {

                lock (_pendings)
                {
                    foreach (var kvp in _pendings)
                    {
                        kvp.Value.SetException(new Exception());
                    }

                    _pendings.Clear();
                }
                ConnectionError(this, EventArgs.Empty);
            });
        }
    }
}
