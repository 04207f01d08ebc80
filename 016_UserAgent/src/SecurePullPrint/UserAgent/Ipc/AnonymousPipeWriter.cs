using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace SecurePullPrint.UserAgent.Ipc
{
    /// <summary>
    /// A data writer used as a client talking to an anonymous pipe server.
    /// </summary>
    internal sealed class AnonymousPipeWriter : TextWriter
    {
        private readonly StreamWriter? _streamWriter;
        private readonly TextWriter? _fallbackWriter;
        private readonly bool _ignoreWriteError;
        private readonly bool _debugView;

        /// <summary>Provides a Text Encoding for UTF-8 without Byte Order Mark</summary>
        public override Encoding Encoding { get; } = new UTF8Encoding(false);

        /// <summary>
        /// Constructs an anonymous pipe client from an inheritable 64-bit id value.
        /// </summary>
        /// <param name="pipeHandleAsString">Io.Pipes.PipeStream.GetClientHandleAsString</param>
        /// <param name="fallbackWriter">If set, refers to a TextWriter to output to in case the pipe does not exist, or was never created.</param>
        /// <param name="ignoreWriteError">When true, any exception from writing your internal stream writer will be ignored.</param>
        /// <param name="debugView">When true, this writer will also write to the trace output (DebugView)</param>
        public AnonymousPipeWriter(string pipeHandleAsString, TextWriter fallbackWriter = null, bool ignoreWriteError = false, bool debugView = false)
        {
            try
            {
                // Without a handle, only the fallback is used.
                if (!string.IsNullOrWhiteSpace(pipeHandleAsString))
                {
                    var stream = new AnonymousPipeClientStream(PipeDirection.Out, pipeHandleAsString);
                    _streamWriter = new StreamWriter(stream, Encoding);
                }
            }
            catch (Exception ex) when (fallbackWriter != null)
            {
                Trace.WriteLine("[AnonymousPipeWriter] pipe construction failed - " + ex.Message);
                // The reported encoding then follows the fallback writer, matching the bytes
                // actually written.
                Encoding = fallbackWriter.Encoding;
            }

            _fallbackWriter = fallbackWriter;
            _ignoreWriteError = ignoreWriteError;
            _debugView = debugView;
        }

        /// <summary>true if the pipe was created and callers should look for the pipe rather than rely on a fallback.</summary>
        public bool PipeCreated
        {
            // False both when no handle was given and when opening the pipe failed.
            get { return _streamWriter is not null; }
        }

        /// <inheritdoc />
        public override void Write(char c)
        {
            try
            {
                if (_streamWriter is null)
                {
                    _fallbackWriter?.Write(c);
                    return;
                }
                _streamWriter.Write(c);
            }
            catch (Exception ex) when (_ignoreWriteError)
            {
                OutputDebugLine("[AnonymousPipeWriter.Write] Exception: " + ex.Message);
            }
        }

        /// <inheritdoc />
        public override void WriteLine(string? line)
        {
            try
            {
                // Traced before writing, so the line still reaches DebugView when the pipe write
                // fails.
                OutputDebugLine(line);
                if (_streamWriter is null)
                {
                    _fallbackWriter?.WriteLine(line);
                    return;
                }
                _streamWriter.WriteLine(line);
            }
            catch (Exception ex) when (_ignoreWriteError)
            {
                OutputDebugLine("[AnonymousPipeWriter.WriteLine] Exception: " + ex.Message);
            }
        }

        private void OutputDebugLine(string? line)
        {
            if (_debugView)
            {
                Trace.WriteLine(line);
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Flushes before dispose so buffered lines reach the reader; a broken pipe
                    // here is only traced.
                    _streamWriter?.Flush();
                    _streamWriter?.Dispose();
                }
                catch (Exception ex)
                {
                    OutputDebugLine("[AnonymousPipeWriter.Dispose] Exception: " + ex.Message);
                }
            }

            base.Dispose(disposing);
        }
    }
}
