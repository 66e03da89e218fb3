/*
 * Holds a flash image as up to ten separately stored 16KB pages and rebuilds byte streams from
 * them. A constructor takes bytes or a file path and hands them to LoadPages, which slices
 * consecutive 0x4000-byte blocks into the page fields in the order BE, BF, 38 through 3F, leaving
 * any page past the end of the input null. The per-page getters and setters, and GetPageData and
 * SetPageData keyed by Hcs12PageId, all work on those same fields, so a later edit is seen by
 * every reader. Readers take big-endian words and ASCII fields from fixed offsets in page BE and a
 * footer from page BF. The Build methods join pages back in the same order, with variants that
 * trim or pad BE and BF before AppendProgramPages adds pages 38 through 3F.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Alpha.Controllers.GarveNia;
using Binary;
using StringResources;

namespace Devices
{
    /// <summary>
    /// FLASH image split into 16KB pages
    /// </summary>
    public class FlashImage
    {
        /// <summary>
        /// Page BE holds bytes 0x0000 to 0x3FFF of a loaded image; it stays null until LoadPages or
        /// a setter fills it, and each BE reader below throws when it is null.
        /// </summary>
        private byte[] section_page_BE;

        /// <summary>
        /// Returns the stored array itself rather than a copy, so writes into it change what the
        /// readers and Build methods see; every page getter here behaves the same way.
        /// </summary>
        public byte[] GetPageBe()
        {
            return this.section_page_BE;
        }

        /// <summary>
        /// Accepts any array, including null or one whose length is not 0x4000; the fixed offsets
        /// used by the BE readers can then run past its end and make Array.Copy throw.
        /// </summary>
        public void SetPageBe(byte[] section_page_BE)
        {
            this.section_page_BE = section_page_BE;
        }

        /// <summary>
        /// Page BF holds bytes 0x4000 to 0x7FFF of a loaded image.
        /// </summary>
        private byte[] section_page_BF;

        public byte[] GetPageBf()
        {
            return this.section_page_BF;
        }

        public void SetPageBf(byte[] section_page_BF)
        {
            this.section_page_BF = section_page_BF;
        }

        /// <summary>
        /// Pages 38 through 3F hold the next eight 16KB blocks in ascending order, page 38 starting
        /// at file offset 0x8000 and each following page 0x4000 further on.
        /// </summary>
        private byte[] section_page_38;

        public byte[] GetPage38()
        {
            return this.section_page_38;
        }

        public void SetPage38(byte[] section_page_38)
        {
            this.section_page_38 = section_page_38;
        }

        private byte[] section_page_39;

        public byte[] GetPage39()
        {
            return this.section_page_39;
        }

        public void SetPage39(byte[] section_page_39)
        {
            this.section_page_39 = section_page_39;
        }

        private byte[] section_page_3A;

        public byte[] GetPage3A()
        {
            return this.section_page_3A;
        }

        public void SetPage3A(byte[] section_page_3A)
        {
            this.section_page_3A = section_page_3A;
        }

        private byte[] section_page_3B;

        public byte[] GetPage3B()
        {
            return this.section_page_3B;
        }

        public void SetPage3B(byte[] section_page_3B)
        {
            this.section_page_3B = section_page_3B;
        }

        private byte[] section_page_3C;

        public byte[] GetPage3C()
        {
            return this.section_page_3C;
        }

        public void SetPage3C(byte[] section_page_3C)
        {
            this.section_page_3C = section_page_3C;
        }

        private byte[] section_page_3D;

        public byte[] GetPage3D()
        {
            return this.section_page_3D;
        }

        public void SetPage3D(byte[] section_page_3D)
        {
            this.section_page_3D = section_page_3D;
        }

        private byte[] section_page_3E;

        public byte[] GetPage3E()
        {
            return this.section_page_3E;
        }

        public void SetPage3E(byte[] section_page_3E)
        {
            this.section_page_3E = section_page_3E;
        }

        /// <summary>
        /// Page 3F takes file bytes 0x24000 to 0x27FFF and is the last page filled; bytes from
        /// 0x28000 on in a longer input are kept nowhere.
        /// </summary>
        private byte[] section_page_3F;

        public byte[] GetPage3F()
        {
            return this.section_page_3F;
        }

        public void SetPage3F(byte[] section_page_3F)
        {
            this.section_page_3F = section_page_3F;
        }

        /// <summary>
        /// Reads the big-endian word at the start of page BE
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort ReadPageBeWord()
        {
            // Checked first so a missing page raises an ApplicationException with a resource
            // message instead of failing inside Array.Copy.
            if (GetPageBe() == null)
            {
                throw new System.ApplicationException(ResourceStrings.GetString(1846));
            }

            byte[] store = new byte[2];
            Array.Copy(GetPageBe(), 0, store, 0, 2);

            // Bytes 0 and 1 are reversed on little-endian hosts so byte 0 always becomes the high
            // byte: stored bytes 0x12 0x34 give 0x1234 (4660) on any host.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(store);
            }

            return BitConverter.ToUInt16(store, 0);
        }

        /// <summary>
        /// Reads the big-endian word at offset 2 of page BE
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ushort ReadPageBeTrailerWord()
        {
            if (GetPageBe() == null)
            {
                throw new System.ApplicationException(ResourceStrings.GetString(1934));
            }

            byte[] store = new byte[2];
            // Same big-endian decoding as ReadPageBeWord, but from bytes 2 and 3, directly after
            // that word.
            Array.Copy(GetPageBe(), 2, store, 0, 2);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(store);
            }

            return BitConverter.ToUInt16(store, 0);
        }

        /// <summary>
        /// Returns 28 bytes of page BE starting at offset 4
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ExtractPageBeSegment()
        {
            if (GetPageBe() == null)
            {
                throw new System.ApplicationException(ResourceStrings.GetString(2022));
            }

            // Offset 4 is the first byte after the two big-endian words at offsets 0 to 3; how the
            // range is cut is decided by ByteArrays.CopyRange.
            return ByteArrays.CopyRange(GetPageBe(), 4, 28);
        }

        /// <summary>
        /// Reads the 8 character text field of page BE
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReadPageBeText()
        {
            if (GetPageBe() == null)
            {
                throw new System.ApplicationException(ResourceStrings.GetString(2110));
            }

            byte[] store = new byte[8];
            // Covers bytes 2197 through 2204, immediately after the 11-byte label field at 2186 to
            // 2196.
            Array.Copy(GetPageBe(), 2197, store, 0, 8);

            string text;
            // Yields the trimmed string when ByteArrays.TryGetAsciiString accepts the bytes and
            // null when it rejects them, so callers must handle a null result as well as the
            // exception for a missing page.
            if (ByteArrays.TryGetAsciiString(store, out text))
            {
                return text.Trim();
            }

            return null;
        }

        /// <summary>
        /// Reads the 11 character label field of page BE
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReadPageBeLabel()
        {
            if (GetPageBe() == null)
            {
                throw new System.ApplicationException(ResourceStrings.GetString(2198));
            }

            byte[] store = new byte[11];
            // Covers bytes 2186 through 2196, ending right where the 8-byte text field at 2197
            // begins.
            Array.Copy(GetPageBe(), 2186, store, 0, 11);

            string text;
            if (ByteArrays.TryGetAsciiString(store, out text))
            {
                return text.Trim();
            }

            return null;
        }

        /// <summary>
        /// Reads the 7 character tag field of page BE
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReadPageBeTag()
        {
            if (GetPageBe() == null)
            {
                throw new System.ApplicationException(ResourceStrings.GetString(2286));
            }

            byte[] store = new byte[7];
            // Covers bytes 4465 through 4471, well apart from the label and text fields.
            Array.Copy(GetPageBe(), 4465, store, 0, 7);

            string text;
            if (ByteArrays.TryGetAsciiString(store, out text))
            {
                return text.Trim();
            }

            return null;
        }

        /// <summary>
        /// Returns the last 128 bytes of page BF
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReadPageBfFooter()
        {
            if (GetPageBf() == null)
            {
                throw new System.ApplicationException(ResourceStrings.GetString(2374));
            }

            byte[] store = new byte[128];
            // Offset 16256 is 0x4000 minus 128, so on a 16KB page the copy ends exactly at the
            // last byte; the result is a fresh array, unlike the one GetPageBf returns.
            Array.Copy(GetPageBf(), 16256, store, 0, 128);

            return store;
        }

        #region Default Constructor
        /// <summary>
        /// Leaves all ten pages null; they must be filled through the setters or SetPageData before
        /// the BE and BF readers or BuildImageBody are used.
        /// </summary>
        public FlashImage()
        {
        }
        #endregion

        /// <summary>
        /// Hcs12 overloaded constructor for program storage
        /// </summary>
        /// <param name="fwDataFile">Hcs12 program storage byte store</param>
        #region OverLoaded Constructor1
        public FlashImage(byte[] fwDataFile)
        {
            if (fwDataFile == null)
            {
                throw new System.ArgumentNullException(ResourceStrings.GetString(2462));
            }

            // LoadPages still rejects empty or unpaged arrays, so a non-null argument can throw
            // ArgumentOutOfRangeException.
            LoadPages(fwDataFile);
        }
        #endregion

        /// <summary>
        /// Hcs12 FLASH image file
        /// </summary>
        /// <param name="fileName">FLASH image file</param>
        #region OverLoaded Constructor2
        public FlashImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                // An empty path is rejected with the same exception type as a null one.
                throw new System.ArgumentNullException(ResourceStrings.GetString(2496));
            }

            if (!File.Exists(fileName))
            {
                // The existence check reports the path in a resource message; only after it passes
                // is the whole file read into memory.
                throw new System.ApplicationException(string.Format(ResourceStrings.GetString(2522), fileName));
            }

            LoadPages(File.ReadAllBytes(fileName));
        }
        #endregion

        /// <summary>
        /// Splits the image into 16KB pages
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadPages(byte[] fwDataFile)
        {
            long length = fwDataFile.LongLength;

            // Empty input needs its own check because 0 % 0x4000 is 0 and would otherwise pass the
            // paging test with no page loaded.
            if (length == 0)
            {
                throw new System.ArgumentOutOfRangeException(ResourceStrings.GetString(2568), ResourceStrings.GetString(2602));
            }
            // flash files must be paged
            if (length % 0x4000 != 0)
            {
                // Lengths such as 0x3FFF or 0x4001 end here, with the actual length put into the
                // message.
                throw new System.ArgumentOutOfRangeException(ResourceStrings.GetString(2712), string.Format(ResourceStrings.GetString(2746), fwDataFile.LongLength));
            }

            // Each threshold is one page beyond the previous, so a file of n pages fills the first
            // n fields in order BE, BF, 38 onward; 0xC000 bytes (three pages) fill BE, BF and 38
            // and leave 39 through 3F null.
            if (length >= 0x4000)
            {
                // Each page gets its own new array, so later changes to the input array do not
                // reach the stored pages.
                SetPageBe(new byte[0x4000]);
                Array.Copy(fwDataFile, 0, GetPageBe(), 0, 0x4000);
            }

            if (length >= 0x8000)
            {
                SetPageBf(new byte[0x4000]);
                // Page k of the file, counting from 0, is copied from offset k times 0x4000, here
                // 0x4000 for the second page.
                Array.Copy(fwDataFile, 0x4000L, GetPageBf(), 0L, 0x4000L);
            }

            if (length >= 0xC000)
            {
                SetPage38(new byte[0x4000]);
                Array.Copy(fwDataFile, 0x8000L, GetPage38(), 0L, 0x4000L);
            }

            if (length >= 0x10000)
            {
                SetPage39(new byte[0x4000]);
                Array.Copy(fwDataFile, 0xC000L, GetPage39(), 0L, 0x4000L);
            }

            if (length >= 0x14000)
            {
                SetPage3A(new byte[0x4000]);
                Array.Copy(fwDataFile, 0x10000L, GetPage3A(), 0L, 0x4000L);
            }

            if (length >= 0x18000)
            {
                SetPage3B(new byte[0x4000]);
                Array.Copy(fwDataFile, 0x14000L, GetPage3B(), 0L, 0x4000L);
            }

            if (length >= 0x1C000)
            {
                SetPage3C(new byte[0x4000]);
                Array.Copy(fwDataFile, 0x18000L, GetPage3C(), 0L, 0x4000L);
            }

            if (length >= 0x20000)
            {
                SetPage3D(new byte[0x4000]);
                Array.Copy(fwDataFile, 0x1C000L, GetPage3D(), 0L, 0x4000L);
            }

            if (length >= 0x24000)
            {
                SetPage3E(new byte[0x4000]);
                Array.Copy(fwDataFile, 0x20000L, GetPage3E(), 0L, 0x4000L);
            }

            if (length >= 0x28000)
            {
                // Inputs longer than 0x28000 bytes pass the checks above, but only their first ten
                // pages are kept.
                SetPage3F(new byte[0x4000]);
                Array.Copy(fwDataFile, 0x24000L, GetPage3F(), 0L, 0x4000L);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetPageData(Hcs12PageId pageId)
        {
            byte[] tempStore = new byte[0x1];
            // Returns the stored array itself, or null for a page that was never loaded; any id
            // outside the ten listed ones throws ArgumentOutOfRangeException.
            switch (pageId)
            {
                case Hcs12PageId.Page38:
                    tempStore = GetPage38();
                    break;

                case Hcs12PageId.Page39:
                    tempStore = GetPage39();
                    break;

                case Hcs12PageId.Page3A:
                    tempStore = GetPage3A();
                    break;

                case Hcs12PageId.Page3B:
                    tempStore = GetPage3B();
                    break;

                case Hcs12PageId.Page3C:
                    tempStore = GetPage3C();
                    break;

                case Hcs12PageId.Page3D:
                    tempStore = GetPage3D();
                    break;

                case Hcs12PageId.Page3E:
                    tempStore = GetPage3E();
                    break;

                case Hcs12PageId.Page3F:
                    tempStore = GetPage3F();
                    break;

                case Hcs12PageId.PageBE:
                    tempStore = GetPageBe();
                    break;

                case Hcs12PageId.PageBF:
                    tempStore = GetPageBf();
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException(ResourceStrings.GetString(2990), ResourceStrings.GetString(3030));
            }

            return tempStore;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPageData(byte[] store, Hcs12PageId pageId)
        {
            // Stores the reference as given, without copying or checking its length; passing null
            // drops the page from GetPresentPageIds, GetTotalPageLength and every Build method.
            switch (pageId)
            {
                case Hcs12PageId.Page38:
                    SetPage38(store);
                    break;

                case Hcs12PageId.Page39:
                    SetPage39(store);
                    break;

                case Hcs12PageId.Page3A:
                    SetPage3A(store);
                    break;

                case Hcs12PageId.Page3B:
                    SetPage3B(store);
                    break;

                case Hcs12PageId.Page3C:
                    SetPage3C(store);
                    break;

                case Hcs12PageId.Page3D:
                    SetPage3D(store);
                    break;

                case Hcs12PageId.Page3E:
                    SetPage3E(store);
                    break;

                case Hcs12PageId.Page3F:
                    SetPage3F(store);
                    break;

                case Hcs12PageId.PageBE:
                    SetPageBe(store);
                    break;

                case Hcs12PageId.PageBF:
                    SetPageBf(store);
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException(ResourceStrings.GetString(2934), ResourceStrings.GetString(2974));
            }

        }

        /// <summary>
        /// Gets the bytes stored in FLASH storage
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetTotalPageLength()
        {
            // Sums actual array lengths rather than counting pages, so a page set to a shorter
            // array counts by its true size; a loaded three-page file gives 3 x 16384 = 49152.
            int size = 0;

            size += GetPage38() != null ? GetPage38().Length : 0;
            size += GetPage39() != null ? GetPage39().Length : 0;
            size += GetPage3A() != null ? GetPage3A().Length : 0;
            size += GetPage3B() != null ? GetPage3B().Length : 0;
            size += GetPage3C() != null ? GetPage3C().Length : 0;
            size += GetPage3D() != null ? GetPage3D().Length : 0;
            size += GetPage3E() != null ? GetPage3E().Length : 0;
            size += GetPage3F() != null ? GetPage3F().Length : 0;
            size += GetPageBe() != null ? GetPageBe().Length : 0;
            size += GetPageBf() != null ? GetPageBf().Length : 0;

            return size;
        }

        /// <summary>
        /// Getter for program store data
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] BuildFullImage()
        {
            // The order BE, BF, then 38 to 3F matches how LoadPages slices the input, so an image
            // of up to ten pages that was loaded and left unchanged comes back byte for byte; a
            // null page leaves no gap, so the pages after it move down.
            List<byte> programStore = new List<byte>();

            if (GetPageBe() != null)
            {
                programStore.AddRange(GetPageBe());
            }

            if (GetPageBf() != null)
            {
                programStore.AddRange(GetPageBf());
            }

            AppendProgramPages(programStore);

            return programStore.ToArray();
        }

        /// <summary>
        /// Program store data with page BF cut to its first 10KB
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] BuildTruncatedImage()
        {
            List<byte> programStore = new List<byte>();

            if (GetPageBe() != null)
            {
                programStore.AddRange(GetPageBe());
            }

            if (GetPageBf() != null)
            {
                // Take(10 * 0x400) keeps the first 10240 bytes of BF, or all of it if shorter; a
                // full ten-page image shrinks from 163840 to 157696 bytes.
                programStore.AddRange(GetPageBf().Take(10 * 0x400));
            }

            AppendProgramPages(programStore);

            return programStore.ToArray();
        }

        /// <summary>
        /// Program store data without the last 4KB of page BE and with page BF
        /// cut to 10KB and filled up with 0xFF
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] BuildPaddedImage()
        {
            List<byte> programStore = new List<byte>();

            if (GetPageBe() != null)
            {
                // For a 16KB page the count is 12288, dropping the last 4096 bytes; a page shorter
                // than 4096 bytes gives a count of zero or less, and Take then adds nothing.
                int count = GetPageBe().Length - 0x1000;
                programStore.AddRange(GetPageBe().Take(count));
            }

            if (GetPageBf() != null)
            {
                programStore.AddRange(GetPageBf().Take(10 * 0x400));
                // When BF has at least 10240 bytes, the 6144 filler bytes bring it back to 16384,
                // so pages 38 onward start 16384 bytes after BF as in the full image; a full
                // ten-page image gives 12288 + 16384 + 131072 = 159744 bytes.
                programStore.AddRange(ByteArrays.CreateFilled(6 * 0x400, 0xFF));
            }

            AppendProgramPages(programStore);

            return programStore.ToArray();
        }

        /// <summary>
        /// Program store data starting with page BF without its last 4KB
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] BuildImageBody()
        {
            List<byte> programStore = new List<byte>();

            // Page BF must be loaded here, as its length is read directly; page BE is left out, so
            // the result begins at BF byte 0, and a 16KB BF adds 12288 bytes.
            int count = GetPageBf().Length - 0x1000;
            programStore.AddRange(GetPageBf().Take(count));

            AppendProgramPages(programStore);

            return programStore.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppendProgramPages(List<byte> programStore)
        {
            // Shared tail of all four Build methods: it appends pages 38 through 3F in ascending
            // order and skips null ones, so the layout after BE and BF is the same in each
            // variant.
            if (GetPage38() != null)
            {
                programStore.AddRange(GetPage38());
            }

            if (GetPage39() != null)
            {
                programStore.AddRange(GetPage39());
            }

            if (GetPage3A() != null)
            {
                programStore.AddRange(GetPage3A());
            }

            if (GetPage3B() != null)
            {
                programStore.AddRange(GetPage3B());
            }

            if (GetPage3C() != null)
            {
                programStore.AddRange(GetPage3C());
            }

            if (GetPage3D() != null)
            {
                programStore.AddRange(GetPage3D());
            }

            if (GetPage3E() != null)
            {
                programStore.AddRange(GetPage3E());
            }

            if (GetPage3F() != null)
            {
                programStore.AddRange(GetPage3F());
            }
        }

        /// <summary>
        /// Returns the ids of the pages that hold data
        /// </summary>
        /// <returns>list of pages</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Hcs12PageId> GetPresentPageIds()
        {
            // Lists pages that are non-null, whether or not they were changed, in the order BE,
            // BF, 38 to 3F used by LoadPages and the Build methods; an instance from the default
            // constructor gives an empty list.
            List<Hcs12PageId> modifiedSectors = new List<Hcs12PageId>();

            if (GetPageBe() != null)
            {
                modifiedSectors.Add(Hcs12PageId.PageBE);
            }

            if (GetPageBf() != null)
            {
                modifiedSectors.Add(Hcs12PageId.PageBF);
            }

            if (GetPage38() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page38);
            }

            if (GetPage39() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page39);
            }

            if (GetPage3A() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page3A);
            }

            if (GetPage3B() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page3B);
            }

            if (GetPage3C() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page3C);
            }

            if (GetPage3D() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page3D);
            }

            if (GetPage3E() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page3E);
            }

            if (GetPage3F() != null)
            {
                modifiedSectors.Add(Hcs12PageId.Page3F);
            }

            return modifiedSectors;
        }
    }
}
