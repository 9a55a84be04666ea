/*
 * Converts Unity vectors, quaternions and int lists to raw bytes and reads them back out of a
 * received buffer. The writers return byte sequences for the caller to join into one message. The
 * readers share one offset cursor, passed by ref, and each read moves it forward. Values must
 * therefore be read in the order they were written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FSG.Util
{
    /// <summary>
    /// Packs values for network messages. Floats are BitConverter's 4 bytes, so they mix with
    /// BitConverter.GetBytes(float); the readers advance the offset past what they read.
    /// </summary>
    public static class ByteExtensions
    {
        public static IEnumerable<byte> Vector3ToBytes(this Vector3 v)
        {
            return BitConverter.GetBytes(v.x).Concat(BitConverter.GetBytes(v.y)).Concat(BitConverter.GetBytes(v.z));
        }

        public static IEnumerable<byte> QuaternionToBytes(this Quaternion q)
        {
            return BitConverter.GetBytes(q.x).Concat(BitConverter.GetBytes(q.y)).Concat(BitConverter.GetBytes(q.z)).Concat(BitConverter.GetBytes(q.w));
        }

        public static float BytesToFloat(this byte[] data, ref int offset)
        {
            float value = BitConverter.ToSingle(data, offset);
            offset += 4;
            return value;
        }

        public static Vector3 BytesToVector3(this byte[] data, ref int offset)
        {
            // C# evaluates arguments left to right, so the three reads fill x, y and z in the
            // order Vector3ToBytes wrote them, and the offset moves 12 bytes.
            return new Vector3(data.BytesToFloat(ref offset), data.BytesToFloat(ref offset), data.BytesToFloat(ref offset));
        }

        public static Quaternion BytesToQuaternion(this byte[] data, ref int offset)
        {
            // Reads x, y, z and then w, matching QuaternionToBytes; the offset moves 16 bytes.
            return new Quaternion(data.BytesToFloat(ref offset), data.BytesToFloat(ref offset), data.BytesToFloat(ref offset), data.BytesToFloat(ref offset));
        }

        /// <summary>
        /// The count first, then each value, 4 bytes apiece.
        /// </summary>
        public static byte[] IntListToBytes(this List<int> values)
        {
            return BitConverter.GetBytes(values.Count).Concat(values.SelectMany(v => BitConverter.GetBytes(v))).ToArray();
        }

        public static List<int> BytesToIntList(this byte[] data, ref int offset)
        {
            int count = BitConverter.ToInt32(data, offset);
            var values = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                // Elements are read relative to the unchanged offset. For offset 10 and count 2,
                // they come from 14 and 18.
                values.Add(BitConverter.ToInt32(data, offset + 4 + i * 4));
            }
            // The cursor moves past the count and every element, for example from 10 to 22.
            offset += 4 + count * 4;
            return values;
        }
    }
}
