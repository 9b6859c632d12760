/*
 * Drives an I2C bus by hand through a serial port's control lines. SDA is whichever of DTR or RTS
 * the pin form maps to the reset signal, and SCL is the line mapped to MOSI; when SCK is mapped to
 * TxD, the clock comes from transmitted bytes instead. The connect, chip-probe and byte-send
 * routines call start/stop and bit senders, which all end in I2CSetSDA, I2CSetSCL and one byte
 * echoed back through the port as a timing delay. Every routine returns null on success and error
 * text otherwise. Routines that yield data return short decimal strings, so callers treat a reply
 * longer than five characters as an error.
 */
using System;
using System.Windows.Forms;

// Low-level I2C functions:
namespace ComProg
{
    class I2CLowLevel : ComProgLowLeveLSPI
    {
        // -----------------------------------------
        // I2C_Connect:
        protected static string I2C_Connect_to_Chip()
        {
            string errorMessage;

            // I2CPowerONCharge returns "Ok" only in TxD-clock mode after its power pulse, and null
            // in pin-clock mode; anything else is an error. The 100 ms settle wait follows only
            // the pulse.
            errorMessage = I2CPowerONCharge();
            if (errorMessage != null)
            {
                if (errorMessage == "Ok")
                {
                    SPI_Delay_ms(100);
                }
                else
                {
                    return " I2C_Connect: Power ON: " + errorMessage;
                }
            }

            // A stop condition puts SDA and SCL at their idle levels before the first transfer;
            // null here means the connect succeeded.
            errorMessage = I2CStop();
            if (errorMessage != null)
            {
                return " I2C Connect(Stop): " + errorMessage;
            }

            return null;
        }



        // -----------------------------------------
        // Get_Chip_Type:
        protected static string Get_Chip_Type()
        {
            // Probe addresses step by two (R/W bit clear) starting at 0xA0; botByte keeps the
            // first address that acknowledges and stays -1 until then.
            int testAddress = 0xA0;
            int botByte = -1;

            int i;
            string getStr;


            // Start, Stop at each IC address, check ACK
            do
            {
                // The stop flag is checked once per address, so a user stop ends the probe between
                // transfers.
                if (ComProgExe.StopFlag)
                {
                    return " Get I2C Chip Type: Stop Signal";
                }

                // I2CStart for each cycle:
                getStr = I2CStart();
                // Only a start is issued for each address; a stop is sent only when the end of the
                // acknowledging block is found or the loop finishes.
                if (getStr != null)
                {
                    return " Get I2C Chip Type(0): " + getStr;
                }

                // The reply is the acknowledge bit: "0" when a device pulled SDA low, "1" when
                // none did. The int is cut to its low byte, so addresses past 0xFE wrap round from
                // 0x00.
                getStr = I2CSendByte((byte)testAddress, true);

                if (getStr.Length > 5)
                {
                    return " Get I2C Chip Type(1):" + getStr;
                }


                // The first acknowledged address opens the device's block. Later addresses that
                // also acknowledge extend it, and the first NAK after it ends the probe.
                if (botByte == -1)
                {
                    if (getStr == "0")
                    {
                        botByte = testAddress;
                    }
                }
                else
                {
                    if (getStr == "1")
                    {
                        // NAK
                        getStr = I2CStop();
                        if (getStr != null)
                        {
                            return " Get I2C Chip Type(2): " + getStr;
                        }

                        // The block width times 128 picks the case. A device answering 0xA0..0xA2
                        // and first NAKing at 0xA4 spans 4, and 4 * 128 = 512 selects the 24C04
                        // case. The returned text is the hex constant plus botByte, written in
                        // decimal.
                        testAddress = (testAddress - botByte) * (128);	// Scale to original
                        switch (testAddress)
                        {
                            case 256: // A00
                                i = 0x24C02000 + botByte;
                                return (i.ToString());

                            case 512: // A01
                                i = 0x24C04000 + botByte;
                                return (i.ToString());

                            case 1024: // A10
                                i = 0x24C08000 + botByte;
                                return (i.ToString());


                            case 2048: // A11
                                i = 0x24C16000 + botByte;
                                return (i.ToString());


                            // Any other width, for example 6 or 32, yields the unknown-type text
                            // after the stop has already been sent.
                            default:
                                return " Get I2C Chip Type: Unknown" + getStr;
                        }
                    }
                }

                // The loop ends when the low byte returns to 0xA0, at 0x1A0, which is after 128
                // addresses covering every even byte value once.
                testAddress += 2;
            }
            while ((testAddress & 0x00FF) != 0xA0);


            // I2C Stop:
            getStr = I2CStop();
            // Reaching this point means no address acknowledged or every address after the block
            // kept acknowledging; the stop is sent and null carries no chip type.
            if (getStr != null)
            {
                return " Get I2C Chip Type(3): " + getStr;
            }


            return null;
        }



