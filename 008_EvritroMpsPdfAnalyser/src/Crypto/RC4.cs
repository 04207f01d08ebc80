using System;

namespace Evritro.Mps.PdfAnalyser.Crypto
{
    /// <summary>
    /// RC4 stream cipher. Encryption and decryption are the same operation; the keystream carries
    /// over from one call to the next.
    /// </summary>
    public class RC4
    {
        private readonly byte[] _state = new byte[256];
        private int _i;
        private int _j;

        public RC4(byte[] key)
        {
            for (var i = 0; i < 256; i++)
                _state[i] = (byte)i;

            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + _state[i] + key[i % key.Length]) & 0xFF;
                Swap(i, j);
            }
        }

        /// <summary>Encrypts the whole buffer in place.</summary>
        public void Encrypt(byte[] data)
        {
            Encrypt(data, 0, data.Length);
        }

        /// <summary>Encrypts <paramref name="count"/> bytes of the buffer in place.</summary>
        public void Encrypt(byte[] data, int offset, int count)
        {
            for (var k = offset; k < offset + count; k++)
            {
                _i = (_i + 1) & 0xFF;
                _j = (_j + _state[_i]) & 0xFF;
                Swap(_i, _j);
                data[k] ^= _state[(_state[_i] + _state[_j]) & 0xFF];
            }
        }

        /// <summary>Returns the encrypted copy of the buffer.</summary>
        public byte[] EncryptToBytes(byte[] data)
        {
            return EncryptToBytes(data, 0, data.Length);
        }

        /// <summary>Returns the encrypted copy of <paramref name="count"/> bytes of the buffer.</summary>
        public byte[] EncryptToBytes(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            Encrypt(result);
            return result;
        }

        private void Swap(int a, int b)
        {
            var t = _state[a];
            _state[a] = _state[b];
            _state[b] = t;
        }
    }
}
