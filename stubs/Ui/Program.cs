// Stand-in for the client's UI, a separate program that is not part of this repository. It plays
// the UI's side of the client's JSON-RPC ("Empower"): it connects to the client, says "ready", waits
// for the first model, then makes the calls given on its command line, and prints every model ("setModel") the client sends.
//
//   mono Ui.exe [--pipe NAME | --websocket PORT] STEP...
//     method                call a method without parameters, e.g. logout
//     method{json}          call it with these named parameters, e.g. setProvidedUrl{"url":"https://..."}
//     wait:VIEW             wait (60 s at most) until the client shows that view, e.g. wait:login
//     expect:TEXT           wait (60 s at most) until a model holds that text
//     sleep:SECONDS         stay connected that long, e.g. while the client hands an update on
//     try:STEP              a call whose JSON-RPC error is printed rather than ending the run
//     action:TYPE:method    answer the shown user action of that type, e.g. action:messageOfTheDay:respondMotd
//     action:TYPE:method{json}   ... with more parameters, e.g. action:otp:respondMfaCode{"pin":"123456"}
//     authenticator:method  play the user's authenticator app: call the method with the current
//                           one-time code (RFC 6238) of the secret the client shows, e.g.
//                           authenticator:loginMfaCode, authenticator:action:mfaCode:respondMfaCode;
//                           authenticator=SECRET:method uses that base32 secret instead
//   mono Ui.exe --updater   play the update window for the updater (pipe evsatix.updater.ui):
//                           print "show", answer "error_with_input" with no retry, end on "exit".
//   mono Ui.exe --logon STEP...   play the Windows logon credential provider against the SSO
//                           service (pipe evsatix.plap.service): each step is a call, method or
//                           method{json}; until:method:TEXT repeats the call (60 s at most)
//                           until its result holds TEXT.
// The default pipe is evsatix.ui.global. It exits 0 when every step succeeded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Openssl;
using Shared.Websocket;
using Windows.Shared.Pipe;

namespace Ui
{
    public class UiService : IJsonRpcService
    {
        private readonly object _lock = new object();
        public JObject Model { get; private set; }

        public bool setModel(JObject model)
        {
            Console.WriteLine("setModel " + model["view"] + " " + model.ToString(Formatting.None));
            lock (_lock)
            {
                Model = model;
                Monitor.PulseAll(_lock);
            }
            return true;
        }

