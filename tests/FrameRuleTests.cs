/*
 * Tests FlashImage and PageBuilder without a board. They check that an image must be whole pages,
 * the page order in the file, the frame that selects a page, how a page splits into write frames,
 * and BuildUserFlashPages' size check on page BF.
 */
using System;
using System.Linq;
using Alpha.Controllers.GarveNia;
using Devices;
using FirmwareImages;
using Xunit;

namespace GarveNia.Tests
{
    /// <summary>
    /// The rules that the monitor frames rest on: how an image splits into pages and how pages
    /// become frames.
    /// </summary>
    public class FrameRuleTests
    {
        private const int PageSize = 0x4000;

        [Fact]
        public void FlashImageRejectsEmptyOrUnpagedData()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new FlashImage(new byte[0]));
            // One page plus one byte is not a whole number of pages, so it is refused, just as an
            // empty image is.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FlashImage(new byte[PageSize + 1]));
        }

        [Fact]
        public void FlashImageFillsPagesInFileOrder()
        {
            byte[] data = new byte[10 * PageSize];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i / PageSize);

            var image = new FlashImage(data);

            // The file order is BE, then BF, then 38 to 3F.
            Hcs12PageId[] order =
            {
                Hcs12PageId.PageBE, Hcs12PageId.PageBF, Hcs12PageId.Page38, Hcs12PageId.Page39, Hcs12PageId.Page3A,
                Hcs12PageId.Page3B, Hcs12PageId.Page3C, Hcs12PageId.Page3D, Hcs12PageId.Page3E, Hcs12PageId.Page3F,
            };
            Assert.Equal(order, image.GetPresentPageIds().ToArray());
            for (int index = 0; index < order.Length; index++)
                Assert.All(image.GetPageData(order[index]), b => Assert.Equal(index, b));
        }

        [Fact]
        public void PageHeaderWritesThePageToPpage()
        {
            // A write-byte command to 0x0030, the PPAGE register, with the value 0x3F for PageBF.
            Assert.Equal(new byte[] { 0xA2, 0x00, 0x30, 0x3F }, PageBuilder.BuildPageHeader(Hcs12PageId.PageBF));
        }

        [Fact]
        public void PageSplitsIntoFramesOfItsWindowAndSkipsBlankOnes()
        {
            byte[] page = Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
            page[0x100] = 0x5A;
            page[0x3FFF] = 0xA5;

            // The page splits into 64 chunks of 256 bytes, and only the two chunks holding a
            // non-0xFF byte become frames. Offset 0x100 appears as address 0x8100 and offset
            // 0x3F00 as 0xBF00, in the 0x8000 window. The count byte 0xFF means 256 bytes, so each
            // frame is 4 header bytes plus 256 data bytes, 260 in all.
            var frames = PageBuilder.SplitIntoPages(page);

            Assert.Equal(2, frames.Count);
            Assert.Equal(new byte[] { 0xA8, 0x81, 0x00, 0xFF, 0x5A }, frames[0].Take(5));
            Assert.Equal(new byte[] { 0xA8, 0xBF, 0x00, 0xFF }, frames[1].Take(4));
            Assert.All(frames, frame => Assert.Equal(260, frame.Length));
        }

        [Fact]
        public void UserFlashPagesWantAWholePageBf()
        {
            var image = new FlashImage(new byte[2 * PageSize]);
            // Page BF is one byte short of a page, which must throw.
            image.SetPageBf(new byte[PageSize - 1]);

            Assert.Throws<ArgumentOutOfRangeException>(() => PageBuilder.BuildUserFlashPages(image));
        }
    }
}
