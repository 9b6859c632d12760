/*
 * Drives a serial I2C EEPROM one byte per call, and runs a register and display test on a device
 * at address byte 212, using the inherited I2CLowLevel bus primitives. ChipConnect_GetSignature
 * must run first: it probes the bus, stores the device address in I2C_Address_ and sets
 * I2C_SetStartAddress_. The next ReadEEPROM or WriteEEPROM call then opens a transfer with start,
 * device address and word address, and later calls stream one byte each. WriteEEPROM closes the
 * transfer and re-arms the flag at each page end or data end, while ReadEEPROM leaves its
 * sequential read open. Each I2CSendByte result longer than five characters is treated as an
 * error; otherwise bit 0 is the acknowledge and the bits above it are the received byte.
 */
using System;
using System.Windows.Forms;

namespace ComProg
{
	class i2cEEPROM : I2CLowLevel
	{
		/// <summary>
		/// Device address byte used for every EEPROM transfer. It stays 0xFF until
		/// ChipConnect_GetSignature stores the low byte of the chip type here, and ReadEEPROM sets
		/// bit 0 of a copy for its read phase.
		/// </summary>
		internal static byte I2C_Address_ = 0xFF;
		/// <summary>
		/// When true, the next ReadEEPROM or WriteEEPROM sends start, device address and word
		/// address before the data byte, and both clear it afterwards. In this class only
		/// ChipConnect_GetSignature and WriteEEPROM's page-end branch set it again.
		/// </summary>
		private static bool I2C_SetStartAddress_ = true;

		/// <summary>
		/// Running CRC shared with Update1WireCRC8, which accumulates into it. Callers zero it
		/// before each three-byte message.
		/// </summary>
		private static int OneWireCRC8_ = 0;


		/// <summary>
		/// Command bytes that follow address byte 212 in I2C_Test_LCD and WriteI2CFourRegs. Every
		/// value is a multiple of four.
		/// </summary>
		private enum MyI2Command
		{
			I2C_COMMAND_CMD2LCD_WRITE = 0x00,
			I2C_COMMAND_SELECT_LCD1 = 0x04,
			I2C_COMMAND_SELECT_LCD2 = 0x08,
			I2C_COMMAND_DESELECT_ALL_LCD = 0x0C,
			I2C_COMMAND_DATA2LCD_WRITE = 0x10,
			I2C_COMMAND_REGISTER_WRITE = 0x14,
			I2C_COMMAND_READ_BUS = 0x18,
			I2C_COMMAND_ENABLE_KEY_BUF = 0x1C,
		}  

		/// <summary>
		/// Only used inside here when the time comes to write or read the part.
		/// </summary>
		/// <param name="ChipConnected_">
		/// When true, the Chip is already connected; there is no need to do it again.
		/// In fact, you can't have two masters on the bus at the same time.
		/// </param>
		/// <returns>Error String</returns>
		internal static string ChipConnect_GetSignature(bool ChipConnected_)
		{
			ComProgExe.StopFlag = false;

			uint utemp;
			string s = null;

			// With the chip already connected, only the connect step is skipped and the probe
			// below still runs.
			if (!ChipConnected_)
			{
				s = I2CLowLevel.I2C_Connect_to_Chip();
				if (s != null)
					return " I2C EEPROM:" + s;
			}

			// Forces the next EEPROM read or write to send a fresh start and address.
			I2C_SetStartAddress_ = true;
			// Only a transport error aborts here, because the acknowledge of this 0xFF byte is not
			// checked.
			s = I2CLowLevel.I2CSendByte(0xFF, true);
			if (s.Length > 5)
				return " I2C Connect(1):" + s;
			if ((s = I2CStop()) != null)
				return " I2C Connect(2): " + s;

			// Get_Chip_Type gives null when no chip answers, text longer than ten characters on
			// error, and otherwise a decimal number.
			if ((s = Get_Chip_Type()) == null)
				return " I2C EEPROM: Chip not found";
			if (s.Length > 10)
				return " I2C EEPROM:" + s;

			// The low byte becomes the device address and the upper 24 bits the returned
			// signature. For example, "1193120" (0x1234A0) gives I2C_Address_ 0xA0 and the result
			// "00123400", so success is a non-null string here too.
			utemp = (uint)Convert.ToInt32(s);
			I2C_Address_ = (byte)utemp;

			return (utemp & 0xffffff00).ToString("X8");
		}