        public JObject WaitFor(Func<JObject, bool> condition, int timeoutMs = 60000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_lock)
            {
                while (Model == null || !condition(Model))
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_lock, left))
                    {
                        throw new TimeoutException("The client did not show what was waited for.");
                    }
                }
                return Model;
            }
        }

        public void on_error(long code, string message)
        {
            Console.WriteLine($"on_error {code} {message}");
        }
    }

    public class UpdaterUiService : IJsonRpcService
    {
        public readonly ManualResetEvent Exited = new ManualResetEvent(false);

        public void show()
        {
            Console.WriteLine("show");
        }

        public bool error_with_input()
        {
            Console.WriteLine("error_with_input");
            return false;
        }

        public void exit()
        {
            Console.WriteLine("exit");
            Exited.Set();
        }

        public void on_error(long code, string message)
        {
            Console.WriteLine($"on_error {code} {message}");
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var steps = new List<string>(args);
            if (steps.Remove("--updater"))
            {
                return RunUpdaterUi();
            }
            if (steps.Remove("--logon"))
            {
                return RunLogonProvider(steps);
            }
            steps.Remove("--plap");
            ITextMessageCommunication connection;
            var at = steps.IndexOf("--websocket");
            if (at >= 0)
            {
                var uri = new Uri($"ws://127.0.0.1:{steps[at + 1]}/");
                var socket = new SocketCommunication(uri, 10, "ui");
                socket.Connect();
                var websocket = new WebsocketClientConnection(socket, "ui");
                websocket.ConnectWebsocket(uri);
                connection = websocket;
                steps.RemoveRange(at, 2);
            }
            else
            {
                at = steps.IndexOf("--pipe");
                var pipe = at >= 0 ? steps[at + 1] : "evsatix.ui.global";
                if (at >= 0)
                {
                    steps.RemoveRange(at, 2);
                }
                connection = new PipeClientFactory(pipe, 10).Create();
            }

            var service = new UiService();
            using (var worker = new JsonRpcWorker(service, connection, "ui"))
            {
                worker.Start();
                try
                {
                    worker.NotificationWithObject("ready", new object[] { "empower", new { autoLogin = false } });
                    // The client takes calls once it has sent its first model.
                    service.WaitFor(model => true);
                    foreach (var step in steps)
                    {
                        try
                        {
                            Run(step.StartsWith("try:") ? step.Substring(4) : step, worker, service);
                        }
                        catch (Shared.Communication.Rpc.RpcException e) when (step.StartsWith("try:"))
                        {
                            Console.WriteLine($"{step.Substring(4)} -> error: {e.Message}");
                        }
                    }
                }
                catch (Exception e) when (e is TimeoutException || e is IOException || e is Shared.Communication.Rpc.RpcException)
                {
                    Console.WriteLine("failed: " + e.Message);
                    return 1;
                }
            }
            return 0;
        }

        private static void Run(string step, JsonRpcWorker worker, UiService service)
        {
            if (step.StartsWith("wait:"))
            {
                var view = step.Substring(5);
                service.WaitFor(model => (string)model["view"] == view);
                Console.WriteLine("shown " + view);
                return;
            }

            if (step.StartsWith("expect:"))
            {
                var text = step.Substring(7);
                service.WaitFor(model => model.ToString(Formatting.None).Contains(text));
                Console.WriteLine("shown " + text);
                return;
            }

            if (step.StartsWith("sleep:"))
            {
                Thread.Sleep(int.Parse(step.Substring(6)) * 1000);
                return;
            }

            var call = step;
            var parameters = new JObject();
            if (step.StartsWith("authenticator"))
            {
                // authenticator=SECRET:... plays an app that holds that secret already.
                var known = step.StartsWith("authenticator=") ? step.Substring(14, step.IndexOf(':') - 14) : null;
                string Shown(JObject m) => m.Descendants().OfType<JProperty>()
                    .Where(property => property.Name == "otpSecret" || property.Name == "secret").Select(property => (string)property.Value).FirstOrDefault(secret => !string.IsNullOrEmpty(secret));
                parameters["pin"] = Totp(known ?? Shown(service.WaitFor(m => Shown(m) != null)));
                call = step.Substring(step.IndexOf(':') + 1);
            }
            if (call.StartsWith("action:"))
            {
                var parts = call.Split(new[] { ':' }, 3);
                var model = service.WaitFor(m => UserAction(m, parts[1]) != null);
                parameters["id"] = UserAction(model, parts[1])["id"];
                call = parts[2];
            }
            var brace = call.IndexOf('{');
            if (brace >= 0)
            {
                parameters.Merge(JObject.Parse(call.Substring(brace)));
                call = call.Substring(0, brace);
            }
            var result = worker.RequestWithObject<JToken>(call, parameters);
            Console.WriteLine($"{call} -> {result?.ToString(Formatting.None) ?? "null"}");
        }

        private static int RunLogonProvider(List<string> steps)
        {
            using (var worker = new JsonRpcWorker(new NullJsonRpcService(), new PipeClientFactory("evsatix.plap.service", 10).Create(), "logon"))
            {
                worker.Start();
                try
                {
                    foreach (var step in steps)
                    {
                        if (!step.StartsWith("until:"))
                        {
                            Run(step, worker, null);
                            continue;
                        }
                        var parts = step.Split(new[] { ':' }, 3);
                        var deadline = DateTime.UtcNow.AddSeconds(60);
                        string result;
                        while (!(result = worker.RequestWithObject<JToken>(parts[1])?.ToString(Formatting.None) ?? "null").Contains(parts[2]))
                        {
                            if (DateTime.UtcNow > deadline)
                            {
                                throw new TimeoutException($"{parts[1]} did not give '{parts[2]}': {result}");
                            }
                            Thread.Sleep(500);
                        }
                        Console.WriteLine($"{parts[1]} -> {result}");
                    }
                }
                catch (Exception e) when (e is TimeoutException || e is IOException || e is Shared.Communication.Rpc.RpcException)
                {
                    Console.WriteLine("failed: " + e.Message);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// The current code of a base32 secret: 30 s steps, 6 digits, HMAC-SHA1.
        /// </summary>
        private static string Totp(string secret)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            var key = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (var character in secret.TrimEnd('='))
            {
                buffer = (buffer << 5) | alphabet.IndexOf(char.ToUpperInvariant(character));
                if ((bits += 5) >= 8)
                {
                    key.Add((byte)(buffer >> (bits -= 8)));
                }
            }
            var counter = BitConverter.GetBytes((long)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30));
            Array.Reverse(counter);
            var hash = new System.Security.Cryptography.HMACSHA1(key.ToArray()).ComputeHash(counter);
            var offset = hash[hash.Length - 1] & 0x0F;
            var value = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (value % 1000000).ToString("D6");
        }

        private static JToken UserAction(JObject model, string type)
        {
            return model.SelectTokens("$..userActions[*]").FirstOrDefault(action => (string)action["type"] == type);
        }

        private static int RunUpdaterUi()
        {
            var service = new UpdaterUiService();
            using (var listener = new PipeServerFactory("evsatix.updater.ui", PipeServerFactory.UserAccessRule, "updater ui").Create(false))
            {
                listener.OnConnectionOpen += communication =>
                    new JsonRpcWorker(service, new Shared.Base.Stream.TextLineStreamToMessageCommunication(communication), "updater ui").Start();
                listener.Start();
                return service.Exited.WaitOne(TimeSpan.FromMinutes(10)) ? 0 : 1;
            }
        }
    }
}
