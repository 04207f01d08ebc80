/*
 * Creates an inbound anonymous pipe whose client handle, as a string, can be handed to another
 * process, and reads text lines from it in the background, passing each line to a callback. Start
 * creates the pipe and launches the read loop once. Stop clears the shared stream field, which the
 * loop checks to know when to end, then waits briefly and disposes the stream.
 * WaitForOtherPartyClosed lets a caller wait until the loop has seen end of stream.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Core;

namespace SecurePullPrint.Service.Windows.Ipc
{
    internal sealed class AnonymousPipeReader : IDisposable
    {
        private readonly object _lock = new object();
        private AnonymousPipeServerStream _pipeServerStream;
        private string _pipeHandle;
        private Task _receiverTask;
        /// <summary>
        /// Called once per received line, in arrival order, from the read loop rather than from the
        /// thread that called Start.
        /// </summary>
        private readonly Action<string> _processLineReceived;

        public AnonymousPipeReader(Action<string> processLineReceived)
        {
            _processLineReceived = processLineReceived;
        }

        public string PipeHandleAsString => _pipeHandle ?? throw new InvalidOperationException("Pipe not started.");

        /// <summary>
        /// Repeated calls before Stop reuse the existing pipe and return the same handle. The lock
        /// keeps two concurrent callers from creating two pipes.
        /// </summary>
        public string Start()
        {
            lock (_lock)
            {
                if (_pipeServerStream == null)
                {
                    _pipeServerStream = new AnonymousPipeServerStream(PipeDirection.In, System.IO.HandleInheritability.Inheritable);
                    _pipeHandle = _pipeServerStream.GetClientHandleAsString();
                    _receiverTask = ReceiveAsync(_pipeServerStream);
                }

                return PipeHandleAsString;
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_pipeServerStream == null)
                {
                    return;
                }

                // Clearing the field first is what tells ReceiveAsync to stop after its next
                // wake-up, which is either a received line or the five-second check interval.
                var stream = _pipeServerStream;
                _pipeServerStream = null;
                _pipeHandle = null;

                try
                {
                    // Exceptions from the wait or the dispose are swallowed, so neither Stop nor
                    // Dispose throws.
                    _receiverTask?.Wait(TimeSpan.FromSeconds(2));
                    stream.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Waits until the other side has closed and each line it wrote has been passed to the
        /// callback; false when the timeout passes first.
        /// </summary>
        public bool WaitForOtherPartyClosed(TimeSpan timeout)
        {
            // Returns true when Start was never called. Stop does not clear _receiverTask, so
            // after Stop this reports the state of the old loop.
            return _receiverTask?.Wait(timeout) ?? true;
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task ReceiveAsync(AnonymousPipeServerStream stream)
        {
            using (var reader = new System.IO.StreamReader(stream))
            {
                var localCopyOfClientHandleDisposed = false;
                var otherPartyClosed = false;
                var checkInterval = TimeSpan.FromSeconds(5);
                // A pending read is kept across timeouts and replaced only once it completes, so
                // at most one ReadLineAsync is outstanding on the reader.
                Task<string> readLineTask = null;
                do
                {
                    if (readLineTask == null)
                    {
                        readLineTask = reader.ReadLineAsync();
                    }

                    // Waking every five seconds lets the loop notice Stop even when no data
                    // arrives.
                    var completedTask = await Task.WhenAny(readLineTask, Task.Delay(checkInterval));
                    if (completedTask == readLineTask)
                    {
                        var ttyConfig = readLineTask.Result;
                        readLineTask = null;
                        // A null line means the writer closed its end. For example, if the client
                        // writes "a\n" and "b\n" and then closes, the callback gets "a" and then
                        // "b", and the third read returns null.
                        if (ttyConfig == null)
                        {
                            Logger.LogVerbose("[AnonymousPipeReader.ReceiveAsync] The other party closed.");
                            otherPartyClosed = true;
                            break;
                        }

                        _processLineReceived(ttyConfig);
                    }

                    // This runs after the first wake-up, whether a line arrived or the interval
                    // elapsed. End of stream can only be seen once every write handle is closed,
                    // so the server must release its own copy of the client handle.
                    if (!localCopyOfClientHandleDisposed)
                    {
                        //
                        // Now that we have received client's handle,
                        // we can close our local copy.
                        //
                        localCopyOfClientHandleDisposed = true;
                        stream.DisposeLocalCopyOfClientHandle();
                    }
                }
                while (_pipeServerStream != null);

                if (!otherPartyClosed)
                {
                    Logger.LogVerbose("[AnonymousPipeReader.ReceiveAsync] Self closed.");
                }

                //
                // In case we have not received any data yet, we need to
                // close our local copy now.
                //
                if (!localCopyOfClientHandleDisposed)
                {
                    stream.DisposeLocalCopyOfClientHandle();
                }
            }
        }
    }
}
