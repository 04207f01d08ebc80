/*
 * Decrypts an object's bytes or stream, keyed by its object number and generation.
 */
using System;
using System.IO;

namespace Evritro.Mps.PdfAnalyser
{
    public interface IPdfCryptor
    {
        byte[] Decrypt(int objectId, int objectGeneration, ArraySegment<byte> data);

        Stream Decrypt(int objectId, int objectGeneration, Stream stream);
    }
}