		/// <summary>
		/// Writes EEPROMData_[EEPROM_Address_] to the chip. Only the first byte of a page carries
		/// an address, so successive calls must use consecutive addresses.
		/// </summary>
		internal static string WriteEEPROM(
			ref byte[] EEPROMData_,
			uint EEPROM_Address_)
		{
			int temp;
			string s = null;

			byte I2C_Command = I2C_Address_;
			
			if (I2C_SetStartAddress_)
			{
				temp = (int)EEPROM_Address_;
				// For chips over 256 bytes, the address bits above the low eight go into the
				// device address byte starting at bit 1: 512 uses bit 8, 1024 uses bits 8–9, 2048
				// uses bits 8–10. For example, size 1024 with address 0x2C5 and I2C_Address_ 0xA0
				// gives 0x2C5 >> 7 = 5, then & 6 = 4, then 0xA0 & 0xF8 | 4 = 0xA4. The masks also
				// clear bit 0.
				switch (ComProgExe.ChipEEPROMSize)//Lazy switch
				{
					case 512:
						temp >>= 7;
						temp &= 2;
						I2C_Command &= 0xFC;
						I2C_Command |= (byte)temp;
						break;
					case 1024:
						temp >>= 7;
						temp &= 6;
						I2C_Command &= 0xF8;
						I2C_Command |= (byte)temp;
						break;
					case 2048:
						temp >>= 7;
						temp &= 14;
						I2C_Command &= 0xF0;
						I2C_Command |= (byte)temp;
						break;
					// The word address byte alone covers 256 bytes, so the device address goes out
					// unchanged.
					case 256:
						//The block to read is on the I2C chip Address
						break;
					// Any other size returns before the bus is touched.
					default:
						return "I2C Write EEPROM: Wrong Chip Size";
				}
				if ((s = I2CStart()) != null)
					return "I2C Write EEPROM(0): " + s;

				s = I2CLowLevel.I2CSendByte(I2C_Command, true);
				if (s.Length > 5)
					return "I2C Write EEPROM(1): " + s;
				// A result of "1" means only the acknowledge bit is set, which is taken as the
				// chip not acknowledging its address.
				if (s == "1")
					return "I2C Write EEPROM(2): " + s;

				// Only the low eight address bits are sent, since higher bits are already in
				// I2C_Command. This byte's acknowledge is not checked.
				s = I2CLowLevel.I2CSendByte((byte)EEPROM_Address_, false);
				if (s.Length > 5)
					return "I2C Write EEPROM(3): " + s;
				// Later calls within the page skip straight to the data byte.
				I2C_SetStartAddress_ = false;

			}
			s = I2CLowLevel.I2CSendByte(EEPROMData_[EEPROM_Address_], true);
			if (s.Length > 5)
				return "I2C Write EEPROM(4): " + s;
			if (s == "1")
				return "I2C Write EEPROM(5): " + s;
			// Page mask for a power-of-two page size. With size 16 the mask is 15, so 0x2F ends a
			// page and 0x30 does not.
			temp = ComProgExe.ChipCodePageSize - 1;

			// test...if at the last address of a page or of the data, stop writing.
			// Let the eeprom do a write cycle

			if ((EEPROM_Address_ & temp) == temp || EEPROM_Address_ + 1 == ComProgExe.BackgroundWorkerDataSize_)
			{
				// The stop ends the page burst, and the MaxWriteTimeout_ms wait follows it. The
				// flag is set before the stop result is checked, so the next call re-addresses
				// even after a failed stop.
				s = I2CStop();
				I2C_SetStartAddress_ = true;
				if (s != null)
					return "I2C Write EEPROM(6): " + s;
				//Write Delay
				ComProgLowLeveLSPI.SPI_Delay_ms(
					ComProgExe.MaxWriteTimeout_ms);
			}
			return null;
		}
	
		#region Private Methods

