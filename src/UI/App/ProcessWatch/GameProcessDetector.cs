using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Velretra.Base;

namespace Velretra.MireZo.UI.App.ProcessWatch
{
    /// <summary>
    /// Polls the running processes against the game executable names listed in GameProcessNames.txt
    /// beside the program, and raises GameDetected once for each game process started after Start.
    /// </summary>
    public class GameProcessDetector : IDisposable
    {
        public const string GameListFileName = "GameProcessNames.txt";

        public class GameProcessDetectedEventArgs : EventArgs
        {
            public string ProcessName { get; set; }
            public bool Handled { get; set; }
        }

        public event EventHandler<GameProcessDetectedEventArgs> GameDetected;

        private readonly HashSet<string> _gameProcessNames;
        private readonly TimeSpan _pollInterval;
        private readonly object _timerLock = new object();
        private Dictionary<int, string> _knownGameProcesses;
        private SynchronizationContext _synchronizationContext;
        private Timer _timer;

        public GameProcessDetector(IPathProvider pathProvider, TimeSpan pollInterval)
        {
            var lines = File.ReadAllLines(Path.Combine(pathProvider.GetAssemblyContainingDirectory(), GameListFileName));
            _gameProcessNames = new HashSet<string>(
                lines.Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")).Select(Path.GetFileNameWithoutExtension),
                StringComparer.OrdinalIgnoreCase);
            _pollInterval = pollInterval;
        }

        /// <summary>
        /// Games already running at Start are not reported. GameDetected is raised on the thread
        /// that called Start.
        /// </summary>
        public void Start()
        {
            _synchronizationContext = SynchronizationContext.Current;
            _knownGameProcesses = FindGameProcesses();
            _timer = new Timer(_ => Poll(), null, _pollInterval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Taken under the same lock as the re-arm in Poll, so a poll that is running stops
        /// instead of re-arming a disposed timer.
        /// </summary>
        public void Dispose()
        {
            lock (_timerLock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Poll()
        {
            var running = FindGameProcesses();
            foreach (var process in running.Where(process => !_knownGameProcesses.ContainsKey(process.Key)))
            {
                var args = new GameProcessDetectedEventArgs { ProcessName = process.Value };
                if (_synchronizationContext != null)
                {
                    _synchronizationContext.Post(_ => GameDetected?.Invoke(this, args), null);
                }
                else
                {
                    GameDetected?.Invoke(this, args);
                }
            }
            _knownGameProcesses = running;
            lock (_timerLock)
            {
                _timer?.Change(_pollInterval, Timeout.InfiniteTimeSpan);
            }
        }

        private Dictionary<int, string> FindGameProcesses()
        {
            var games = new Dictionary<int, string>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        if (_gameProcessNames.Contains(process.ProcessName))
                        {
                            games[process.Id] = process.ProcessName;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The process exited while the list was read.
                    }
                }
            }
            return games;
        }
    }
}
