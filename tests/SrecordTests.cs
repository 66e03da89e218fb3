/*
 * Checks S-record handling through public calls: reading a line from text, building one from an
 * address and bytes, cutting lines to address ranges, range arithmetic, file byte extraction and
 * page windows. Each test builds its own lines and files, so none depends on another's state.
 * FileOf makes a file object from a fresh empty temp file, then deletes that file, so later calls
 * work only on the records added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alpha.Controllers.GarveNia;
using AddressRanges;
using PageProgramming;
using SrecordFiles;
using Srecords;
using Xunit;

namespace GarveNia.Tests
{
    /// <summary>
    /// The S-record rules that run without the hidden strings: lines read from text, lines built
    /// from an address and bytes, address ranges and the page windows.
    /// </summary>
    public class SrecordTests
    {
        // Count 06, address 0000, data 01 02 03: the sum is 0x0C, so the checksum is 0xF3.
        private const string DataLine = "S1060000010203F3";

        /// <summary>
        /// Only the digit after S is checked here; S5 has no case of its own and maps to Unknown.
        /// For the S0 line, count 03 plus address 00 00 sums to 0x03, whose one's complement is
        /// 0xFC.
        /// </summary>
        [Theory]
        [InlineData("S0030000FC", SrecordType.StartOfFileRecord)]
        [InlineData(DataLine, SrecordType.DataRecordType1)]
        [InlineData("S207000000010203F3", SrecordType.DataRecordType2)]
        [InlineData("S30800000000010203F3", SrecordType.DataRecordType3)]
        [InlineData("S9030000FC", SrecordType.EndOfFileRecordType3)]
        [InlineData("S5030000FC", SrecordType.Unknown)]
        public void RecordTypeFollowsTheDigit(string line, SrecordType type)
        {
            Assert.Equal(type, new SrecordLine(line).RecordType());
        }

        [Fact]
        public void DataLineGivesItsBytesAndChecksIts()
        {
            Assert.Equal(new byte[] { 1, 2, 3 }, new SrecordLine(DataLine).Data());
            Assert.True(new SrecordLine(DataLine).VerifyChecksum());
            // Raising the last data byte from 03 to 04 makes the sum 0x0D, whose checksum is 0xF2,
            // so the stored F3 no longer matches.
            Assert.False(new SrecordLine("S1060000010204F3").VerifyChecksum());
        }

        [Fact]
        public void FormatCheckWantsAnSAndAnEvenLength()
        {
            // These cases differ only in the leading letter and the length: the 16-character line
            // passes, and the 15-character one fails.
            Assert.True(new SrecordLine(DataLine).IsChecksumValid());
            Assert.False(new SrecordLine("X1060000010203F3").IsChecksumValid());
            Assert.False(new SrecordLine("S1060000010203F").IsChecksumValid());
        }

        [Fact]
        public void BuiltLineTypeFollowsTheAddressWidth()
        {
            // The smallest address width that holds the address sets the type: 0x1234 fits 16 bits
            // (S1), 0x123456 needs 24 (S2), and 0x12345678 needs 32 (S3).
            Assert.Equal(SrecordType.DataRecordType1, new SrecordLine(0x1234, new byte[1]).RecordType());
            Assert.Equal(SrecordType.DataRecordType2, new SrecordLine(0x123456, new byte[1]).RecordType());
            Assert.Equal(SrecordType.DataRecordType3, new SrecordLine(0x12345678, new byte[1]).RecordType());
        }

        [Fact]
        public void LineAgainstRangesBeforeOverInsideAndAcross()
        {
            byte[] data = new byte[16];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)i;
            // The line covers 0x100 to 0x10F, and each byte equals its offset, so a slice's data
            // shows where it was cut.
            var line = new SrecordLine(0x100, data);

            // The range ends one below the line's start, so there is no overlap and no slice.
            var before = new AddressRange(0x000, 0x0FF);
            Assert.False(line.FitsInRegion(before));
            Assert.False(line.StartsInRegion(before));
            Assert.Null(line.SliceForRange(before));

            var over = new AddressRange(0x080, 0x1FF);
            Assert.True(line.FitsInRegion(over));
            // When the whole line fits, the same object comes back, not a copy.
            Assert.Same(line, line.SliceForRange(over));

            var inside = new AddressRange(0x104, 0x107);
            Assert.False(line.FitsInRegion(inside));
            Assert.True(line.StartsInRegion(inside));
            // 0x104 to 0x107 is offset 4 in the line, giving four bytes with values 4 to 7.
            SrecordLine middle = line.SliceForRange(inside);
            Assert.Equal(0x104, middle.Address().GetValue());
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, middle.Data());

            var across = new AddressRange(0x108, 0x1FF);
            Assert.False(line.FitsInRegion(across));
            Assert.True(line.StartsInRegion(across));
            // The range runs past the line's end at 0x10F, so the slice keeps offsets 8 to 15.
            SrecordLine tail = line.SliceForRange(across);
            Assert.Equal(0x108, tail.Address().GetValue());
            Assert.Equal(new byte[] { 8, 9, 10, 11, 12, 13, 14, 15 }, tail.Data());
        }

        [Fact]
        public void RangeCountsAndOffsetsInByteAndWordMode()
        {
            var line = new SrecordLine(0x1010, new byte[1]);
            var bytes = new AddressRange(0x1000, 0x10FF);
            var words = new AddressRange(0x1000, 0x1003, AddressType.WordAddress);

            // Both ends are inclusive: 0x10FF - 0x1000 + 1 = 0x100.
            Assert.Equal(0x100, bytes.CalculateByteCount());
            Assert.Equal(0x10, bytes.GetOffsetOf(line));
            // Four words, 0x1000 to 0x1003, hold 8 bytes.
            Assert.Equal(8, words.CalculateByteCount());
            // In word mode the word distance is doubled into bytes: (0x1010 - 0x1000) * 2 = 0x20.
            Assert.Equal(0x20, words.GetOffsetOf(line));
        }

        [Fact]
        public void RangesAreEqualWhateverTheirMode()
        {
            var bytes = new AddressRange(0x10, 0x20);
            var words = new AddressRange(0x10, 0x20, AddressType.WordAddress);

            // Equality looks only at the start and end, and the HashSet lookup below shows the
            // hash code also ignores the mode.
            Assert.True(bytes.Equals(words));
            Assert.True(bytes.IsSameAs(words));
            Assert.False(bytes.IsSameAs(new AddressRange(0x10, 0x21)));
            Assert.Contains(words, new HashSet<AddressRange> { bytes });
        }

        /// <summary>
        /// A file read from an empty file, holding the given lines.
        /// </summary>
        private static SrecordFile FileOf(params SrecordLine[] lines)
        {
            // GetTempFileName creates an empty file, so the constructor gets a path that exists.
            string path = Path.GetTempFileName();
            var file = new SrecordFile(path);
            file.AddRecords(lines);
            File.Delete(path);
            return file;
        }

        [Fact]
        public void FileBytesCoverRecordsAcrossTheRangeEndsAndRecordsAddedLater()
        {
            // Three bytes from 0x1FE end at 0x200.
            SrecordFile file = FileOf(new SrecordLine(0x1FE, new byte[] { 1, 2, 3 }));
            Assert.Equal(0x200, file.GetLastAddress().GetValue());

            // This record starts at 0x202, leaving 0x201 as a gap.
            file.AddRecords(new[] { new SrecordLine(0x202, new byte[] { 4, 5, 6, 7 }) });

            // The gap at 0x201 takes the fill value, and 0x202 and 0x203 come from the second
            // record.
            Assert.Equal(new byte[] { 0xFF, 4, 5 }, file.GetBytesWithFill(new AddressRange(0x201, 0x203), 0xFF));
            // 0x1FF and 0x200 come from the first record, 0x201 is filled, and 0x202 comes from
            // the added record.
            Assert.Equal(new byte[] { 2, 3, 0xFF, 4 }, file.GetBytesWithFill(new AddressRange(0x1FF, 0x202), 0xFF));
        }

        [Fact]
        public void RecordInAnyListedRangeIsInItAndOneAcrossARangeEndThrows()
        {
            SrecordFile file = FileOf();
            file.AddressRanges.Add(new AddressRange(0x000, 0x0FF));
            file.AddressRanges.Add(new AddressRange(0x200, 0x2FF));

            Assert.True(file.IsInAddressRanges(new SrecordLine(0x210, new byte[4])));
            // 0x110 lies between the two ranges.
            Assert.False(file.IsInAddressRanges(new SrecordLine(0x110, new byte[4])));
            // Four bytes from 0x2FE run to 0x301, past 0x2FF; this throws rather than returning
            // false.
            Assert.Throws<ApplicationException>(() => file.IsInAddressRanges(new SrecordLine(0x2FE, new byte[4])));
        }

        [Fact]
        public void WritingWithoutAStartRecordLeavesTheTargetAsItWas()
        {
            // The file holds only a data record and no S0 start record.
            SrecordFile file = FileOf(new SrecordLine(0x100, new byte[1]));
            string target = Path.GetTempFileName();
            try
            {
                // Known content in the target lets the test show that the throw comes before
                // anything is written.
                File.WriteAllText(target, "S0030000FC");
                Assert.Throws<InvalidOperationException>(() => file.WriteToFile(target));
                Assert.Equal("S0030000FC", File.ReadAllText(target));
            }
            finally
            {
                File.Delete(target);
            }
        }

        [Fact]
        public void PageWindows()
        {
            AssertRange(0x4000, 0x7FFF, PageStateTracker.ComputeAddressRange(Hcs12PageId.PageBE, 0));
            AssertRange(0xC000, 0xFFFF, PageStateTracker.ComputeAddressRange(Hcs12PageId.PageBF, 0));
            // Banked pages map to a 0x4000-byte window inside their own 0x3C0000 region.
            AssertRange(0x3C8000, 0x3CBFFF, PageStateTracker.ComputeAddressRange(Hcs12PageId.Page3C, 0));
            // The offset moves only the start of the window; the end stays at the page's last
            // byte.
            AssertRange(0x3C8100, 0x3CBFFF, PageStateTracker.ComputeAddressRange(Hcs12PageId.Page3C, 0x100));
            Assert.Throws<ArgumentOutOfRangeException>(() => PageStateTracker.ComputeAddressRange(Hcs12PageId.Page38, -1));
        }

        private static void AssertRange(long start, long end, AddressRange range)
        {
            Assert.Equal(start, range.StartAddress.GetValue());
            Assert.Equal(end, range.EndAddress.GetValue());
        }
    }
}