		/// <summary>
		/// Reads one byte into EEPROMData_[EEPROM_Address_]. The first call after the flag is set
		/// writes the word address, then issues a repeated start with the read bit. Later calls
		/// only clock the next byte of the chip's sequential read, so addresses must follow one
		/// another. No stop is sent here.
		/// </summary>
		internal static string ReadEEPROM(
			ref byte[] EEPROMData_,
			uint EEPROM_Address_)
		{
			int temp;
			string s = null;
			byte I2C_Command = I2C_Address_;
			if (I2C_SetStartAddress_)
			{
				temp = (int)EEPROM_Address_;
				switch (ComProgExe.ChipEEPROMSize)//Lazy switch
				{
					case 512:
						temp >>= 7;
						temp &= 2;
						I2C_Command &= 0xFC;
						I2C_Command |= (byte)temp;
						break;
					case 1024:
						temp >>= 7;
						temp &= 6;
						I2C_Command &= 0xF8;
						I2C_Command |= (byte)temp;
						break;
					case 2048:
						temp >>= 7;
						temp &= 14;
						I2C_Command &= 0xF0;
						I2C_Command |= (byte)temp;
						break;
					case 256:
						//The block to read is on the I2C chip Address
						break;
					default:
						return "I2C Read EEPROM: Wrong Chip Size";
				}
				if ((s = I2CStart()) != null)
					return "I2C Read EEPROM: " + s;
				s = I2CLowLevel.I2CSendByte(I2C_Command, true);
				if (s.Length > 5)
					return "I2C Read EEPROM(0): " + s;
				if (s == "1")
					return "I2C Read EEPROM(1): " + s;
				s = I2CLowLevel.I2CSendByte((byte)EEPROM_Address_, false);
				if (s.Length > 5)
					return "I2C Read EEPROM(2): " + s;

				// A repeated start without a stop keeps the word address just set and switches the
				// same device to reading.
				if ((s = I2CLowLevel.I2CStart()) != null)
					return "I2C Read EEPROM: " + s;

				I2C_Command |= 1; //Will be in Read Mode

				s = I2CLowLevel.I2CSendByte(I2C_Command, true);
				if (s.Length > 5)
					return "I2C Read EEPROM(3): " + s;
				I2C_SetStartAddress_ = false;//when we write more then one in the same page
			}


			// Clocks in eight bits. Unlike I2CSendByte, this result string is the byte itself, not
			// shifted.
			s = I2CLowLevel.SendI2CDataNbit(0xFF, 8);
			if (s.Length > 5)
				return "I2C Read EEPROM(4): " + s;
			temp = Convert.ToInt32(s);

			// Master acknowledge: 0 asks for another byte, and 1 is sent only when the byte read
			// sits at the chip's last address, ChipEEPROMSize - 1.
			if (EEPROM_Address_ + 1 < ComProgExe.ChipEEPROMSize)
				s = I2CLowLevel.SendI2CDataNbit(0, 1);
			else
				s = I2CLowLevel.SendI2CDataNbit(1, 1);
			if (s.Length > 5)
				return "I2C Read EEPROM(5): " + s;
			// The array is written only after both bus steps succeed, so on error the element
			// keeps its old value.
			EEPROMData_[EEPROM_Address_] = (byte)temp;
			return null;
		}//End ReadEEPROM

		/// <summary>
		/// Tests the device at address byte 212 (0xD4) in stages. It sends a command transaction, a
		/// data pattern to each port, and a register write and read-back for 0..3 and 1..4. It then
		/// does three CRC-tagged register writes, each followed by reads with both address forms.
		/// The first failing step returns its message.
		/// </summary>
		public static string I2C_Test_LCD()
		{
			// Five bytes are needed because ReadI2CFourRegs with the even address reads five.
			byte[] TestReg = new byte[5];
			byte Control = 212;

			int i, j;
			string s = null;

			// A 0xFF byte and a stop come before the first start, as in ChipConnect_GetSignature.
			s = I2CLowLevel.I2CSendByte(0xFF, true);
			if (s.Length > 5)
				return " I2C Connect(0):" + s;
			if ((s = I2CLowLevel.I2CStartStop(false)) != null)
				return " I2C Connect(1): " + s;
			if ((s = I2CLowLevel.I2CStartStop(true)) != null)
				return " I2C Connect(27): " + s;
			s = I2CLowLevel.I2CSendByte(Control, true);
			if (s.Length > 5)
				return " I2C Connect(28):" + s;

			j = Convert.ToInt32(s);
			// A set bit 0 means the device did not acknowledge.
			if ((j & 1) != 0)
				return " I2C Connect(29): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_DESELECT_ALL_LCD, true);
			if (s.Length > 5)
				return " I2C Connect(30):" + s;

			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(31): No ACK";

			//Command Port
			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_SELECT_LCD1, true);
			if (s.Length > 5)
				return " I2C Connect(32):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(33): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_SELECT_LCD2, true);
			if (s.Length > 5)
				return " I2C Connect(32):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(33): No ACK";


			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_CMD2LCD_WRITE, true);
			if (s.Length > 5)
				return " I2C Connect(34):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(35): No ACK";

