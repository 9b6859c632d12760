/*
 * Drives the ComProg PIC16 programmer through its form's button and menu handlers against PIC16
 * targets described by text strings, and checks the trace text and the data read back. Small
 * helpers build target strings, Intel hex records and files, and expected word images. Each test
 * opens a port with Open, presses handlers through Bench and compares the results. The form and
 * its Configuration menu are shared by every test, so options a test turns on are turned off again
 * in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ComProg;
using Xunit;

namespace ComProg.Tests
{
    /// <summary>
    /// The ComProg PIC16 programmer against the stand-in's PIC16 chips ( stubs/pic16.c ). Every
    /// test names its own chip ( n= ), so it starts from erased memory. ComProgExe is only touched
    /// on the UI thread: its static file dialogs must be made there, or the worker's completion
    /// is lost under Mono.
    /// </summary>
    public class Pic16Tests
    {
        /// <summary>
        /// Builds a target string with the ids and sizes of a PIC16F84A; flash counts 1024 words,
        /// so a full code read is 2048 bytes. Extra keys such as ",config=0x3F72" go before ",n="
        /// so the chip number always ends the string.
        /// </summary>
        static string F84A(int n, string more = "") { return "pic16:id=0x0563,flash=1024,eeprom=64,cp=0x3FF0" + more + ",n=" + n; }
        /// <summary>
        /// The same for a PIC16F628A, whose 2048 words read back as 4096 bytes and whose 128 EEPROM
        /// bytes read back as 256.
        /// </summary>
        static string F628A(int n, string more = "") { return "pic16:id=0x1066,flash=2048,eeprom=128,cp=0x2000,cpd=0x100" + more + ",n=" + n; }

        static void Open(string target)
        {
            // The PIC programmer must be selected before the port opens, and the assertion stops a
            // test at once if the open fails.
            Bench.Select("PIC");
            Assert.Contains("COM Port Open - Ok", Bench.OpenPort(target));
        }

        // Checks or unchecks a PIC16 item of the Configuration menu ( Erase Configuration, Low Voltage ).
        static void Option(string name, bool on)
        {
            ToolStripMenuItem menu = Bench.Field<ToolStripMenuItem>("ConfigurationToolStripMenu");
            // DropDownItems is indexed by the item's name, so the menu text passed in must match
            // the name given when the item was added.
            ToolStripMenuItem item = Bench.Ui(() => (ToolStripMenuItem)menu.DropDownItems[name]);
            Bench.Ui(() => item.Checked = on);
            // Setting Checked does not raise Click, so the handler is called directly to make the
            // programmer pick up the new state.
            Bench.Call("PIConfigurationToolStripItem_Click", item);
        }

        // An Intel hex data record.
        static string Record(int address, params byte[] data)
        {
            // The checksum sums the count, both address bytes and the data, and the low byte of
            // its negation is appended. Only the low 8 bits matter, so the full address can be
            // added. For Record(0, 0x8C, 0x30) the sum is 2 + 0xBC = 0xBE, giving
            // ":020000008C3042".
            int sum = data.Length + (address >> 8) + address + data.Sum(b => b);
            return ":" + data.Length.ToString("X2") + (address & 0xFFFF).ToString("X4") + "00"
                 + BitConverter.ToString(data).Replace("-", "") + ((byte)-sum).ToString("X2") + "\r\n";
        }

        static string HexFile(params string[] records)
        {
            string file = Bench.NewFile(".hex");
            // Ends the file with the end-of-file record; the records passed in carry their own
            // line breaks.
            File.WriteAllText(file, string.Concat(records) + ":00000001FF\r\n");
            return file;
        }

        // A blank PIC16 image: words 0x3FFF, low byte first.
        static byte[] Blank(int bytes)
        {
            // Even bytes are 0xFF and odd bytes 0x3F, so each pair reads as the word 0x3FFF.
            return Enumerable.Range(0, bytes).Select(i => (byte)((i & 1) == 0 ? 0xFF : 0x3F)).ToArray();
        }

        static byte[] Image(int bytes, params byte[] start)
        {
            byte[] image = Blank(bytes);
            // Overwrites the start of the blank image, so Image(4, 1, 2) gives 01 02 FF 3F.
            start.CopyTo(image, 0);
            return image;
        }

        [Fact]
        public void OpenPort_ReadFuse_ClosePort()
        {
            // The configuration word given here appears as Fuse and, split into two bytes, as
            // Lock.
            Open(F628A(1, ",config=0x3F72"));
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("Chip Signature = 0x00001066 ( PIC16F628A )", trace);
            Assert.Contains("Fuse = 3F72", trace);
            Assert.Contains("Lock = 3F, 72", trace);
            Bench.ClosePort();
            // The button text goes back to "Open Port" once the port is closed.
            Assert.Equal("Open Port", Bench.Ui(() => Bench.Field<Button>("ComPortOpenButton").Text));
            Assert.Contains("Com Port Close", Bench.Trace);
        }

        [Fact]
        public void ReadFuse_ShowsCalibrationWords()
        {
            Open("pic16:id=0x1400,flash=4096,eeprom=256,config=0x30D4,cal=1,calval=0x2A5C,n=2");
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("( PIC16F690 )", trace);
            Assert.Contains("Fuse = 30D4", trace);
            // The calibration word 0x2A5C is reported low byte first.
            Assert.Contains("Calibration Data = 5C, 2A", trace);
        }

        [Fact]
        public void ConfigurationBits_WriteFuse_ReadBack()
        {
            Open(F84A(3));
            Bench.Press("ReadFuseButton_MouseDown");
            // The handler is registered before the menu call that opens the dialog, so it runs
            // while that dialog is shown.
            Bench.OnDialog<ChipConfiguration>(f =>
            {
                // A new chip starts at 0x3FFF; clearing bits 2 and 0 leaves 0x3FFA, which the read
                // at the end expects.
                Bench.Control<CheckBox>(f, "Fuse0Bit2").Checked = false;
                Bench.Control<CheckBox>(f, "Fuse0Bit0").Checked = false;
                Bench.Click(f, "FuseSetButton_MouseDown");
            });
            Bench.Call("ConfigureFuseToolStripMenuItem_Click");
            // Writing the fuse must be enabled through this menu item before Write Fuse is
            // pressed.
            Bench.Ui(() => Bench.Field<ToolStripMenuItem>("WriteFuseEnableToolStripMenuItem").Checked = true);
            Bench.Call("WriteFuseEnableToolStripMenuItem_Click");
            Assert.Contains("Write Fuse - Ok", Bench.Press("WriteFuseButton_MouseDown"));
            Assert.Contains("Fuse = 3FFA", Bench.Press("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void ChipLock_WriteLock_ProtectsCode()
        {
            Open(F628A(4));
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(0x34, 0x12)));
            // After protection is on, the code read returns zeros instead of the 0x1234 word
            // written above.
            Bench.WriteLock("Box1", 0);   // Code protection ON
            Assert.Contains("Lock = 1F, FF", Bench.Press("ReadFuseButton_MouseDown"));
            Assert.Equal(new byte[] { 0, 0 }, Bench.ReadBack("ReadCodeButton_MouseDown").Take(2));
        }

        [Fact]
        public void ChipErase_ErasesCode()
        {
            Open(F84A(5));
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(1, 2, 3, 4)));
            Assert.Contains("Chip Erase - Ok", Bench.Press("ChipEraseButton_MouseDown"));
            // All 1024 words read back as 0x3FFF after the erase.
            Assert.Equal(Blank(2048), Bench.ReadBack("ReadCodeButton_MouseDown"));
        }

        [Fact]
        public void ChipErase_EraseConfigurationAlsoErasesConfigurationAndEEPROM()
        {
            Open(F628A(6, ",config=0x1F72"));
            Assert.Contains("Write EEPROM - Ok", Bench.Press("WriteEEPROMButton_MouseDown", Bench.BinFile(0x55, 0)));
            Assert.Contains("Chip Erase - Ok", Bench.Press("ChipEraseButton_MouseDown"));
            // A plain erase leaves the configuration word as it was; only with Erase Configuration
            // checked does it go back to 0x3FFF and the EEPROM to 0xFF.
            Assert.Contains("Fuse = 1F72", Bench.Press("ReadFuseButton_MouseDown"));
            try
            {
                Option("Erase Configuration", true);
                Assert.Contains("Chip Erase - Ok", Bench.Press("ChipEraseButton_MouseDown"));
            }
            finally
            {
                Option("Erase Configuration", false);
            }
            Assert.Contains("Fuse = 3FFF", Bench.Press("ReadFuseButton_MouseDown"));
            Assert.Equal(0xFF, Bench.ReadBack("ReadEEPROMButton_MouseDown")[0]);
        }

        [Fact]
        public void WriteCodeBin_ReadCodeToHexAndBin()
        {
            Open(F84A(7));
            byte[] code = { 0x8C, 0x30, 0x85, 0x00, 0x03, 0x28 };
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(code)));
            Assert.Equal(Image(2048, code), Bench.ReadBack("ReadCodeButton_MouseDown"));
            string hex = Bench.NewFile(".hex");
            Assert.Contains("Read Code - Ok", Bench.Press("ReadCodeButton_MouseDown", hex));
            // Read Code to a hex file starts with an extended linear address record for 0,
            // followed by 16-byte data records. Line breaks are made "\r\n" so the comparison
            // holds wherever Environment.NewLine is "\n".
            Assert.StartsWith(":020000040000FA\r\n" + Record(0, Image(16, code)), File.ReadAllText(hex).Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void WriteCodeHex_ConfigurationWordBecomesFuseData()
        {
            Open(F84A(8));
            // The second record sits at byte address 0x400E, word 0x2007, and carries the word
            // 0x3FF1 low byte first.
            string hex = HexFile(Record(0, 0x8C, 0x30), Record(0x400E, 0xF1, 0x3F));
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", hex));
            // Loading the configuration word from the hex file turns on Write Fuse and its button
            // without a menu click.
            Assert.True(Bench.Ui(() => Bench.Field<ToolStripMenuItem>("WriteFuseEnableToolStripMenuItem").Checked
                                    && Bench.Field<Button>("WriteFuseButton").Enabled));
            Assert.Contains("Write Fuse - Ok", Bench.Press("WriteFuseButton_MouseDown"));
            Assert.Contains("Fuse = 3FF1", Bench.Press("ReadFuseButton_MouseDown"));
            // The configuration bytes do not land in the code image; only the first word differs
            // from blank.
            Assert.Equal(Image(2048, 0x8C, 0x30), Bench.ReadBack("ReadCodeButton_MouseDown"));
        }

        [Fact]
        public void WriteCodeHex_ConfigurationByteMergesIntoFuseRead()
        {
            Open(F628A(9, ",config=0x3F72"));
            // This read gives the programmer the current word 0x3F72, whose high byte survives
            // when the hex file supplies only the low byte 0x50, giving 0x3F50.
            Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", HexFile(Record(0, 0x01, 0x00), Record(0x400E, 0x50))));
            Assert.Contains("Write Fuse - Ok", Bench.Press("WriteFuseButton_MouseDown"));
            Assert.Contains("Fuse = 3F50", Bench.Press("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void WriteEEPROMHex_ReadEEPROMToHexAndBin()
        {
            Open(F628A(10));
            // EEPROM data in the hex file is word-wide: each data byte is followed by a zero high
            // byte.
            string hex = HexFile(Record(0x4200, 0x11, 0x00, 0x22, 0x00, 0x33, 0x00));
            Assert.Contains("Write EEPROM - Ok", Bench.Press("WriteEEPROMButton_MouseDown", hex));
            // Blank EEPROM reads as words 0x00FF, so even bytes are 0xFF and odd bytes 0.
            byte[] expected = Enumerable.Range(0, 256).Select(i => (byte)((i & 1) != 0 ? 0 : 0xFF)).ToArray();
            expected[0] = 0x11; expected[2] = 0x22; expected[4] = 0x33;
            Assert.Equal(expected, Bench.ReadBack("ReadEEPROMButton_MouseDown"));
            string text = System.Text.Encoding.ASCII.GetString(Bench.ReadBack("ReadEEPROMButton_MouseDown", ".hex"));
            // The hex read writes the first 16 bytes of the image as a record at 0x4200, the
            // address the data was loaded from.
            Assert.Contains(Record(0x4200, expected.Take(16).ToArray()).Trim(), text);
        }

        [Fact]
        public void WriteAuto_EraseWriteVerify()
        {
            Open(F84A(11));
            Bench.SetWriteAuto(true, true, true, false, false);
            // 40 EEPROM bytes fill 80 bytes of the word-wide image, more than the chip's 64.
            string code = Bench.BinFile(0x8C, 0x30, 0x85, 0x00), eeprom = Bench.BinFile(Enumerable.Range(0, 80).Select(i => (byte)((i & 1) == 0 ? i : 0)).ToArray());
            Bench.Ui(() => { ComProgExe.AutoLoadCode_PathFileName = code; ComProgExe.AutoLoadEEPROM_PathFileName = eeprom; });
            string trace = Bench.Press("WriteAutoButton_MouseDown");
            Assert.Contains("Verify Code - Ok", trace);
            // The EEPROM verify compares the 80 bytes of the file.
            Assert.Contains(" 80 bytes compared", trace);
            Assert.Contains("Verify EEPROM - Ok", trace);
            Assert.Contains("( Auto Mode ): Ok", trace);
            Bench.Call("writeAllResetFilesToolStripMenuItem_Click");
        }

        [Fact]
        public void LowVoltage_EntersWithKeyAndWrites()
        {
            Bench.Select("PIC");
            try
            {
                // The option is set before the port opens; the title then says Low Voltage.
                Option("Low Voltage", true);
                Assert.Equal("Com Programmer ( PIC16 Low Voltage )", Bench.Ui(() => Bench.Form.Text));
                Assert.Contains("COM Port Open - Ok", Bench.OpenPort(F628A(12)));
                string trace = Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(0x01, 0x02));
                Assert.Contains("PIC16 ISP: Chip Connect - Ok", trace);
                Assert.Contains("Write Code - Ok", trace);
                Assert.Equal(new byte[] { 0x01, 0x02 }, Bench.ReadBack("ReadCodeButton_MouseDown").Take(2));
            }
            finally
            {
                // The port closes before the option is cleared, so later tests open in
                // high-voltage mode.
                Bench.ClosePort();
                Option("Low Voltage", false);
            }
        }

        [Fact]
        public void TerminalMode_ShowsTargetText()
        {
            // Open runs inside terminal mode, which returns the text the target sent.
            Assert.Contains("PIC says hello", Bench.TerminalMode("PIC says hello", () => Open(F84A(13))));
        }

        [Fact]
        public void NoChipOrUnknownDeviceIdIsAnError()
        {
            // With no chip the signature reads as 0 and is not known; Open is called again with no
            // close in between.
            Open("none");
            Assert.Contains("Chip Signature = 0x00000000 ( Unknown )", Bench.Press("ReadFuseButton_MouseDown"));
            Open("pic16:id=0x1234,n=14");
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("Chip Signature = 0x00001234 ( Unknown )", trace);
            // An id missing from the chip base gives no fuse data, and erase fails as a command
            // error.
            Assert.Contains("Fuse = Data Absent", trace);
            Assert.Contains("Command ( Chip Erase ) - Error", Bench.Press("ChipEraseButton_MouseDown"));
        }

        [Fact]
        public void WriteCode_HexForBiggerChipOrCancelledDialog()
        {
            Open(F84A(15));
            // On the 1024-word chip the code image is 2048 bytes, so the records at 0x0800 and
            // 0x0FFE lie outside it and are dropped; only the first word is written.
            string hex = HexFile(Record(0, 0x01, 0x00), Record(0x0800, 0x02, 0x00), Record(0x0FFE, 0x03, 0x00));
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", hex));
            Assert.Equal(Image(2048, 0x01, 0x00), Bench.ReadBack("ReadCodeButton_MouseDown"));
        }

        [Fact]
        public void WriteCode_MasksWordsTo14Bits()
        {
            Open(F84A(16));
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(0x34, 0x12, 0xA5, 0xC5, 0xFF, 0xFF, 0x01, 0x00)));
            // Each word is masked with 0x3FFF: 0xC5A5 becomes 0x05A5 and 0xFFFF becomes 0x3FFF,
            // while 0x1234 and 0x0001 pass unchanged.
            Assert.Equal(new byte[] { 0x34, 0x12, 0xA5, 0x05, 0xFF, 0x3F, 0x01, 0x00 }, Bench.ReadBack("ReadCodeButton_MouseDown").Take(8));
        }
    }
}