        // =========================================
        //       I2C  LOW-LEVEL FUNCTIONS
        // =========================================

        // ------------------------
        //   I2C Byte Send:
        // ------------------------
        protected static string SendByteI2C(byte DataByte)
        {
            // bit_num counts bits already sent, 0..7, MSB first. It moves forward by however
            // many bits OutClocks reports as clocked.
            byte bit_num,j;
            byte clock_num_minus;
            string getStr;

            // Each pass sets SDA once for a run of equal bits and clocks the run out as a group.
            // For 0xF0 the passes ask for 4 and 4 clocks; for 0xFF they ask for 5 then 3, since a
            // run holds at most five bits.
            for (bit_num = 0; bit_num < 8; )
            {
                // clock_num_minus counts how many following bits match the current one, capped at
                // 4, so one SDA setting can cover a run of equal bits.
                clock_num_minus = 0;

                // Check to see whether it is worth skipping!
                j = (byte)(bit_num + 1);
                // bit0 is the current bit, taken MSB first: bit (7-bit_num).
                byte bit0 = (byte)(DataByte >> (7 - bit_num) & 1);
                for (; j < 8; j++)
                {
                    byte bit1 =(byte) (DataByte >> (7-j) & 1);
                    if ((bit1 ^ bit0) != 0) 
                        break;
                    clock_num_minus++;
                    if (clock_num_minus > 3) 
                        break;
                }


                // SDA is set before the clocks so it holds steady for the whole run.
                getStr = I2CSetSDA((bit0 == 1));
                if (getStr != null)
                {
                    return "SendDataByte: " + getStr;
                }

                // OutClocks is asked for run+1 clocks. Its non-error reply is the count actually
                // sent, which moves bit_num forward.
                getStr = OutClocks(clock_num_minus + 1);
                // OutClocks answers with a count on success; a reply longer than five characters
                // is error text.
                if (getStr.Length > 5)
                {
                    return "SendDataByte: " + getStr;
                }

                // If OutClocks reports 0, bit_num never moves and the loop does not end.
                bit_num += Convert.ToByte (getStr);
            }



            // Null is returned once at least eight bits have been counted; the acknowledge bit is
            // handled by the caller.
            return null;
        }

