/*
 * Extension methods that append primitive values to a byte list and read bytes back off the front
 * of a byte sequence. Each Add overload turns its value into bytes with BitConverter.GetBytes, so
 * byte order follows the machine's BitConverter.IsLittleEndian and sizes are the type's own: bool
 * 1, char 2, Int32 4, double 8. Grab pairs with Add for reading: it returns the leading bytes and
 * hands back the rest through its out parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LinqExtensions;

namespace SolreNia
{
    public static class Common
    {
        /// <summary>
        /// All overloads end here. A null array makes AddRange throw ArgumentNullException.
        /// </summary>
        public static void Add(this List<byte> list, byte[] obj)
        {
            list.AddRange(obj);
        }
        public static void Add(this List<byte> list, bool obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, char obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, UInt16 obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, Int16 obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, UInt32 obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, Int32 obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, UInt64 obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, Int64 obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, float obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }
        public static void Add(this List<byte> list, double obj)
        {
            Add(list, BitConverter.GetBytes(obj));
        }

        /// <summary>
        /// Elements are written in array order, 4 bytes each, with no length prefix.
        /// </summary>
        public static void Add(this List<byte> list, UInt32[] obj)
        {
            foreach (UInt32 o in obj)
            {
                Add(list, o);
            }
        }

        /// <summary>
        /// Rows are joined with no row lengths or separators. For example, {{1,2},{3}} gives 12
        /// bytes, the same as a flat {1,2,3}, so a reader must know the shape ahead of time.
        /// </summary>
        public static void Add(this List<byte> list, UInt32[][] obj)
        {
            foreach (UInt32[] o in obj)
            {
                Add(list, o);
            }
        }

        /// <summary>
        /// Take stops early on short input, so the array can hold fewer than count bytes. A caller
        /// that needs exactly count bytes must check its Length.
        /// </summary>
        public static byte[] Grab(this IEnumerable<byte> data, int count, out IEnumerable<byte> result)
        {
            byte[] bytes = data.Take(count).ToArray();

            result = data.TakeAfter(count);

            return bytes;
        }

        /// <summary>
        /// On an empty sequence the ToArray()[0] index throws IndexOutOfRangeException, so callers
        /// must know at least one byte remains.
        /// </summary>
        public static byte Grab(this IEnumerable<byte> data, out IEnumerable<byte> result)
        {
            byte bytes = data.Take(1).ToArray()[0];

            result = data.TakeAfter(1);

            return bytes;
        }
    }
}
