using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
namespace Alpha.Controllers.GarveNia
{
	/// <summary>
	/// Type of memory address used in commands and text files.
	/// </summary>
	public enum AddressType
	{
		/// <summary>
		/// Byte-aligned address of 8-bit memory
		/// </summary>
		ByteAddress,
		/// <summary>
		/// Word-aligned address of 16-bit memory
		/// </summary>
		WordAddress
	}
	/// <summary>
	/// Error codes the monitor returns after a command, in the range 224 to 233 (0xE0 to 0xE9). 231
	/// and 232 have no member, so casting a received byte can yield an unnamed value.
	/// </summary>
	public enum BelsafenCommandErrorCodes
	{
		/// <summary>
		/// No error detected while executing the command.
		/// </summary>
		NoError = 224,
		/// <summary>
		/// The command that was received was not one of the recognized commands.
		/// </summary>
		CommandNotRecognized = 225,
		/// <summary>
		/// The command that was received could not be executed because user program is running.
		/// </summary>
		CommandNotAllowedInRunMode = 226,
		/// <summary>
		/// Stack pointer value to be written is outside legal range (0xnE00 to 0xnFFF).
		/// </summary>
		StackPointerOutOfRange = 227,
		/// <summary>
		/// SP value is not on a 4 byte boundary. 
		/// </summary>
		InvalidSpValue = 228,
		/// <summary>
		/// The command attempted to write to nonvolatile memory but an internal error occurred.
		/// </summary>
		WriteToNonvolatileMemory = 229,
		/// <summary>
		/// Flash devices were used and an error occurred during the erase or write command.
		/// </summary>
		FlashAccessError = 230,
		/// <summary>
		/// EEPROM devices were used and an error occurred during the erase or write command.
		/// </summary>
		EepromAccessError = 233
	}
	/// <summary>
	/// Status codes reported by the monitor. They are separate values, not independent flags:
	/// WarmResetExecuted (12) equals ColdResetExecuted (8) plus TraceCommandReturned (4), so a
	/// bitwise test for 8 or 4 also matches 12.
	/// </summary>
	public enum BelsafenMonitorStatusCodes
	{
		/// <summary>
		/// Zero, so a default-initialized variable reads as MonitorActive.
		/// </summary>
		MonitorActive = 0,
		UserProgramRunning = 1,
		UserProgramHalted = 2,
		TraceCommandReturned = 4,
		ColdResetExecuted = 8,
		/// <summary>
		/// Compare with equality, not as a flag combination.
		/// </summary>
		WarmResetExecuted = 12
	}
	/// <summary>
	/// Commands for the UART monitor program.
	/// </summary>
	public enum BelsafenSerialCommands
	{
		/// <summary>
		/// Read a byte from memory, using a byte address.
		/// </summary>
		ReadByte = 161,
		/// <summary>
		/// Write a byte to memory, using a byte address.
		/// </summary>
		WriteByte = 162,
		/// <summary>
		/// Read a word (16 bits) from memory on an even byte boundary, using a word address.
		/// </summary>
		ReadWord = 163,
		/// <summary>
		/// Write a word to memory on an even byte boundary, using a word address.
		/// </summary>
		WriteWord = 164,
		/// <summary>
		/// Read a block of data from memory, using a 3-byte PPAGE+$8000 address.
		/// </summary>
		ReadNext = 165,
		/// <summary>
		/// Write a block of data to memory, using a 3-byte PPAGE+$8000 address.
		/// </summary>
		WriteNext = 166,
		/// <summary>
		/// Read a short block data from memory.
		/// </summary>
		ReadBlock = 167,
		/// <summary>
		/// Write a short block of data to memory.
		/// </summary>
		WriteBlock = 168,
		/// <summary>
		/// Read a group of registers from memory.
		/// </summary>
		ReadRegs = 169,
		/// <summary>
		/// Write to the 12-bit stack pointer.
		/// </summary>
		WriteSP = 170,
		/// <summary>
		/// Write to the 16-bit instruction pointer.
		/// </summary>
		WritePC = 171,
		/// <summary>
		/// Write to the 16-bit index register Y.
		/// </summary>
		WriteIY = 172,
		/// <summary>
		/// Write to the 16-bit index register X.
		/// </summary>
		WriteIX = 173,
		/// <summary>
		/// Write to the 16-bit accumulator D.
		/// </summary>
		WriteD = 174,
		/// <summary>
		/// Write to the 8-bit condition code register.
		/// </summary>
		WriteCCR = 175,
		/// <summary>
		/// Begin execution of the user program.
		/// </summary>
		Go = 177,
		/// <summary>
		/// Execute single trace of user program.
		/// </summary>
		Trace1 = 178,
		/// <summary>
		/// Halt the user program.
		/// </summary>
		Halt = 179,
		/// <summary>
		/// Simulate hardware reset.
		/// </summary>
		Reset = 180,
		/// <summary>
		/// Erase all pages of the internal Flash array (leaving EEPROM unaffected, if present).
		/// </summary>
		EraseAll = 182,
		/// <summary>
		/// Retrieve debugger version and device ID number.
		/// </summary>
		DeviceInfo = 183,
		/// <summary>
		/// Erase one of the pages of the internal Flash array.
		/// </summary>
		ErasePage = 184,
		/// <summary>
		/// Erase all of the EEPROM array.
		/// </summary>
		EraseEEPROM = 185
	}
	/// <summary>
	/// Identifies the selected Flash pages that can be erased or written.
	/// </summary>
	public enum Hcs12PageId
	{
		/// <summary>
		/// Each member's value equals the page number in its name, read as hex: Page38 is 0x38 (56)
		/// and PageBE is 0xBE (190), so a member can be cast straight to the page byte.
		/// </summary>
		Page38 = 56,
		Page39 = 57,
		Page3A = 58,
		Page3B = 59,
		Page3C = 60,
		Page3D = 61,
		Page3E = 62,
		Page3F = 63,
		/// <summary>
		/// The pages at 0xBE and 0xBF lie outside the 0x38 to 0x3F run above, so code must not
		/// treat the ids as one contiguous range.
		/// </summary>
		PageBE = 190,
		PageBF = 191
	}
	/// <summary>
	/// Specifies whether a required or optional value is accompanying an option.
	/// </summary>
	public enum OptionValueType
	{
		/// <summary>
		/// The option does not take any value. If an option follows the option itself, it is not treated as the value associated with this option.
		/// </summary>
		None,
		/// <summary>
		/// The option can be specified without any value. By defining this value, developers should handle the cases of setting and not setting the value in their code.
		/// </summary>
		Optional,
		/// <summary>
		/// The option must be specified with a value, either following the option itself separated by a space, or by attaching it to the option name with an equals sign, or directly after the short option name. If such a value is not specified, an exception will be thrown.
		/// </summary>
		Required
	}
	/// <summary>
	/// Each member's value is the digit after the "S" in the record name: S1 is 1, S7 is 7, and S8
	/// and S9 take 8 and 9 by following EndOfFileRecord. Unknown is -1 so it cannot collide with
	/// any record digit.
	/// </summary>
	public enum SrecordType
	{
		/// <summary>
		/// Unrecognized record type
		/// </summary>
		Unknown = -1,
		/// <summary>
		/// Start of file record
		/// </summary>
		StartOfFileRecord,
		/// <summary>
		/// Data record type S1.
		/// </summary>
		DataRecordType1,
		/// <summary>
		/// Data record type S2.
		/// </summary>
		DataRecordType2,
		/// <summary>
		/// Data record type S3.
		/// </summary>
		DataRecordType3,
		/// <summary>
		/// End of file record type S7.
		/// </summary>
		EndOfFileRecord = 7,
		/// <summary>
		/// End of file record type S8.
		/// </summary>
		EndOfFileRecordType2,
		/// <summary>
		/// End of file record type S9.
		/// </summary>
		EndOfFileRecordType3
	}
}
namespace Notifications2
{
	/// <summary>
	/// The event arguments come from the Notifications namespace, while the handler itself is
	/// declared in Notifications2.
	/// </summary>
	public delegate void StatusChangedHandler(object sender, Notifications.MessageEventArgs e);
}
namespace Callbacks
{
	/// <summary>
	/// Returns nothing, so a callback cannot report failure or stop the caller except by throwing.
	/// </summary>
	public delegate void KeyValueCallback<TKey, TValue>(TKey key, TValue value);
}

