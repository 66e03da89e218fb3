/*
 * Builds, fills, copies, compares and converts byte arrays, and turns strings into bytes either
 * one byte per character or by parsing two-character hex pairs. The public methods do the work,
 * and most of the internal methods below them only cast their object arguments and call a public
 * method or a framework call. Comparison runs from TryCompareArrays through ThrowIfArraysDiffer,
 * which throws ApplicationException with text built by DescribeMismatch and FormatHexDump. The
 * big-endian converters take the native BitConverter bytes and reverse them in place. The class
 * keeps no state, so calls need no order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace Binary
{
    public static class ByteArrays
    {
        /// <summary>
        /// Allocates length bytes and sets each one to value; a negative length makes the array
        /// creation throw OverflowException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] CreateFilled(int length, byte value)
        {
            byte[] buffer = new byte[length];
            FillBytes(buffer, value);
            return buffer;
        }

        /// <summary>
        /// Produces a buffer of exactly length bytes, with the text's characters at the start and
        /// fill after them. For example, length 8, "abc" and fill 0x20 give 'a','b','c' and then
        /// five 0x20 bytes. A text longer than length makes CopyWithBounds throw ArgumentException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] BuildBuffer(int length, object text, byte fill)
        {
            byte[] buffer = (byte[])CreateFilledObject(length, fill);
            CopyToArray(text, ref buffer);
            return buffer;
        }

        /// <summary>
        /// Like BuildBuffer, but copies a source array rather than a string. Array.CopyTo throws if
        /// the source holds more than length elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] AllocateAndCopy(int length, object source, byte fill)
        {
            byte[] buffer = (byte[])CreateFilledObject(length, fill);
            CopyInto(source, ref buffer);
            return buffer;
        }

        /// <summary>
        /// Returns a new array of count bytes taken from source starting at offset. Array.Copy
        /// throws if offset plus count runs past the end of source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] CopyRange(object source, int offset, int count)
        {
            byte[] result = new byte[count];
            CopyArray(source, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Same as CopyRange, but uses 64-bit offset and count with the long overload of
        /// Array.Copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] CopyRangeLong(object source, long offset, long count)
        {
            byte[] result = new byte[count];
            CopyArrayLong(source, offset, result, 0L, count);
            return result;
        }

        /// <summary>
        /// The loop index is unsigned and widened to long for the bound check against Length. The
        /// cast to byte[] means any other array type throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fill(object array, byte value)
        {
            for (uint index = 0u; (long)index < ((Array)array).Length; index++)
            {
                ((byte[])array)[index] = value;
            }
        }

        /// <summary>
        /// A null or empty string yields a new zero-length array instead of an exception. Otherwise
        /// each character becomes one byte, so the result length equals the string length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ToByteArray(object text)
        {
            if (IsNullOrEmptyString(text))
            {
                return new byte[0];
            }
            byte[] result = new byte[GetStringLength(text)];
            CopyToArray(text, ref result);
            return result;
        }

        /// <summary>
        /// Writes the text from index 0 of destination, with the same checks and exceptions as
        /// CopyWithBounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyToArray(object text, ref byte[] destination)
        {
            CopyWithBounds(text, ref destination, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyInto(object source, ref byte[] destination)
        {
            CopyIntoAt(source, ref destination, 0);
        }

        /// <summary>
        /// Array.CopyTo places all of source at index and throws if it does not fit in destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyIntoAt(object source, ref byte[] destination, int index)
        {
            CopyArrayTo(source, destination, index);
        }

        /// <summary>
        /// Copies everything from sourceIndex to the end of source. For example, a 10-byte source
        /// with sourceIndex 4 copies 6 bytes into destination at destinationIndex.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyRemainder(object source, int sourceIndex, ref byte[] destination, int destinationIndex)
        {
            int count = ((Array)source).Length - sourceIndex;
            CopyArray(source, sourceIndex, destination, destinationIndex, count);
        }

        /// <summary>
        /// The order of checks matters. A null or empty text returns before destination is
        /// examined, so a null destination is accepted when there is nothing to copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyWithBounds(object text, ref byte[] destination, int offset)
        {
            if (IsNullOrEmptyString(text))
            {
                return;
            }
            if (destination == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(4588));
            }
            // end is the index just past the last byte written. For example, offset 3 with a
            // 5-character text gives 8, which needs a destination of at least 8 bytes.
            long end = offset + GetStringLength(text);
            if (end > destination.Length)
            {
                throw new ArgumentException((string)FormatString(StringResources.ResourceStrings.f2culSPJYK(4610), end, destination.Length));
            }
            for (int index = 0; index < GetStringLength(text); index++)
            {
                // Convert.ToByte throws OverflowException for a character above 255, so a string
                // outside that range fails part way through, after the earlier bytes are already
                // written.
                destination[index + offset] = CharToByte(GetCharAt(text, index));
            }
        }

        /// <summary>
        /// Reads the string as consecutive two-character hex pairs. For example, "0aFF" gives
        /// {0x0A, 0xFF}, and an empty string gives an empty array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ParseHexBytes(object text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(4724));
            }
            // An odd length is rejected up front, which is why the loop can step by two without
            // leaving a single character over.
            if (IsOddInt(GetStringLength(text)))
            {
                throw new ArgumentException(StringResources.ResourceStrings.f2culSPJYK(4746));
            }
            List<byte> bytes = new List<byte>();
            for (int index = 0; index < GetStringLength(text) - 1; index += 2)
            {
                string pair = (string)SubstringOf(text, index, 2);
                // NumberStyles.HexNumber takes either letter case and tolerates leading or
                // trailing white space, so a pair like " A" parses as 0x0A. Any other non-hex
                // character makes byte.Parse throw FormatException.
                bytes.Add(ParseByte(pair, NumberStyles.HexNumber));
            }
            return (byte[])ListToArray(bytes);
        }

        /// <summary>
        /// Tests the low bit, which also works for negative values in two's complement: -3 &amp; 1
        /// is 1, so -3 counts as odd.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsOdd(this int value)
        {
            bool result = (value & 1) == 1;
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsEven(this int value)
        {
            bool result = (value & 1) == 0;
            return result;
        }

        /// <summary>
        /// Turns the throwing comparison into a bool. Two nulls count as equal. Only
        /// ApplicationException is caught, so other failures, such as an argument that is not a
        /// byte array, still propagate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryCompareArrays(object first, object second)
        {
            bool result;
            try
            {
                AssertArraysEqual(first, second);
            }
            catch (ApplicationException)
            {
                result = false;
                return result;
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Requires equal lengths and equal bytes at every position. The message for the first
        /// differing byte comes from DescribeMismatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ThrowIfArraysDiffer(object first, object second)
        {
            if (first == null && second == null)
            {
                return;
            }
            if (first == null)
            {
                throw new ApplicationException(StringResources.ResourceStrings.f2culSPJYK(4876));
            }
            if (second == null)
            {
                throw new ApplicationException(StringResources.ResourceStrings.f2culSPJYK(4926));
            }
            // The length check runs before the byte loop, so the loop never indexes past the end
            // of either array.
            if (((Array)first).Length != ((Array)second).Length)
            {
                throw new ApplicationException((string)FormatString(StringResources.ResourceStrings.f2culSPJYK(4978), ((Array)first).Length, ((Array)second).Length));
            }
            for (int index = 0; index < ((Array)first).Length; index++)
            {
                if (((byte[])first)[index] != ((byte[])second)[index])
                {
                    string message = (string)FormatMismatch(index, first, second);
                    throw new ApplicationException(message);
                }
            }
        }

        /// <summary>
        /// Passes when first is at least as long as second and starts with every byte of second.
        /// For example, {1,2,3} against {1,2} passes, while {1,2} against {1,2,3} throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ThrowIfArrayPrefixDiffers(object first, object second)
        {
            if (first == null && second == null)
            {
                return;
            }
            if (first == null)
            {
                throw new ApplicationException(StringResources.ResourceStrings.f2culSPJYK(5082));
            }
            if (second == null)
            {
                throw new ApplicationException(StringResources.ResourceStrings.f2culSPJYK(5122));
            }
            if (((Array)first).Length < ((Array)second).Length)
            {
                throw new ApplicationException((string)FormatString(StringResources.ResourceStrings.f2culSPJYK(5176), ((Array)first).Length, ((Array)second).Length));
            }
            // The loop is bounded by the length of second, which the earlier check guarantees is
            // no longer than first.
            for (int index = 0; index < ((Array)second).Length; index++)
            {
                if (((byte[])first)[index] != ((byte[])second)[index])
                {
                    string message = (string)FormatMismatch(index, first, second);
                    throw new ApplicationException(message);
                }
            }
        }

        /// <summary>
        /// Shows a window of up to five bytes on each side of index for both arrays. For example,
        /// with index 8 in a 10-byte array, the start is 3 and the end is 9, because 10 &lt;= 13
        /// clamps the end to the last element. Callers pass an index that lies inside both arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DescribeMismatch(int index, object first, object second)
        {
            int firstStart = index < 5 ? 0 : index - 5;
            int firstEnd = ((Array)first).Length <= index + 5 ? ((Array)first).Length - 1 : index + 5;
            int secondStart = index < 5 ? 0 : index - 5;
            int secondEnd = ((Array)second).Length <= index + 5 ? ((Array)second).Length - 1 : index + 5;
            // The message is built from pieces in the string resource table, with the mismatch
            // index and the two hex dumps between them.
            StringBuilder builder = new StringBuilder();
            AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5342));
            AppendInt(builder, index);
            AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5426));
            AppendText(builder, FormatDumpRange(firstStart, firstEnd, index, first));
            AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5448));
            AppendText(builder, FormatDumpRange(secondStart, secondEnd, index, second));
            AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5472));
            return builder.ToString();
        }

        /// <summary>
        /// Writes the bytes from start to end inclusive. Every entry except the first gets a
        /// separator before it, and the byte at highlight is written with its own separator,
        /// prefix, format and suffix, so it stands out. If highlight lies outside start..end, every
        /// byte uses the plain form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatHexDump(int start, int end, int highlight, object data)
        {
            StringBuilder builder = new StringBuilder();
            for (int index = start; index <= end; index++)
            {
                if (index != highlight)
                {
                    if (index != start)
                    {
                        AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5512));
                    }
                    AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5518));
                    AppendText(builder, ((byte[])data)[index].ToString(StringResources.ResourceStrings.f2culSPJYK(5526)));
                }
                else
                {
                    if (index != start)
                    {
                        AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5478));
                    }
                    AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5484));
                    AppendText(builder, ((byte[])data)[index].ToString(StringResources.ResourceStrings.f2culSPJYK(5496)));
                    AppendText(builder, StringResources.ResourceStrings.f2culSPJYK(5504));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reverses the given array in place and returns that same array, so the caller's array is
        /// changed rather than copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ToReversedBytes(object data)
        {
            byte[] bytes = (byte[])data;
            ReverseArray(bytes);
            return bytes;
        }

        /// <summary>
        /// BitConverter.GetBytes returns the bytes in the machine's native order, eight bytes for a
        /// ulong.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] UInt64ToBytes(ulong value)
        {
            byte[] bytes = (byte[])GetBytesUInt64(value);
            byte[] result = bytes;
            return result;
        }

        /// <summary>
        /// Reverses the native-order bytes. On a little-endian machine this puts the most
        /// significant byte first: 0x0102030405060708 becomes {0x01, 0x02, …, 0x08}.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] UInt64ToBytesBigEndian(ulong value)
        {
            byte[] bytes = (byte[])ToBytesUInt64(value);
            byte[] result = (byte[])ReverseToBytes(bytes);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] UInt16ToBytes(ushort value)
        {
            byte[] bytes = (byte[])GetBytesUInt16(value);
            byte[] result = bytes;
            return result;
        }

        /// <summary>
        /// On a little-endian machine, 0x0102 is first {0x02, 0x01} and then reversed to {0x01,
        /// 0x02}.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] UInt16ToBytesBigEndian(ushort value)
        {
            byte[] bytes = (byte[])ToBytesUInt16(value);
            byte[] result = (byte[])ReverseToBytes(bytes);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] UInt32ToBytes(uint value)
        {
            byte[] bytes = (byte[])GetBytesUInt32(value);
            byte[] result = bytes;
            return result;
        }

        /// <summary>
        /// Same reversal applied to the four native-order bytes of a uint.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] UInt32ToBytesBigEndian(uint value)
        {
            byte[] bytes = (byte[])ToBytesUInt32(value);
            byte[] result = (byte[])ReverseToBytes(bytes);
            return result;
        }

        /// <summary>
        /// Each byte maps directly to the character with the same code. Any byte outside the
        /// printable range stops the scan, returns false and leaves text as null. A null array
        /// throws instead of returning false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetAsciiString(object data, out string text)
        {
            text = null;
            if (data == null)
            {
                throw new ArgumentNullException(StringResources.ResourceStrings.f2culSPJYK(5534));
            }
            StringBuilder builder = new StringBuilder();
            byte[] bytes = (byte[])data;
            for (int index = 0; index < bytes.Length; index++)
            {
                char character = (char)bytes[index];
                if (!IsPrintableChar(character))
                {
                    return false;
                }
                AppendChar(builder, character);
            }
            text = builder.ToString();
            return true;
        }

        /// <summary>
        /// Accepts codes 0x20 through 0x7F inclusive, so control characters and every byte of 0x80
        /// or above are rejected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsPrintable(char character)
        {
            bool result = character >= ' ' && !(character > '\u007f');
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FillBytes(object array, byte value)
        {
            Fill(array, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateFilledObject(int length, byte value)
        {
            return CreateFilled(length, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyArray(object source, int sourceIndex, object destination, int destinationIndex, int length)
        {
            Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyArrayLong(object source, long sourceIndex, object destination, long destinationIndex, long length)
        {
            Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
        }

        /// <summary>
        /// The cast means a non-string argument throws InvalidCastException before the emptiness
        /// test.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNullOrEmptyString(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetStringLength(object text)
        {
            return ((string)text).Length;
        }

        /// <summary>
        /// Unlike CopyArray, this copies the whole source and needs no count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyArrayTo(object source, object destination, int index)
        {
            ((Array)source).CopyTo((Array)destination, index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatString(object format, object first, object second)
        {
            return string.Format((string)format, first, second);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char GetCharAt(object text, int index)
        {
            return ((string)text)[index];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte CharToByte(char character)
        {
            return Convert.ToByte(character);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsOddInt(int value)
        {
            return IsOdd(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SubstringOf(object text, int startIndex, int length)
        {
            return ((string)text).Substring(startIndex, length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte ParseByte(object text, NumberStyles style)
        {
            return byte.Parse((string)text, style);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ListToArray(object list)
        {
            return ((List<byte>)list).ToArray();
        }

        /// <summary>
        /// Exists so TryCompareArrays can catch the exception thrown by ThrowIfArraysDiffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AssertArraysEqual(object first, object second)
        {
            ThrowIfArraysDiffer(first, second);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatMismatch(int index, object first, object second)
        {
            return DescribeMismatch(index, first, second);
        }

        /// <summary>
        /// Returns the same StringBuilder so calls could be chained; the callers in this class
        /// ignore the return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AppendText(object builder, object text)
        {
            return ((StringBuilder)builder).Append((string)text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AppendInt(object builder, int value)
        {
            return ((StringBuilder)builder).Append(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatDumpRange(int start, int end, int highlight, object data)
        {
            return FormatHexDump(start, end, highlight, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReverseArray(object array)
        {
            Array.Reverse((Array)array);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBytesUInt64(ulong value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Returns the native-order bytes through UInt64ToBytes, which the big-endian method then
        /// reverses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToBytesUInt64(ulong value)
        {
            return UInt64ToBytes(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ReverseToBytes(object data)
        {
            return ToReversedBytes(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBytesUInt16(ushort value)
        {
            return BitConverter.GetBytes(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToBytesUInt16(ushort value)
        {
            return UInt16ToBytes(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBytesUInt32(uint value)
        {
            return BitConverter.GetBytes(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToBytesUInt32(uint value)
        {
            return UInt32ToBytes(value);
        }

        /// <summary>
        /// Delegates to the private range check used by TryGetAsciiString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsPrintableChar(char character)
        {
            return IsPrintable(character);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AppendChar(object builder, char character)
        {
            return ((StringBuilder)builder).Append(character);
        }
    }
}