        // ------------------------
        // SendDataNbit Bit Send:
        // ------------------------
        protected static string SendI2CDataNbit(byte DataByte, byte BitNum_)
        {
            byte i;
            byte j;

            byte xbits = 0;
            // SDA is lowest bit:
            // Give Output, set bit0
            string SDAStr;
            string getStr;


            // Bits go out LSB first, bit i of DataByte on pass i. SDA is sampled after it is
            // driven and before the clock, and the first sample ends up highest in xbits: with
            // BitNum_ 3 and samples 1, 0, 0 the result is "4".
            for (i = 0; i < BitNum_; i++)
            {
                // Send bit0:
                j =(byte) (DataByte >> i);
                j &= 1;
                getStr =I2CSetSDA(j != 0);
                if (getStr != null)
                {
                    return " Send Data Byte: " + getStr;
                }

                // Get: Be assured it is Input now!
                xbits <<= 1;

                // GetDataBit has to answer "0" or "1"; any other reply is passed up as the error.
                SDAStr = GetDataBit();
                if (SDAStr == "0" || SDAStr == "1")
                {
                    if (SDAStr == "1")
                    {
                        xbits |= 1;
                    }
                }
                else
                {
                    return "Send Data Byte: " + SDAStr;
                }

                // In TxD mode SendClock gives the clock pulse. Otherwise I2CSendBit drives SDA
                // again to the same level and pulses SCL directly.
                getStr = ComProgPinConfigForm.isSCK_TxD() ? SendClock() : I2CSendBit(j != 0, false);
                if (getStr != null)
                {
                    return "Send Data Byte: " + getStr;
                }
            }

            // xbits is a byte, so more than eight bits would push out the earliest samples; with
            // BitNum_ 1 the reply is "0" or "1".
            return xbits.ToString();
        }


        // ----------------------------------------------------------
        // I2C Send: bit7 - bit0: 8th  bit (get FACK: Acknowledge Bit
        // ----------------------------------------------------------
        protected static string I2CSendByte(byte DataByte, bool GetACK_)
        {
            int i;
            int readBits = 0;
            string getStr = null;

            // With SCK on TxD, the eight data bits go through SendByteI2C and the ninth,
            // acknowledge bit goes through SendI2CDataNbit, which samples SDA.
            if (ComProgPinConfigForm.isSCK_TxD())
            {
                getStr = SendByteI2C(DataByte);
                if (getStr != null)
                {
                    return "I2C Send Byte: " + getStr;
                }

                // GetACK_ true drives a 1 in the ninth bit, so the sample shows whether the device
                // pulled SDA low; false drives 0 from this side.
                if (GetACK_)
                {
                    getStr = SendI2CDataNbit((byte)0x01, 1);
                }
                else
                {
                    getStr = SendI2CDataNbit((byte)0x00, 1);
                }
                if (getStr.Length > 5)
                {
                    return "I2C Send Byte(ACK): " + getStr;
                }
            }
            else
            {
                // In pin mode bits 7 down to 0 go out MSB first with no read, and the ninth bit is
                // sent with a read.
                for (i = 0; i < 9; i++)
                {
                    // Send 8 Output Bits:
                    if (i < 8)
                    {
                        getStr = I2CSendBit((DataByte & (0x80 >> i)) != 0, false);
                    }
                    else
                    {
                        getStr = I2CSendBit(GetACK_, true);
                    }
                    // Get: Be assured it is Input now!
                    readBits <<= 1;
                    // Unread bits return null, so only the ninth bit can set readBits and the
                    // result is 0 or 1.
                    if (getStr != null)
                    {
                        if (getStr.Length > 5)
                        {
                            return "I2C Send Byte: " + getStr;
                        }

                        if (getStr == "1")
                        {
                            readBits |= 0x01;
                        }
                    }
                }

                getStr = readBits.ToString();
            }
            return getStr;
        }


        // I2C: Byte delay - one byte is sent and read back through the loopback.

