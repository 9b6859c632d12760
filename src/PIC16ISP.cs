/*
 * Carries out PIC16 programming steps (signature, erase, configuration and lock words, EEPROM and
 * code) on top of the PIC16LowLevel commands. Each step returns null on success or a prefixed
 * error string, except ChipConnect_GetSignature, which returns the signature text on success.
 * Low-level replies are strings that hold either a number or an error message, told apart by
 * length: more than five characters, or ten for the signature, counts as an error. Most reads pass
 * no address, so the order of calls decides which word is read.
 */
using System;

namespace ComProg
{
    internal class PIC16ISP : PIC16LowLevel
    {
        /// <summary>
        /// Byte address where the EEPROM image starts: EEPROMstartAddress in
        /// PIC16AddressDefault below.
        /// </summary>
        internal static uint EEPROMstart = (uint)PIC16AddressDefault.EEPROMstartAddress;
        internal static uint CONFIGstart = (uint)PIC16AddressDefault.CONFIGstartAddress;
        /// <summary>
        /// The last code word that ReadCode read at an even address; the following odd address
        /// takes its high byte from here. Before any even read, the initial value is used.
        /// </summary>
        internal static short LastReadedCodeWord_ = 16383;

        private enum PIC16AddressDefault : int
        {
            EEPROMstartAddress = 16896,
            CONFIGstartAddress = 16398,
        }

        /// <summary>
        /// Bit flags tested against ComProgExe.CommandParameter; LowVoltage switches
        /// ChipConnect_GetSignature between its two connection paths.
        /// </summary>
        public enum PIC16Parameter : int
        {
            EraseConfiguration = 1,
            LowVoltage = 2,
        }

        /// <summary>
        /// With LowVoltage set, the chip is reset and connected only when ChipConnected_ is false,
        /// and the connection is kept after the signature read. Without it, reset is switched on at
        /// every call and, after a good read, DirectResetON_HighVoltage_OFF_Connect runs; if that
        /// fails, its error replaces the signature. A reply longer than ten characters is returned
        /// as an error.
        /// </summary>
        public static string ChipConnect_GetSignature(bool ChipConnected_)
        {
            string error, result;
            if ((ComProgExe.CommandParameter & (uint)PIC16Parameter.LowVoltage) != 0)
            {
                if (!ChipConnected_)
                {
                    result = PIC16LowLevel.DirectResetON();
                    if (result != null)
                    {
                        return "Get Signature: Reset ON: " + result;
                    }
                    result = PIC16LowLevel.PIC16_ISP_Connect_to_Chip_MCHP();
                    if (result != null)
                    {
                        return " PIC16 ISP:" + result;
                    }
                    ComProgForm.OutToTraceTextBox(" PIC16 ISP: Chip Connect - Ok");
                }
            }
            else
            {
                result = PIC16LowLevel.DirectResetON();
                if (result != null)
                {
                    return "Get Signature: Reset ON: " + result;
                }
            }
            result = PIC16LowLevel.PIC16_ISP_Get_Signature();
            if (result.Length > 10)
            {
                return "Get Signature: " + result;
            }
            if ((ComProgExe.CommandParameter & (uint)PIC16Parameter.LowVoltage) == 0)
            {
                error = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
                if (error != null)
                {
                    return "PIC16 ISP: " + error;
                }
            }
            return result;
        }

        /// <summary>
        /// Erases, waits a fixed 100 ms whatever the outcome, then treats an erase reply that is
        /// null or at most five characters long as success and reconnects.
        /// </summary>
        public static string ChipErase(bool EraseConfig_)
        {
            string error = PIC16LowLevel.PIC16_ISP_ChipErase(EraseConfig_);
            ComProgLowLeveLSPI.SPI_Delay_ms(100);
            if (error != null && error.Length > 5)
            {
                return " PIC16 ISP: " + error;
            }
            error = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
            if (error != null)
            {
                return " PIC16 ISP: " + error;
            }
            return null;
        }

