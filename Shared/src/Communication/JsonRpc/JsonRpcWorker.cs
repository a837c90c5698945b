using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.JsonRpc.Types;
using Shared.Communication.Rpc;
using Shared.Communication.Rpc.Interfaces;
using Shared.Debug;

namespace Shared.Communication.JsonRpc
{
	/// <summary>
	/// JSON-RPC 2.0 over a text message connection, one JSON text per message, in both directions:
	/// requests from the peer go to the public methods of the current service (by exact name),
	/// requests to the peer are matched to their replies by id. Incoming requests run off the
	/// reader thread, so a handler may block while the same connection carries other replies.
	/// The blocking calls throw the failure itself (IOException when the connection is lost,
	/// RpcException when the peer answers with an error), never an AggregateException.
	/// </summary>
	public class JsonRpcWorker : IRpcCommunication
	{
		private const int MethodNotFound = -32601;
		private const int InvalidParams = -32602;
		private const int InternalError = -32603;
		private const int ParseError = -32700;

		private readonly ITextMessageCommunication _communication;
		private readonly string _name;
		private readonly bool _isMainConnection;
		private readonly object _sendLock = new object();
		private readonly Dictionary<long, TaskCompletionSource<JToken>> _pending = new Dictionary<long, TaskCompletionSource<JToken>>();
		private readonly ManualResetEvent _disconnected = new ManualResetEvent(false);
		private volatile IJsonRpcService _service;
		private long _nextId;
		private int _disconnectRaised;

		public event DisconnectedDelegate OnDisconnected;

		public JsonRpcWorker(IJsonRpcService service, ITextMessageCommunication communication, string name, bool isMainConnection = false)
		{
			_service = service;
			_communication = communication;
			_name = name;
			_isMainConnection = isMainConnection;
		}

		/// <summary>
		/// The reader is a background thread: a connection left open does not keep the program
		/// running.
		/// </summary>
		public void Start()
		{
			new System.Threading.Thread(ReadLoop) { Name = _name, IsBackground = true }.Start();
		}

		public void UpgradeService(IJsonRpcService service)
		{
			_service = service;
		}

		public void WaitForDisconnect()
		{
			_disconnected.WaitOne();
		}

		public void Dispose()
		{
			_communication.Dispose();
			HandleDisconnect();
		}

		public T Request<T>(string method, params object[] parameters)
		{
			return Wait(SendRequest<T>(method, new JArray((parameters ?? new object[0]).Select(ToToken)), null));
		}

		public T RequestWithObject<T>(string method, object parameters = null)
		{
			return Wait(RequestWithObjectTask<T>(method, parameters));
		}

		public Task<T> RequestWithObjectTask<T>(string method, object parameters, int? timeout = null)
		{
			return SendRequest<T>(method, parameters == null ? null : ToToken(parameters), timeout);
		}

		public void Notification(string method)
		{
			NotificationWithObject(method, null);
		}

		public void NotificationWithObject(string method, object parameters)
		{
			Send(CreateMessage(method, parameters == null ? null : ToToken(parameters), null));
		}

		private static T Wait<T>(Task<T> task)
		{
			return task.GetAwaiter().GetResult();
		}

		private static JToken ToToken(object value)
		{
			return value == null ? JValue.CreateNull() : JToken.FromObject(value);
		}

		private static JObject CreateMessage(string method, JToken parameters, long? id)
		{
			var message = new JObject { ["jsonrpc"] = "2.0", ["method"] = method };
			if (parameters != null)
			{
				message["params"] = parameters;
			}
			if (id != null)
			{
				message["id"] = id.Value;
			}
			return message;
		}

		private Task<T> SendRequest<T>(string method, JToken parameters, int? timeout)
		{
			var id = Interlocked.Increment(ref _nextId);
			var completion = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
			lock (_pending)
			{
				if (_disconnectRaised != 0)
				{
					throw new IOException($"{_name}: the connection is closed.");
				}
				_pending[id] = completion;
			}

			if (timeout != null)
			{
				var timer = new Timer(_ => Complete(id, c => c.TrySetException(new TimeoutException($"{_name}: no reply to '{method}' in {timeout} ms."))));
				completion.Task.ContinueWith(_ => timer.Dispose());
				timer.Change(timeout.Value, Timeout.Infinite);
			}

			try
			{
				Send(CreateMessage(method, parameters, id));
			}
			catch (Exception e)
			{
				Complete(id, c => c.TrySetException(e as IOException ?? new IOException(e.Message, e)));
			}

			return completion.Task.ContinueWith(t =>
			{
				var result = t.GetAwaiter().GetResult();
				return result.Type == JTokenType.Null ? default : result.ToObject<T>();
			}, TaskContinuationOptions.ExecuteSynchronously);
		}

		private void Complete(long id, Action<TaskCompletionSource<JToken>> complete)
		{
			TaskCompletionSource<JToken> completion;
			lock (_pending)
			{
				if (!_pending.TryGetValue(id, out completion))
				{
					return;
				}
				_pending.Remove(id);
			}
			complete(completion);
		}

		private void Send(JObject message)
		{
			var text = message.ToString(Formatting.None);
			if (Log.IsTraceEnabled)
			{
				Log.Trace($"{_name} sends {text}");
			}
			lock (_sendLock)
			{
				_communication.SendMessage(text);
			}
		}