        protected static string I2CDelayByte()
        {
            // The time to send one byte and receive its echo at the current baud rate serves as
            // the delay, and it also checks that the loopback works.
            byte[] outData = new byte[1];

            outData[0] = 0xE0;
            try
            {
                // Clearing the input first makes the following read return the echo of this write
                // rather than an older byte.
                ComProgForm.refComProgSerialPort.DiscardInBuffer();
                ComProgForm.refComProgSerialPort.Write(outData, 0, 1);
            }
            catch 
            {
                return " I2C Byte Delay: Write COM - ERROR";
            }

            // Read and discard back
            outData[0] = 0x00;
            try
            {
                // The read blocks until a byte arrives or the port's read timeout throws, which is
                // turned into an error text.
                ComProgForm.refComProgSerialPort.Read(outData, 0, 1);
            }
            catch(Exception error)
            {
                return " I2C Byte Delay: Read COM - ERROR: " + error.ToString();
            }
            // On a mismatch the rest of the input is drained and outData ends with the last byte
            // read. The call still succeeds only if that last byte is 0xE0.
            if (outData[0] != 0xE0)
            {
                ComProgForm.ErrorOutToTraceTextBox(" I2C Byte Delay: Warning");
                try
                {
                    while (ComProgForm.refComProgSerialPort.BytesToRead > 0)
                    {
                        ComProgForm.refComProgSerialPort.Read(outData, 0, 1);

                    }
                }
                catch (Exception error)
                {
                    return " I2C Byte Delay: Read COM - ERROR: " + error.ToString();
                }
            }




            // Check for correct Loop back - clear the input buffer.
            // User must be able to fix the interface before the communications start!

            if (outData[0] != 0xE0)
            {
                return " I2C Byte Delay: COM Loopback - ERROR: ";
            }

            return null;
        }


        // ---------------------------
        // I2C POWER ON CHARGE This is the otional power ON charge (as well as connection to the UART link)
        // ---------------------------
        protected static string I2CPowerONCharge()
        {
            // Set all Reset&MOSI&SCK & BREAK off
            Line_Level_Init_State();


            string errStr = Line_Break_State(false);
            if (errStr != null)
            {
                return " I2C Power ON: " + errStr;
            }


            // I2C: Operation;
            if (ComProgPinConfigForm.isSCK_TxD())
            {
                // In TxD mode the power pulse goes on the control line not used for SDA: RTS when
                // SDA is on DTR or inverted DTR, otherwise DTR. Pin mode skips the pulse and
                // returns null.
                if (ComProgPinConfigForm.isReset_DTR() || ComProgPinConfigForm.isReset_InvertedDTR())
                {
                    errStr = Line_RTS_Set_State(true);
                }
                else
                {
                    errStr = Line_DTR_Set_State(true);
                }
                // 2mS Power up Pulse
                SPI_Delay_ms(2);


                // Lines return to their initial state before the error is checked, so a failed set
                // still ends the pulse.
                Line_Level_Init_State();
                if (errStr != null)
                {
                    return " I2C Power Set: " + errStr;
                }
                return "Ok";
            }
            return null;
        }


        private static string I2CSetSDA(bool HiLevel_)
        {
            string errMessage = null;

            
            // SDA 
            if (ComProgPinConfigForm.isReset_DTR())
            {
                errMessage = Line_DTR_Set_State(HiLevel_);
            }

            if (ComProgPinConfigForm.isReset_InvertedDTR())
            {
                errMessage = Line_DTR_Set_State(!HiLevel_);
            }

            if (ComProgPinConfigForm.isReset_RTS())
            {
                errMessage = Line_RTS_Set_State(HiLevel_);
            }

            if (ComProgPinConfigForm.isReset_InvertedRTS())
            {
                errMessage = Line_RTS_Set_State(!HiLevel_);
            }


            

            if(errMessage != null)
            {
                return " I2C Set SDA: " + errMessage;
            }
 
            return null;
        }


        private static string I2CSetSCL(bool HiLevel_)
        {
            string errMessage = null;

            // With SCK on TxD, SCL cannot be set as a level and direct calls fail; the TxD paths
            // use OutClocks, SendClock or a slow byte instead.
            if (ComProgPinConfigForm.isSCK_TxD())
            {
                return " I2C Set SCL Error - SCL is TxD";
            }

            // SCL is the control line mapped to MOSI; the inverted mappings drive it to the
            // opposite level.
            if (ComProgPinConfigForm.isMOSI_DTR())
            {
                errMessage = Line_DTR_Set_State(HiLevel_);
            }

            if (ComProgPinConfigForm.isMOSI_InvertedDTR())
            {
                errMessage = Line_DTR_Set_State(!HiLevel_);
            }

            if (ComProgPinConfigForm.isMOSI_RTS())
            {
                errMessage = Line_RTS_Set_State( HiLevel_);
            }

            if (ComProgPinConfigForm.isMOSI_InvertedRTS())
            {
                errMessage = Line_RTS_Set_State(!HiLevel_);
            }




            if (errMessage != null)
            {
                return " I2C Set SCL: " + errMessage;
            }

            return null;
        }


