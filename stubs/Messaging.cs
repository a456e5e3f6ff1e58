// Stand-in for Velretra.Messaging: window messages are Windows-only, so this carries the same control
// messages between processes on one named pipe per service name ("Velretra.Messaging." + name).
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Velretra.Messaging
{
    public static class MessagingConstants
    {
        public const string ServiceNameForMireZo = "MireZo";
        public const string ServiceNameForVelretraGif = "VelretraGif";
    }

    public enum ControlMessageType
    {
        MireZoStart,
        UploadRequest,
        TeamsUploadRequest,
        StopStationService,
        SendAnalyticsEvent,
        TreatSettingsChangedEvent
    }

    public class ControlMessage
    {
        public ControlMessage(ControlMessageType type, string data = null)
        {
            MessageType = type;
            Data = data;
        }

        public ControlMessageType MessageType { get; }

        public string Data { get; }
    }

    public interface IWindowMessageService : IDisposable
    {
        event EventHandler<ControlMessage> ControlMessageReceived;
    }

    public interface IWindowMessageServiceFactory
    {
        IWindowMessageService Create(string serviceName);
    }

    public class WindowMessageServiceFactory : IWindowMessageServiceFactory
    {
        public IWindowMessageService Create(string serviceName)
        {
            return new PipeMessageService(serviceName);
        }
    }

    public interface IWindowMessageClient
    {
        bool DoesWindowMessageServiceExist();
        void SendControlMessage(ControlMessage message);
    }

    public class WindowMessageClient : IWindowMessageClient
    {
        private readonly string _pipeName;

        public WindowMessageClient(string serviceName)
        {
            _pipeName = PipeMessageService.GetPipeName(serviceName);
        }

        public bool DoesWindowMessageServiceExist()
        {
            return PipeMessageService.Probe(_pipeName);
        }

        public void SendControlMessage(ControlMessage message)
        {
            using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
            {
                client.Connect(2000);
                using (var writer = new BinaryWriter(client))
                {
                    writer.Write((int)message.MessageType);
                    writer.Write(message.Data != null);
                    if (message.Data != null)
                    {
                        writer.Write(message.Data);
                    }
                }
            }
        }
    }

    internal class PipeMessageService : IWindowMessageService
    {
        private readonly string _pipeName;
        private readonly SynchronizationContext _context;
        private readonly object _lock = new object();
        private readonly Thread _thread;
        private NamedPipeServerStream _server;
        private volatile bool _disposed;

        public PipeMessageService(string serviceName)
        {
            _pipeName = GetPipeName(serviceName);
            _context = SynchronizationContext.Current;
            _server = CreateServer();
            _thread = new Thread(Listen) { IsBackground = true, Name = _pipeName };
            _thread.Start();
        }

        public event EventHandler<ControlMessage> ControlMessageReceived;

        public static string GetPipeName(string serviceName)
        {
            return "Velretra.Messaging." + serviceName;
        }

        // Connects and closes without sending anything; the service ignores such a connection.
        public static bool Probe(string pipeName)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(200);
                    return true;
                }
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }
            // Wakes the listener, which is waiting for a connection, so that it sees _disposed and stops;
            // a handler that disposes the service runs on the listener thread, which stops after it returns.
            Probe(_pipeName);
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }

        // Two instances: the next one is created before the current one closes, so that the pipe keeps
        // answering (a client that connects meanwhile waits for it instead of being dropped).
        private NamedPipeServerStream CreateServer()
        {
            return new NamedPipeServerStream(_pipeName, PipeDirection.In, 2);
        }

        private void Listen()
        {
            while (true)
            {
                var server = _server;
                ControlMessage message;
                using (server)
                {
                    server.WaitForConnection();
                    lock (_lock)
                    {
                        if (_disposed)
                        {
                            return;
                        }
                        _server = CreateServer();
                    }
                    message = ReadMessage(server);
                }
                if (message != null)
                {
                    Raise(message);
                }
            }
        }

        private static ControlMessage ReadMessage(Stream stream)
        {
            try
            {
                var reader = new BinaryReader(stream);
                var type = (ControlMessageType)reader.ReadInt32();
                var data = reader.ReadBoolean() ? reader.ReadString() : null;
                return new ControlMessage(type, data);
            }
            catch (IOException)
            {
                // Nothing was sent: an existence probe.
                return null;
            }
        }

        private void Raise(ControlMessage message)
        {
            if (_context != null)
            {
                _context.Post(_ => ControlMessageReceived?.Invoke(this, message), null);
            }
            else
            {
                ControlMessageReceived?.Invoke(this, message);
            }
        }
    }
}