        /// <summary>
        /// First steps past the configuration words with one read per two bytes of FuseLength_,
        /// starting with Read_Configuration_Word. It then reads one word per two bytes of
        /// CaliData_, with the low byte going to even and the high byte to odd indexes. Example:
        /// FuseLength_ 4 and a 2-byte CaliData_ give two skip reads and one data read.
        /// </summary>
        public static string ReadCalibrationData(int FuseLength_, ref byte[] CaliData_)
        {
            int index;
            string result = null;
            for (index = 0; index < FuseLength_; index += 2)
            {
                if (index == 0)
                {
                    result = PIC16LowLevel.PIC16_ISP_Read_Configuration_Word();
                }
                else
                {
                    result = PIC16LowLevel.PIC16_ISP_Read_Word_Increment_Address();
                }
                if (result.Length > 5)
                {
                    return "PIC16 ISP:" + Environment.NewLine + " Read Calibration:" + Environment.NewLine + " Skip Configuration: " + result;
                }
            }
            if (CaliData_ != null)
            {
                for (index = 0; index < CaliData_.Length; index++)
                {
                    if ((index & 1) != 0)
                    {
                        CaliData_[index] = (byte)(Convert.ToInt32(result) >> 8);
                    }
                    else
                    {
                        result = PIC16LowLevel.PIC16_ISP_Read_Word_Increment_Address();
                        if (result.Length > 5)
                        {
                            return "PIC16 ISP:" + Environment.NewLine + " Read Calibration: " + result;
                        }
                        CaliData_[index] = (byte)Convert.ToInt32(result);
                    }
                }
            }
            result = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
            if (result != null)
            {
                return "PIC16 ISP: " + result;
            }
            return null;
        }

        /// <summary>
        /// Reads one word per two bytes of FuseData_, the first with Read_Configuration_Word and
        /// the rest with the incrementing read. Example: a reply of "12345" stores 57 at the even
        /// index and 48 at the odd one, since 12345 = 48 * 256 + 57. A null array reads nothing but
        /// still reconnects.
        /// </summary>
        public static string ReadFuse(ref byte[] FuseData_)
        {
            int index;
            string result = null;
            for (index = 0; FuseData_ != null && index < FuseData_.Length; index++)
            {
                if ((index & 1) != 0)
                {
                    FuseData_[index] = (byte)(Convert.ToInt32(result) >> 8);
                }
                else
                {
                    if (index == 0)
                    {
                        result = PIC16LowLevel.PIC16_ISP_Read_Configuration_Word();
                    }
                    else
                    {
                        result = PIC16LowLevel.PIC16_ISP_Read_Word_Increment_Address();
                    }
                    if (result.Length > 5)
                    {
                        return "PIC16 ISP: Read Fuse: " + result;
                    }
                    FuseData_[index] = (byte)Convert.ToInt32(result);
                }
            }
            result = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
            if (result != null)
            {
                return "PIC16 ISP: " + result;
            }
            return null;
        }

        /// <summary>
        /// Writes FuseData_ as little-endian words and passes the byte index to
        /// PIC16_ISP_WriteConfiguration. An odd-length array gets 255 as the high byte of its last
        /// word (65280 plus the low byte). After each word it waits three times MaxWriteTimeout_ms
        /// and sends end-programming, whose reply is ignored when it contains "Not defined". A null
        /// array does nothing and returns null.
        /// </summary>
        public static string WriteFuse(ref byte[] FuseData_)
        {
            byte index;
            int word;
            string result = null;
            if (FuseData_ == null)
            {
                return null;
            }
            for (index = 0; index < FuseData_.Length; index += 2)
            {
                word = 65280;
                if (1 + index < FuseData_.Length)
                {
                    word = FuseData_[1 + index] << 8;
                }
                word += FuseData_[index];
                result = PIC16LowLevel.PIC16_ISP_WriteConfiguration(word, index);
                ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
                ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
                ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
                if (result != null && result.Length > 5)
                {
                    return " PIC16 ISP: Write Fuse (" + index.ToString() + " ): " + result;
                }
                result = PIC16LowLevel.PIC16_ISP_End_Programming();
                if (result != null && result.IndexOf("Not defined") == -1)
                {
                    return " PIC16 ISP:" + result;
                }
            }
            result = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
            if (result != null)
            {
                return "PIC16 ISP: " + result;
            }
            return null;
        }