        // ============================
        //  I2C: Transmit DataByte from PC, returning the bit received from the I2C.
        //    Bit(8)
        //   ========
        protected static string I2CSendByte_(byte I2CdataByte_, bool i2cACK_)
        {
            int i;
            int readBits = 0;
            string getStr = null;


            // Unlike I2CSendByte, all nine bits are sampled. The reply holds the eight levels read
            // back plus the acknowledge, MSB first, in the range 0..511. Sending 0xA0 with the ack
            // read as 0 gives 0x140, "320". SCL is set directly, so this works only in pin mode.
            for (i = 0; i < 9; i++)
            {
                // Send 8 Output Bits:
                if (i < 8)
                {
                    getStr = I2CSendBit((I2CdataByte_ & (0x80 >> i)) != 0, true);
                }
                else
                {
                    getStr =I2CSendBit(i2cACK_, true);
                }


                // Every bit has to come back as "0" or "1"; the first other reply aborts the byte.
                if ( getStr != "0" && getStr != "1")
                {
                    return " I2C Send Byte: " + getStr;
                }

                // Get: Be assured it is Input now!
                readBits <<= 1;
                if (getStr == "1")
                {
                    readBits |= 0x01;
                }
            }

            return readBits.ToString();
        }



        // ----------------------------------------------------------------
        // I2C: Send/Get one bit from the I2C.
        //  returns errMessage.
        // ----------------------------------------------------------------
        private static string I2CSendBit(bool SDAbit_, bool ReadBit_)
        {
            string getStr = null;
            string Message = null;

            // SDA bit = 0/1 = mSB(bit7)
            Message = I2CSetSDA(SDAbit_);
            if (Message != null)
            {
                return " I2C Send Bit(0): " + Message;
            }

            Message = I2CDelayByte();
            if (Message != null)
            {
                return " I2C Send Bit(1): " + Message;
            }

            // SCL   High
            Message = I2CSetSCL(true);
            if (Message != null)
            {
                return " I2C Send Bit(2): " + Message;
            }

            Message = I2CDelayByte();
            if (Message != null)
            {
                return " I2C Send Bit(3): " + Message;
            }

 
            
            if (ReadBit_)
            {
                // Get: Be assured it is Input now!
                getStr = GetDataBit();
                if(getStr != "0" && getStr != "1")
                {
                    return " I2C Send Bit(4): " + getStr;
                }
            }


            // SCL   Low
            Message =I2CSetSCL(false);
            if (Message != null)
            {
                return " I2C Send Bit(5): " + Message;
            }


            
            Message = I2CDelayByte();
            if (Message != null)
            {
                return " I2C Send Bit(6): " + Message;
            }

            // Null when no read was asked for, otherwise "0" or "1".
            return getStr;
        }



        protected static string I2CStart()
        {
            // A start moves SDA from high to low.
            return I2CStartStop(true);
        }

        protected static string I2CStop()
        {
            // A stop moves SDA from low to high.
            return  I2CStartStop(false);
        }



