/*
 * Wraps a long address with an AddressType tag that defaults to ByteAddress, and converts
 * implicitly to and from long; equality and hashing use only the address.
 */
using Alpha.Controllers.GarveNia;

namespace Addressing
{
	/// <summary>
	/// Memory address that can be treated as a byte address or a word address, based on the AddressType
	/// </summary>
	public class AddressValue
	{
		public AddressValue()
		{
			Address = 0;
			AddressType = AddressType.ByteAddress;
		}
		public AddressValue(long address)
		{
			Address = address;
			AddressType = AddressType.ByteAddress;
		}
		public AddressValue(long address, AddressType address_type)
		{
			Address = address;
			AddressType = address_type;
		}
		public AddressValue(AddressType address_type)
		{
			Address = 0;
			AddressType = address_type;
		}

		/// <summary>
		/// Conversion from long always produces a ByteAddress, so a word-typed value that
		/// round-trips through long comes back as a byte address.
		/// </summary>
		public static implicit operator AddressValue(long address)
		{
			return new AddressValue(address);
		}

		/// <summary>
		/// Reads the property directly, so converting a null AddressValue throws
		/// NullReferenceException.
		/// </summary>
		public static implicit operator long(AddressValue qa)
		{
			return qa.Address;
		}

		/// <summary>
		/// Values with the same address but different AddressType compare equal, which agrees with
		/// GetHashCode.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var qa1 = obj as AddressValue;

			if (qa1 == null)
			{
				return false;
			}

			bool return_value = Address == qa1.GetValue();

			return return_value;
		}

		public bool IsSameAddress(AddressValue qa)
		{
			if ((qa == null))
			{
				return false;
			}

			bool return_value = Address == qa.GetValue();

			return return_value;
		}

		public override int GetHashCode()
		{
			return Address.GetHashCode();
		}

		private long Address { get; set; }

		public long GetValue()
		{
			return Address;
		}

		public void SetValue(long address)
		{
		}

		public AddressType AddressType { get; private set; }
	}
}
