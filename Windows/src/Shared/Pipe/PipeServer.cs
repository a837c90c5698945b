using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;

namespace Windows.Shared.Pipe
{
    /// <summary>
    /// Accepts any number of connections to one pipe name, one after the other, until disposed.
    /// </summary>
    internal class PipeServer : ICommunicationServer
    {
        private readonly string _pipeName;
        private readonly List<PipeAccessRule> _accessRules;
        private readonly string _debugName;
        private readonly string _allowedUser;
        private volatile bool _running;
        private System.Threading.Thread _acceptThread;

        public PipeServer(string pipeName, List<PipeAccessRule> accessRules, string debugName, string allowedUser)
        {
            _pipeName = pipeName;
            _accessRules = accessRules;
            _debugName = debugName;
            _allowedUser = allowedUser;
        }

        public event ConnectionOpenDelegate OnConnectionOpen;

        public void Start()
        {
            _running = true;
            // In the background: a listener does not keep a stopped service's process alive.
            _acceptThread = new System.Threading.Thread(AcceptLoop) { Name = _debugName + " pipe listener", IsBackground = true };
            _acceptThread.Start();
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                NamedPipeServerStream pipe;
                try
                {
                    pipe = CreatePipe();
                    pipe.WaitForConnection();
                }
                catch (IOException e)
                {
                    Log.Warn($"Pipe {_pipeName} stopped accepting: {e.Message}");
                    return;
                }
                if (!_running)
                {
                    pipe.Dispose();
                    return;
                }
                var communication = new PipeCommunication(pipe, _debugName);
                if (_allowedUser != null && !IsAllowedUser(communication.ClientUserName))
                {
                    Log.Warn($"Pipe {_pipeName} refused user '{communication.ClientUserName}'");
                    communication.Dispose();
                    continue;
                }
                OnConnectionOpen?.Invoke(communication);
            }
        }

        /// <summary>
        /// Compared without case; a client name without a domain (as Mono gives) matches on the name.
        /// </summary>
        private bool IsAllowedUser(string clientUser)
        {
            var allowedName = _allowedUser.Substring(_allowedUser.IndexOf('\\') + 1);
            return string.Equals(clientUser, _allowedUser, StringComparison.OrdinalIgnoreCase) ||
                   (!clientUser.Contains("\\") && string.Equals(clientUser, allowedName, StringComparison.OrdinalIgnoreCase));
        }

        private NamedPipeServerStream CreatePipe()
        {
            // Pipe ACLs exist on Windows only; elsewhere the pipe is created without them.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            }
            var security = new PipeSecurity();
            _accessRules.ForEach(security.AddAccessRule);
            return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, security);
        }

        public void Dispose()
        {
            if (!_running)
            {
                return;
            }
            _running = false;
            // A connection of our own wakes the listener so that it sees it has to stop.
            try
            {
                using (var wake = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
                {
                    wake.Connect(1000);
                }
            }
            catch (Exception e)
            {
                Log.Debug($"Pipe {_pipeName} listener not woken: {e.Message}");
            }
            _acceptThread?.Join();
        }
    }
}