        // -----------------------
        // I2C: Start /Stop: Output:
        //  -----------------------
        protected static string I2CStartStop(bool StartCondition_)
        {
            // same as Send Bit.
            int savedBaud;
            // ----------------------------------
            // Initial Start or Stop condition
            //-----------------------------------

            // Define Start cond before 0/start, 1/stop condition:
            string Message = null;
            byte[] inOutBytes = new byte[1];


            // SDA = Previous Bit state; SCL = false;
            Message = I2CSetSDA(StartCondition_);
            if (Message != null)
            {
                return " I2C Start-Stop Set: " + Message;
            }


            // Discarding input here makes the later read return the echo of the 0x80 byte.
            ComProgForm.refComProgSerialPort.DiscardInBuffer();


            // In TxD mode SCL is TxD, so the edge is timed inside one slow byte. At 300 baud a
            // 10-bit frame lasts about 33 ms. 0x80 goes out LSB first, so the start bit and seven
            // zero bits hold TxD at one level for about 27 ms, and the SDA edge about 10 ms after
            // the write falls inside that time.
            if (ComProgPinConfigForm.isSCK_TxD())
            {
                // Send Bit1 as two bytes 0 until 1/0 edge:
                // SDA first:
                try
                {
                    savedBaud = ComProgForm.refComProgSerialPort.BaudRate;
                }
                catch 
                {
                    return " I2C Start-Stop: Get BaudRate - ERROR";
                }

                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = 300;
                    SPI_Delay_ms(1);
                    inOutBytes[0] = 0x80;
                    ComProgForm.refComProgSerialPort.Write(inOutBytes, 0, 1);
                }
                catch 
                {
                    // Every error path restores the saved baud rate first and ignores failures
                    // there, so the port is not left at 300 baud.
                    try
                    {
                        ComProgForm.refComProgSerialPort.BaudRate = savedBaud;
                    }
                    catch
                    {    
                    }
                    return " I2C Start-Stop: Write COM - ERROR";
                }

                SPI_Delay_ms(10);

                // Now Do the Msb Edge on SDA: Start;

                Message = I2CSetSDA(!StartCondition_);
                if (Message != null)
                {
                    try
                    {
                        ComProgForm.refComProgSerialPort.BaudRate = savedBaud;
                    }
                    catch
                    {}
                    return " I2C Start-Stop (edge): " + Message;
                }

                inOutBytes[0] = 0x00;
                try
                {
                    // Reading the echo waits until the whole frame has gone out, before the baud
                    // rate is restored.
                    ComProgForm.refComProgSerialPort.Read(inOutBytes, 0, 1);
                }
                catch (Exception )
                {
                    try
                    {
                        ComProgForm.refComProgSerialPort.BaudRate = savedBaud;
                    }
                    catch
                    {}
                            return "  I2C Start-Stop: Read COM - ERROR" ;
                }

                // A wrong echo is reported only as a warning: the input is drained and the call
                // still succeeds.
                if (inOutBytes[0] != 0x80)
                {
                    ComProgForm.ErrorOutToTraceTextBox( " I2C Start-Stop: Warning");

                    while (ComProgForm.refComProgSerialPort.BytesToRead > 0)
                    {
                        try
                        {
                            ComProgForm.refComProgSerialPort.Read(inOutBytes, 0, 1);
                        }
                        catch
                        {
                            try
                            {
                                ComProgForm.refComProgSerialPort.BaudRate = savedBaud;
                            }
                            catch
                            {}
                            return " I2C Start-Stop: Read' COM - ERROR" ;
                        }
                    }
                }


                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = savedBaud;
                }
                catch
                {
                    return " I2C Start-Stop: Set BaudRate - ERROR";
                }
                return Message;
            }


            // MOSI BIT state:
            Message =I2CSetSCL(true);          
            if (Message != null)
            {
                return " I2C Start-Stop HiSCL: " + Message;
            }




            Message = I2CDelayByte();
            if (Message != null)
            {
                return " I2C Start-Stop(1): " + Message;
            }



            // Set SDA Edge:;
            Message = I2CSetSDA(!StartCondition_);       
            if (Message != null)
            {
                return " I2C Start-Stop (edge): " + Message;
            }


            // Release SCL:
            Message = I2CSetSCL(false);
            if (Message != null)
            {
                return " I2C Start-Stop HiSCL: " + Message;
            }


            return Message;
        }
    }
}
