/*
 * Drives a programming link by hand through a serial port's control lines. Reset and MOSI ride on
 * DTR or RTS, SCK is made with the TxD break state or with single bytes written and echoed back,
 * and MISO is read from DCD, DSR or CTS, with line and inversion chosen by the pin configuration
 * form. The reset sequences start and end a session, and the bit senders set MOSI, clock with
 * OutClocks or SendClock, and sample MISO around the clock when they read. Break, DTR and RTS
 * levels are cached in static fields so a line is only written when its level changes, and
 * Line_Level_Init_State clears that cache. Errors travel up as message strings, with each caller
 * adding its own prefix.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;

namespace ComProg
{
    internal class ComProgLowLeveLSPI
    {
        #region internal type

        /// <summary>
        /// Cached level of one serial line. NotDefined makes the next setter or check read the real
        /// level from the port before deciding whether a write is needed.
        /// </summary>
        private enum Line_Level_Type
        {
            FalseLevel,
            TrueLevel,
            NotDefined,
        }
        /// <summary>
        /// Levels accepted by Reset_Set_State. Only 0, 1 and Passive change a line there; Any and
        /// Default leave the line alone and return null.
        /// </summary>
        internal enum Reset_Level_Type
        {
            Reset_0Level,
            Reset_1Level,
            Reset_AnyLevel,
            Reset_PassiveLevel,
            Reset_DefaultLevel,
        }
        /// <summary>
        /// Levels accepted by Data_Set_State. Only 0, 1 and Passive act; Any and Default do nothing
        /// and return null.
        /// </summary>
        internal enum Data_Level_Type
        {
            Data_0Level,
            Data_1Level,
            Data_AnyLevel,
            Data_PassiveLevel,
            Data_DefaultLevel,
        }
        /// <summary>
        /// Levels accepted by TxD_Set_State. Only 0, 1 and Passive act; Any and Default do nothing
        /// and return null.
        /// </summary>
        internal enum TxD_Level_Type
        {
            TxD_0Level,
            TxD_1Level,
            TxD_AnyLevel,
            TxD_PassiveLevel,
            TxD_DefaultLevel,
        }

        #endregion

        #region internal function

        /// <summary>
        /// Marks the break, DTR and RTS caches unknown, so the next access reads each level from
        /// the port instead of trusting a value that may no longer match it; the connect and
        /// reset-on sequences call this before they drive lines.
        /// </summary>
        internal static void Line_Level_Init_State()
        {
            TxD_Line_Break_State_ = Line_Level_Type.NotDefined;
            DTR_Line_Level_State_ = Line_Level_Type.NotDefined;
            RTS_Line_Level_State_ = Line_Level_Type.NotDefined;
        }

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds. Every settle time and
        /// every retry pause in this class goes through here.
        /// </summary>
        public static void SPI_Delay_ms(int timeout_)
        {
            Thread.Sleep(timeout_);
        }

        /// <summary>
        /// Gives n clock pulses (1 to 5) on SCK for one run of equal MOSI bits. It writes one byte
        /// whose value depends on n and on the programmer type, then waits for that byte to come
        /// back on the receive side. On success it returns the number of clocks given as text
        /// ("1".."5"); on failure it returns an error text.
        /// </summary>
        protected static string OutClocks(int n)
        {
            Boolean line_break_on;
            String state_string;
            byte[] byte_OutBuffer = new byte[1];
            byte sent_byte;

            // The byte for each count comes from one of two tables, picked by programmer name. A
            // count outside 1..5 returns an error before the port is touched.
            if (ComProgExe.ProgrammerName == "PIC16")
            {
                switch (n)
                {
                    case 1: byte_OutBuffer[0] = 0xC0; break;
                    case 2: byte_OutBuffer[0] = 0x8C; break;
                    case 3: byte_OutBuffer[0] = 0xDB; break;
                    case 4: byte_OutBuffer[0] = 0xB5; break;
                    case 5: byte_OutBuffer[0] = 0x55; break;
                    default: return " Out Clocks ? " + n.ToString();
                }
            }
            else
            {
                switch (n)
                {
                    case 1: byte_OutBuffer[0] = 0xF8; break;
                    case 2: byte_OutBuffer[0] = 0xCE; break;
                    case 3: byte_OutBuffer[0] = 0xDB; break;
                    case 4: byte_OutBuffer[0] = 0xD5; break;
                    case 5: byte_OutBuffer[0] = 0x55; break;
                    default: return " Out Clocks ? " + n.ToString();
                }
            }

            // Uses the cached break level, reading the port only when the cache is undefined; an
            // error text from the check is passed up with a prefix.
            state_string = Check_Line_Break_State();
            switch (state_string)
            {
                case "0":
                    line_break_on = false;
                    break;
                case "1":
                    line_break_on = true;
                    break;
                default:
                    return " Send Clock: " + state_string;
            }
            // With SCK on inverted TxD and a break active, the clock is given by releasing the
            // break, and no byte is written. The call then returns "1" whatever n was, so the
            // caller advances by one bit and clocks the rest of the run on a later call. The 2 ms
            // pause lets the line settle.
            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                if (line_break_on)
                {
                    state_string = Line_Break_State(false);
                    SPI_Delay_ms(2);
                    if (state_string != null)
                        return " Send Clock: " + state_string;
                    else
                        return "1";
                }
            }
            try
            {
                // The written byte is expected back on the receive side. Up to three bytes are
                // read, and the first one equal to the sent byte ends the call with success.
                ComProgForm.refComProgSerialPort.Write(byte_OutBuffer, 0, 1);
            }
            catch
            {
                return "Write COM - ERROR";
            }

            sent_byte = byte_OutBuffer[0];

            try
            {
                ComProgForm.refComProgSerialPort.Read(byte_OutBuffer, 0, 1);
            }
            catch
            {
                return "Read COM - ERROR";
            }
            // A match returns n as text, so callers can add it to their bit position. Every error
            // text in this method is longer than five characters, and callers rely on that length
            // to tell errors from counts.
            if (byte_OutBuffer[0] == sent_byte) return n.ToString();

            // For the 0xF8 byte with SCK on inverted TxD, the first byte read is accepted even
            // when it does not match.
            if (sent_byte == 0xF8)
                if (ComProgPinConfigForm.isSCK_InvertedTxD())
                    return n.ToString();

            try
            {
                ComProgForm.refComProgSerialPort.Read(byte_OutBuffer, 0, 1);
            }
            catch
            {
                return "Read COM(1) - ERROR";
            }
            if (byte_OutBuffer[0] == sent_byte) return n.ToString();

            try
            {
                ComProgForm.refComProgSerialPort.Read(byte_OutBuffer, 0, 1);
            }
            catch
            {
                return "Read COM(2) - ERROR";
            }
            if (byte_OutBuffer[0] == sent_byte) return n.ToString();

            // Three reads without a match mean the expected echo never arrived.
            return "COM Port - Loopback Error";
        }
        /// <summary>
        /// Gives exactly one SCK clock and returns null on success or an error text. When
        /// SkipOutClock_ is set, the clock is skipped once. Otherwise the clock is made either by
        /// releasing an active break (SCK on inverted TxD) or by writing one byte and waiting for
        /// its echo.
        /// </summary>
        protected static string SendClock()
        {
            Boolean line_break_on = false;
            string state_string;
            byte[] byte_Buffer = new byte[1];
            byte[] byte_OutBuffer = new byte[1];

            // One-shot skip: the flag is cleared, so only this call is skipped.
            if (SkipOutClock_)
            {
                SkipOutClock_ = false;
                return null;
            }

            // byte_OutBuffer holds the byte to write. byte_Buffer starts as a copy and is later
            // reused both as a marker and as the receive buffer.
            byte_Buffer[0] = 0xF8;
            byte_OutBuffer[0] = 0xF8;
            // PIC16 replaces the default byte with one of two values chosen by the SCK inversion
            // setting.
            if (ComProgExe.ProgrammerName == "PIC16")
            {
                if (ComProgPinConfigForm.isSCK_InvertedTxD())
                    byte_OutBuffer[0] = 0x80;
                else
                    byte_OutBuffer[0] = 0xFF;
            }

            state_string = Check_Line_Break_State();
            switch (state_string)
            {
                case "0":
                    line_break_on = false;
                    break;
                case "1":
                    line_break_on = true;
                    break;
                default:
                    return " Send Clock: " + state_string;
            }
            // This is the same break rule as in OutClocks. Setting byte_Buffer[0] to 1 marks the
            // break-release path, so the echo reads below are skipped and the method returns null.
            if (ComProgPinConfigForm.isSCK_InvertedTxD() && line_break_on != false)
            {
                state_string = Line_Break_State(false);
                SPI_Delay_ms(2);
                if (state_string != null)
                    return " Send Clock: " + state_string;
                byte_Buffer[0] = 1;
            }
            else
            {
                try
                {
                    ComProgForm.refComProgSerialPort.Write(byte_OutBuffer, 0, 1);
                }
                catch
                {
                    return "Write COM - ERROR";
                }
            }

            if (byte_Buffer[0] == 1)
                return null;

            // Overwrites the marker before reading, so that the compares below only see received
            // bytes.
            byte_Buffer[0] = 2;

            // Up to three reads are made, and the first byte equal to the written one ends the
            // call. Bytes that do not match are consumed and dropped.
            try
            {
                ComProgForm.refComProgSerialPort.Read(byte_Buffer, 0, 1);
            }
            catch
            {
                return "Read COM - ERROR";
            }
            if (byte_Buffer[0] == byte_OutBuffer[0])
                return null;

            try
            {
                ComProgForm.refComProgSerialPort.Read(byte_Buffer, 0, 1);
            }
            catch
            {
                return "Read COM' - ERROR";
            }
            if (byte_Buffer[0] == byte_OutBuffer[0])
                return null;

            try
            {
                ComProgForm.refComProgSerialPort.Read(byte_Buffer, 0, 1);
            }
            catch
            {
                return "Read COM'' - ERROR";
            }
            if (byte_Buffer[0] == byte_OutBuffer[0])
                return null;

            return "COM Port - Loopback Error";
        }

        /// <summary>
        /// Starts a high-voltage programming session. It sets RESET and MOSI low and releases the
        /// break, empties the port, and on inverted-TxD wiring sends one byte at 300 baud. It then
        /// raises RESET, checks the echo and restores the baud rate. The method returns null on
        /// success or an error text, and it stamps Program_Start_Time_ when RESET is raised.
        /// </summary>
        internal static string ProgrammingON_HighVoltage_ON_Connect()
        {
            int old_baudrate;
            string state_string;
            byte[] byte_OutBuffer = new byte[1];

            // When the LowVoltage bit is set in CommandParameter, nothing is done and success is
            // returned.
            if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
                return null;

            // Forces the cached line levels to be re-read, so that each setter below really writes
            // its line.
            Line_Level_Init_State();

            state_string = RESET_Set_State(false);
            if (state_string != null)
                return "High Voltage OFF: " + state_string;

            SPI_Delay_ms(2);
            state_string = MOSI_Set_State(0);
            if (state_string != null)
                return "Reset ON: MOSI Set(1):" + state_string;

            SPI_Delay_ms(2);
            state_string = Line_Break_State(false);
            if (state_string != null)
                return " Reset ON: Break - " + state_string;

            // The 25 ms wait and the buffer clear come before any byte is written, so the echo
            // read further down only sees the byte sent here.
            SPI_Delay_ms(25);
            ClearSerialPort();

            byte_OutBuffer[0] = 0xF8;
            try
            {
                // The current rate is saved, so every exit after the rate change can put it back.
                old_baudrate = ComProgForm.refComProgSerialPort.BaudRate;
            }
            catch
            {
                return " Reset ON: Get BaudRate - ERROR";
            }
            // Only wiring with SCK on inverted TxD sends the 300-baud byte. RESET is raised 10 ms
            // after the write call returns, and the echo is read only after RESET is raised.
            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = 300;
                    SPI_Delay_ms(2);
                    byte_OutBuffer[0] = 0x80;
                    ComProgForm.refComProgSerialPort.Write(byte_OutBuffer, 0, 1);
                }
                catch
                {
                    try
                    {
                        ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                    }
                    catch { }
                    return " Reset ON: Write COM - ERROR";
                }
                SPI_Delay_ms(10);
            }

            // The tick stamp (DateTime ticks, 100 ns each) is taken right after the RESET call,
            // whether or not that call succeeded.
            state_string = RESET_Set_State(true);
            Program_Start_Time_ = DateTime.Now.Ticks;
            if (state_string != null)
            {
                // The old baud rate is put back, as on the other errors after the 300-baud byte.
                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                }
                catch { }
                return " Reset ON: " + state_string;
            }

            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                try
                {
                    // Reads the echo of the 300-baud byte and then restores the saved rate. A
                    // failed restore is reported here, while in the error paths it is ignored.
                    ComProgForm.refComProgSerialPort.Read(byte_OutBuffer, 0, 1);
                }
                catch (Exception)
                {
                    try
                    {
                        ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                    }
                    catch {}
                    return " Reset ON: Read COM - ERROR";
                }
                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                }
                catch
                {
                    return " Reset ON: Set BaudRate - ERROR";
                }
                // A different byte only logs a warning to the trace box. The remaining received
                // bytes are read one at a time until none is left, and the sequence still returns
                // success.
                if (byte_OutBuffer[0] != 0x80)
                {
                    ComProgForm.ErrorOutToTraceTextBox(" Reset ON: Warning");
                    while (ComProgForm.refComProgSerialPort.BytesToRead > 0)
                    {
                        try
                        {
                            ComProgForm.refComProgSerialPort.Read(byte_OutBuffer, 0, 1);
                        }
                        catch
                        {
                            return " Reset ON: Read' COM - ERROR";
                        }
                    }
                }
            }
            // A final settle delay, then the input buffer is discarded so that later echo checks
            // start empty.
            SPI_Delay_ms(2);
            ComProgForm.refComProgSerialPort.DiscardInBuffer();
            return null;
        }

        /// <summary>
        /// Ends a high-voltage connection by releasing the break and pulling RESET and MOSI low,
        /// with 2 ms between steps. The first failing step stops the sequence with an error; with
        /// LowVoltage set, nothing is done.
        /// </summary>
        internal static string DirectResetON_HighVoltage_OFF_Connect()
        {
            string state_string;

            if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.LowVoltage) != 0)
                return null;
            state_string = Line_Break_State(false);
            if (state_string != null)
                return " Reset ON: " + state_string;
            SPI_Delay_ms(2);

            state_string = RESET_Set_State(false);
            if (state_string != null)
                return " Reset ON: " + state_string;
            SPI_Delay_ms(2);

            state_string = MOSI_Set_State(0);
            if (state_string != null)
                return " Reset ON: " + state_string;

            return null;
        }

        /// <summary>
        /// Puts the target into programming mode without high voltage. Unless ResetDisable is set,
        /// it first pulses RESET high then low with MOSI low and the break released. After that it
        /// follows the same 300-baud byte, RESET raise and echo check as
        /// ProgrammingON_HighVoltage_ON_Connect. Returns null on success or an error text.
        /// </summary>
        internal static string DirectResetON()
        {
            int old_baudrate;
            string state_string;
            byte[] byte_OutBuffer = new byte[1];

            Line_Level_Init_State();

            if (!ComProgExe.ResetDisable)
            {

                state_string = MOSI_Set_State(0);
                if (state_string != null)
                    return " Reset ON: MOSI Set(0):" + state_string;

                // PIC16 waits an extra 50 ms before the pulse, on top of the 2 ms every programmer
                // gets.
                if (ComProgExe.ProgrammerName == "PIC16")
                    SPI_Delay_ms(50);
                SPI_Delay_ms(2);
                state_string = RESET_Set_State(true);
                if (state_string != null)
                    return " Reset ON: " + state_string;

                state_string = Line_Break_State(false);
                if (state_string != null)
                    return " Reset ON: Break - " + state_string;
                SPI_Delay_ms(2);

                // The pulse ends with RESET low, so raising RESET further down is a new rising
                // level.
                state_string = RESET_Set_State(false);
                SPI_Delay_ms(2);
                if (state_string != null)
                    return " Reset ON: Reset OFF - " + state_string;
            }
            else
            {
                // ResetDisable skips the pulse once and is cleared here, so the next call pulses
                // again.
                ComProgExe.ResetDisable = false;
            }

            // From here on the steps match ProgrammingON_HighVoltage_ON_Connect, except that
            // Program_Start_Time_ is not recorded.
            byte_OutBuffer[0] = 0xF8;
            try
            {
                old_baudrate = ComProgForm.refComProgSerialPort.BaudRate;
            }
            catch
            {
                return " Reset ON: Get BaudRate - ERROR";
            }
            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = 300;
                    SPI_Delay_ms(2);
                    byte_OutBuffer[0] = 0x80;
                    ComProgForm.refComProgSerialPort.Write(byte_OutBuffer, 0, 1);
                }
                catch
                {
                    try
                    {
                        ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                    }
                    catch { }
                    return " Reset ON: Write COM - ERROR";
                }
                SPI_Delay_ms(10);
            }

            state_string = RESET_Set_State(true);
            if (state_string != null)
            {
                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                }
                catch { }
                return " Reset ON: " + state_string;
            }

            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                try
                {
                    ComProgForm.refComProgSerialPort.Read(byte_OutBuffer, 0, 1);
                }
                catch (Exception)
                {
                    try
                    {
                        ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                    }
                    catch { }
                    return " Reset ON: Read COM - ERROR";
                }
                try
                {
                    ComProgForm.refComProgSerialPort.BaudRate = old_baudrate;
                }
                catch
                {
                    return " Reset ON: Set BaudRate - ERROR";
                }
                if (byte_OutBuffer[0] != 0x80)
                {
                    ComProgForm.ErrorOutToTraceTextBox(" Reset ON: Warning");
                    while (ComProgForm.refComProgSerialPort.BytesToRead > 0)
                    {
                        try
                        {
                            ComProgForm.refComProgSerialPort.Read(byte_OutBuffer, 0, 1);
                        }
                        catch
                        {
                            return " Reset ON: Read' COM - ERROR";
                        }
                    }
                }
            }
            SPI_Delay_ms(2);
            ComProgForm.refComProgSerialPort.DiscardInBuffer();
            return null;
        }
        /// <summary>
        /// Releases the target after a session. It turns the break off, puts MOSI at passive level
        /// and lowers RESET, with programmer-specific waits in between. PIC16 also pulls RESET low
        /// first, drives MOSI high and finishes with RESET at passive level. Returns null on
        /// success or a numbered error text showing which step failed.
        /// </summary>
        public static string DirectResetOFF(int timeout_)
        {
            string state_string;

            state_string = Line_Break_State(false);
            if (state_string != null)
                return " Reset OFF(1): " + state_string;
            if (ComProgExe.ProgrammerName == "PIC16")
            {
                state_string = RESET_Set_State(false);
                if (state_string != null)
                    return " Reset OFF(2): " + state_string;
            }
            state_string = Data_Set_State(Data_Level_Type.Data_PassiveLevel);
            if (state_string != null)
                return " Reset OFF(3): " + state_string;
            // timeout_ is used only by PIC16, as the wait after MOSI goes high. Other programmers
            // always wait 20 ms at this point.
            if (ComProgExe.ProgrammerName == "PIC16")
            {
                state_string = MOSI_Set_State(1);
                SPI_Delay_ms(timeout_);
                if (state_string != null)
                    return " Reset OFF(4): " + state_string;
            }
            else
            {
                SPI_Delay_ms(20);
            }
            state_string = RESET_Set_State(false);
            if (state_string != null)
                return " Reset OFF(5): " + state_string;
            // PIC16 ends with RESET at passive level through Reset_Set_State, which drives the
            // configured line false whatever its inversion. Other programmers wait another 20 ms
            // instead.
            if (ComProgExe.ProgrammerName != "PIC16")
                SPI_Delay_ms(20);
            else
            {
                state_string = Reset_Set_State(Reset_Level_Type.Reset_PassiveLevel);
                if (state_string != null)
                    return " Reset OFF(9): " + state_string;
            }
            // Set only when every step succeeded; an early error return leaves it unchanged.
            Vprog_FirstCharge_ = true;
            return null;
        }

        /// <summary>
        /// Reads MISO from the first configured input line in the order DCD, inverted DCD, DSR,
        /// inverted DSR, CTS, inverted CTS. The inverted settings swap "0" and "1". It returns "0"
        /// or "1", a prefixed read error, or an error when no MISO mapping is set.
        /// </summary>
        protected static String GetDataBit()
        {
            String state_string;
            if (ComProgPinConfigForm.isMISO_CD())
            {
                state_string = Get_DCD_State();
                switch (state_string)
                {
                    case "0": return "0";
                    case "1": return "1";
                }
                return " Get Data Bit: " + state_string;
            }
            if (ComProgPinConfigForm.isMISO_InvertedCD())
            {
                state_string = Get_DCD_State();
                switch (state_string)
                {
                    case "0": return "1";
                    case "1": return "0";
                }
                return " Get Data Bit: " + state_string;
            }
            if (ComProgPinConfigForm.isMISO_DSR())
            {
                state_string = Get_DSR_State();
                switch (state_string)
                {
                    case "0": return "0";
                    case "1": return "1";
                }
                return " Get Data Bit: " + state_string;
            }
            if (ComProgPinConfigForm.isMISO_InvertedDSR())
            {
                state_string = Get_DSR_State();
                switch (state_string)
                {
                    case "0": return "1";
                    case "1": return "0";
                }
                return " Get Data Bit: " + state_string;
            }
            if (ComProgPinConfigForm.isMISO_CTS())
            {
                state_string = Get_CTS_State();
                switch (state_string)
                {
                    case "0": return "0";
                    case "1": return "1";
                }
                return " Get Data Bit: " + state_string;
            }
            if (ComProgPinConfigForm.isMISO_InvertedCTS())
            {
                state_string = Get_CTS_State();
                switch (state_string)
                {
                    case "0": return "1";
                    case "1": return "0";
                }
                return " Get Data Bit: " + state_string;
            }
            return "Get Bit(?) - Error";
        }

        /// <summary>
        /// Sends the low BitNum_ bits of DataByte LSB first, with no MISO read. Each pass sets MOSI
        /// to the current bit and lets OutClocks clock the run of equal bits that starts there.
        /// Returns "" on success or an error text.
        /// </summary>
        protected static string SendNbitSPI(byte DataByte, byte BitNum_)
        {
            byte bit_num;

            for (bit_num=0; bit_num<BitNum_;)
            {
                byte i;
                byte clock_num_minus;
                byte bit0;

                // clock_num_minus counts the following bits equal to bit0. It stops at the first
                // differing bit, at the last of the BitNum_ bits, or after 4 matches, so OutClocks
                // never gets more than 5.
                clock_num_minus = 0;
                // Example: DataByte 0x07 with BitNum_ 8. Bits 0 to 2 are 1, so the run count is 2
                // and the pass calls OutClocks(3). Bits 3 to 7 are 0; the count reaches 4 at bit 7
                // and the pass calls OutClocks(5), which brings bit_num to 8.
                i = bit_num; i++;
                bit0 = DataByte; bit0 >>= bit_num; bit0 &= 1;
                for (; i < BitNum_; i++)
                {
                    byte bit1;

                    bit1 = DataByte; bit1 >>= i; bit1 &= 1;
                    if ((bit0 ^ bit1) != 0)
                        break;
                    clock_num_minus++;
                    if (clock_num_minus > 3)
                        break;
                }

                string state_string;
                state_string = MOSI_Set_State(bit0);
                if (state_string != null)
                    return "Send Data Byte: " + state_string;

                // OutClocks returns "1".."5" on success and a longer text on error, so Length > 5
                // is the error test. bit_num advances by the count it returns, not the count asked
                // for, so after a one-clock break release the next pass starts one bit later and
                // recounts the run.
                state_string = OutClocks(clock_num_minus + 1);
                if (state_string.Length > 5)
                    return "Send Data Byte: " + state_string;

                bit_num += Convert.ToByte(state_string);
            }

            return "";
        }

        /// <summary>
        /// Sends all 8 bits of DataByte MSB first, in the same way as SendNbitSPI: MOSI is set per
        /// run of equal bits and the run is clocked by OutClocks. Returns "" on success or an error
        /// text.
        /// </summary>
        protected static string SendByteSPI(byte DataByte)
        {
            byte bit_num;

            // The increment part of the loop cancels itself out, so bit_num only moves by the
            // count OutClocks returns.
            for (bit_num = 0; bit_num < 8; bit_num--, bit_num++)
            {
                byte i;
                byte clock_num_minus;
                byte bit0;

                clock_num_minus = 0;
                i = bit_num; i++;
                // Bit position bit_num reads DataByte bit 7 - bit_num. Example: 0xF0 gives a run
                // of four 1s, so the pass calls OutClocks(4) and bit_num becomes 4; bits 3 to 0
                // then give OutClocks(4) again and bit_num becomes 8.
                bit0 = DataByte; bit0 >>= (7-bit_num);  bit0 &= 1;
                for (; i < 8; i++)
                {
                    byte bit1;

                    bit1 = DataByte; bit1 >>= (7-i); bit1 &= 1;
                    if ((bit0 ^ bit1) != 0)
                        break;
                    clock_num_minus++;
                    if (clock_num_minus > 3)
                        break;
                }

                string state_string;
                state_string = MOSI_Set_State(bit0);
                if (state_string != null)
                    return "SendDataByte: " + state_string;

                state_string = OutClocks(clock_num_minus + 1);
                if (state_string.Length > 5)
                    return "SendDataByte: " + state_string;
                bit_num += Convert.ToByte(state_string);
            }

            return "";
        }

        /// <summary>
        /// Sends the low BitNum_ bits of a 32-bit value LSB first, grouping equal bits into runs of
        /// up to 5 clocks. It shifts Data32bit_ as it goes, so the current bit is always bit 0.
        /// Returns null on success or an error text.
        /// </summary>
        protected static string SendDataUp32(UInt32 Data32bit_, byte BitNum_)
        {
            byte bit_num;

            for (bit_num = 0; bit_num < BitNum_;)
            {
                UInt32 bit0;
                int clock_num;

                // Example: Data32bit_ 0b0011 with BitNum_ 4. The first pass counts bits 0 and 1 as
                // equal 1s, shifts once more and stops on the 0, then calls OutClocks(2). The
                // second pass counts the two 0s and stops when bit_num reaches 4, without
                // shifting. The shift comes before the mismatch test so that the next pass starts
                // on the differing bit.
                bit0 = Data32bit_ & 1;
                clock_num = 1;
                for (;;)
                {
                    bit_num++;
                    if (bit_num == BitNum_)
                        break;
                    Data32bit_ >>= 1;
                    if (clock_num == 5)
                        break;
                    if (bit0 != (Data32bit_ & 1))
                        break;
                    clock_num++;
                }

                string state_string;
                state_string = MOSI_Set_State((byte)bit0);
                if (state_string != null)
                    return "SendDataByte: " + state_string;

                // Success here is only checked by length. bit_num has already been advanced inside
                // the inner loop, so when OutClocks made only the one clock of a break release,
                // the rest of the run is clocked by a second call.
                state_string = OutClocks(clock_num);
                if (state_string.Length > 5)
                    return "SendDataByte: " + state_string;
                if (state_string == "1" && clock_num > 1)
                {
                    state_string = OutClocks(clock_num - 1);
                    if (state_string.Length > 5)
                        return "SendDataByte: " + state_string;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the low BitNum_ bits of DataByte LSB first, one clock per bit through SendClock,
        /// and reads MISO on each bit. Returns the bits read as a decimal number in text, with the
        /// first bit read in bit 0, or an error text.
        /// </summary>
        protected static string SendDataNbit(byte DataByte, byte BitNum_)
        {
            byte bit_num;
            byte out_byte;

            out_byte = 0;

            for (bit_num = 0; bit_num < BitNum_; bit_num++)
            {
                byte dat_bit;

                dat_bit = DataByte;
                dat_bit >>= bit_num;
                dat_bit &= 1;
                string state_string;
                state_string = MOSI_Set_State(dat_bit);
                if (state_string != null)
                    return " Send Data Byte: " + state_string;
                // Each new sample enters at bit 7 after a right shift, so after BitNum_ samples
                // the first one sits at bit 8 - BitNum_.
                out_byte >>= 1;
                // MISO is sampled before the clock when SCK is on plain TxD, and after the clock
                // when SCK is on inverted TxD. With neither setting nothing is sampled and every
                // result bit is 0.
                if (ComProgPinConfigForm.isSCK_TxD())
                {
                    state_string = GetDataBit();
                    if (state_string != "0" && state_string != "1")
                        return "Send Data Byte: " + state_string;
                    if (state_string == "1")
                        out_byte |= 0x80;
                }
                state_string = SendClock();
                if (state_string != null)
                    return "Send Data Byte: " + state_string;
                if (ComProgPinConfigForm.isSCK_InvertedTxD())
                {
                    state_string = GetDataBit();
                    if (state_string != "0" && state_string != "1")
                        return "Send Data Byte: " + state_string;
                    if (state_string == "1")
                        out_byte |= 0x80;
                }
            }
            // Example: with BitNum_ 3 the samples end in bits 5, 6 and 7, and shifting right by 5
            // moves them to bits 0 to 2. With BitNum_ 8 there is no shift.
            out_byte >>= 8 - BitNum_;
            return out_byte.ToString();
        }

        /// <summary>
        /// Full-byte form of SendDataNbit that sends MSB first and shifts the result left. The
        /// first bit read therefore ends up in bit 7, and the byte comes back as decimal text.
        /// </summary>
        protected static string SendDataByte(byte DataByte)
        {
            byte bit_num;
            byte out_byte;

            out_byte = 0;

            for (bit_num = 0; bit_num < 8; bit_num++)
            {
                byte dat_bit;

                dat_bit = DataByte;
                dat_bit >>= 7 - bit_num;
                dat_bit &= 1;
                string state_string;
                state_string = MOSI_Set_State(dat_bit);
                if (state_string != null)
                    return " SendDataByte: " + state_string;
                out_byte <<= 1;
                if (ComProgPinConfigForm.isSCK_TxD())
                {
                    state_string = GetDataBit();
                    if (state_string != "0" && state_string != "1")
                        return "SendDataByte: " + state_string;
                    if (state_string == "1")
                        out_byte |= 1;
                }
                state_string = SendClock();
                if (state_string != null)
                    return "SendDataByte: " + state_string;
                if (ComProgPinConfigForm.isSCK_InvertedTxD())
                {
                    state_string = GetDataBit();
                    if (state_string != "0" && state_string != "1")
                        return "SendDataByte: " + state_string;
                    if (state_string == "1")
                        out_byte |= 1;
                }
            }
            return out_byte.ToString();
        }

        /// <summary>
        /// Sets the reset line through whichever DTR/RTS mappings are configured. The value comes
        /// back as null on success or a prefixed error text.
        /// </summary>
        internal static string Reset_Set_State(Reset_Level_Type Level_)
        {
            Boolean line_level;
            String state_string = null;

            switch (Level_)
            {
                case Reset_Level_Type.Reset_0Level:
                case Reset_Level_Type.Reset_1Level:
                    line_level = Level_ == Reset_Level_Type.Reset_1Level ? true : false;
                    // Every matching mapping writes in turn, but state_string keeps only the
                    // result of the last matching write.
                    if (ComProgPinConfigForm.isReset_DTR())
                        state_string = Line_DTR_Set_State(line_level);
                    if (ComProgPinConfigForm.isReset_InvertedDTR())
                        state_string = Line_DTR_Set_State(!line_level);
                    if (ComProgPinConfigForm.isReset_RTS())
                        state_string = Line_RTS_Set_State(line_level);
                    if (ComProgPinConfigForm.isReset_InvertedRTS())
                        state_string = Line_RTS_Set_State(!line_level);
                    break;
                // Passive drives the mapped line false whatever its inversion, unlike 0 and 1,
                // which flip for the inverted settings.
                case Reset_Level_Type.Reset_PassiveLevel:
                    if (ComProgPinConfigForm.isReset_DTR() || ComProgPinConfigForm.isReset_InvertedDTR())
                        state_string = Line_DTR_Set_State(false);
                    if (ComProgPinConfigForm.isReset_RTS() || ComProgPinConfigForm.isReset_InvertedRTS())
                        state_string = Line_RTS_Set_State(false);
                    break;
            }
            if (state_string != null)
                state_string = " Reset Set State: " + state_string;
            return state_string;
        }
        /// <summary>
        /// Maps a TxD level onto the break state. With inverted TxD, level 0 turns the break on and
        /// level 1 or passive turns it off; otherwise level 1 turns the break on and level 0 or
        /// passive turns it off.
        /// </summary>
        internal static String TxD_Set_State(TxD_Level_Type Level_)
        {
            string state_string = null;
            if (ComProgPinConfigForm.isSCK_InvertedTxD())
            {
                switch (Level_)
                {
                    case TxD_Level_Type.TxD_0Level:
                        state_string = Line_Break_State(true);
                        break;
                    case TxD_Level_Type.TxD_PassiveLevel:
                    case TxD_Level_Type.TxD_1Level:
                        state_string = Line_Break_State(false);
                        break;
                }
            }
            else
            {
                switch (Level_)
                {
                    case TxD_Level_Type.TxD_PassiveLevel:
                    case TxD_Level_Type.TxD_0Level:
                        state_string = Line_Break_State(false);
                        break;
                    case TxD_Level_Type.TxD_1Level:
                        state_string = Line_Break_State(true);
                        break;
                }
            }
            if (state_string != null)
                state_string = " TxD Set State: " + state_string;
            return state_string;
        }
        /// <summary>
        /// Levels 0 and 1 go through MOSI_Set_State with its inversion. Passive drives the MOSI
        /// line (DTR or RTS) false whatever its inversion.
        /// </summary>
        internal static String Data_Set_State(Data_Level_Type Level_)
        {
            string state_string = null;

            switch (Level_)
            {
                case Data_Level_Type.Data_0Level:
                    state_string = MOSI_Set_State(0);
                    break;
                case Data_Level_Type.Data_1Level:
                    state_string = MOSI_Set_State(1);
                    break;
                case Data_Level_Type.Data_PassiveLevel:
                    if (ComProgPinConfigForm.isMOSI_DTR() || ComProgPinConfigForm.isMOSI_InvertedDTR())
                        state_string = Line_DTR_Set_State(false);
                    if (ComProgPinConfigForm.isMOSI_RTS() || ComProgPinConfigForm.isMOSI_InvertedRTS())
                        state_string = Line_RTS_Set_State(false);
                    break;
            }
            if (state_string != null)
                state_string = " Data Set State: " + state_string;
            return state_string;
        }

        /// <summary>
        /// Reads DSR as "1" or "0". An exception from the port is retried after 2 ms, and 20
        /// failures in a row give an error text.
        /// </summary>
        private static String Get_DSR_State()
        {
            int i;

            i = 0;
            // while (i++ < 20) allows exactly 20 tries. Get_CTS_State and Get_DCD_State use the
            // same loop.
            while (i++ < 20)
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.DsrHolding)
                        return "1";
                    return "0";
                }
                catch
                {
                    SPI_Delay_ms(2);
                }
            }

            return "Get DSR State - ERROR";
        }
        /// <summary>
        /// CTS version of Get_DSR_State, with the same 20 tries and 2 ms pauses.
        /// </summary>
        private static String Get_CTS_State()
        {
            int i;

            i = 0;
            while (i++ < 20)
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.CtsHolding)
                        return "1";
                    return "0";
                }
                catch
                {
                    SPI_Delay_ms(2);
                }
            }

            return "Get CTS State - ERROR";
        }
        /// <summary>
        /// DCD (carrier detect) version of Get_DSR_State, with the same 20 tries and 2 ms pauses.
        /// </summary>
        private static String Get_DCD_State()
        {
            int i;

            i = 0;
            while (i++ < 20)
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.CDHolding)
                        return "1";
                    return "0";
                }
                catch
                {
                    SPI_Delay_ms(2);
                }
            }

            return "Get DCD State - ERROR";
        }

        /// <summary>
        /// Returns the break level as "1" or "0". When it is cached, no port access is made. When
        /// it is undefined, the method reads the port with up to 20 tries, caches the result and
        /// returns it.
        /// </summary>
        private static String Check_Line_Break_State()
        {
            Boolean state;
            int i;

            state = true;
            i = 0;

            if (TxD_Line_Break_State_ == Line_Level_Type.NotDefined)
            {
                while (i++ < 20)
                {
                    try
                    {
                        state = ComProgForm.refComProgSerialPort.BreakState;
                        if (state)
                            TxD_Line_Break_State_ = Line_Level_Type.TrueLevel;
                        else
                            TxD_Line_Break_State_ = Line_Level_Type.FalseLevel;
                        break;
                    }
                    catch
                    {
                        SPI_Delay_ms(2);
                    }
                }
                // i is only above 20 when all 20 reads threw, and in that case the cache stays
                // NotDefined.
                if (i > 20)
                {
                    return " Check Break State - ERROR";
                }
            }
            else if (TxD_Line_Break_State_ == Line_Level_Type.TrueLevel)
                return "1";
            else
                return "0";
            // state holds the value from the successful read; the initial true is never returned,
            // because the failure path returns earlier.
            if (state == false)
                return "0";
            return "1";
        }

        /// <summary>
        /// Sets the TxD break state and writes the port only when the cached level differs. It
        /// reads the real level first when the cache is undefined. Failures are retried up to 20
        /// times, 2 ms apart, and the method returns null or an ON/OFF error text.
        /// </summary>
        protected static String Line_Break_State(Boolean State_)
        {
            int i;

            i = 0;
            while (i++ < 20)
            {
                try
                {
                    if (TxD_Line_Break_State_ == Line_Level_Type.NotDefined)
                    {
                        if (ComProgForm.refComProgSerialPort.BreakState)
                            TxD_Line_Break_State_ = Line_Level_Type.TrueLevel;
                        else
                            TxD_Line_Break_State_ = Line_Level_Type.FalseLevel;
                    }
                    if (State_)
                    {
                        if (TxD_Line_Break_State_ != Line_Level_Type.TrueLevel)
                        {
                            // The cache is updated before the port write. If the write throws, the
                            // catch sets it back to NotDefined, so the next try reads the real
                            // level again.
                            TxD_Line_Break_State_ = Line_Level_Type.TrueLevel;
                            ComProgForm.refComProgSerialPort.BreakState = true;
                        }
                    }
                    else
                    {
                        if (TxD_Line_Break_State_ != Line_Level_Type.FalseLevel)
                        {
                            TxD_Line_Break_State_ = Line_Level_Type.FalseLevel;
                            ComProgForm.refComProgSerialPort.BreakState = false;
                        }
                    }
                    break;
                }
                catch
                {
                    SPI_Delay_ms(2);
                    TxD_Line_Break_State_ = Line_Level_Type.NotDefined;
                }
            }
            // A success on the twentieth try leaves i at 20, so an error is reported only when
            // every retry was used up.
            if (i > 20)
            {
                if (State_)
                    return " Break State ON - ERROR";
                return " Break State OFF - ERROR";
            }
            return null;
        }
        /// <summary>
        /// DTR version of Line_Break_State. It works the same way: the cache is read from DtrEnable
        /// when undefined, written only on a change, reset to NotDefined on a failure, and retried
        /// up to 20 times.
        /// </summary>
        protected static String Line_DTR_Set_State(Boolean State_)
        {
            int i;

            i = 0;
            while (i++ < 20)
            {
                try
                {
                    if (DTR_Line_Level_State_ == Line_Level_Type.NotDefined)
                    {
                        if (ComProgForm.refComProgSerialPort.DtrEnable)
                            DTR_Line_Level_State_ = Line_Level_Type.TrueLevel;
                        else
                            DTR_Line_Level_State_ = Line_Level_Type.FalseLevel;
                    }
                    if (State_)
                    {
                        if (DTR_Line_Level_State_ != Line_Level_Type.TrueLevel)
                        {
                            DTR_Line_Level_State_ = Line_Level_Type.TrueLevel;
                            ComProgForm.refComProgSerialPort.DtrEnable = true;
                        }
                    }
                    else
                    {
                        if (DTR_Line_Level_State_ != Line_Level_Type.FalseLevel)
                        {
                            DTR_Line_Level_State_ = Line_Level_Type.FalseLevel;
                            ComProgForm.refComProgSerialPort.DtrEnable = false;
                        }
                    }
                    break;
                }
                catch
                {
                    SPI_Delay_ms(2);
                    DTR_Line_Level_State_ = Line_Level_Type.NotDefined;
                }
            }
            if (i > 20)
            {
                if (State_)
                    return " DTR ON - ERROR";
                return " DTR OFF - ERROR";
            }
            return null;
        }
        /// <summary>
        /// RTS version of Line_Break_State, using the RtsEnable property, with the same caching and
        /// retry rules.
        /// </summary>
        protected static String Line_RTS_Set_State(Boolean State_)
        {
            int i;

            i = 0;
            while (i++ < 20)
            {
                try
                {
                    if (RTS_Line_Level_State_ == Line_Level_Type.NotDefined)
                    {
                        if (ComProgForm.refComProgSerialPort.RtsEnable)
                            RTS_Line_Level_State_ = Line_Level_Type.TrueLevel;
                        else
                            RTS_Line_Level_State_ = Line_Level_Type.FalseLevel;
                    }
                    if (State_)
                    {
                        if (RTS_Line_Level_State_ != Line_Level_Type.TrueLevel)
                        {
                            RTS_Line_Level_State_ = Line_Level_Type.TrueLevel;
                            ComProgForm.refComProgSerialPort.RtsEnable = true;
                        }
                    }
                    else
                    {
                        if (RTS_Line_Level_State_ != Line_Level_Type.FalseLevel)
                        {
                            RTS_Line_Level_State_ = Line_Level_Type.FalseLevel;
                            ComProgForm.refComProgSerialPort.RtsEnable = false;
                        }
                    }
                    break;
                }
                catch
                {
                    SPI_Delay_ms(2);
                    RTS_Line_Level_State_ = Line_Level_Type.NotDefined;
                }
            }
            if (i > 20)
            {
                if (State_)
                    return " RTS ON - ERROR";
                return " RTS OFF - ERROR";
            }
            return null;
        }

        /// <summary>
        /// Drives the reset line to State_ through each configured mapping in turn, flipping the
        /// level for the inverted ones. It stops at the first failing write and names the requested
        /// level in the error.
        /// </summary>
        protected static String RESET_Set_State(Boolean State_)
        {
            string state_string;

            if (ComProgPinConfigForm.isReset_DTR())
            {
                state_string = Line_DTR_Set_State(State_);
                if (state_string != null)
                    return "RESET Set " + ((State_ == true) ? "1" : "0") + " : " + state_string;
            }
            if (ComProgPinConfigForm.isReset_InvertedDTR())
            {
                state_string = Line_DTR_Set_State(!State_);
                if (state_string != null)
                    return "RESET Set " + ((State_ == true) ? "1" : "0") + " : " + state_string;
            }
            if (ComProgPinConfigForm.isReset_RTS())
            {
                state_string = Line_RTS_Set_State(State_);
                if (state_string != null)
                    return "RESET Set " + ((State_ == true) ? "1" : "0") + " : " + state_string;
            }
            if (ComProgPinConfigForm.isReset_InvertedRTS())
            {
                state_string = Line_RTS_Set_State(!State_);
                if (state_string != null)
                    return "RESET Set " + ((State_ == true) ? "1" : "0") + " : " + state_string;
            }

            return null;
        }
        /// <summary>
        /// Reads the reset level straight from the port property, bypassing the cache, and flips it
        /// for the inverted mappings. The first configured mapping decides. ERROR5 means no reset
        /// mapping is set.
        /// </summary>
        protected static String RESET_Get_State()
        {
            if (ComProgPinConfigForm.isReset_DTR())
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.DtrEnable)
                        return "1";
                    return "0";
                }
                catch
                {
                    return "Get RESET State ERROR1:";
                }
            }
            if (ComProgPinConfigForm.isReset_InvertedDTR())
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.DtrEnable)
                        return "0";
                    return "1";
                }
                catch
                {
                    return "Get RESET State ERROR2:";
                }
            }
            if (ComProgPinConfigForm.isReset_RTS())
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.RtsEnable)
                        return "1";
                    return "0";
                }
                catch
                {
                    return "Get RESET State ERROR3:";
                }
            }
            if (ComProgPinConfigForm.isReset_InvertedRTS())
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.RtsEnable)
                        return "0";
                    return "1";
                }
                catch
                {
                    return "Get RESET State ERROR4:";
                }
            }
            return "Get RESET State ERROR5:";
        }

        /// <summary>
        /// Sets the MOSI line, treating any nonzero State_ as 1. Each configured DTR/RTS mapping is
        /// written, the inverted ones with the opposite level, and the first failure ends the call
        /// with an error text.
        /// </summary>
        protected static String MOSI_Set_State(byte State_)
        {
            string state_string;

            if (ComProgPinConfigForm.isMOSI_DTR())
            {
                state_string = Line_DTR_Set_State(!(State_ == 0));
                if (state_string != null)
                    return "MOSI Set ( DTR ) " + (State_&1).ToString() + " : " + state_string;
            }
            if (ComProgPinConfigForm.isMOSI_InvertedDTR())
            {
                state_string = Line_DTR_Set_State(State_ == 0);
                if (state_string != null)
                    return "MOSI Set ( Inverted DTR ) " + (State_ & 1).ToString() + " : " + state_string;
            }
            if (ComProgPinConfigForm.isMOSI_RTS())
            {
                state_string = Line_RTS_Set_State(!(State_ == 0));
                if (state_string != null)
                    return "MOSI Set ( RTS ) " + (State_ & 1).ToString() + " : " + state_string;
            }
            if (ComProgPinConfigForm.isMOSI_InvertedRTS())
            {
                state_string = Line_RTS_Set_State(State_ == 0);
                if (state_string != null)
                    return "MOSI Set ( Inverted RTS ) " + (State_ & 1).ToString() + " : " + state_string;
            }

            return null;
        }
        /// <summary>
        /// Drives the same line as MOSI, through MOSI_Set_State.
        /// </summary>
        protected static String MODE_Set_State(byte State_)
        {
            return MOSI_Set_State(State_);
        }

        /// <summary>
        /// Discards pending output and then pending input. Each step is retried after 2 ms when the
        /// port throws. Returns null when both succeed, or one or two error lines joined together.
        /// </summary>
        public static string ClearSerialPort()
        {
            string state_string = null;
            int i = 0;
            while (i++ < 20)
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.BytesToWrite > 0)
                        ComProgForm.refComProgSerialPort.DiscardOutBuffer();
                }
                catch
                {
                    SPI_Delay_ms(2);
                    continue;
                }
                break;
            }
            if (i > 20)
                state_string = " Clear Port : Out Buffer - ERROR" + Environment.NewLine;

            // The input loop continues with the same counter, so it only gets the tries the output
            // loop left over. After 20 output failures the input buffer is not tried, and both
            // errors are reported.
            while (i++ < 20)
            {
                try
                {
                    if (ComProgForm.refComProgSerialPort.BytesToRead > 0)
                        ComProgForm.refComProgSerialPort.DiscardInBuffer();
                }
                catch
                {
                    SPI_Delay_ms(2);
                    continue;
                }
                break;
            }
            if (i > 20)
                state_string += " Clear Port : In Buffer - ERROR" + Environment.NewLine;
            return state_string;
        }
        #endregion

        #region internal variable

        /// <summary>
        /// Last known levels of break, DTR and RTS. The setters use them to skip writes that would
        /// not change anything, and NotDefined forces a fresh read from the port.
        /// </summary>
        static private Line_Level_Type TxD_Line_Break_State_ = Line_Level_Type.NotDefined;
        static private Line_Level_Type DTR_Line_Level_State_ = Line_Level_Type.NotDefined;
        static private Line_Level_Type RTS_Line_Level_State_ = Line_Level_Type.NotDefined;
        /// <summary>
        /// When set, the next SendClock returns without clocking and clears the flag.
        /// </summary>
        static private Boolean SkipOutClock_ = false;

        /// <summary>
        /// Set to true by DirectResetOFF once the release sequence has finished.
        /// </summary>
        protected static bool Vprog_FirstCharge_ = true;
        /// <summary>
        /// DateTime ticks stamped when ProgrammingON_HighVoltage_ON_Connect raises RESET.
        /// </summary>
        protected static long Program_Start_Time_ = 0;

        #endregion

    }
}
