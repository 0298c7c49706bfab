/*
 * Collects static helpers for the device drivers. CAN29 payloads are packed from and unpacked into
 * typed values, with multi-byte numbers turned between big-endian and machine order by Ordered.
 * The remaining helpers cover tolerance checks, clamping, bit counting, text conversion, hex
 * parsing, reading XML attributes with defaults, and sorting the rows or columns of a
 * two-dimensional array in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace ZENLELIO.MTB
{
    /// <summary>
    /// Helpers shared by the device drivers: CAN29 payload packing, ranges and small conversions.
    /// CAN29 values are big-endian; strings are ASCII and end with a zero byte.
    /// </summary>
    public static class MTBTool
    {
        /// <summary>
        /// Command classes of CAN29 messages.
        /// </summary>
        public enum Can29CmdClassMTBEnum : short
        {
            CLASS_24_READINFO = 24,
            CLASS_25_WRITESET = 25
        }

        /// <summary>
        /// Command numbers of the LED array (group and sub commands).
        /// </summary>
        public enum Can29CmdEnum : short
        {
            MTB_CMD_LEDARRAY_GROUP = 0x60,
            /// <summary>
            /// Members after SETSTATE count up from 1, so SET_OPERATING_MODE_XMTB_MODE is 16.
            /// Inserting a member shifts the value of every later one.
            /// </summary>
            MTB_CMD_LEDARRAY_SETSTATE = 1,
            MTB_CMD_LEDARRAY_GETSTATE,
            MTB_CMD_LEDARRAY_SWITCH_LIGHT,
            MTB_CMD_LEDARRAY_SET_PATTERN,
            MTB_CMD_LEDARRAY_SET_SUB_PATTERN,
            MTB_CMD_LEDARRAY_SELECT_SUB_PATTERN,
            MTB_CMD_LEDARRAY_SET_USER_DEFINED_PATTERN,
            MTB_CMD_LEDARRAY_SET_OPERATING_MODE,
            MTB_CMD_LEDARRAY_GET_OPERATING_MODE,
            MTB_CMD_LEDARRAY_SET_INVERT_TRIGGER,
            MTB_CMD_LEDARRAY_SET_TRIG_BUF_POINTER,
            MTB_CMD_LEDARRAY_SET_TRIG_BUF_ENTRY,
            MTB_CMD_LEDARRAY_READ_INFORMATION,
            MTB_CMD_LEDARRAY_SETSTATE_XMTB_MODE,
            MTB_CMD_LEDARRAY_SWITCH_LIGHT_XMTB_MODE,
            MTB_CMD_LEDARRAY_SET_OPERATING_MODE_XMTB_MODE
        }

        /// <summary>
        /// Packs the values one after the other; enums are written as their underlying type.
        /// </summary>
        public static byte[] ConvertCan29Data(params object[] values)
        {
            List<byte> data = new List<byte>();
            foreach (object value in values)
            {
                // An enum is replaced by its underlying value. CLASS_24_READINFO becomes the short
                // 24 and is packed as 00 18.
                object val = value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
                // Byte arrays are copied as they are, with no terminator or length. Strings are
                // ASCII followed by a zero byte. A bool is one byte, 1 or 0, and an sbyte of -1
                // becomes FF.
                if (val is byte[]) data.AddRange((byte[])val);
                else if (val is string) { data.AddRange(Encoding.ASCII.GetBytes((string)val)); data.Add(0); }
                else if (val is bool) data.Add((byte)((bool)val ? 1 : 0));
                else if (val is byte || val is sbyte) data.Add(unchecked((byte)Convert.ToInt32(val)));
                else
                {
                    byte[] bytes;
                    if (val is short) bytes = BitConverter.GetBytes((short)val);
                    else if (val is ushort) bytes = BitConverter.GetBytes((ushort)val);
                    else if (val is int) bytes = BitConverter.GetBytes((int)val);
                    else if (val is uint) bytes = BitConverter.GetBytes((uint)val);
                    else if (val is long) bytes = BitConverter.GetBytes((long)val);
                    else if (val is ulong) bytes = BitConverter.GetBytes((ulong)val);
                    else if (val is float) bytes = BitConverter.GetBytes((float)val);
                    else if (val is double) bytes = BitConverter.GetBytes((double)val);
                    else throw new ArgumentException("Unsupported CAN29 data type: " + val);
                    // Numbers are written big-endian, so the int 0x01020304 becomes 01 02 03 04 on
                    // any machine.
                    data.AddRange(Ordered(bytes, 0, bytes.Length));
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Unpacks the values of the given types, starting at byte 0.
        /// </summary>
        public static object[] ConvertCan29Data(byte[] data, params Type[] types)
        {
            object[] values = new object[types.Length];
            int offset = 0;
            for (int i = 0; i < types.Length; i++)
            {
                values[i] = ConvertCan29Data(data, offset, types[i]);
                // Each value starts where the previous one ended. A string takes its length plus
                // the zero byte. For the types short, string and byte, the data 00 05 41 42 00 07
                // gives 5, "AB" and 7, at offsets 0, 2 and 5.
                offset += types[i] == typeof(string) ? ((string)values[i]).Length + 1 : System.Runtime.InteropServices.Marshal.SizeOf(types[i]);
            }
            return values;
        }

        /// <summary>
        /// Unpacks one value of the given type at the offset.
        /// </summary>
        public static object ConvertCan29Data(byte[] data, int offset, Type type)
        {
            // Single-byte types are read directly, since they need no byte reordering.
            if (type == typeof(string)) return ConvertCan29String(data, offset);
            if (type == typeof(byte)) return data[offset];
            if (type == typeof(sbyte)) return unchecked((sbyte)data[offset]);
            if (type == typeof(bool)) return data[offset] != 0;
            int size = System.Runtime.InteropServices.Marshal.SizeOf(type);
            // The bytes are copied, so data is never changed. Too few bytes after offset makes
            // Array.Copy throw.
            byte[] bytes = Ordered(data, offset, size);
            if (type == typeof(short)) return BitConverter.ToInt16(bytes, 0);
            if (type == typeof(ushort)) return BitConverter.ToUInt16(bytes, 0);
            if (type == typeof(int)) return BitConverter.ToInt32(bytes, 0);
            if (type == typeof(uint)) return BitConverter.ToUInt32(bytes, 0);
            if (type == typeof(long)) return BitConverter.ToInt64(bytes, 0);
            if (type == typeof(ulong)) return BitConverter.ToUInt64(bytes, 0);
            if (type == typeof(float)) return BitConverter.ToSingle(bytes, 0);
            if (type == typeof(double)) return BitConverter.ToDouble(bytes, 0);
            throw new ArgumentException("Unsupported CAN29 data type: " + type);
        }

        /// <summary>
        /// Copies size bytes from the offset, turned from CAN29 (big-endian) to machine order or back.
        /// </summary>
        private static byte[] Ordered(byte[] data, int offset, int size)
        {
            byte[] bytes = new byte[size];
            Array.Copy(data, offset, bytes, 0, size);
            // On a little-endian machine the big-endian bytes 12 34 are reversed to 34 12, so
            // BitConverter reads 0x1234. The reversal is its own inverse, so packing uses the same
            // method.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static short ConvertCan29Short(byte[] data, int offset = 0)
        {
            return (short)ConvertCan29Data(data, offset, typeof(short));
        }

        /// <summary>
        /// This is declared as an extension, so it can also be called as
        /// data.ConvertCan29UShort(offset).
        /// </summary>
        public static ushort ConvertCan29UShort(this byte[] data, int offset)
        {
            return (ushort)ConvertCan29Data(data, offset, typeof(ushort));
        }

        /// <summary>
        /// A CAN29 long has 32 bits.
        /// </summary>
        public static int ConvertCan29Long(byte[] data, int offset)
        {
            return (int)ConvertCan29Data(data, offset, typeof(int));
        }

        public static uint ConvertCan29ULong(byte[] data, int offset)
        {
            return (uint)ConvertCan29Data(data, offset, typeof(uint));
        }

        public static float ConvertCan29Float(byte[] data, int offset)
        {
            return (float)ConvertCan29Data(data, offset, typeof(float));
        }

        public static double ConvertCan29Double(byte[] data, int offset)
        {
            return (double)ConvertCan29Data(data, offset, typeof(double));
        }

        /// <summary>
        /// Reads ASCII text from the offset up to a zero byte, the end of the data or length bytes.
        /// </summary>
        public static string ConvertCan29String(byte[] data, int offset, int length = -1)
        {
            // A negative length means the text may run to the end of the data.
            int end = length < 0 ? data.Length : Math.Min(data.Length, offset + length);
            int zero = Array.IndexOf(data, (byte)0, offset, Math.Max(0, end - offset));
            if (zero >= 0)
                end = zero;
            // For the data 41 42 00 43 at offset 0, the result is "AB". With length 1 it is "A",
            // and an offset equal to the data length gives an empty string.
            return end > offset ? Encoding.ASCII.GetString(data, offset, end - offset) : string.Empty;
        }

        public static bool IsInRange(double value, double target, double maxDeviation)
        {
            // The bound is inclusive: a value of 10.5 with target 10 and deviation 0.5 is in
            // range.
            return Math.Abs(value - target) <= maxDeviation;
        }

        public static bool IsOutRange(double value, double target, double maxDeviation)
        {
            return !IsInRange(value, target, maxDeviation);
        }

        public static T LimitToRange<T>(T value, T lower, T upper) where T : IComparable<T>
        {
            // Lower is tested before upper, so a value below lower returns lower even if upper is
            // smaller.
            if (value.CompareTo(lower) < 0)
                return lower;
            return value.CompareTo(upper) > 0 ? upper : value;
        }

        /// <summary>
        /// Number of set bits.
        /// </summary>
        public static int BitCount(long value)
        {
            int count = 0;
            // Each step clears the lowest set bit, so the loop runs once per set bit: 1011 becomes
            // 1010, then 1000, then 0, giving 3. A negative value is counted in two's complement,
            // so -1 gives 64.
            for (ulong bits = unchecked((ulong)value); bits != 0; bits &= bits - 1)
                count++;
            return count;
        }

        /// <summary>
        /// Text of the bytes, up to the first zero byte.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            // The text is decoded as UTF-8 before cutting at the first zero character, unlike
            // ConvertCan29String, which reads ASCII.
            string text = Encoding.UTF8.GetString(data);
            int zero = text.IndexOf('\0');
            return zero >= 0 ? text.Substring(0, zero) : text;
        }

        public static byte[] StringToByteArray(string text)
        {
            // No zero terminator is added.
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Parses hex digits with or without a leading "0x".
        /// </summary>
        public static uint UInt32FromHexString(string hex)
        {
            hex = hex.Trim();
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                hex = hex.Substring(2);
            // For example, " 0x1F " is trimmed to "1F" and parsed as 31. Text that is not hex
            // throws.
            return Convert.ToUInt32(hex, 16);
        }

        public static string GetStringAttribute(XmlAttributeCollection attributes, string name, string defaultValue)
        {
            // A null collection or a missing attribute both give the default.
            XmlAttribute attribute = attributes == null ? null : attributes[name];
            return attribute == null ? defaultValue : attribute.Value;
        }

        public static int GetIntAttribute(XmlAttributeCollection attributes, string name, int defaultValue)
        {
            XmlAttribute attribute = attributes == null ? null : attributes[name];
            // An attribute that is present but not an integer throws instead of falling back to
            // the default.
            return attribute == null ? defaultValue : int.Parse(attribute.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sorts a table in place by one key line: with byColumns the columns are reordered by the
        /// values in row keyIndex, else the rows by the values in column keyIndex.
        /// </summary>
        public static void SortTwoDimArray<T>(T[,] array, bool descending, int keyIndex, bool byColumns) where T : IComparable<T>
        {
            // count is the number of lines being reordered; width is the number of entries in each
            // line.
            int count = array.GetLength(byColumns ? 1 : 0);
            int width = array.GetLength(byColumns ? 0 : 1);
            int[] order = new int[count];
            for (int i = 0; i < count; i++)
                order[i] = i;
            Func<int, int, T> get = (line, i) => byColumns ? array[i, line] : array[line, i];
            // Only the index array is sorted, by the key entry of each line. Descending flips the
            // sign of each comparison. Array.Sort is not stable, so lines with equal keys may
            // change order.
            Array.Sort(order, (a, b) => (descending ? -1 : 1) * get(a, keyIndex).CompareTo(get(b, keyIndex)));
            // The copy is needed because lines are overwritten in place while later lines still
            // have to be read. Sorting the rows {3, a} and {1, b} ascending by column 0 gives the
            // order {1, 0}, so the rows become {1, b} and {3, a}.
            T[,] copy = (T[,])array.Clone();
            for (int line = 0; line < count; line++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (byColumns)
                        array[i, line] = copy[i, order[line]];
                    else
                        array[line, i] = copy[order[line], i];
                }
            }
        }
    }
}