        /// <summary>
        /// Reads lock word 0 and spreads it over LockData_, lowest byte first; a reply of "12345"
        /// gives 57 and 48 for a 2-byte array.
        /// </summary>
        public static string ReadLock(ref byte[] LockData_)
        {
            int index, lockWord;
            string result = PIC16LowLevel.PIC16_ISP_ReadLock(0);
            if (result.Length > 5)
            {
                return "PIC16 ISP: Read Lock: " + result;
            }
            lockWord = Convert.ToInt16(result);
            if (LockData_ != null)
            {
                for (index = 0; index < LockData_.Length; index++)
                {
                    LockData_[index] = (byte)(lockWord >> 8 * index);
                }
            }
            result = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
            if (result != null)
            {
                return "PIC16 ISP: " + result;
            }
            return null;
        }

        /// <summary>
        /// Builds the lock word the way WriteFuse builds a word, reads the configuration word,
        /// reconnects, and writes the AND of the two at index 0. A set bit in the lock word keeps
        /// the configuration bit, and a zero bit clears it. Example: a single lock byte 0 gives
        /// 65280, and 65280 AND 12345 = 12288.
        /// </summary>
        public static string WriteLock(ref byte[] LockData_)
        {
            int configWord, lockWord;
            string result = null;
            if (LockData_ == null)
            {
                return null;
            }
            lockWord = 65280;
            if (LockData_.Length > 1)
            {
                lockWord = LockData_[1] << 8;
            }
            lockWord += LockData_[0];
            result = PIC16LowLevel.PIC16_ISP_Read_Configuration_Word();
            if (result.Length > 5)
            {
                return "PIC16 ISP: Write Lock: Read Fuse: " + result;
            }
            configWord = Convert.ToInt32(result);
            result = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
            if (result != null)
            {
                return "PIC16 ISP: Write Lock: " + result;
            }
            ComProgLowLeveLSPI.SPI_Delay_ms(100);
            lockWord &= configWord;
            result = PIC16LowLevel.PIC16_ISP_WriteConfiguration(lockWord, 0);
            ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
            ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
            ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
            if (result != null && result.Length > 5)
            {
                return " PIC16 ISP: Write Lock: " + result;
            }
            result = PIC16LowLevel.PIC16_ISP_End_Programming();
            if (result != null && result.IndexOf("Not defined") == -1)
            {
                return " PIC16 ISP:" + result;
            }
            result = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
            if (result != null)
            {
                return "PIC16 ISP: " + result;
            }
            return null;
        }

        /// <summary>
        /// Called once per byte address. Odd addresses are set to 0 without touching the chip, and
        /// even addresses read one byte with the incrementing read, so calls must go in ascending
        /// order. EEPROM_Address_ must lie inside EEPROMData_.
        /// </summary>
        internal static string ReadEEPROM(ref byte[] EEPROMData_, uint EEPROM_Address_)
        {
            if ((EEPROM_Address_ & 1u) == 1u)
            {
                EEPROMData_[EEPROM_Address_] = 0;
            }
            else
            {
                string result = PIC16LowLevel.PIC16_ISP_ReadEEPROMByte_Increment_Address();
                if (result != null && result.Length > 5)
                {
                    return " PIC16 ISP: EEPROM ( " + EEPROM_Address_.ToString() + " ): " + result;
                }
                EEPROMData_[EEPROM_Address_] = Convert.ToByte(result);
            }
            return null;
        }

        /// <summary>
        /// Writes only at even addresses; odd ones return null at once. The wait after a write is
        /// three times MaxWriteTimeout_ms when that is below 10, otherwise one: 4 ms gives 12 ms,
        /// and 20 ms gives 20 ms.
        /// </summary>
        public static string WriteEEPROM(uint EEPROM_Address_, ref byte[] EEPROMData_)
        {
            string result = null;
            if ((EEPROM_Address_ & 1u) == 0u)
            {
                result = PIC16LowLevel.PIC16_ISP_WriteEEPROMByte(EEPROM_Address_, EEPROMData_[EEPROM_Address_]);
                if (ComProgExe.MaxWriteTimeout_ms < 10)
                {
                    ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
                    ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
                }
                ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
            }
            if (result != null && result.Length > 5)
            {
                return " PIC16 ISP: EEPROM ( " + EEPROM_Address_.ToString() + " ) : " + result;
            }
            return null;
        }

