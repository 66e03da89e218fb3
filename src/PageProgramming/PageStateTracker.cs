/*
 * Tracks which HCS12 memory pages an S-record file has data in, and reads page contents out as
 * byte arrays. IsPageProgrammed builds a page-to-flag map on its first call by testing each
 * record's address against every page's range. ComputeAddressRange supplies those ranges and also
 * drives GetPageSlice, which reads a page from an offset with unfilled bytes set to 0xFF.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alpha.Controllers.GarveNia;
using AddressRanges;
using SrecordFiles;
using Srecords;

namespace PageProgramming
{
    public class PageStateTracker : SrecordFile
    {
        /// <summary>
        /// Null until the first IsPageProgrammed call builds it, after which it holds one entry per
        /// Hcs12PageId value.
        /// </summary>
        private Dictionary<Hcs12PageId, bool>? _pageMap = null;

        public PageStateTracker(string fileName) : base(fileName)
        {
        }

        public bool IsPageProgrammed(Hcs12PageId pageId)
        {
            if (_pageMap is null)
            {
                MarkProgrammedPages();
            }

            if (_pageMap is not null)
            {
                // Every defined enum value has an entry, so only a value outside the enum can miss
                // here and throw KeyNotFoundException.
                return _pageMap[pageId];
            }

            return false;
        }

        private void MarkProgrammedPages()
        {
            // All pages start false, so pages with no record stay unprogrammed.
            InitializeMap();

            foreach (var record in Records)
            {
                foreach (var pageId in Enum.GetValues(typeof(Hcs12PageId)))
                {
                    // Only the record's start address is tested, so a page is marked when some
                    // record begins inside it.
                    if (IsAddressInPage(record, (Hcs12PageId)pageId))
                    {
                        _pageMap[(Hcs12PageId)pageId] = true;
                    }
                }
            }
        }

        private void InitializeMap()
        {
            _pageMap = new();
            foreach(var pageId in Enum.GetValues(typeof(Hcs12PageId)))
            {
                _pageMap[(Hcs12PageId)pageId] = false;
            }
        }

        public static bool IsAddressInPage(object record, Hcs12PageId pageId)
        {
            var pageRange = GetPageRange(pageId);
            long address = ((SrecordLine)record).Address();
            long start = pageRange.StartAddress;
            long finish = pageRange.EndAddress;

            // Both ends are inclusive: for PageBE, 0x7FFF is in the page and 0x8000 is not.
            return address >= start && !(address > finish);
        }

        public byte[] ReadPage(Hcs12PageId pageId) => GetPageSlice(pageId, 0x0);

        public byte[] GetPageSlice(Hcs12PageId pageId, int offset)
        {
            var pageRange = ComputeAddressRange(pageId, offset);
            // Addresses in the range that no record covers come back as 0xFF.
            var payload = GetBytesWithFill(pageRange, 0xFF);

            return payload;
        }

        public static AddressRange GetPageRange(Hcs12PageId pageId)
        {
            var pageRange = ComputeAddressRange(pageId, 0);
            return pageRange;
        }

        public static AddressRange ComputeAddressRange(Hcs12PageId pageId, int offset)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(StringResources.ResourceStrings.GetString(3046), StringResources.ResourceStrings.GetString(3124));
            }

            long start, finish;
            switch (pageId)
            {
                // PageBE and PageBF use fixed ranges regardless of their enum value, and offset
                // moves only the start.
                case  Hcs12PageId.PageBE:
                    start = 0x4000 + offset;
                    finish = 0x7FFF;
                    break;
                case Hcs12PageId.PageBF:
                    start = 0xC000 + offset;
                    finish = 0xFFFF;
                    break;
                default:
                    // Other pages use the 0x8000–0xBFFF window of their 64K bank: an enum value of
                    // 2 with offset 0x100 gives 0x28100 to 0x2BFFF.
                    start = ((long)pageId * 0x10000) + 0x8000 + offset;
                    finish = ((long)pageId * 0x10000) + 0xbfff;
                    break;
            }

            return new AddressRange((Addressing.AddressValue)start, (Addressing.AddressValue)finish);
        }
    }
}
