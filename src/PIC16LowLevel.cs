/*
 * Runs PIC16 in-circuit programming sequences made of 6-bit commands and 22-bit data frames sent
 * by SendDataUp32, with data read back 8 bits at a time through SendDataNbit. Each sequence enters
 * programming mode first, by sending 0x16 when the LowVoltage parameter is set and by the
 * high-voltage entry otherwise. PC_Location_ records what the last sequence left the chip
 * positioned at. Code and EEPROM reads and writes check it, so consecutive calls of one kind skip
 * re-entry and only step the address, while a call of another kind starts over. Chip-name checks
 * decide whether the bulk-erase, begin and end steps send anything.
 */
using System;
using System.Windows.Forms;

// Any functions are defined at a low-level aot in hardware terms. 
// They will be up to the user to change to his hardware. 
// This program is for an RS232 serial port, in this example. 
// This can be converted to USB, or other port.
// -------------------------------

// PIC-16bit program Modes:
namespace ComProg
{
    class PIC16LowLevel : ComProgLowLeveLSPI
    {
        /// <summary>
        /// Each value names the last kind of sequence run. DefaultLocation follows a fresh entry,
        /// IDLocation follows the move into the configuration region, and the read/write values let
        /// the next call of the same kind continue without re-entry.
        /// </summary>
        enum LocationSelect_ // PIC16_Location_ constants
        {
            DefaultLocation,
            IDLocation,
            ReadDataLocation,
            WriteDataLocation,
            ReadCodeLocation,
            WriteCodeLocation
        };

        protected static string PIC16LowlevelType;

        /// <summary>
        /// Shared by every sequence in this class and reset by the two entry wrappers below.
        /// </summary>
        static LocationSelect_ PC_Location_;
        public static string ChipRevision;

        
        // ---------------------------------------
        // PIC16 PROGRAM LOW-LEVEL FUNCTIONS:
        // ---------------------------------------
        // Reset, Programming On
        internal static string DirectResetON()
        {
            // Hiding the base method lets calls from this class clear PC_Location_, so the next
            // read or write re-enters programming mode.
            PC_Location_ = LocationSelect_.DefaultLocation;
            return ComProgLowLeveLSPI.DirectResetON();
        }

        // Enter programming mode with high voltage on MCLR.
        public static string ProgrammingON_HighVoltage_ON_Connect()
        {
            // Clearing the location here makes every high-voltage entry, including the ones inside
            // the read and write methods, restart from DefaultLocation.
            PC_Location_ = LocationSelect_.DefaultLocation;
            return ComProgLowLeveLSPI.ProgrammingON_HighVoltage_ON_Connect();
        }


        // ------------------------------
        // PIC16: Connect To Chip - Latches MSB/first
        // ------------------------------
        protected static string PIC16_ISP_Connect_to_Chip_MCHP()
        {
            string str;
            // The two values go out as 16 and then 17 bits, in that order; an error on the first
            // stops before the second.
            str = SendDataUp32(0x4850, 16); // "HP"
            if (str != null)
            {
                return ("Chip Connect(1): " + str);
            }

            str = SendDataUp32(0x4D43, 17); // "MC"
            if (str != null)
            {
                return ("Chip Connect(2): " + str);
            }

            return null;
        }


        protected static string PIC16_ISP_Increment_Address_Six()
        {
            int i;
            string returnStr = null;
            // 0x6186 holds command 6 in each of its three 6-bit groups (6, 6, 6 from the low end).
            // One 18-bit send is therefore three increments, and the two passes step the address
            // six times.
            for (i = 0; i < 2; i++)
            {
                returnStr = SendDataUp32(0x6186, 18);
                if (returnStr != null)
                {
                    break;
                }
            }

            return returnStr;
        }
        