		private void ReadLoop()
		{
			try
			{
				while (true)
				{
					var text = _communication.ReadMessage();
					if (text == null)
					{
						break;
					}
					text = text.Trim();
					if (text.Length > 0)
					{
						Receive(text);
					}
				}
			}
			catch (Exception e)
			{
				Log.Debug($"{_name} connection ended: {e.Message}");
			}
			HandleDisconnect();
		}

		private void HandleDisconnect()
		{
			List<TaskCompletionSource<JToken>> pending;
			lock (_pending)
			{
				if (_disconnectRaised != 0)
				{
					return;
				}
				_disconnectRaised = 1;
				pending = _pending.Values.ToList();
				_pending.Clear();
			}
			foreach (var completion in pending)
			{
				completion.TrySetException(new IOException($"{_name}: the connection was lost."));
			}
			_disconnected.Set();
			OnDisconnected?.Invoke();
		}

		private void Receive(string text)
		{
			if (Log.IsTraceEnabled)
			{
				Log.Trace($"{_name} received {text}");
			}
			JObject message;
			try
			{
				message = JObject.Parse(text);
			}
			catch (JsonException)
			{
				SendError(JValue.CreateNull(), ParseError, "Parse error");
				return;
			}

			if (message["method"] != null)
			{
				Task.Factory.StartNew(() => HandleRequest(message), TaskCreationOptions.LongRunning);
				return;
			}

			var error = message["error"] as JObject;
			var idToken = message["id"];
			long id = 0;
			var known = idToken != null && idToken.Type == JTokenType.Integer && IsPending(id = idToken.Value<long>());
			if (!known)
			{
				if (error != null)
				{
					_service.on_error(error.Value<long?>("code") ?? 0, error.Value<string>("message"));
				}
				return;
			}
			if (error != null)
			{
				var rpcError = new RpcError { Code = error.Value<long?>("code") ?? 0, Message = error.Value<string>("message") };
				Complete(id, c => c.TrySetException(new RpcException(rpcError)));
			}
			else
			{
				Complete(id, c => c.TrySetResult(message["result"] ?? JValue.CreateNull()));
			}
		}

		private bool IsPending(long id)
		{
			lock (_pending)
			{
				return _pending.ContainsKey(id);
			}
		}

		private void HandleRequest(JObject message)
		{
			var id = message["id"];
			var name = message.Value<string>("method");
			void Fail(int code, string text)
			{
				if (id != null)
				{
					SendError(id, code, text);
				}
			}

			var service = _service;
			var method = service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == name);
			if (method == null)
			{
				Fail(MethodNotFound, $"Method '{name}' not found");
				return;
			}
			if (!_isMainConnection && method.GetCustomAttribute<AllowOnlyOnMainConnectionAttribute>() != null)
			{
				Fail(MethodNotFound, $"Method '{name}' is only allowed on the main connection");
				return;
			}

			object[] arguments;
			try
			{
				arguments = BindArguments(method.GetParameters(), message["params"]);
			}
			catch (Exception e)
			{
				Fail(InvalidParams, e.Message);
				return;
			}

			object result;
			try
			{
				result = method.Invoke(service, arguments);
			}
			catch (TargetInvocationException e)
			{
				Log.Warn($"{_name}: '{name}' failed: {e.InnerException}");
				Fail(InternalError, e.InnerException?.Message ?? e.Message);
				return;
			}

			if (id == null)
			{
				return;
			}
			try
			{
				if (result is JsonRpcRequestError requestError)
				{
					SendError(id, requestError.code, requestError.message);
				}
				else
				{
					Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = ToToken(result) });
				}
			}
			catch (Exception e)
			{
				Log.Debug($"{_name}: the reply to '{name}' was not sent: {e.Message}");
			}
		}

		/// <summary>
		/// An array binds by position, an object by parameter name (or the whole object to a
		/// single parameter it has no key for), a scalar to the first parameter; what is missing
		/// takes its default.
		/// </summary>
		private static object[] BindArguments(ParameterInfo[] parameters, JToken given)
		{
			var tokens = new JToken[parameters.Length];
			if (given is JArray array)
			{
				for (var i = 0; i < parameters.Length && i < array.Count; i++)
				{
					tokens[i] = array[i];
				}
			}
			else if (given is JObject obj)
			{
				for (var i = 0; i < parameters.Length; i++)
				{
					tokens[i] = obj[parameters[i].Name] ?? obj[parameters[i].Name.Replace("_", "-")];
				}
				if (parameters.Length == 1 && tokens[0] == null)
				{
					tokens[0] = obj;
				}
			}
			else if (given != null && given.Type != JTokenType.Null && parameters.Length > 0)
			{
				tokens[0] = given;
			}

			var arguments = new object[parameters.Length];
			for (var i = 0; i < parameters.Length; i++)
			{
				var type = parameters[i].ParameterType;
				if (tokens[i] == null)
				{
					arguments[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : (type.IsValueType ? Activator.CreateInstance(type) : null);
				}
				else
				{
					arguments[i] = typeof(JToken).IsAssignableFrom(type) ? tokens[i] : tokens[i].ToObject(type);
				}
			}
			return arguments;
		}

		private void SendError(JToken id, int code, string text)
		{
			try
			{
				Send(new JObject { ["jsonrpc"] = "2.0", ["id"] = id ?? JValue.CreateNull(), ["error"] = new JObject { ["code"] = code, ["message"] = text } });
			}
			catch (Exception e)
			{
				Log.Debug($"{_name}: the error reply was not sent: {e.Message}");
			}
		}
	}
}
