/*
 * Drives in-system programming of AT89 and AVR chips through the low-level routines inherited from
 * AtmelLowLevel, choosing each operation's AT89 or AVR variant from AtmelLowlevelType. Each public
 * method returns null on success or an error string, mostly prefixed with "AtmeLISP:". A low-level
 * result of five characters or fewer counts as data, and Convert.ToByte turns it into the byte
 * stored in the caller's array. Writes are followed by SPI delays taken from ComProgExe, so the
 * chip can finish before the next command.
 */
using System;

namespace ComProg
{
	internal class AtmeLISP : AtmelLowLevel
	{
		#region Public Members

		internal static uint EEPROMstart;
		internal static uint FuseStart;

		public static string ChipConnect_GetSignature(bool ChipConnected_)
		{
			string tErr;
			if (!ChipConnected_)
			{
				// The connection is made only when the caller reports none, and a connect error is
				// returned as is, without the prefix.
				tErr = AVR_ISP_Connect_to_Chip();
				if (tErr != null)
					return tErr;
				ComProgForm.OutToTraceTextBox(" AtmeLISP: Chip Connect - Ok");
			}

			// This wait runs on both paths, after a fresh connect or with an existing one, before
			// the signature is read.
			ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);

			switch (AtmelLowlevelType)
			{
				case ("AT89"):
					return AT89_ISP_Get_Signature();
				default:
					return AVR_ISP_Get_Signature();
			}
		}

		public static string ChipErase()
		{
			string tErr = AVR_ISP_ChipErase();
			// A null result, or one of up to five characters, counts as success.
			if (tErr != null && tErr.Length > 5)
				return " AtmeLISP: " + tErr;

			switch (AtmelLowlevelType)
			{
				case ("AT89"):
					ComProgLowLeveLSPI.SPI_Delay_ms(500);
					break;
				default:
					ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
					break;
			}

			// After the type-specific wait, a second MaxWriteTimeout_ms wait always follows, so an
			// AVR erase waits that timeout twice.
			ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);

