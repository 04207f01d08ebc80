/*
 * Binds a cryptor to one object's number and generation, so that object's strings and streams are
 * decrypted by passing only the data.
 */
using System;
using System.IO;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfCryptorContext
    {
        public PdfCryptorContext(IPdfCryptor cryptor, int contextObjectId, int contextObjectGeneration)
        {
            Cryptor = cryptor;
            ContextObjectId = contextObjectId;
            ContextObjectGeneration = contextObjectGeneration;
        }

        public IPdfCryptor Cryptor { get; }

        public int ContextObjectId { get; }

        public int ContextObjectGeneration { get; }

        /// <summary>
        /// Both overloads pass the stored number and generation to the cryptor.
        /// </summary>
        public byte[] Decrypt(ArraySegment<byte> data)
        {
            return Cryptor.Decrypt(ContextObjectId, ContextObjectGeneration, data);
        }

        public Stream Decrypt(Stream stream)
        {
            return Cryptor.Decrypt(ContextObjectId, ContextObjectGeneration, stream);
        }
    }
}