        /// <summary>
        /// Uses the same even/odd scheme as ReadEEPROM, but an odd address stores the high byte of
        /// LastReadedCodeWord_. An address at or past the end of the array returns an error without
        /// reading.
        /// </summary>
        public static string ReadCode(ref byte[] CodeData_, uint Code_Address_)
        {
            string result = null;
            if (Code_Address_ < CodeData_.Length)
            {
                if ((Code_Address_ & 1u) != 0u)
                {
                    CodeData_[Code_Address_] = (byte)(LastReadedCodeWord_ >> 8);
                }
                else
                {
                    result = PIC16LowLevel.PIC16_ISP_ReadCodeWord();
                    if (result != null && result.Length > 5)
                    {
                        return " PIC16 ISP: Read Code ( " + Code_Address_.ToString() + " ) : " + result;
                    }
                    LastReadedCodeWord_ = Convert.ToInt16(result);
                    CodeData_[Code_Address_] = (byte)LastReadedCodeWord_;
                    result = null;
                }
            }
            else
            {
                result = " PIC16 ISP: Read Code Error: " + Code_Address_.ToString();
            }
            return result;
        }

        /// <summary>
        /// Reads ChipCodePageSize / 2 words from the chip's current address; Code_Address_ only
        /// places them in CodeData_ and labels errors. Bytes that fall past the end of the array
        /// are dropped, but their words are still read, so the chip address advances by a full
        /// page. Example: a page size of 8 gives four reads.
        /// </summary>
        public static string ReadCodePage(ref byte[] CodeData_, uint Code_Address_)
        {
            int offset;
            int word = 0;
            for (offset = 0; offset < ComProgExe.ChipCodePageSize; offset += 2)
            {
                string result = PIC16LowLevel.PIC16_ISP_ReadCodeWord();
                if (result != null && result.Length > 5)
                {
                    return " PIC16 ISP: Code ( " + Code_Address_.ToString() + " ) : " + result;
                }
                word = Convert.ToInt16(result);
                if (Code_Address_ + offset < CodeData_.Length)
                {
                    CodeData_[Code_Address_ + offset] = (byte)word;
                }
                if (Code_Address_ + offset + 1L < CodeData_.Length)
                {
                    CodeData_[Code_Address_ + offset + 1L] = (byte)(word >> 8);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the page one word per two bytes, passing the page start plus offset. When the
        /// page would run past the end of the array, it returns null without writing: a 100-byte
        /// array, address 96 and page size 8 give 100 &lt; 104.
        /// </summary>
        public static string WriteCodePage(ref byte[] CodeData_, uint Code_Address_, ushort Code_PageSize_)
        {
            for (ushort offset = 0; offset < Code_PageSize_; offset += 2)
            {
                string result;
                if (CodeData_.Length >= Code_Address_ + Code_PageSize_)
                {
                    result = PIC16LowLevel.PIC16_ISP_WriteCodeWord(ref CodeData_, Code_Address_ + offset, Code_PageSize_);
                    // Any reply other than "Ok" leads to a wait and an end-programming command.
                    // The write then fails if that command returns text without "Not defined",
                    // or if the word write itself failed.
                    if (result == "Ok")
                    {
                        result = null;
                    }
                    else
                    {
                        ComProgLowLeveLSPI.SPI_Delay_ms(ComProgExe.MaxWriteTimeout_ms);
                        string end_ = PIC16LowLevel.PIC16_ISP_End_Programming();
                        if (end_ != null && end_.IndexOf("Not defined") == -1)
                        {
                            return " PIC16 ISP:" + end_;
                        }
                    }
                }
                else
                {
                    return null;
                }
                if (result != null)
                {
                    return " PIC16 ISP: Code ( " + Code_Address_.ToString() + " ) : " + result;
                }
            }
            return null;
        }
    }
}
