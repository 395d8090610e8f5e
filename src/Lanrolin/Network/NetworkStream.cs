/*
 * Serializes values to and from an in-memory byte buffer as raw BitConverter bytes in the
 * machine's byte order, with no type tags or field markers. A writer calls the SendNext methods
 * and takes the result with ToArray. A reader wraps the received bytes with the buffer constructor
 * and must call the ReceiveNext methods in exactly the same order and with the same types, because
 * each read just consumes the next fixed number of bytes. Byte arrays are the only variable-length
 * item and carry a 4-byte length prefix.
 */
using System;
using System.IO;
using UnityEngine;

namespace Lanrolin.Network
{
    public class NetworkStream
    {
        private MemoryStream _internalStream;

        public NetworkStream()
        {
            _internalStream = new MemoryStream();
        }

        /// <summary>
        /// Reads start at offset and cover the rest of buffer. This MemoryStream wraps the array
        /// without resizing, so writing past its end throws NotSupportedException.
        /// </summary>
        public NetworkStream(byte[] buffer, int offset)
        {
            _internalStream = new MemoryStream(buffer, offset, buffer.Length - offset);
        }

        public byte[] ReceiveNext()
        {
            // Length prefix is a 4-byte int; at end of stream it reads as 0.
            int length = ReceiveNextInt();
            byte[] data = new byte[length];
            _internalStream.Read(data, 0, length);
            return data;
        }

        public int ReceiveNextInt()
        {
            byte[] data = new byte[4];
            // Stream.Read may return fewer bytes near the end of the stream. The unread bytes stay
            // zero, so a read past the end decodes as zero rather than failing.
            _internalStream.Read(data, 0, 4);
            return BitConverter.ToInt32(data, 0);
        }

        public long ReceiveNextLong()
        {
            byte[] data = new byte[8];
            _internalStream.Read(data, 0, 8);
            return BitConverter.ToInt64(data, 0);
        }

        public float ReceiveNextFloat()
        {
            byte[] data = new byte[4];
            _internalStream.Read(data, 0, 4);
            return BitConverter.ToSingle(data, 0);
        }

        public bool ReceiveNextBool()
        {
            byte[] data = new byte[1];
            _internalStream.Read(data, 0, 1);
            return BitConverter.ToBoolean(data, 0);
        }

        public void SendNext(byte[] v)
        {
            // Example: a 3-byte array is written as its length 3 in four bytes followed by the
            // three data bytes, 7 bytes in all, which ReceiveNext reads back.
            SendNextInt(v.Length);
            _internalStream.Write(v, 0, v.Length);
        }

        public void SendNextInt(int v)
        {
            _internalStream.Write(BitConverter.GetBytes(v), 0, 4);
        }

        public void SendNextLong(long v)
        {
            _internalStream.Write(BitConverter.GetBytes(v), 0, 8);
        }

        public void SendNextBool(bool v)
        {
            // BitConverter gives a single byte for a bool, so exactly one byte is written,
            // matching ReceiveNextBool.
            _internalStream.Write(BitConverter.GetBytes(v), 0, 1);
        }

        public void SendNextFloat(float v)
        {
            _internalStream.Write(BitConverter.GetBytes(v), 0, 4);
        }

        public void SendNextQuaternion(Quaternion q)
        {
            // Writes x, y, z and w as four floats. These are the same 16 bytes that
            // SendNext(Quaternion) produces, in the order ReceiveNextQuaternion expects.
            SendNextFloat(q.x);
            SendNextFloat(q.y);
            SendNextFloat(q.z);
            SendNextFloat(q.w);
        }

        public byte[] ToArray()
        {
            // Returns the whole stream contents from its start, regardless of the current
            // position.
            return _internalStream.ToArray();
        }

        public void Dispose()
        {
            _internalStream.Dispose();
        }

        public void SendNext(UnityEngine.Vector3 position)
        {
            _internalStream.Write(BitConverter.GetBytes(position.x), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(position.y), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(position.z), 0, 4);
        }

        public void SendNext(UnityEngine.Quaternion rotation)
        {
            _internalStream.Write(BitConverter.GetBytes(rotation.x), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(rotation.y), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(rotation.z), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(rotation.w), 0, 4);
        }

        public Vector3 ReceiveNextVector3()
        {
            byte[] data = new byte[12];
            _internalStream.Read(data, 0, 12);
            return new Vector3(
                BitConverter.ToSingle(data, 0),
                BitConverter.ToSingle(data, 4),
                BitConverter.ToSingle(data, 8)
            );
        }

        public Quaternion ReceiveNextQuaternion()
        {
            byte[] data = new byte[16];
            _internalStream.Read(data, 0, 16);
            return new Quaternion(
                BitConverter.ToSingle(data, 0),
                BitConverter.ToSingle(data, 4),
                BitConverter.ToSingle(data, 8),
                BitConverter.ToSingle(data, 12));
        }
    }
}
