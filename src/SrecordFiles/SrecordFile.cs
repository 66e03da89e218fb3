/*
 * Reads a text file of S-record lines into memory on first use and answers address queries over
 * its data records: the lowest and highest address, the records inside or outside a range, and a
 * filled byte image of a range. Records is the shared list that every query reads; AddRecords and
 * ExcludeRange change it, and WriteToFile writes it out again as the start record, the data
 * records sorted by address, and the end record. Records lying wholly inside one of the
 * AddressRanges are left out of the byte image. AddressMode sets whether the last address counts
 * bytes or words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AddressRanges;
using Addressing;
using Binary;
using SrecordChecks;
using Srecords;
using AddressType = Alpha.Controllers.GarveNia.AddressType;

namespace SrecordFiles
{
    /// <summary>
    /// SrecordFile
    /// </summary>
    public class SrecordFile
    {
        //-------------------------------------------------------//
        // Private members.
        //-------------------------------------------------------//
        private readonly FileInfo _fileInfo;
        /// <summary>
        /// Stays null until Records is first read, which loads the file.
        /// </summary>
        private List<SrecordLine> _records;
        /// <summary>
        /// The cached address is null when it has not yet been worked out.
        /// </summary>
        private AddressValue _lastAddress;
        private AddressValue _firstAddress;
        /// <summary>
        /// Created empty on first access; callers fill it through the AddressRanges property.
        /// </summary>
        private List<AddressRange> _addressRanges;
        /// <summary>
        /// Only the protected setter changes this, so outside a derived class it keeps the enum's
        /// default value.
        /// </summary>
        private AddressType _addressMode;

        //-------------------------------------------------------//
        // Constructor
        //-------------------------------------------------------//
        public SrecordFile(string fileName)
        {
            // The file is not opened here. A missing file shows only through FileExists, or when
            // Records first reads it.
            _fileInfo = new FileInfo(fileName);
        }

        //
        // Properties
        //
        public AddressType AddressMode
        {
            get
            {
                return _addressMode;
            }
            protected set
            {
                _addressMode = value;
            }
        }

        public long FileLength
        {
            get
            {
                // FileInfo keeps the file state from its first query, so Length and Exists may not
                // reflect later changes to the file.
                return _fileInfo.Length;
            }
        }

        public bool FileExists
        {
            get
            {
                return _fileInfo.Exists;
            }
        }

        public List<SrecordLine> Records
        {
            get
            {
                if (_records == null)
                {
                    // Each line of the file is passed to SrecordLine in file order, with no
                    // filtering here.
                    _records = ReadLinesFromFile().Select(r => new SrecordLine(r))
                                                  .ToList();
                }
                return _records;
            }
            private set
            {
                _records = value;
            }
        }

        public List<AddressRange> AddressRanges
        {
            get
            {
                return _addressRanges ?? (_addressRanges = new List<AddressRange>());
            }
        }

        //
        // Methods
        //
        private IEnumerable<string> ReadLinesFromFile()
        {
            return File.ReadAllLines(_fileInfo.FullName);
        }

        public AddressValue GetLastAddress()
        {
            // The result is cached on first call. AddRecords clears it; a later ExcludeRange call
            // does not refresh it.
            if (_lastAddress == null)
            {
                // First throws when there are no data records. When several records share the
                // highest address, the first of them in list order is used.
                var lastRecord = Records.Where(r => SrecordExtensions.IsDataRecord(r.RecordType()))
                                        .OrderByDescending(r => r.Address().GetValue())
                                        .First();
                if (AddressMode == AddressType.ByteAddress)
                {
                    // Byte mode: a record at 0x100 with 8 data bytes gives 0x100 + 8 - 1 = 0x107.
                    _lastAddress = new AddressValue((long)lastRecord.Address() + lastRecord.DataLength() - 1,
                                                    AddressMode);
                }
                else
                {
                    // Word mode: the last address is the final word the record covers. For a record
                    // at 0x100 with 8 data bytes, this gives 0x100 + 4 - 1 = 0x103.
                    _lastAddress = new AddressValue((long)lastRecord.Address() + lastRecord.DataLength() / 2 - 1,
                                                    AddressMode);
                }
            }
            return _lastAddress;
        }

        public AddressValue GetFirstAddress()
        {
            if (_firstAddress == null)
            {
                var firstRecord = Records.Where(r => SrecordExtensions.IsDataRecord(r.RecordType()))
                                         .OrderBy(r => r.Address().GetValue())
                                         .First();
                // The start address of the lowest data record is used as it is, in either mode.
                _firstAddress = new AddressValue((long)firstRecord.Address(), AddressMode);
            }
            return _firstAddress;
        }

        public void AddRecords(IEnumerable<SrecordLine> newSrecords)
        {
            // Added records enter the list unsorted. WriteToFile sorts data records by address on
            // output. The cached first and last addresses are read again on next use.
            Records.AddRange(newSrecords);
            _firstAddress = _lastAddress = null;
        }

        public void ExcludeRange(AddressRange addressRange)
        {
            // Non-data records are always kept. A data record is dropped when it starts inside the
            // range, even if it runs past the range's end.
            var remainingSrecords = Records.Where(recordData => !SrecordExtensions.IsDataRecord(recordData.RecordType()) ||
                                                                SrecordExtensions.IsDataRecord(recordData.RecordType()) &&
                                                                !recordData.StartsInRegion(addressRange));
            // ToList builds a new list, so queries already built on the old list still see the old
            // records.
            Records = remainingSrecords.ToList();
        }

        public SrecordLine GetPreferredRecord()
        {
            var query = Records.Where(x => SrecordExtensions.IsStartOfFileRecord(x.RecordType()));
            // First throws when the file has no start record. If there are several, only the first
            // is returned.
            return query.First();
        }

        public SrecordLine GetTerminatorRecord()
        {
            var query = Records.Where(x => SrecordExtensions.IsEndOfFileRecord(x.RecordType()));
            return query.First();
        }

        public IEnumerable<SrecordLine> GetSortedDataRecords()
        {
            var query = Records.Where(x => SrecordExtensions.IsDataRecord(x.RecordType()));
            // The query runs only when it is enumerated. OrderBy keeps list order for records with
            // equal addresses.
            return query.OrderBy(s => s.Address().GetValue());
        }

        public IEnumerable<SrecordLine> GetRecordsInRange(AddressRange addressRange)
        {
            // The list is fetched now but filtered only on enumeration, so a later ExcludeRange
            // does not affect this query.
            var query = Records.Where(x => SrecordExtensions.IsDataRecord(x.RecordType()) &&
                                           x.StartsInRegion(addressRange));
            return query;
        }

        public IEnumerable<SrecordLine> GetRecordsOutsideRange(AddressRange addressRange)
        {
            var query = Records.Where(x => SrecordExtensions.IsDataRecord(x.RecordType()) &&
                                           !x.StartsInRegion(addressRange));
            return query;
        }

        public byte[] GetDataBytes(AddressRange addressRange)
        {
            return GetBytesWithFill(addressRange, 0xFF);
        }

        public byte[] GetBytesWithFill(AddressRange addressRange, byte fillByte)
        {
            // A range that begins past the last data address gives an empty array. GetLastAddress
            // throws here if the file has no data records.
            if ((long)addressRange.StartAddress > (long)GetLastAddress())
            {
                return new byte[0];
            }

            // Every byte starts as the fill byte, so addresses that no record covers keep that
            // value.
            byte[] bufferData = ByteArrays.CreateFilled(addressRange.CalculateByteCount(), fillByte);

            // Fill the buffer with user code - blank other locations
            foreach (var recordData in Records)
            {
                // A record lying wholly inside the requested range is copied unless it falls
                // inside one of AddressRanges, and that check can throw.
                if (recordData.FitsInRegion(addressRange))
                {
                    if (!IsInAddressRanges(recordData))
                    {
                        WriteStringToBufferFromRange(addressRange, ref bufferData, recordData);
                    }
                }
                else if (recordData.StartsInRegion(addressRange))
                {
                    // A record that starts in the range but runs past its end is cut to the range
                    // and copied without the AddressRanges check. Records matching neither test
                    // are not copied.
                    SrecordLine slicedRecord = recordData.SliceForRange(addressRange);
                    WriteStringToBufferFromRange(addressRange, ref bufferData, slicedRecord);
                }
            }
            return bufferData;
        }

        private static void WriteStringToBufferFromRange(AddressRange addressRange,
                                                            ref byte[] bufferData, SrecordLine recordData)
        {
            // The record's offset from the range start is where its bytes land. Because the buffer
            // is passed by ref, CopyIntoAt may hand back a different array, and that array becomes
            // the result.
            var index = addressRange.GetOffsetOf(recordData);
            ByteArrays.CopyIntoAt(recordData.Data(),
                                  ref bufferData,
                                  index);
        }

        public bool IsInAddressRanges(SrecordLine recordData)
        {
            if (recordData == null)
            {
                throw new ArgumentNullException("recordData");
            }
            // Ranges the record does not reach are skipped. An empty list, or one the record
            // reaches none of, gives false.
            foreach (var addressRange in AddressRanges)
            {
                if (!recordData.StartsInRegion(addressRange))
                {
                    continue;
                }
                if (recordData.FitsInRegion(addressRange))
                {
                    return true;
                }
                // A record that starts in a range but runs past its end throws, which also stops
                // GetBytesWithFill.
                throw new ApplicationException("The record crosses the boundary of an address range.");
            }
            return false;
        }

        public void WriteToFile(string fileName)
        {
            // An empty name throws the same ArgumentNullException as a null one.
            if (!String.IsNullOrEmpty(fileName))
            {
                // The start and end records are found first, so a set without one throws before
                // the file is truncated.
                SrecordLine boundaryRecord = GetPreferredRecord();
                SrecordLine terminatorRecord = GetTerminatorRecord();
                // The false argument overwrites any existing file rather than appending to it.
                using (var sw = new StreamWriter(fileName, false))
                {
                    // Only the first start record and the first end record are written. Other
                    // non-data records are not written.
                    sw.WriteLine(boundaryRecord.Line());
                    foreach (var recordData in GetSortedDataRecords())
                    {
                        sw.WriteLine(recordData.Line());
                    }
                    sw.WriteLine(terminatorRecord.Line());
                }
            }
            else 
            {
                throw new ArgumentNullException("fileName");
            }
        }
    }
}