        // ------------------------
        // PIC16: Signature Read
        // ------------------------
        protected static string PIC16_ISP_Get_Signature()
        {
            string reply;

            // Frame layout used throughout: the command sits in the low 6 bits, and the 16 bits
            // above it carry a 14-bit value shifted left by one. 0x1FFF80 is command 0 with the
            // value 0x3FFF, after which the code records IDLocation.
            reply = SendDataUp32(0x1FFF80, 22);
            if (reply != null)
            {
                return ("Signature Read(1): " + reply);
            }

            PC_Location_ =LocationSelect_.IDLocation;
            // After six increments, the read below returns the word at offset six from the region
            // start and steps past it.
            reply = PIC16_ISP_Increment_Address_Six();
            if (reply != null)
            {
                return ("Signature Read: " + reply);
            }

            reply = PIC16_ISP_Read_Word_Increment_Address();
            if (reply.Length > 5)
            {
                return ("Signature " + reply);
            }



            // The decimal word text is parsed again and shown as eight hex digits: "12288" becomes
            // "00003000".
            return (Convert.ToInt32 (reply).ToString("X8"));
        }


        // ------------------------
        // PIC16: Erase Options (chip Erase only here)
        // ------------------------
        protected static string PIC16_ISP_ChipErase(bool EraseConfig_)
        {
            string errorMessage;

            // Must Do a Programming ON sequence(Key Sequence + MCLR to high):
            Line_Level_Init_State();

            // LowVoltage selects 0x16 as the entry; otherwise the high-voltage entry runs, which
            // also clears PC_Location_.
            if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
            {
                errorMessage = SendDataUp32(0x16, 6);
            }
            else
            {
                errorMessage = ProgrammingON_HighVoltage_ON_Connect();
            }
            if (errorMessage != null)
            {
                return ("Chip Erase(0):" + errorMessage);
            }

            // Set explicitly because the low-voltage entry does not pass through the wrapper that
            // clears it.
            PC_Location_ =LocationSelect_.DefaultLocation;

            // Command 2 with 0x3FFF is sent in every case, before the erase choice is made.
            errorMessage =SendDataUp32(0x1FFF82, 22);
            if (errorMessage != null)
            {
                return("Chip Erase(load): "+errorMessage);
            }
            // With EraseConfig_, command 0 moves to the configuration region first. The bulk erase
            // setup then returns "Ok" for chips it handles, and only begin programming follows,
            // skipping command 9. It returns null for other chips, which fall through to command
            // 9, or it returns an error.
            if (EraseConfig_)
            {
                errorMessage = SendDataUp32(0x1FFF80, 22);
                if (errorMessage != null)
                {
                    return("Chip Erase(1): "+errorMessage);
                }

                errorMessage = PIC16_ISP_Bulk_Erase_Setup();
                if (errorMessage != null)
                {
                    if (errorMessage != "Ok")
                    {
                        return("Chip Erase(2): " + errorMessage);
                    }

                    errorMessage = PIC16_ISP_Begin_Programming();
                    if (errorMessage != null)
                    {
                        return("Chip Erase(3): " + errorMessage);
                    }

                    PC_Location_ =LocationSelect_.IDLocation;
                    return null;
                }

                PC_Location_ =LocationSelect_.IDLocation;
            }

            


            // Erase all with Config
            errorMessage = SendDataUp32(9, 6);
            if (errorMessage != null)
            {
                return("Chip Erase(5): " + errorMessage);
            }


            // Begin programming sends command 8 only for PIC16F84 and PIC16F62 names. Other PIC16F
            // names get null with nothing sent, and non-PIC16F names fail here after the erase
            // command has already gone out.
            errorMessage = PIC16_ISP_Begin_Programming();
            if (errorMessage != null)
            {
                return("Chip Erase(6): " + errorMessage);
            }


            return null;
        }


        // ------------------------
        // PIC16: EEPROM Erase (in this case RAM Erasae cannot be used to erase EEPROM directly).
        // ------------------------
        protected static string PIC16_ISP_ChipEEPROM_Erase()
        {
            string errorMessage;

            // Must Do a Programming ON sequence(Key Sequence + MCLR to high):
           Line_Level_Init_State();
            if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
            {
                errorMessage = SendDataUp32(0x16, 6);
            }
            else
            {
                errorMessage = ProgrammingON_HighVoltage_ON_Connect();
            }
            if (errorMessage != null)
            {
                return("Erase Data Memory(0):" + errorMessage);
            }


            // Location returns to Default, so the next EEPROM or code access re-enters programming
            // mode.
            PC_Location_ =LocationSelect_.DefaultLocation;


            // EE Erase command
            errorMessage =SendDataUp32(11, 6);
            // Only command 11 is sent; no begin-programming command follows it in this method.
            if (errorMessage != null)
            {
                return("Erase Data Memory(1): " + errorMessage);
            }



            return null;
        }


