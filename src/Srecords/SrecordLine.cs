/*
 * Parses and builds single S-record lines: hexadecimal text made of a two-character type field, a
 * count byte, a big-endian address, data bytes and a trailing one's-complement checksum. A line
 * can be wrapped from text, where type, address and data are decoded lazily from pairs of
 * characters and cached in fields. It can also be composed from an address and data, where the
 * type is picked from the address width and BuildLine generates the text once. Address and Data
 * feed the range checks FitsInRegion and StartsInRegion, and SliceForRange uses them to return the
 * same line, null, or a new line holding only the overlapping bytes. Checksums are compared by
 * summing the bytes between the type field and the final pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Alpha.Controllers.GarveNia;
using AddressRange = AddressRanges.AddressRange;
using AddressValue = Addressing.AddressValue;
using ResourceStrings = StringResources.ResourceStrings;

namespace Srecords
{
    public class SrecordLine
    {
        /// <summary>
        /// Trimmed text of the record, held as object and cast back to string wherever it is read;
        /// null for a line made by the parameterless constructor.
        /// </summary>
        private readonly object m_line;
        /// <summary>
        /// Decoded data bytes, filled lazily by Data or set directly by the address-and-data
        /// constructor.
        /// </summary>
        object m_data;
        /// <summary>
        /// Null until IsChecksumValid first runs; lines composed from an address and data start as
        /// true.
        /// </summary>
        bool? m_isValid;
        /// <summary>
        /// Unknown means not yet parsed, so RecordType keeps trying to parse while it stays
        /// Unknown.
        /// </summary>
        SrecordType m_type;
        /// <summary>
        /// Cache of the two-character pairs produced by SplitFields.
        /// </summary>
        object m_byteStr;
        /// <summary>
        /// Cached address; set by the composing constructor, otherwise filled on the first Address
        /// call.
        /// </summary>
        object m_S0S9Address;

        public string Line()
        {
            string line = (string)m_line;
            return line;
        }

        public SrecordLine(string line)
        {
            Startup.Bootstrap.Warmup();
            // Trimming keeps trailing whitespace or line ends from shifting the checksum pair,
            // which is read from the last two characters.
            m_line = line.Trim();
            m_type = SrecordType.Unknown;
        }

        public SrecordLine(AddressValue address, byte[] data)
        {
            Startup.Bootstrap.Warmup();

            if ((long)address < 0L)
                throw new ArgumentException(ResourceStrings.f2culSPJYK(3140), ResourceStrings.f2culSPJYK(3222));

            if (data == null)
                throw new ArgumentNullException(ResourceStrings.f2culSPJYK(3256));

            // The narrowest type whose address field holds the value is chosen: up to 0xFFFF gives
            // a two-byte address, up to 0xFFFFFF three bytes, up to 0xFFFFFFFF four; for example
            // 0x10000 becomes DataRecordType2, and anything wider throws.
            if ((long)address <= 65535L)
                m_type = SrecordType.DataRecordType1;
            else if ((long)address <= 16777215L)
                m_type = SrecordType.DataRecordType2;
            else if ((long)address <= 4294967295L)
                m_type = SrecordType.DataRecordType3;
            else
                throw new ArgumentException(ResourceStrings.f2culSPJYK(3278), ResourceStrings.f2culSPJYK(3342));

            // Type, address and data must be stored before BuildLine, which reads all three;
            // having m_type set also keeps RecordType from parsing the still-null line.
            m_isValid = true;
            m_S0S9Address = address;
            m_data = data;
            m_line = BuildLine();
        }

        public SrecordLine()
        {
            Startup.Bootstrap.Warmup();
            m_type = SrecordType.Unknown;
        }

        private static string[] SplitFields(string line)
        {
            List<string> line_list = new List<string>();

            // Walks pairs of characters; with an odd length the last single character is dropped,
            // so "S1030" gives "S1" and "03".
            for (int index = 0; index < line.Length - 1; index += 2)
            {
                string field = line.Substring(index, 2);
                line_list.Add(field);
            }

            return line_list.ToArray();
        }

        private string[] Fields()
        {
            // Splitting happens once, and later calls reuse the same array.
            if (m_byteStr == null)
            {
                m_byteStr = SplitFields((string)m_line);
            }

            string[] fields = (string[])m_byteStr;
            return fields;
        }

        public bool IsChecksumValid()
        {
            if (!m_isValid.HasValue)
            {
                // The check covers only the shape of the text: first character S, at least two
                // pairs and an even length; the bytes are not summed here, VerifyChecksum does
                // that.
                m_isValid = false;

                // A line shorter than two characters yields no pairs, so this lookup throws rather
                // than returning false.
                string type_str = Fields()[0];
                bool invalid = type_str[0] != 'S' || Fields().Length < 2 || !HasEvenLength();

                if (!invalid)
                {
                    m_isValid = true;
                }
            }

            return m_isValid.Value;
        }

        private bool HasEvenLength()
        {
            return ((string)m_line).Length % 2 == 0;
        }

        public SrecordType RecordType()
        {
            // Only Unknown triggers parsing, and a type that can't be parsed stays Unknown, so
            // such a line is parsed again on every call.
            if (m_type == SrecordType.Unknown)
            {
                string type_str = Fields()[0];
                // The second character is the record digit; a first character other than S leaves
                // the type Unknown.
                char typeChar = type_str[1];

                if (type_str[0] == 'S')
                {
                    m_type = ParseRecordType(typeChar);
                }
            }

            return m_type;
        }

        public byte[] RawBytes()
        {
            List<byte> list = new List<byte>();
            string line = (string)m_line;

            // Index 2 skips the type pair and the loop stops before the last two characters, so
            // count, address and data bytes come back without the checksum; "S1030000FC" gives 03,
            // 00, 00.
            for (int index = 2; index < line.Length - 2; index += 2)
            {
                string currentByte = line.Substring(index, 2);
                list.Add(byte.Parse(currentByte, NumberStyles.HexNumber));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Data begins after type, count and address: 8 characters for types 0 and 1, with 2 address
        /// bytes, then 10 or 12 for 3 or 4. Every end-of-file and unknown type yields an empty array,
        /// which is not cached.
        /// </summary>
        public byte[] Data()
        {
            // Lines composed from an address and data already hold m_data and return that array as
            // given.
            if (m_data == null)
            {
                List<byte> list = new List<byte>();
                int startIndex = 0;

                switch (RecordType())
                {
                    case SrecordType.Unknown:
                    case SrecordType.EndOfFileRecord:
                    case SrecordType.EndOfFileRecordType2:
                    case SrecordType.EndOfFileRecordType3:
                        return new byte[0];
                    case SrecordType.StartOfFileRecord:
                        startIndex = 8;
                        break;
                    case SrecordType.DataRecordType1:
                        startIndex = 8;
                        break;
                    case SrecordType.DataRecordType2:
                        startIndex = 10;
                        break;
                    case SrecordType.DataRecordType3:
                        startIndex = 12;
                        break;
                }

                string line = (string)m_line;

                // Parsing starts after the address and stops before the checksum pair; for
                // "S1050100AABB" followed by a checksum, index 8 yields AA and BB.
                for (int index = startIndex; index < line.Length - 2; index += 2)
                {
                    string currentByte = line.Substring(index, 2);
                    list.Add(byte.Parse(currentByte, NumberStyles.HexNumber));
                }

                m_data = list.ToArray();
            }

            return (byte[])m_data;
        }

        public bool VerifyChecksum()
        {
            // Compares the final pair of the text with the sum rebuilt from the other bytes.
            bool isValid = ExpectedChecksum() == ComputedChecksum();
            return isValid;
        }

        public byte ExpectedChecksum()
        {
            string line = (string)m_line;
            string _byteStr = line.Substring(line.Length - 2, 2);
            byte _byteCalc = byte.Parse(_byteStr, NumberStyles.HexNumber);
            uint remainder = _byteCalc & 65535u;
            _byteCalc = (byte)(remainder & 255u);
            return _byteCalc;
        }

        public uint ComputedChecksum()
        {
            uint compChecksum = 0u;
            // Sums the count, address and data bytes, then keeps the low byte of the one's
            // complement: bytes 03, 00, 00 sum to 3, and ~3 masked to 255 is 0xFC.
            byte[] _bufBytes = RawBytes();

            for (int i = 0; i < _bufBytes.Length; i++)
            {
                byte _checkBuf = _bufBytes[i];
                uint tmpchecksum = _checkBuf & 65535u;
                compChecksum += tmpchecksum & 255u;
            }

            compChecksum = ~compChecksum;
            compChecksum &= 255u;
            return compChecksum;
        }

        public int DataLength()
        {
            return this.Data().Length;
        }

        public bool FitsInRegion(AddressRange range)
        {
            // Both ends are checked, so true means every data byte lies inside the range.
            if ((long)Address() < (long)range.StartAddress)
            {
                return false;
            }

            long lastAddress;

            if (range.AddressMode == AddressType.ByteAddress)
            {
                // Byte mode counts one address per data byte: a line at 0x100 with 6 bytes ends at
                // 0x105.
                lastAddress = (long)Address() + DataLength() - 1L;
            }
            else
            {
                // Any other mode counts one address per two data bytes, so the same line ends at
                // 0x100 + 3 - 1 = 0x102; integer division drops an odd trailing byte.
                lastAddress = (long)Address() + DataLength() / 2 - 1L;
            }

            return lastAddress <= (long)range.EndAddress;
        }

        public bool StartsInRegion(AddressRange range)
        {
            if ((long)Address() > (long)range.EndAddress)
            {
                return false;
            }

            // This overlap test counts bytes whatever the range's AddressMode: a line at 0x100
            // with 16 bytes ends at 0x10F, so it starts in a range from 0x108 to 0x1FF.
            long lastAddress = (long)Address() + DataLength() - 1L;
            return lastAddress >= (long)range.StartAddress;
        }

        public SrecordLine SliceForRange(AddressRange range)
        {
            if (range == null)
                throw new ArgumentNullException(ResourceStrings.f2culSPJYK(3376));

            // A line wholly inside the range is returned as the same instance, not a copy.
            if (FitsInRegion(range))
                return this;

            if (!StartsInRegion(range))
                return null;

            // A range whose start is after its end is treated as empty here.
            if ((long)range.StartAddress > (long)range.EndAddress)
                return null;

            // Example: a line at 0x100 with 16 bytes and a range from 0x108 to 0x1FF give an
            // overlap of 0x108 to 0x10F, offset 8, and 8 bytes copied.
            long lineAddress = (long)Address();
            long overlapStart = GetOverlapStart(range);
            long overlapEnd = GetOverlapEnd(range);
            int offset = Convert.ToInt32(overlapStart - lineAddress);
            int num_bytes_to_extract_from_cur_seg = Convert.ToInt32(overlapEnd - overlapStart) + 1;
            byte[] bytes_to_extract_from_cur_seg = new byte[num_bytes_to_extract_from_cur_seg];
            Array.Copy(Data(), offset, bytes_to_extract_from_cur_seg, 0, num_bytes_to_extract_from_cur_seg);

            // The composing constructor picks the type again from overlapStart, so the slice may
            // use a narrower or wider address field than this line.
            return new SrecordLine((AddressValue)overlapStart, bytes_to_extract_from_cur_seg);
        }

        /// <summary>
        /// Yields the later of the line address and the range start.
        /// </summary>
        private long GetOverlapStart(AddressRange range)
        {
            long retVal;

            if ((long)range.StartAddress <= (long)Address())
            {
                retVal = (long)Address();
            }
            else
            {
                retVal = (long)range.StartAddress;
            }

            return retVal;
        }

        /// <summary>
        /// Yields the earlier of the last data byte's address and the range end, counted in bytes.
        /// </summary>
        private long GetOverlapEnd(AddressRange range)
        {
            long retVal;
            long end = (long)Address() + Data().Length - 1L;

            if ((long)range.EndAddress >= end)
            {
                retVal = end;
            }
            else
            {
                retVal = (long)range.EndAddress;
            }

            return retVal;
        }

        /// <summary>
        /// Address bytes follow the type and count fields and are read big-endian. A start-of-file
        /// record gives 0, and an end-of-file record reads four (S7), three (S8) or two (S9) bytes.
        /// The value is cached.
        /// </summary>
        public AddressValue Address()
        {
            // Lines composed from an address skip parsing because the constructor already stored
            // the value.
            if (m_S0S9Address == null)
            {
                long retVal = 0L;
                byte[] bytes;
                string addressString;

                switch (RecordType())
                {
                    case SrecordType.StartOfFileRecord:
                        break;
                    case SrecordType.DataRecordType1:
                        bytes = new byte[2];
                        bytes[0] = byte.Parse(Fields()[2], NumberStyles.HexNumber);
                        bytes[1] = byte.Parse(Fields()[3], NumberStyles.HexNumber);
                        // BitConverter.ToString lists the bytes in array order, so once the
                        // separator is removed the first field supplies the most significant hex
                        // digits; fields 12 and 34 give 0x1234.
                        addressString = BitConverter.ToString(bytes).Replace(ResourceStrings.f2culSPJYK(3404), "");
                        retVal = uint.Parse(addressString, NumberStyles.HexNumber);
                        break;
                    case SrecordType.DataRecordType2:
                    // Each end-of-file type shares the reader of the data type with the same
                    // address width.
                    case SrecordType.EndOfFileRecordType2:
                        bytes = new byte[3];
                        bytes[0] = byte.Parse(Fields()[2], NumberStyles.HexNumber);
                        bytes[1] = byte.Parse(Fields()[3], NumberStyles.HexNumber);
                        bytes[2] = byte.Parse(Fields()[4], NumberStyles.HexNumber);
                        addressString = BitConverter.ToString(bytes).Replace(ResourceStrings.f2culSPJYK(3410), "");
                        retVal = uint.Parse(addressString, NumberStyles.HexNumber);
                        break;
                    case SrecordType.DataRecordType3:
                    case SrecordType.EndOfFileRecord:
                        bytes = new byte[4];
                        bytes[0] = byte.Parse(Fields()[2], NumberStyles.HexNumber);
                        bytes[1] = byte.Parse(Fields()[3], NumberStyles.HexNumber);
                        bytes[2] = byte.Parse(Fields()[4], NumberStyles.HexNumber);
                        bytes[3] = byte.Parse(Fields()[5], NumberStyles.HexNumber);
                        addressString = BitConverter.ToString(bytes).Replace(ResourceStrings.f2culSPJYK(3416), "");
                        retVal = uint.Parse(addressString, NumberStyles.HexNumber);
                        break;
                    case SrecordType.EndOfFileRecordType3:
                        bytes = new byte[2];
                        bytes[0] = byte.Parse(Fields()[2], NumberStyles.HexNumber);
                        bytes[1] = byte.Parse(Fields()[3], NumberStyles.HexNumber);
                        addressString = BitConverter.ToString(bytes).Replace(ResourceStrings.f2culSPJYK(3422), "");
                        retVal = uint.Parse(addressString, NumberStyles.HexNumber);
                        break;
                    default:
                        // Unknown lands here and throws, and ToString catches that.
                        throw new ApplicationException(string.Format(ResourceStrings.f2culSPJYK(3428), RecordType(), (int)RecordType()));
                }

                m_S0S9Address = new AddressValue(retVal);
            }

            return (AddressValue)m_S0S9Address;
        }

        private static SrecordType ParseRecordType(char type)
        {
            int retInt;

            try
            {
                // A non-digit character makes Convert throw, and that becomes Unknown.
                retInt = Convert.ToInt32(type.ToString());
            }
            catch
            {
                return SrecordType.Unknown;
            }

            // The remaining digits are cast straight to SrecordType, so its numeric values must
            // match the record digits.
            if (retInt < 0 || retInt == 4 || retInt == 5 || retInt == 6 || retInt > 9)
            {
                return SrecordType.Unknown;
            }

            return (SrecordType)retInt;
        }

        private string BuildLine()
        {
            StringBuilder sb = new StringBuilder();
            // Prefix text, type digit, count, address, data bytes and checksum are appended in
            // that order.
            sb.Append(ResourceStrings.f2culSPJYK(3496));
            sb.Append((int)RecordType());

            string addressString = null;
            int maxLineDataLength;
            SrecordType lineDataType = RecordType();

            switch (lineDataType)
            {
                case SrecordType.StartOfFileRecord:
                    maxLineDataLength = 4;
                    break;
                case SrecordType.DataRecordType1:
                    // maxLineDataLength counts the characters of count plus address: 8 means 2
                    // address bytes, 10 means 3, 12 means 4, and the address is masked to that
                    // width.
                    maxLineDataLength = 8;
                    addressString = string.Format(ResourceStrings.f2culSPJYK(3502), (long)(AddressValue)m_S0S9Address & 65535L);
                    break;
                case SrecordType.DataRecordType2:
                    maxLineDataLength = 10;
                    addressString = string.Format(ResourceStrings.f2culSPJYK(3518), (long)(AddressValue)m_S0S9Address & 16777215L);
                    break;
                case SrecordType.DataRecordType3:
                    maxLineDataLength = 12;
                    addressString = string.Format(ResourceStrings.f2culSPJYK(3534), (long)(AddressValue)m_S0S9Address & 4294967295L);
                    break;
                default:
                    maxLineDataLength = 0;
                    break;
            }

            byte[] _bytes = (byte[])m_data;

            // The count is address bytes plus data bytes plus one checksum byte: a DataRecordType2
            // line with 5 data bytes gives (10 - 4) / 2 + 5 + 1 = 9.
            sb.Append(string.Format(ResourceStrings.f2culSPJYK(3550), (maxLineDataLength - 4) / 2 + _bytes.Length + 1));
            sb.Append(addressString);

            for (int j = 0; j < _bytes.Length; j++)
            {
                sb.Append(string.Format(ResourceStrings.f2culSPJYK(3566), _bytes[j]));
            }

            List<byte> lineData = new List<byte>();
            lineData.Add((byte)((maxLineDataLength - 4) / 2 + _bytes.Length + 1));
            // The address enters the sum as a 32-bit value; because the constructor picks a type
            // wide enough for it, bytes above the written address width are zero and add nothing.
            lineData.AddRange((IEnumerable<byte>)Binary.ByteArrays.UInt32ToBytesBigEndian((uint)((AddressValue)m_S0S9Address).GetValue()));
            lineData.AddRange(_bytes);

            uint checkSum = 0u;

            foreach (byte _b in lineData)
            {
                uint value = _b & 65535u;
                checkSum += value & 255u;
            }

            // One's complement of the sum with the low byte kept, the same rule ComputedChecksum
            // applies.
            checkSum = ~checkSum;
            checkSum &= 255u;

            sb.Append(string.Format(ResourceStrings.f2culSPJYK(3582), checkSum));
            return sb.ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().Name);
            sb.Append(ResourceStrings.f2culSPJYK(3598));
            sb.Append(RecordType().ToString());
            sb.Append(ResourceStrings.f2culSPJYK(3620));

            // An exception from Address is replaced by fixed text instead of propagating out of
            // ToString.
            try
            {
                long address = Address().GetValue();
                sb.Append(ResourceStrings.f2culSPJYK(3644) + address.ToString(ResourceStrings.f2culSPJYK(3652)));
            }
            catch
            {
                sb.Append(ResourceStrings.f2culSPJYK(3658));
            }

            sb.Append(ResourceStrings.f2culSPJYK(3680));
            sb.Append(DataLength().ToString(""));
            return sb.ToString();
        }
    }
}
