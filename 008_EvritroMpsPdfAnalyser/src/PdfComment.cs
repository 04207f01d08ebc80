/*
 * Holds one PDF comment line and the byte offset where it was found, keeping its text in a
 * LazyString built from either a string or raw bytes. Read checks that the next token starts with
 * '%'. It then collects bytes until a line feed or the end of the stream, capped at 1024 bytes,
 * and wraps them with the offset taken after the peek.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfComment : IPdfAddressable, IPdfElement
    {
        #region Private Fields

        private readonly LazyString _lazyString;

        #endregion

        #region Constructors

        public PdfComment(long offset, string comment)
        {
            Offset = offset;
            _lazyString = (LazyString)comment;
        }

        public PdfComment(long offset, byte[] bytes)
        {
            Offset = offset;
            _lazyString = (LazyString)bytes;
        }

        #endregion

        #region IPdfAddressable

        public long Offset { get; }

        #endregion

        #region Public Properties

        public string Comment => (string)_lazyString;

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return Comment;
        }

        #endregion

        #region Public Methods

        public static PdfComment Read(Stream stream)
        {
            // The limit is enforced after the loop. A line with 1024 or more bytes before its line
            // feed is rejected, so the longest accepted comment is 1023 bytes.
            const int CommentMaxLength = 1024;
            var start = stream.PeekNextTokenByte();
            var offset = stream.Position;

            // Requires head token percentile “%” (25)
            if (start != (int)'%')
                throw new InvalidOperationException($"PdfComment.Read - Unexpected token at offset {stream.Position - 1}.");

            var bytes = new List<byte>();
            for (var i = 0; i < CommentMaxLength; ++i)
            {
                var curr = stream.ReadByte();
                // Only a line feed (10) ends the comment, and it is consumed without being stored.
                // In a CR LF line ending, the carriage return stays in the text.
                if (curr == -1 || curr == 10)
                    break;

                bytes.Add((byte)curr);
            }

            // The count reaches 1024 only when every iteration added a byte without breaking. For
            // example, 1024 text bytes followed by a line feed still throw, because the line feed
            // is never read.
            if (bytes.Count == CommentMaxLength)
                throw new InvalidOperationException("PdfCommand.Read - Comment line exceeded 1024 bytes.");

            return new PdfComment(offset, bytes.ToArray());
        }

        #endregion
    }
}