			// Six bytes are sent through the command port in one transaction.
			s = I2CLowLevel.I2CSendByte(0xAF, true);
			if (s.Length > 5)
				return " I2C Connect(36):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(37): No ACK";

			s = I2CLowLevel.I2CSendByte(0xA4, true);
			if (s.Length > 5)
				return " I2C Connect(38):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(39): No ACK";

			s = I2CLowLevel.I2CSendByte(0xA9, true);
			if (s.Length > 5)
				return " I2C Connect(40):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(41): No ACK";

			s = I2CLowLevel.I2CSendByte(0xC0, true);
			if (s.Length > 5)
				return " I2C Connect(42):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(43): No ACK";

			s = I2CLowLevel.I2CSendByte(0xB8, true);
			if (s.Length > 5)
				return " I2C Connect(42):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(43): No ACK";

			s = I2CLowLevel.I2CSendByte(0x00, true);
			if (s.Length > 5)
				return " I2C Connect(42):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(43): No ACK";


			//Stop the transaction
			if ((s = I2CLowLevel.I2CStartStop(false)) != null)
				return " I2C Connect(44): " + s;

			//Write Both Command
			if ((s = I2CLowLevel.I2CStartStop(true)) != null)
				return " I2C Connect(45): " + s;
			s = I2CLowLevel.I2CSendByte(Control, true);
			if (s.Length > 5)
				return " I2C Connect(46):" + s;

			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(47): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_DESELECT_ALL_LCD, true);
			if (s.Length > 5)
				return " I2C Connect(48):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(49): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_SELECT_LCD1, true);
			if (s.Length > 5)
				return " I2C Connect(50):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(51): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_DATA2LCD_WRITE, true);
			if (s.Length > 5)
				return " I2C Connect(54):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(55): No ACK";


			//Top Data Port
			for (i = 0; i < 60; i++)
			{
				// Sends 60 bytes in runs of four: i & 7 from 0 to 3 sends 0x0F and 4 to 7 sends
				// 0xF0. The run starts 0F 0F 0F 0F F0 F0 F0 F0, and i 56–59 ends on 0x0F.
				if ((i & 7) > 3)
					s = I2CLowLevel.I2CSendByte(0xF0, true);
				else
					s = I2CLowLevel.I2CSendByte(0x0F, true);

				if (s.Length > 5)
					return " I2C Connect(56):" + s;
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(57): No ACK";
			}


			s = I2CLowLevel.I2CSendByte(0xAA, true);
			if (s.Length > 5)
				return " I2C Connect(56):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(57): No ACK";

			//Stop the transaction
			if ((s = I2CLowLevel.I2CStartStop(false)) != null)
				return " I2C Connect(58): " + s;

			//Bottom Row

			//Write Both Command
			if ((s = I2CLowLevel.I2CStartStop(true)) != null)
				return " I2C Connect(45): " + s;
			s = I2CLowLevel.I2CSendByte(Control, true);
			if (s.Length > 5)
				return " I2C Connect(46):" + s;

			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(47): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_DESELECT_ALL_LCD, true);
			if (s.Length > 5)
				return " I2C Connect(48):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(49): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_SELECT_LCD2, true);
			if (s.Length > 5)
				return " I2C Connect(50):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(51): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_DATA2LCD_WRITE, true);
			if (s.Length > 5)
				return " I2C Connect(54):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(55): No ACK";




			//Bottom Data Port
			for (i = 0; i < 60; i++)
			{
				// Opposite phase to the top pattern: it starts F0 F0 F0 F0 0F, and i 56–59 ends on
				// 0xF0.
				if ((i & 7) < 4)
					s = I2CLowLevel.I2CSendByte(0xF0, true);
				else
					s = I2CLowLevel.I2CSendByte(0x0F, true);

				if (s.Length > 5)
					return " I2C Connect(56):" + s;
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(57): No ACK";
			}


			s = I2CLowLevel.I2CSendByte(0xAA, true);
			if (s.Length > 5)
				return " I2C Connect(56):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " I2C Connect(57): No ACK";

			//Stop the transaction
			if ((s = I2CLowLevel.I2CStartStop(false)) != null)
				return " I2C Connect(58): " + s;

		
			// Runs two passes. Each writes bytes i..i+3 after REGISTER_WRITE, then reads four back
			// through address 213 and compares each; pass 1 expects 1, 2, 3, 4.
			for (i = 0; i < 2; i++)
			{
				//Start the transaction
				if ((s = I2CLowLevel.I2CStartStop(true)) != null)
					return " I2C Connect(2): " + s;
				s = I2CLowLevel.I2CSendByte(Control, true);
				if (s.Length > 5)
					return " I2C Connect(3):" + s;

				//Check if the Hub answer yes
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(4): No ACK";

				s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_REGISTER_WRITE, true);
				if (s.Length > 5)
					return " I2C Connect(5):" + s;
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(6): No ACK";

				s = I2CLowLevel.I2CSendByte((byte)i, true);
				if (s.Length > 5)
					return " I2C Connect(7):" + s;
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(8): No ACK";

				s = I2CLowLevel.I2CSendByte((byte)(i + 1), true);
				if (s.Length > 5)
					return " I2C Connect(9):" + s;
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(10): No ACK";

				s = I2CLowLevel.I2CSendByte((byte)(i + 2), true);
				if (s.Length > 5)
					return " I2C Connect(11):" + s;
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(12): No ACK";

				s = I2CLowLevel.I2CSendByte((byte)(i + 3), true);
				if (s.Length > 5)
					return " I2C Connect(13):" + s;
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(14): No ACK";

				// A repeated start with bit 0 set switches to reading without releasing the bus.
				if ((s = I2CLowLevel.I2CStartStop(true)) != null)
					return " I2C Connect(15): " + s;
				s = I2CLowLevel.I2CSendByte((byte)(Control | 1), true);
				if (s.Length > 5)
					return " I2C Connect(16):" + s;

				//Check if the Hub answer yes
				j = Convert.ToInt32(s);
				if ((j & 1) != 0)
					return " I2C Connect(17): No ACK";

				// Every byte except the last is read with false, and the last uses true, the same
				// pattern ReadI2CFourRegs follows.
				s = I2CLowLevel.I2CSendByte(0xFF, false);
				if (s.Length > 5)
					return " I2C Connect(18):" + s;

				// Shifting right by one drops the acknowledge bit and leaves the received byte.
				j = Convert.ToInt32(s) >> 1;
				if (j != i)
					return " I2C Connect(19): " + i.ToString() + " ->" + j.ToString();

				s = I2CLowLevel.I2CSendByte(0xFF, false);
				if (s.Length > 5)
					return " I2C Connect(20):" + s;

				j = Convert.ToInt32(s) >> 1;
				if (j != ((i + 1) & 0xff))
					return " I2C Connect(21): " + i.ToString() + " ->" + j.ToString();


				s = I2CLowLevel.I2CSendByte(0xFF, false);
				if (s.Length > 5)
					return " I2C Connect(22):" + s;

				j = Convert.ToInt32(s) >> 1;
				if (j != ((i + 2) & 0xff))
					return " I2C Connect(23): " + i.ToString() + " ->" + j.ToString();

				s = I2CLowLevel.I2CSendByte(0xFF, true);
				if (s.Length > 5)
					return " I2C Connect(24):" + s;

				j = Convert.ToInt32(s) >> 1;
				if (j != ((i + 3) & 0xff))
					return " I2C Connect(25): " + i.ToString() + " ->" + j.ToString();

				// End transaction
				if ((s = I2CLowLevel.I2CStartStop(false)) != null)
					return " I2C Connect(26): " + s;
			}
			// Address 213 is odd, so four bytes are read into TestReg. These values are
			// overwritten below.
			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, (byte)(Control | 1));
			if (s != null)
				return " I2C Connect(60): " + s;

			// Packs three payload bytes plus their CRC8 in TestReg[3]. OneWireCRC8_ is zeroed
			// first so the previous message does not carry into this one.
			OneWireCRC8_ = 0;
			TestReg[0] = 0X01;
			TestReg[1] = 0X00;
			TestReg[2] = 0X07;
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[0]);
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[1]);
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[2]);
			TestReg[3] = (byte)OneWireCRC8_;


			// The write uses even address 212, and the three reads that follow use 213, 212 and
			// 213. The middle read fills all five TestReg slots, and nothing read back is
			// compared.
			s = i2cEEPROM.WriteI2CFourRegs(ref TestReg, Control);
			if (s != null)
				return " I2C Connect(61): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, (byte)(Control | 1));
			if (s != null)
				return " I2C Connect(62): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, Control);
			if (s != null)
				return " I2C Connect(63): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, (byte)(Control | 1));
			if (s != null)
				return " I2C Connect(60): " + s;

			// Same write-then-read sequence with a different payload.
			OneWireCRC8_ = 0;
			TestReg[0] = 0X02;//"LatchEnable"
			TestReg[1] = 0X00;
			TestReg[2] = 0X95;
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[0]);
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[1]);
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[2]);
			TestReg[3] = (byte)OneWireCRC8_;


			s = i2cEEPROM.WriteI2CFourRegs(ref TestReg, Control);
			if (s != null)
				return " I2C Connect(61): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, (byte)(Control | 1));
			if (s != null)
				return " I2C Connect(62): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, Control);
			if (s != null)
				return " I2C Connect(63): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, (byte)(Control | 1));
			if (s != null)
				return " I2C Connect(64): " + s;

			OneWireCRC8_ = 0;
			TestReg[0] = 0X00;
			TestReg[1] = 0X01;
			TestReg[2] = 0X00;
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[0]);
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[1]);
			OneWireCRC8_ = i2cEEPROM.Update1WireCRC8(TestReg[2]);
			TestReg[3] = (byte)OneWireCRC8_;


			s = i2cEEPROM.WriteI2CFourRegs(ref TestReg, Control);
			if (s != null)
				return " I2C Connect(65): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, (byte)(Control | 1));
			if (s != null)
				return " I2C Connect(66): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, Control);
			if (s != null)
				return " I2C Connect(67): " + s;

			s = i2cEEPROM.ReadI2CFourRegs(ref TestReg, (byte)(Control | 1));
			if (s != null)
				return " I2C Connect(68): " + s;


			// Reached only when every step above has succeeded.
			return " I2C EEPROM: Chip Connect - Error";
		}

		/// <summary>
		/// Reads register bytes in one transaction, always addressing the device with bit 0 set.
		/// Bit 0 of I2CAddr_ only picks the count: set reads four bytes, clear reads five with a 2
		/// ms pause before the last. Each byte is the I2CSendByte result shifted right by one.
		/// </summary>
		private static string ReadI2CFourRegs(
			ref byte[] FourRegs_,
			byte I2CAddr_)
		{
			int j;
			string s = null;

			// The fifth slot is checked only when an even address asks for it, by which point
			// three bytes are already stored.
			if (FourRegs_.Length < 4)
				return "Wrong Regs Length(0) " + FourRegs_.Length.ToString();

			// send write command
			s = I2CLowLevel.I2CStartStop(true);
			if (s != null)
				return " Read I2C Regs(0): " + s;

			s = I2CLowLevel.I2CSendByte((byte)(I2CAddr_ | 1), true);
			if (s.Length > 5)
				return " Read I2C Regs(1):" + s;
			j = Convert.ToInt32(s);

			if ((j & 1) != 0)
				return " Read I2C Regs(2): No ACK";

			j = 0;

			s = I2CLowLevel.I2CSendByte(0xFF, false);
			if (s.Length > 5)
				return " Read I2C Regs(3):" + s;
			FourRegs_[j++] = (byte)(Convert.ToInt32(s) >> 1);
			s = I2CLowLevel.I2CSendByte(0xFF, false);
			if (s.Length > 5)
				return " Read I2C Regs(4):" + s;
			FourRegs_[j++] = (byte)(Convert.ToInt32(s) >> 1);
			s = I2CLowLevel.I2CSendByte(0xFF, false);
			if (s.Length > 5)
				return " Read I2C Regs(5):" + s;
			FourRegs_[j++] = (byte)(Convert.ToInt32(s) >> 1);

			if ((I2CAddr_ & 1) == 0)
			{
				if (FourRegs_.Length < 5)				
					return "Wrong Regs Length(1) " + FourRegs_.Length.ToString();
				s = I2CLowLevel.I2CSendByte(0xFF, false);
				if (s.Length > 5)
					return " Read I2C Regs(7):" + s;
				FourRegs_[j++] = (byte)(Convert.ToInt32(s) >> 1);

				ComProgLowLeveLSPI.SPI_Delay_ms(2);
			}

			// The last byte is read with true before the stop; j is 3 or 4 here.
			s = I2CLowLevel.I2CSendByte(0xFF, true);
			if (s.Length > 5)
				return " Read I2C Regs(8):" + s;
			FourRegs_[j] = (byte)(Convert.ToInt32(s) >> 1);
			s = I2CLowLevel.I2CStartStop(false);

			if (s != null)
				return " Read I2C Regs(9): " + s;
			return null;
		}

		/// <summary>
		/// Sends I2CAddr_ unchanged, the REGISTER_WRITE command and FourRegs_[0..3] in one
		/// transaction, returning at the first byte that is not acknowledged. Elements past index 3
		/// are ignored.
		/// </summary>
		private static string WriteI2CFourRegs(
			ref byte[] FourRegs_,
			byte I2CAddr_)
		{
			int j;
			string s = null;
			if (FourRegs_.Length < 4)
				return "Wrong Regs Length(2) " + FourRegs_.Length.ToString();

			// send  command
			s = I2CLowLevel.I2CStartStop(true);
			if (s != null)
				return " Write I2C Regs(0): " + s;

			s = I2CLowLevel.I2CSendByte(I2CAddr_, true);
			if (s.Length > 5)
				return " Write I2C Regs(1):" + s;
			j = Convert.ToInt32(s);

			if ((j & 1) != 0)
				return " Write I2C Regs(2): No ACK";

			s = I2CLowLevel.I2CSendByte((byte)MyI2Command.I2C_COMMAND_REGISTER_WRITE, true);
			if (s.Length > 5)
				return " Write I2C Regs(3):" + s;

			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " Write I2C Regs(4): No ACK";

			s = I2CLowLevel.I2CSendByte(FourRegs_[0], true);

			if (s.Length > 5)
				return " Write I2C Regs(5):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " Write I2C Regs(6): No ACK";

			s = I2CLowLevel.I2CSendByte(FourRegs_[1], true);
			if (s.Length > 5)
				return " Write I2C Regs(7):" + s;
			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " Write I2C Regs(8): No ACK";

			s = I2CLowLevel.I2CSendByte(FourRegs_[2], true);
			if (s.Length > 5)
				return " Write I2C Regs(9):" + s;

			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " Write I2C Regs(10): No ACK";	

			s = I2CLowLevel.I2CSendByte(FourRegs_[3], true);
			if (s.Length > 5)
				return " Write I2C Regs(11):" + s;

			j = Convert.ToInt32(s);
			if ((j & 1) != 0)
				return " Write I2C Regs(12): No ACK";

			s = I2CLowLevel.I2CStartStop(false);

			if (s != null)
				return " Write I2C Regs(13): " + s;
			return null;
		}

		/// <summary>
		/// Feeds NextByte_ least significant bit first into the 1-Wire CRC8 (x^8+x^5+x^4+1) held in
		/// OneWireCRC8_, and returns it. Starting from 0 with byte 0x01, the eight steps give 0x8C,
		/// 0x46, 0x23, 0x9D, 0xC2, 0x61, 0xBC, 0x5E, so the result is 0x5E.
		/// </summary>
		private static int Update1WireCRC8(int NextByte_)
		{
			//Based on DS2480B Datasheet

			int i;

			for (i = 0; i < 8; i++)
			{

				// The feedback bit is the CRC's low bit XOR the next data bit. Bit 0 of 0x118 is
				// clear, so XOR then shift equals shift then XOR 0x8C.
				if (((OneWireCRC8_ ^ NextByte_) & 1) != 0)
					OneWireCRC8_ ^= 0x118;

				// The value stays below 0x100 after the shift, because the XOR reaches at most bit
				// 8.
				OneWireCRC8_ >>= 1;
				NextByte_ >>= 1;

			}
			return (OneWireCRC8_ & 0xff);
		}

		#endregion




	}



}