			return null;
		}

		public static string ReadFuse(ref byte[] FuseData_)
		{
			// The array length sets how many fuses are read, one per slot.
			for (byte i = 0; i < FuseData_.Length; i++) // Number of fuses to copy.
			{
				string tErr;
				switch (AtmelLowlevelType)
				{
					case ("AT89"):
						// For AT89 nothing is read, and Convert.ToByte of a null string yields 0,
						// so each slot becomes 0.
						tErr = null;
						break;
					case ("AT90"):
						// AT90 reads fuse 1 for every slot, so all entries get the same value.
						tErr = AVR_ISP_ReadFuse(1);
						break;
					default:
						tErr = AVR_ISP_ReadFuse(i);
						break;
				}

				if (tErr != null && tErr.Length > 5)
					return " AtmeLISP: Fuse( " + i.ToString() + " ): " + tErr;

				if (FuseData_ != null)
					FuseData_[i] = Convert.ToByte(tErr);
			}
			return null;
		}

		public static string WriteFuse(ref byte[] FuseData_)
		{
			for (byte i = 0; i < FuseData_.Length; i++) // Number of Fuses to copy.
			{
				string tErr;
				switch (AtmelLowlevelType)
				{
					case ("AT89"):
						tErr = null;
						break;
					case ("ATmega1"):
					case ("AT90"):
						// ATmega1 and AT90 pass the fixed selector 90 in place of the loop index.
						tErr = AVR_ISP_WriteFuse(FuseData_[i], 90);
						break;
					default:
						tErr = AVR_ISP_WriteFuse(FuseData_[i], i);
						break;
				}

				// The wait comes before the error check, so a failed write still waits.
				ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);

				if (tErr != null && tErr.Length > 5)
					return " AtmeLISP: Fuse (" + i.ToString() + " ): " + tErr;
			}
			return null;
		}

		public static string ReadLock(ref byte[] LockData_)
		{
			for (byte i = 0; i < LockData_.Length; i++)
			{
				string tErr;
				switch (AtmelLowlevelType)
				{
					case ("AT89"):
						tErr = AT89_ISP_ReadLock(i);
						break;
					default:
						tErr = AVR_ISP_ReadLock(i);
						break;
				}

				if (tErr != null && tErr.Length > 5)
					return " AtmeLISP: Lock ( " + i.ToString() + " ): " + tErr;

				if (LockData_ != null)
					LockData_[i] = Convert.ToByte(tErr);
			}
			return null;
		}

		public static string WriteLock(ref byte[] LockData_)
		{
			for (int i = 0; i < LockData_.Length; i++)
			{
				string tErr;
				switch (AtmelLowlevelType)
				{
					case ("AT89"):
						tErr = AT89_ISP_WriteLock(LockData_[i]);
						break;
					default:
						// The index goes in the high byte and the value in the low byte, e.g. i =
						// 1 with 0xFC gives 0x1FC.
						tErr = AVR_ISP_WriteLock((i << 8) + LockData_[i]);
						break;
				}

				ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);

				if (tErr != null && tErr.Length > 5)
					return "AtmeLISP: Lock ( " + i.ToString() + " ): " + tErr;
			}
			return null;
		}

		public static string ReadEEPROM(ref byte[] EEPROMData_, uint EEPROM_Address_)
		{
			string tErr = AVR_ISP_ReadEEPROMByte(EEPROM_Address_);
			if (tErr != null && tErr.Length > 5)
				return " AtmeLISP: EEPROM ( " + EEPROM_Address_.ToString() + " ): " + tErr;

			// The chip address also indexes the array, so the array must reach that address.
			EEPROMData_[EEPROM_Address_] = Convert.ToByte(tErr);

			return null;
		}

		public static string WriteEEPROM(uint EEPROM_Address_, ref byte[] EEPROMData_)
		{
			string tErr = AVR_ISP_WriteEEPROMByte(EEPROM_Address_, EEPROMData_[EEPROM_Address_]);
			// The EEPROM write delay runs before the error check, so a failed write waits too.
			ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.EEPMWriteTimeout_ms);
			if (tErr != null && tErr.Length > 5)
				return " AtmeLISP: EEPROM ( " + EEPROM_Address_.ToString() + " ) : " + tErr;

			return null;
		}

		public static string ReadCode(ref byte[] CodeData_, uint Code_Address_)
		{
			string tErr;
			switch (AtmelLowlevelType)
			{
				case ("AT89"):
					tErr = AT89_ISP_ReadCodeByte(Code_Address_);
					break;
				default:
					tErr = AVR_ISP_ReadCodeByte(Code_Address_);
					break;
			}

			if (tErr != null && tErr.Length > 5)
				return " AtmeLISP: Code ( " + Code_Address_.ToString() + " ) : " + tErr;

			CodeData_[Code_Address_] = Convert.ToByte(tErr);

			return null;
		}

		public static string WriteCodePage(ref byte[] CodeData_, uint Code_Address_, ushort Code_PageSize_)
		{
			ushort i;
			string tErr = null;

			// avoid unprogrammed, empty pages:
			for (i = 0; i < Code_PageSize_; i++)
			{
				// The scan stops at the first byte that is not 0xFF. Bytes past the array's end
				// count as blank, e.g. a 64-byte page whose bytes within the array are all 0xFF
				// leaves i at 64 and is skipped.
				if (CodeData_.Length > Code_Address_ + i) // HexFile Check
					if (CodeData_[Code_Address_ + i] != 0xFF)  // Byte not 0xFF
						break;
			}

			// skip if the page is empty.
			if (i == Code_PageSize_)
				return null;

			switch (AtmelLowlevelType)
			{
				case ("AT89"):
					tErr = AT89_ISP_WriteCodePage(ref CodeData_, Code_Address_, Code_PageSize_);
					break;
				// AVR loads each byte into the page buffer and then commits the page. The commit
				// runs only if the whole page was loaded and the page size is above 1.
				default:
					// Bytes past the end of CodeData_ are loaded as 0xFF, so a short last page
					// still fills the whole page buffer. A failed load ends the loop.
					for (i = 0; i < Code_PageSize_ && (tErr == null || tErr.Length <= 5); i++)
					{
						if (CodeData_.Length > Code_Address_ + i) // If in between range
							tErr = AVR_ISP_LoadCode_to_Page(CodeData_[Code_Address_ + i], Code_Address_ + i);
						else  // over range or Hex file error
							tErr = AVR_ISP_LoadCode_to_Page(0xFF, Code_Address_ + i);
					}


					// The failed load, or else the last one, reaches this check.
					if (tErr != null && tErr.Length > 5)
						return " AtmeLISP: Code ( " + Code_Address_.ToString() + " ) : " + tErr;

					// Write the page to the flash
					if (i == Code_PageSize_ && i>1)
						tErr = AVR_ISP_WriteCodePage(Code_Address_);
					break;
			}

			// This catches an AT89 page error or a failed AVR page commit.
			if (tErr != null && tErr.Length > 5)
				return " AtmeLISP: Code ( " + Code_Address_.ToString() + " ) : " + tErr;

			// Only a page that was written gets this delay, because empty pages return earlier.
			ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);

			return null;
		}
		#endregion
	}
}
