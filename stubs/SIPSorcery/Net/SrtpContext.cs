// Stand-in for SIPSorcery's SRTP (SIPSorcery is not served here): AES_CM_128_HMAC_SHA1_80 of RFC 3711 for one direction, keyed by SDES.
using System;
using System.Linq;
using System.Security.Cryptography;

namespace SIPSorcery.Net
{
    internal class SrtpContext
    {
        internal const string Suite = "AES_CM_128_HMAC_SHA1_80";
        private const int TagLength = 10;

        private readonly Aes _aes = Aes.Create();
        private readonly byte[] _authKey;
        private readonly byte[] _salt;
        private uint _rolloverCounter;
        private int _lastSequence = -1;

        /// <summary>masterKeyAndSalt: the 16 key and 14 salt bytes of an inline: key.</summary>
        internal SrtpContext(byte[] masterKeyAndSalt)
        {
            _aes.Key = Derive(masterKeyAndSalt, 0, 16);
            _authKey = Derive(masterKeyAndSalt, 1, 20);
            _salt = Derive(masterKeyAndSalt, 2, 14);
        }

        internal byte[] Protect(byte[] rtp, int headerLength)
        {
            Count(rtp);
            Crypt(rtp, headerLength, rtp.Length);
            return rtp.Concat(Tag(rtp, rtp.Length)).ToArray();
        }

        /// <summary>The RTP packet, or null when the authentication tag is wrong.</summary>
        internal byte[] Unprotect(byte[] srtp, int headerLength)
        {
            int length = srtp.Length - TagLength;
            Count(srtp);
            if (length < headerLength || !Tag(srtp, length).SequenceEqual(srtp.Skip(length)))
            {
                return null;
            }

            Crypt(srtp, headerLength, length);
            return srtp.Take(length).ToArray();
        }

        /// <summary>A sequence number far below the last one has wrapped: the rollover counter goes up.</summary>
        private void Count(byte[] packet)
        {
            int sequence = packet[2] << 8 | packet[3];
            if (_lastSequence - sequence > 0x8000)
            {
                _rolloverCounter++;
            }

            _lastSequence = sequence;
        }

        /// <summary>IV = salt ^ SSRC at bytes 4-7 ^ (rollover counter, sequence) at bytes 8-13.</summary>
        private void Crypt(byte[] packet, int start, int end)
        {
            var iv = new byte[16];
            Buffer.BlockCopy(_salt, 0, iv, 0, 14);
            for (int i = 0; i < 4; i++)
            {
                iv[4 + i] ^= packet[8 + i];
                iv[8 + i] ^= (byte)(_rolloverCounter >> (24 - 8 * i));
            }

            iv[12] ^= packet[2];
            iv[13] ^= packet[3];
            var stream = KeyStream(_aes, iv, end - start);
            for (int i = start; i < end; i++)
            {
                packet[i] ^= stream[i - start];
            }
        }

        private byte[] Tag(byte[] packet, int length)
        {
            var roc = new[] { (byte)(_rolloverCounter >> 24), (byte)(_rolloverCounter >> 16), (byte)(_rolloverCounter >> 8), (byte)_rolloverCounter };
            return HMACSHA1.HashData(_authKey, packet.Take(length).Concat(roc).ToArray()).Take(TagLength).ToArray();
        }

        private static byte[] Derive(byte[] masterKeyAndSalt, byte label, int length)
        {
            var iv = new byte[16];
            Buffer.BlockCopy(masterKeyAndSalt, 16, iv, 0, 14);
            iv[7] ^= label;
            using (var aes = Aes.Create())
            {
                aes.Key = masterKeyAndSalt.Take(16).ToArray();
                return KeyStream(aes, iv, length);
            }
        }

        /// <summary>AES in counter mode: the IV's last two bytes count the blocks.</summary>
        private static byte[] KeyStream(Aes aes, byte[] iv, int length)
        {
            var blocks = new byte[(length + 15) / 16 * 16];
            for (int i = 0; i < blocks.Length / 16; i++)
            {
                Buffer.BlockCopy(iv, 0, blocks, i * 16, 16);
                blocks[i * 16 + 14] = (byte)(i >> 8);
                blocks[i * 16 + 15] = (byte)i;
            }

            return aes.EncryptEcb(blocks, PaddingMode.None).Take(length).ToArray();
        }
    }
}
