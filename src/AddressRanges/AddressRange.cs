using System;
using System.Globalization;
using System.Text;
using Srecords;

namespace AddressRanges
{
    /// <summary>
    /// A range of device addresses, either byte or word addressed.
    /// </summary>
    public class AddressRange
    {
        #region Properties
        /// <summary>
        /// Addressing mode of the range.
        /// </summary>
        private Alpha.Controllers.GarveNia.AddressType _AddressMode;
        /// <summary>
        /// Addressing mode of the range.
        /// </summary>
        public Alpha.Controllers.GarveNia.AddressType AddressMode
        {
            // AddressMode stays publicly settable after construction, and it changes both the byte
            // count and the offsets.
            get { return _AddressMode; }
            set { _AddressMode = value; }
        }

        /// <summary>
        /// First address of the range.
        /// </summary>
        private Addressing.AddressValue _StartAddress;
        /// <summary>
        /// First address of the range.
        /// </summary>
        public Addressing.AddressValue StartAddress
        {
            get { return _StartAddress; }
            private set { _StartAddress = value; }
        }

        /// <summary>
        /// Last address of the range.
        /// </summary>
        private Addressing.AddressValue _EndAddress;
        /// <summary>
        /// Last address of the range.
        /// </summary>
        public Addressing.AddressValue EndAddress
        {
            get { return _EndAddress; }
            private set { _EndAddress = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a byte addressed range.
        /// </summary>
        public AddressRange(Addressing.AddressValue startAddress, Addressing.AddressValue endAddress)
        {
            StartAddress = startAddress;
            EndAddress = endAddress;
            // The two-argument constructor always picks byte addressing.
            AddressMode = Alpha.Controllers.GarveNia.AddressType.ByteAddress;
        }

        /// <summary>
        /// Creates a range with the given addressing mode.
        /// </summary>
        public AddressRange(Addressing.AddressValue startAddress, Addressing.AddressValue endAddress, Alpha.Controllers.GarveNia.AddressType addressMode)
        {
            StartAddress = startAddress;
            EndAddress = endAddress;
            this.AddressMode = addressMode;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Number of bytes covered by the range.
        /// </summary>
        public Int32 CalculateByteCount()
        {
            Int32 thisLength;
            // Any mode other than WordAddress is counted in bytes.
            if (this.AddressMode != Alpha.Controllers.GarveNia.AddressType.WordAddress)
            {
                // Inclusive range, so both ends count: start 0x1000 and end 0x10FF give 0x100
                // bytes. Convert.ToInt32 throws OverflowException when the span does not fit in an
                // Int32.
                thisLength = Convert.ToInt32((long)EndAddress - (long)StartAddress + 1L);
            }
            else
            {
                thisLength = Convert.ToInt32(((long)EndAddress - (long)StartAddress + 1L) * 2L);
            }
            return thisLength;
        }

        /// <summary>
        /// Byte offset of the given line's address from the start of the range.
        /// </summary>
        public Int32 GetOffsetOf(SrecordLine @Ref)
        {
            if (this.AddressMode != Alpha.Controllers.GarveNia.AddressType.WordAddress)
            {
                // A line below StartAddress gives a negative offset, and a difference outside the
                // Int32 range throws OverflowException.
                return Convert.ToInt32((long)@Ref.Address() - (long)this.StartAddress);
            }
            else
            {
                // In word mode each address step is two bytes, so a line at start + 0x10 gives
                // offset 0x20.
                return Convert.ToInt32(((long)@Ref.Address() - (long)this.StartAddress) * 2L);
            }
        }

        /// <summary>
        /// Whether the other range has the same start and end addresses.
        /// </summary>
        public bool IsSameAs(AddressRange other)
        {
            // A null range is never the same as this one.
            if (other == null) { return false; }

            // Only the addresses are compared, so ranges with different addressing modes still
            // count as the same.
            if (StartAddress.IsSameAddress(other.StartAddress)
                && EndAddress.IsSameAddress(other.EndAddress)) return true;

            return false;
        }
        #endregion

        #region override

        /// <summary>
        /// Text form of the range.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.GetType().Name);
            sb.Append(":");
            try
            {
                // A failing address read writes "(Invalid!)" in its place, so the text form never
                // throws from GetValue.
                sb.Append("BeginOffset:0X" + StartAddress.GetValue().ToString("X8", CultureInfo.InvariantCulture));
            }
            catch
            { 
                sb.Append("(Invalid!)"); 
            }

            sb.Append(",");
            // The end address gets its own try block, so a bad start address still leaves the end
            // address readable.
            try
            {
                sb.Append("EndOffset:0X" + EndAddress.GetValue().ToString("X8", CultureInfo.InvariantCulture));
            }
            catch
            {
                sb.Append("(Invalid!)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Equal when start and end addresses match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            // Any object that is not an AddressRange, including a null one, is unequal.
            if (!(obj is AddressRange do_Area)) { return false; }

            // AddressMode is not part of equality, which matches IsSameAs.
            if (StartAddress.IsSameAddress(do_Area.StartAddress)
                && EndAddress.IsSameAddress(do_Area.EndAddress)) return true;

            return false;
        }

        /// <summary>
        /// Hash code.
        /// </summary>
        public override int GetHashCode()
        {
            int ret = StartAddress.GetHashCode() ^ EndAddress.GetHashCode();
            return ret;
        }
        #endregion
    }

}