        // ------------------------
        // PIC16: Configuration Read
        // ------------------------
        protected static string PIC16_ISP_Read_Configuration_Word()
        {
            string errorMessage;


            // Must Do a Programming ON sequence(Key Sequence + MCLR to high):
            Line_Level_Init_State();
            if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
            {
                errorMessage = SendDataUp32(0x16, 6);
            }
            else
            {
                errorMessage = ProgrammingON_HighVoltage_ON_Connect();
            }
            if (errorMessage != null)
            {
                return ("Read Configuration(0):" + errorMessage);
            }


            PC_Location_ =LocationSelect_.DefaultLocation;


            errorMessage =SendDataUp32(0x1FFF80, 22); // Now Load the Address

            if (errorMessage != null)
            {
                return ("Read Configuration(1): " + errorMessage);
            }



            PC_Location_ =LocationSelect_.IDLocation;

            errorMessage = PIC16_ISP_Increment_Address_Six();
            if (errorMessage != null)
            {
                return ("Read Configuration(2): " + errorMessage);
            }


            // One more increment puts the read at the seventh word after the region start.
            errorMessage = SendDataUp32(6, 6);
            if (errorMessage != null)
            {
                return ("Read Configuration(3): " + errorMessage);
            }


            // The result is the five-digit decimal word, for example "16383" for an all-ones
            // 14-bit word.
            errorMessage =PIC16_ISP_Read_Word_Increment_Address();
            if (errorMessage.Length > 5)
            {
                return("Read Configuration(4): " + errorMessage);
                
            }

            return errorMessage;
        }


        // ------------------------
        // PIC16: Configuration Write
        // ------------------------
        protected static string PIC16_ISP_WriteConfiguration(int Configuration_, byte ConfigAddress_)
        {
            int i;
            string errorMessage;

            // Open Configuration Memory
            Line_Level_Init_State();

            // Must Do a Programming ON sequence(Key Sequence + MCLR to high):
            if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
            {
                errorMessage = SendDataUp32(0x16, 6);
            }
            else
            {
                errorMessage = ProgrammingON_HighVoltage_ON_Connect();
            }
            if (errorMessage != null)
            {
                return ("Write Configuration(0):" + errorMessage);
            }


            PC_Location_ =LocationSelect_.DefaultLocation;

            errorMessage =SendDataUp32(0x1FFF80, 22); // Now Load the Address
            if (errorMessage != null)
            {
                return ("Write Configuration(1): " + errorMessage);
            }


            PC_Location_ =LocationSelect_.IDLocation;
            errorMessage = PIC16_ISP_Increment_Address_Six();
            if (errorMessage != null)
            {
                return ("Write Configuration(2): " + errorMessage);
            }


            // Now just send the required number of increments: 
            ConfigAddress_ >>=  1;
            // ConfigAddress_ counts bytes, two per word: it is halved and then one is added. So 0
            // and 1 give one increment, the same word Read_Configuration_Word reads, and 2 gives
            // two.
            ConfigAddress_++;
            for (i = 0; i < ConfigAddress_; i++)
            {
                errorMessage = SendDataUp32(6, 6);
                if (errorMessage != null)
                {
                    return ("Write Configuration(" + (3 + i) + "): " + errorMessage);
                }
            }

            // Only 14 bits are kept. For 0x1234 the shift gives 0x2468, and the frame is 0x91A02,
            // with command 2 in its low bits.
            Configuration_ &= 0x3FFF;
            Configuration_ <<= 1; // Write Information shifted one bit to the lest
            errorMessage = SendDataUp32(((uint)Configuration_ << 6) + 2, 22); // Load data
            if (errorMessage != null)
            {
                return ("Write Configuration(8): " + errorMessage);
            }



            // Command 8 follows the load, as it does for a code word write.
            errorMessage =SendDataUp32(8, 6);
            if (errorMessage != null)
            {
                return ("Write Configuration(9): " + errorMessage);
            }


            return null;
        }


