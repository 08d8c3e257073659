/*
 * Extension helpers that convert between byte arrays and hex text, marshalled structs, ASCII
 * strings and bit lists, plus sequence helpers for indexed iteration, skipping, segmenting and
 * fixed-length padding or truncation. The struct conversions copy through a temporary unmanaged
 * buffer sized by Marshal.SizeOf, which a finally block frees whether or not marshalling succeeds.
 * The methods keep no shared state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace LinqExtensions
{
	public static class Extensions
	{
        /// <summary>
        /// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            return string.Concat(bytes.Select(element => element.ToString("X2")));
        }

        /// <summary>
        /// Reads the text as pairs of base-16 digits; Length / 2 rounds down, so an odd trailing
        /// character is dropped and "ABC" gives {0xAB}.
        /// </summary>
        public static byte[] FromHexString(this string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        /// <summary>
        /// Only the first Marshal.SizeOf&lt;T&gt;() bytes are used and extra bytes are ignored; too
        /// few bytes throws before any unmanaged memory is allocated.
        /// </summary>
        public static T ToStrucure<T>(this IEnumerable<byte> bytes) where T : struct
        {
            var byteArray = bytes.ToArray();
            var size = Marshal.SizeOf<T>();
            if (byteArray.Length < size)
            {
                throw new ArgumentException($"Byte array is too small to convert to type {typeof(T)}. Required: {size}, Actual: {byteArray.Length}");
            }

            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(byteArray, 0, buffer, size);
                // The struct is read from the unmanaged copy, so the result does not refer to the
                // buffer freed below.
                return Marshal.PtrToStructure<T>(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The returned array always holds exactly SizeOf&lt;T&gt; bytes; StructureToPtr is told
        /// not to free old contents because the buffer was just allocated and holds no prior
        /// structure.
        /// </summary>
        public static byte[] ToBytes<T>(this T structure) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            byte[] rawData = new byte[size];

            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, rawData, 0, size);
                return rawData;
            }
            catch (Exception)
            {
                // On a marshalling failure the exception reaches the caller.
                throw;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static int SizeOf<T>() where T : struct
        {
            return Marshal.SizeOf<T>();
        }

        /// <summary>
        /// Groups bytes by index / size into consecutive runs, so with size 3 five bytes form
        /// {b0,b1,b2} and {b3,b4}; ToList forces the grouping at once.
        /// </summary>
        public static List<IEnumerable<byte>> Segment(this byte[] bytes, int size, byte? padValue = null)
        {
            var segmentedBytes = bytes
                    .Select((byteToSegment, index) => new { byteToSegment, index })
                    .GroupBy(segmentGroup => segmentGroup.index / size)
                    .Select(segmentGroup => segmentGroup.Select(segmentedByteGroup => segmentedByteGroup.byteToSegment))
                    .ToList();
            // Only the last segment can be short, so only it is padded: with size 3, five bytes
            // and padValue 0 it becomes {b3,b4,0}. Empty input returns an empty list and gets no
            // padding.
            var lastSegmentSize = segmentedBytes.Count > 0 ? segmentedBytes.Last().Count() : 0;
            if (padValue != null && size > lastSegmentSize && segmentedBytes.Count > 0)
            {
                segmentedBytes[segmentedBytes.Count - 1] = segmentedBytes.Last().Concat(Enumerable.Repeat(padValue.Value, size - lastSegmentSize));

            }
            return segmentedBytes;
        }

        public static string ToNullTerminatedString(this byte[] value)
        {
            // Decoding stops before the first zero byte; with no zero byte the whole array is
            // decoded as ASCII.
            int byteStringTerminatorLocation = value.ToList().FindIndex(element => element == 0x00);
            return Encoding.ASCII.GetString(value, 0, byteStringTerminatorLocation == -1 ? value.Length : byteStringTerminatorLocation);
        }

        /// <summary>
        /// Bits come out least significant first, so 0x05 gives 1,0,1,0,0,0,0,0.
        /// </summary>
        public static IEnumerable<int> ToBits(this byte b)
        {
            var bits = new List<int>(8);
            for (var i = 0; i < 8; i++)
            {
                bits.Add((b >> i) & 1);
            }
            return bits;
        }

        public static void Each<T>(this IEnumerable<T> obj, Action<T> func)
        {
            var enumerator = obj.GetEnumerator();
            while (enumerator.MoveNext())
            {
                func(enumerator.Current);
            }
        }

        /// <summary>
        /// The index passed to func starts at 0 and rises by one per element in enumeration order.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> obj, Action<T, Int32> func)
        {
            var count = 0;
            var enumerator = obj.GetEnumerator();
            while (enumerator.MoveNext())
            {
                func(enumerator.Current, count);
                count += 1;
            }

        }

        /// <summary>
        /// Lazily skips the first count elements and yields the rest; a count of zero or less
        /// yields every element.
        /// </summary>
        public static IEnumerable<T> TakeAfter<T>(this IEnumerable<T> obj, int count)
        {
            var index = 0;
            var enumerator = obj.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (index < count)
                {
                    index++;
                }
                else
                {
                    yield return enumerator.Current;
                }
            }
        }

        /// <summary>
        /// Returns a new array of exactly count bytes: shorter input is padded with defaultByte,
        /// longer input is cut to its first count bytes, and a negative count gives an empty array.
        /// </summary>
        public static byte[] ExtendTo(this byte[] obj, int count, byte defaultByte = 0)
        {
            var newByteArray = new List<byte>();
            if (obj.Length < count)
            {
                newByteArray.AddRange(obj);
                while (newByteArray.Count() < count)
                {
                    newByteArray.Add(defaultByte);
                }
            }
            else if (obj.Length == count)
            {
                newByteArray.AddRange(obj);
            }
            else if (obj.Length > count)
            {
                newByteArray.AddRange(obj.Take(count));
            }
            return newByteArray.ToArray();
        }

        /// <summary>
        /// Applies the same pad-or-truncate rule to any sequence, padding with defaultObj and
        /// returning a new list.
        /// </summary>
        public static IEnumerable<T> ExtendTo<T>(this IEnumerable<T> obj, int count, T defaultObj)
        {
            var newList = new List<T>();
            if (obj.Count() < count)
            {
                newList.AddRange(obj);
                while(newList.Count()<count)
                {
                    newList.Add(defaultObj);
                }
            }
            else if (obj.Count() == count)
            {
                newList.AddRange(obj);
            }
            else if (obj.Count() > count)
            {
                newList.AddRange(obj.Take(count));
            }
            return newList;
        }
    }
}