        // ------------------------
        // Read Lock: Read Memories - direct location read.
        // ------------------------
        protected static string PIC16_ISP_ReadLock(byte ReadLockAddress)
        {
            string Message;

            // Runs the full configuration read, including a fresh programming-mode entry.
            Message = PIC16_ISP_Read_Configuration_Word();
            if (Message.Length > 5)
            {
                return ("Read Lock: " + Message);
            }
            // Parsing and printing again drops the leading zeros of the five-digit text: "00127"
            // becomes "127".
            return Convert.ToInt16(Message).ToString();
        }

        // ----------------------------------------------------------------
        //        EEPROM Read Back with increment:
        // ----------------------------------------------------------------
        protected static string PIC16_ISP_ReadEEPROMByte_Increment_Address()
        {
            string getStr;
            int temp;


            // Only the first read after any other kind of call re-enters programming mode.
            // Consecutive reads continue from the address the previous read incremented to.
            if (PC_Location_ !=LocationSelect_.ReadDataLocation)
            {
                if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
                {
                    getStr = SendDataUp32(0x16, 6);
                }
                else
                {
                    getStr = ProgrammingON_HighVoltage_ON_Connect();
                }
                if (getStr != null)
                {
                    return ("Read EEPROM(0): " + getStr);
                }
                PC_Location_ =LocationSelect_.DefaultLocation;
            }

            // EE data read
            getStr = SendDataUp32((uint)5, 6);
            if (getStr != null)
            {
                return ("Read EEPROM(1): " + getStr);
            }

            // Read back Databytes Bits:
            PC_Location_ =LocationSelect_.ReadDataLocation;

            // Read Back before incement
            getStr = SendDataNbit(0xFF, 8);
            if (getStr.Length > 5)
            {
                return("Read EEPROM(2): " + getStr);
            }
            temp = Convert.ToInt16(getStr);
            getStr = SendDataNbit(0xFF, 8);
            if (getStr.Length > 5)
            {
                return("Read EEPROM(3): " + getStr);
            }

            // The 16 bits come back as a low byte then a high byte. With SCK on inverted TxD they
            // are joined directly. Otherwise the first two bits read are dropped and the high byte
            // is placed at bit 6: low 0x54 and high 0x01 give 0x15 + 0x40 = 0x55.
            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                temp += Convert.ToInt16(getStr) << 8;
            }
            else
            {
                temp >>= 2;
                temp += Convert.ToInt16(getStr) << 6;
            }


            // Now increment address by one location:;
            getStr = SendDataUp32(0x006, 6);
            if (getStr != null)
            {
                return ("Read EEPROM(4): " + getStr);
            }

            // Only the low 8 bits are data; the reply is three decimal digits, for example "085"
            // for 0x55.
            temp &= 0xFF;
            return temp.ToString("D3");
        }

        // -------------------------
        // PIC16: EEPROM Write Base
        // Datatype uint for Hex address
        // -------------------------
        protected static string PIC16_ISP_WriteEEPROMByte(uint ByteAddress, byte EEData)
        {
            uint temp;
            string Message;
            // Set Address:
            if (PC_Location_ !=LocationSelect_.WriteDataLocation)
            {
                // The first write after any other kind of call enters programming mode and writes
                // at the entry position. Each following write increments first, so successive
                // calls fill successive locations.
                if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
                {
                    Message = SendDataUp32(0x16, 6);
                }
                else
                {
                    Message = ProgrammingON_HighVoltage_ON_Connect();
                }
                if (Message != null)
                {
                    return ("Write EEPROM(0): " + Message);
                }

                PC_Location_ =LocationSelect_.DefaultLocation;
            }
            else
            {
                // Increment Address
                Message = SendDataUp32(0x06, 6);
                if (Message != null)
                {
                    return ("Write EEPROM(1): " + Message);
                }
            }



            // The data byte takes the low 8 bits of a 14-bit value whose upper six bits are set.
            // 0x5A gives 0x3F5A, which becomes 0x7EB4 after the shift, with command 3 in the low
            // bits of the frame.
            temp = (0x3F00 | (uint)EEData) << 1;

            Message = SendDataUp32((temp << 6) + 0x03, 22);
            if (Message != null)
            {
                return ("Write EEPROM(2): " + Message);
            }

            PC_Location_ =LocationSelect_.WriteDataLocation;

            Message = SendDataUp32(0x08, 6);
            if (Message != null)
            {
                return ("Write EEPROM(3): " + Message);
            }
            return null;
        }



        // ------------------------
        // PIC16: Read Code Mem
        // ------------------------
        protected static string PIC16_ISP_ReadCodeWord()
        {
            string errorMessage;


            // Same continuation rule as the EEPROM read. The location is set only after a
            // successful read, so a failed read makes the next call re-enter.
            if (PC_Location_ !=LocationSelect_.ReadCodeLocation)
            {
                if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
                {
                    errorMessage = SendDataUp32(0x16, 6);
                }
                else
                {
                    errorMessage = ProgrammingON_HighVoltage_ON_Connect();
                }
                if (errorMessage != null)
                {
                    return ("Read Code(0): " + errorMessage);
                }
                PC_Location_ =LocationSelect_.DefaultLocation;
            }

            errorMessage =PIC16_ISP_Read_Word_Increment_Address();
            if (errorMessage.Length > 5)
            {
                return("Read Code(1): " + errorMessage);
                
            }

            PC_Location_ =LocationSelect_.ReadCodeLocation;

            return errorMessage;
        }


        // ------------------------------------------------------
        // PIC16 Instruction (14-bit)
        //      Reads the current word, then increments the address.
        // ------------------------------------------------------
        protected static string PIC16_ISP_Read_Word_Increment_Address()
        {
            string Message, MessageByte;
            int xbits;



            // Read current Word:
            Message = SendDataUp32(4, 6);
            if (Message != null)
            {
                return ("Read Word(C): " + Message);
            }



            // Command 4 is followed by two 8-bit reads that hold the 16-bit field, low byte first.
            MessageByte = SendDataNbit(0xFF, 8);
            if (MessageByte.Length > 5)
            {
                return("Read Word(L): " + MessageByte);
            }
            xbits = Convert.ToInt16(MessageByte);

            MessageByte = SendDataNbit(0xFF, 8);
            if (MessageByte.Length > 5)
            {
                return("Read Word(H): " + MessageByte);
            }


            // Normal wiring drops the first two bits read and places the second byte at bit 6: low
            // 0xFC and high 0xFF give 63 + 16320 = 16383, the all-ones 14-bit word. Inverted TxD
            // joins the two bytes whole, and the 14-bit mask below then applies.
            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                xbits += Convert.ToInt16(MessageByte) << 8;
            }
            else
            {
                // Normal case: cut off the bottom two bits of the read.
                xbits >>= 2;
                xbits += Convert.ToInt16(MessageByte) << 6;
            }

            xbits &= 0x3FFF;
            
            
            // Now increment to start of next word:
            Message = SendDataUp32(6, 6);

            // At 9600 baud or below, the increment gets 10 ms more before the method returns; its
            // error is checked only after that wait.
            if (ComProgForm.refComProgSerialPort.BaudRate <= 9600)
            {
                SPI_Delay_ms(10);
            }

            if (Message != null)
            {
                return ("Read Word(inc address): " + Message);
            }
            // Five zero-padded digits keep the text under the six characters that callers treat as
            // an error.
            return xbits.ToString("D5");
        }




        // -----------------------
        // PIC16: Code Write
        // ------------------------
        protected static string PIC16_ISP_WriteCodeWord(ref byte[] CodeData_, uint Word_Address_, ushort CodePageSize_)
        {
            uint codeWord;
            string errorMessage;

            // A null buffer does nothing and returns null, the same result as a written word.
            if (CodeData_ == null)
            {
                return null;
            }

            // Word_Address_ is a byte index: the word is CodeData_[Word_Address_] as the low byte
            // and [Word_Address_ + 1] as the high byte. With a 4-byte buffer, index 2 is the last
            // one accepted.
            if (Word_Address_ + 1 >= CodeData_.Length)
            {
                return ("Write Word: Address Error");
            }

            // The chip address is never loaded from Word_Address_. The first write after another
            // kind of call writes at the entry position, and each later call increments once
            // first, so successive calls write successive chip words.
            if (PC_Location_ !=LocationSelect_.WriteCodeLocation)
            {
                if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
                {
                    errorMessage = SendDataUp32(0x16, 6);
                }
                else
                {
                    Line_Level_Init_State();
                    errorMessage = ProgrammingON_HighVoltage_ON_Connect();
                }
                if (errorMessage != null)
                {
                    return ("Write Word(0): " + errorMessage);
                }

                PC_Location_ =LocationSelect_.DefaultLocation;
            }
            else
            {
                // Increment address
                errorMessage =SendDataUp32(0x06, 6);
                if (errorMessage != null)
                {
                    return("Write Word(inc address): " + errorMessage);
                }
            }

            // Load DataSet:
            codeWord = (uint)(CodeData_[Word_Address_ + 1] << 8);
            codeWord += (CodeData_[Word_Address_]);

            // Bytes 0xFF, 0x3F give 0x3FFF, which shifts to 0x7FFE, equal to 0x7FFF - 1, so the
            // word is skipped as blank. Any other value is loaded with command 2 and programmed.
            codeWord &= 0x3FFF;
            codeWord <<= 1;

            // Blank words are skipped:
            if(codeWord != (0x7FFF - 1))
            {
                errorMessage = SendDataUp32((codeWord << 6) + 2, 22); // Load data
                if (errorMessage != null)
                {
                    return ("Write Word: " + errorMessage);
                }



                // Command 8 goes out as five bits, followed by a separate single zero bit.
                errorMessage = SendDataUp32(8, 5);
                if (errorMessage != null)
                {
                    return("Write Word(P'): " + errorMessage);
                }


                errorMessage = SendDataUp32(0, 1);
                if (errorMessage != null)
                {
                    return("Write Word(P\"): " + errorMessage);
                }

                // codeWord is reused as a marker. 1 means a program cycle was done.
                codeWord = 1;
            }

            // Set for skipped blank words as well, so the next call still increments past them and
            // chip and buffer stay in step.
            PC_Location_ =LocationSelect_.WriteCodeLocation;


            // PIC16_Finalise_Action always returns null, so this step cannot fail.
            errorMessage = PIC16_Finalise_Action();
            if (errorMessage != null)
            {
                return ("Write Word(F): " + errorMessage);
            }


            // The shifted word is always even, so 1 can only be the marker. A written word returns
            // null and a skipped blank word returns "Ok".
            if (codeWord != 1)
            {
                return "Ok";
            }
            else
            {
                return null;
            }
        }







        // -----------------------
        // ERASE OPTIONS:
        // -----------------------

        protected static string PIC16_ISP_Bulk_Erase_Setup()
        {
            int i;
            string currentChipName;

            // Only the exact, case-sensitive "PIC16F84" skips the name check. Other names are
            // upper-cased and need "PIC16" then 'F', or an error is returned. The setup runs only
            // when the next two characters are '6' and '2': "pic16f628" runs it, while "PIC16F877"
            // returns null with nothing sent.
            if (ComProgExe.ChipName != "PIC16F84")
            {
                currentChipName = ComProgExe.ChipName.ToUpper();

                i = currentChipName.IndexOf("PIC16");
                if (i == -1)
                {
                    return (" Bulk Erase Setup: Not defined for " + ComProgExe.ChipName);
                }
                if (currentChipName.Length < 8)
                {
                    return (" Bulk Erase Setup: Not defined for " + ComProgExe.ChipName);
                }
                i += 5;

                if (currentChipName[i] != 'F')
                {
                    return (" Bulk Erase Setup: Not defined for " + ComProgExe.ChipName);
                }
                i++;

                if (currentChipName[i] != '6')
                {
                    return null;
                }
                i++;
                if (currentChipName[i] != '2')
                {
                    return null;
                }
            }



            // Special Setup Bulk Erase with Configuration Bits Protection:

            string errorMessage = PIC16_ISP_Increment_Address_Six();
            if (errorMessage != null)
            {
                return (" Bulk Erase Setup(2): " + errorMessage);
            }
            
            // Bulk:

            errorMessage = SendDataUp32(0x06, 6);
            if (errorMessage != null)
            {
                return (" Bulk Erase Setup(3): " + errorMessage);
            }

            errorMessage = SendDataUp32(0x01, 6);
            if (errorMessage != null)
            {
                return (" Bulk Erase Setup(4): " + errorMessage);
            }

            // The "Ok" returned after this last command tells PIC16_ISP_ChipErase to skip its own
            // erase command 9.
            errorMessage = SendDataUp32(0x07, 6);
            if (errorMessage != null)
            {
                return (" Bulk Erase Setup(5): " + errorMessage);
            }

            // End of the Bulk Erase Setup
            return "Ok";
        }


        // ------------------------
        // PIC16: BEGIN Programming
        // ------------------------
        protected static string PIC16_ISP_Begin_Programming()
        {
            int i;
            string currentChipName;

            // Same name filter as the bulk erase setup: only PIC16F84 and PIC16F62 names get
            // command 8, and other PIC16F names get null with nothing sent.
            if (ComProgExe.ChipName != "PIC16F84")
            {
                currentChipName = ComProgExe.ChipName.ToUpper();

                i = currentChipName.IndexOf("PIC16");
                if (i == -1)
                {
                    return (" Begin Programming: Not defined for " + ComProgExe.ChipName);
                }
                if (currentChipName.Length < 8)
                {
                    return (" Begin Programming: Not defined for " + ComProgExe.ChipName);
                }
                i += 5;

                if (currentChipName[i] != 'F')
                {
                    return (" Begin Programming: Not defined for " + ComProgExe.ChipName);
                }
                i++;

                if (currentChipName[i] != '6')
                {
                    return null;
                }
                i++;
                if (currentChipName[i] != '2')
                {
                    return null;
                }
            }

            Line_Level_Init_State();
            string errorMessage = SendDataUp32(0x08, 6);
            if (errorMessage != null)
            {
                return (" Begin Programming: " + errorMessage);
            }

            return null;
        }

        // ------------------------
        // PIC16: End Programming
        // ------------------------
        protected static string PIC16_ISP_End_Programming()
        {
            int i;
            string currentChipName;



            // There is no exact-name shortcut here: "PIC16F84" fails the digit test below and
            // returns null without sending anything.
            currentChipName = ComProgExe.ChipName.ToUpper();
            // Test for PIC16 END Code: 
            i = currentChipName.IndexOf("PIC16");
            if (i == -1)
            {
                return (" End Programming: Not defined for " + ComProgExe.ChipName);

            }

            i += 5;
            if (currentChipName.Length < 8)
            {
                return (" End Programming: Not defined for " + ComProgExe.ChipName);
            }

            // After "PIC16" the name needs 'C' or 'F', then '6', '7' or '9' to continue (any other
            // character returns null unsent), then a digit. "PIC16C71" and "PIC16F74A" send
            // command 14, while "PIC16F628" has a third digit and returns null.
            if (currentChipName[i] != 'C' && currentChipName[i] != 'F')
            {
                return (" End Programming: Not defined for " + ComProgExe.ChipName);

            }
            i++;

            if (currentChipName[i] != '6' && currentChipName[i] != '7' && currentChipName[i] != '9')
            {
                return null;
            }


            i++;
            if (currentChipName[i] < '0' || currentChipName[i] > '9')
            {
                return (" End Programming: Not defined for " + ComProgExe.ChipName);
            }

            
            if (currentChipName.Length > 8)
            {
                // A third digit returns here without sending the end command; a letter suffix
                // does not.
                if (currentChipName[i + 1] >= '0' && currentChipName[i + 1] <= '9')
                {
                    return null;
                }
            }
            Line_Level_Init_State();
            // Command 14 is sent right after a line-level reset.
            string errorMessage = SendDataUp32(14, 6);
            if (errorMessage != null)
            {
                return (" End Programming: " + errorMessage);
            }

            return null;
        }


        // -------------------------
        // PIC16: Finalise action after a code word write
        // -------------------------
        private static string PIC16_Finalise_Action()
        {
            // Runs after every code word write, written or skipped; it sends nothing and returns
            // null.
            return null;
        }
    }
}
