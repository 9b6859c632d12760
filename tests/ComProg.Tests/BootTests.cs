using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ComProg;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace ComProg.Tests
{
    /// <summary>
    /// The BootLoader AVR programmer against the stand-in's boot loader ( stubs/boot.c ). Every
    /// test names its own chip ( id= ), so it starts from erased memory.
    /// </summary>
    public class BootTests
    {
        static string Mega8(int id) { return "boot:sig=0x1E9307,flash=8192,page=64,eeprom=512,fuses=2,lfuse=0xE4,hfuse=0xDA,twr=0,id=" + id; }
        static string Mega168(int id) { return "boot:sig=0x1E9406,flash=16384,page=128,eeprom=512,fuses=3,lfuse=0xE2,hfuse=0xDD,efuse=0xF8,id=" + id; }

        /// <summary>
        /// Select closes any open port first, so each test starts from a fresh Open Port on its own
        /// target. The open's trace is returned.
        /// </summary>
        static string Open(string target)
        {
            Bench.Select("BootAVR");
            string trace = Bench.OpenPort(target);
            Assert.Contains("COM Port Open - Ok", trace);
            return trace;
        }

        [Fact]
        public void OpenPort_Connect_ReadFuseAndLock_ClosePort_Mega8()
        {
            Open(Mega8(1));
            // Opening with the boot loader programmer is expected to switch the serial port to
            // mark parity and two stop bits.
            Assert.Equal(System.IO.Ports.Parity.Mark, ComProgForm.refComProgSerialPort.Parity);
            Assert.Equal(System.IO.Ports.StopBits.Two, ComProgForm.refComProgSerialPort.StopBits);
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("AVRboot: Ok, Connected Boot 1.0 ( Timeout 8% )", trace);
            Assert.Contains("Chip Signature = 0x1E930700 ( ATmega8 )", trace);
            Assert.Contains("Fuse = DAE4", trace);
            Assert.Contains("Lock = FF", trace);
            // Reading fuse and lock takes four loader packets with no error, shown as 4(0). Under
            // noise the same read gives 5(1).
            Assert.Contains("Boot Statistic: 4(0)", trace);
            Bench.ClosePort();
            // ClosePort tells the port state from this button text, so it must read Open Port
            // again after closing.
            Assert.Equal("Open Port", Bench.Ui(() => Bench.Field<Button>("ComPortOpenButton").Text));
        }

        [Fact]
        public void ConfigurationBits_WriteFuse_ReadBack_Mega168()
        {
            Open(Mega168(2));
            // Fuses read highest byte first: efuse F8, hfuse DD, lfuse E2 of the target string.
            Assert.Contains("Fuse = F8DDE2", Bench.Press("ReadFuseButton_MouseDown"));
            Bench.OnDialog<ChipConfiguration>(f =>
            {
                // A checked box sets that bit to 1, so lfuse E2 becomes E3 and hfuse DD becomes
                // DC, giving F8DCE3 below.
                Bench.Control<CheckBox>(f, "Fuse0Bit0").Checked = true;
                Bench.Control<CheckBox>(f, "Fuse1Bit0").Checked = false;
                Bench.Click(f, "FuseSetButton_MouseDown");
            });
            Bench.Call("ConfigureFuseToolStripMenuItem_Click");
            Bench.Ui(() => Bench.Field<ToolStripMenuItem>("WriteFuseEnableToolStripMenuItem").Checked = true);
            Bench.Call("WriteFuseEnableToolStripMenuItem_Click");
            Assert.Contains("Write Fuse - Ok", Bench.Press("WriteFuseButton_MouseDown"));
            Assert.Contains("Fuse = F8DCE3", Bench.Press("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void ChipLock_WriteLock_Mega8()
        {
            Open(Mega8(3));
            // From Lock FF, this setting clears bit 4 only, so the next read gives EF.
            Bench.WriteLock("Box3", 2);   // BLB1 Mode 2
            Assert.Contains("Lock = EF", Bench.Press("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void ChipErase_ErasesPagesBelowTheBootArea_Mega8()
        {
            Open(Mega8(4));
            // Read before any write, to keep the boot area's contents for the comparison at the
            // end.
            byte[] before = Bench.ReadBack("ReadCodeButton_MouseDown");
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(Bench.Pattern(200, 4))));
            string trace = Bench.Press("ChipEraseButton_MouseDown");
            // The boot area is the last 256 bytes of the 8192-byte flash, so the 7936 bytes below
            // it make 124 pages of 64.
            Assert.Contains("AVRboot: Erased Pages = 124", trace);
            Assert.Contains("Chip Erase - Ok", trace);
            byte[] after = Bench.ReadBack("ReadCodeButton_MouseDown");
            // The 200 written bytes are erased, while the boot area from 7936 up is unchanged and
            // not blank.
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 7936), after.Take(7936));
            Assert.Equal(before.Skip(7936), after.Skip(7936));
            Assert.Contains(after.Skip(7936), b => b != 0xFF);
        }

        // WriteCodePage skips pages whose bytes are all 0xFF: a file of three pages, the second blank, gives
        // the signature and lock reads of the connect and P, W, B, A for each page.
        [Fact]
        public void WriteCode_ReadCodeHexAndBin_BlankPagesSkipped_Mega168()
        {
            Open(Mega168(5) + ",twr=0");
            byte[] data = Bench.Pattern(384, 5);
            // Bytes 128 to 255 are the second 128-byte page, made all 0xFF, so only pages 0 and 2
            // are sent.
            for (int i = 128; i < 256; i++) data[i] = 0xFF;
            string trace = Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(data));
            Assert.Contains("Write Code - Ok", trace);
            // Two reads at connect plus four packets for each of the two written pages give 10.
            Assert.Contains("Boot Statistic: 10 / 0", trace);
            // 16128 is the flash below the 256-byte boot area, and the blank page and the
            // unwritten rest read back as 0xFF.
            Assert.Equal(Bench.Padded(data, 16128), Bench.ReadBack("ReadCodeButton_MouseDown").Take(16128));
            string hex = Bench.NewFile(".hex");
            Assert.Contains("Read Code - Ok", Bench.Press("ReadCodeButton_MouseDown", hex));
            // The first Intel hex record holds 16 bytes at address 0000 with type 00, followed by
            // the first 16 data bytes.
            Assert.Contains(":10000000" + BitConverter.ToString(data, 0, 16).Replace("-", ""), File.ReadAllText(hex));
        }

        // A page write only clears bits: without Page Auto Erase the second file lands on the
        // first one, with it each page is erased first.
        [Fact]
        public void WriteCode_PageAutoErase_Mega8()
        {
            Open(Mega8(6));
            byte[] first = Bench.Pattern(128, 6), second = Bench.Pattern(64, 7);
            Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(first));
            Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(second));
            // Page 0 (64 bytes) ends up as first AND second, since a write only clears bits, while
            // page 1 keeps first's bytes.
            byte[] and = first.Select((b, i) => i < 64 ? (byte)(b & second[i]) : b).ToArray();
            Assert.Equal(and, Bench.ReadBack("ReadCodeButton_MouseDown").Take(128));

            // The Auto Erase item toggles on each click. The finally clicks it again so later
            // tests on the shared form run without it.
            ToolStripMenuItem autoErase = (ToolStripMenuItem)Bench.Ui(() => Bench.Field<ToolStripMenuItem>("ConfigurationToolStripMenu").DropDownItems.Find("AutoErase", false)[0]);
            Bench.Ui(() => autoErase.PerformClick());
            try
            {
                Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(second)));
                // With the erase, page 0 holds exactly second and page 1 still holds first's bytes
                // 64 to 127.
                Assert.Equal(second.Concat(first.Skip(64)), Bench.ReadBack("ReadCodeButton_MouseDown").Take(128));
            }
            finally
            {
                Bench.Ui(() => autoErase.PerformClick());
            }
        }

        [Fact]
        public void PageInsideTheBootArea_IsRefusedAndNotSentAgain_Mega8()
        {
            Open(Mega8(7));
            byte[] before = Bench.ReadBack("ReadCodeButton_MouseDown");
            // Only byte 7939 is not 0xFF, so the one non-blank page starts at 7936, the first page
            // of the boot area.
            byte[] data = Enumerable.Repeat((byte)0xFF, 7940).ToArray();
            data[7939] = 0x12;
            int errors = AVRboot.GetErrorCounter();
            string trace = Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(data));
            Assert.Contains("Boot: Address Refused ( 7936 )", trace);
            Assert.Contains("Command ( Write Code ) - Error", trace);
            // The refused address is expected to leave the loader's error counter where it was.
            Assert.Equal(errors, AVRboot.GetErrorCounter());
            Assert.Equal(before, Bench.ReadBack("ReadCodeButton_MouseDown"));
        }

        [Fact]
        public void WriteEEPROM_ReadEEPROM_Mega8()
        {
            Open(Mega8(8));
            byte[] data = Bench.Pattern(40, 8);
            Assert.Contains("Write EEPROM - Ok", Bench.Press("WriteEEPROMButton_MouseDown", Bench.BinFile(data)));
            // The unwritten rest of the 512-byte EEPROM reads back as 0xFF.
            Assert.Equal(Bench.Padded(data, 512), Bench.ReadBack("ReadEEPROMButton_MouseDown"));
        }

        [Fact]
        public void WriteAuto_EraseWriteVerify_Mega168()
        {
            Open(Mega168(9));
            Bench.SetWriteAuto(true, true, true, false, false);
            Bench.Call("writeAllResetFilesToolStripMenuItem_Click");
            byte[] code = Bench.Pattern(300, 9), eeprom = Bench.Pattern(16, 10);
            // The two files answer the file dialogs in the order they open, code first, then
            // EEPROM.
            string trace = Bench.Press("WriteAutoButton_MouseDown", Bench.BinFile(code), Bench.BinFile(eeprom));
            // The 16384-byte flash less the 256-byte boot area leaves 16128 bytes, which is 126
            // pages of 128.
            Assert.Contains("Erased Pages = 126", trace);
            Assert.Contains("Verify Code - Ok", trace);
            Assert.Contains("Verify EEPROM - Ok", trace);
            Assert.Contains("( Auto Mode ): Ok", trace);
            Assert.DoesNotContain("Error", trace);
        }

        // Self Erase asks first; once erased the loader no longer starts and the application
        // runs after reset: its text shows in Terminal Mode.
        [Fact]
        public void BootSelfErase_ThenTheApplicationRuns_TerminalMode()
        {
            Open(Mega8(10));
            ToolStripItem selfErase = Bench.Ui(() => Bench.Field<ToolStripMenuItem>("ConfigurationToolStripMenu").DropDownItems.Find("SelfErase", false)[0]);
            // The answer is set up before the click that shows the message box. Cancel must leave
            // no Self Erase line in the trace.
            Bench.OnMessageBox("Cancel");
            Assert.DoesNotContain("Self Erase", Bench.TraceOf(() => Bench.Ui(() => selfErase.PerformClick())));
            Bench.OnMessageBox("OK");
            string trace = Bench.TraceOf(() => Bench.Ui(() => selfErase.PerformClick()));
            Assert.Contains("Boot Statistic: 3(0)", trace);
            Assert.Contains("Boot Self Erase - Ok", trace);

            // Id 10 reaches the same, now erased chip, and the text given through Terminal Mode
            // must appear in the trace.
            Assert.Contains("Application started", Bench.TerminalMode("Application started", () => Open(Mega8(10))));
        }

        // The loader starts only at the MODE level of the pin configuration; at the other level
        // the application ignores the tune byte and each of the three connects waits 10 s.
        [Fact]
        public void ModeLineAtTheOtherLevel_NoLoader()
        {
            Open("boot:mode=1,id=11");
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            // The failed connect still leaves its Response line, and no signature is read.
            Assert.Contains("AVRboot: Chip Connect ( Response ):", trace);
            Assert.DoesNotContain("Chip Signature", trace);
        }

        [Fact]
        public void UnknownBootResponse_IsShownAndTheLoaderStillUsed()
        {
            Open("boot:tune=0x55,id=12");
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("AVRboot: Ok, Connected Unknown Boot", trace);
            Assert.Contains("Fuse = DAE4", trace);
        }

        // A packet that reaches the loader with a bit hit fails its CRC: it is counted and sent
        // again.
        [Fact]
        public void CrcError_IsCountedAndSentAgain()
        {
            Open("boot:noise=3,id=13");
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("Fuse = DAE4", trace);
            Assert.Contains("Lock = FF", trace);
            // One packet more than the 4(0) of a clean read and one counted error: the packet sent
            // again after the CRC failure.
            Assert.Contains("Boot Statistic: 5(1)", trace);
        }

        // The echo of a packet must come back byte for byte: bytes that the application sends
        // meanwhile make it fail.
        [Fact]
        public void PacketEchoCheck_CatchesForeignBytes()
        {
            string text = Bench.NewFile(".txt");
            // 20000 bytes of text keep the application sending for the whole check.
            File.WriteAllText(text, new string('x', 20000));
            Environment.SetEnvironmentVariable("COMPROG_TERMINAL", text);
            try
            {
                Open("boot:mode=1,id=14");
                // Runs on the UI thread after the open, so that with mode=1, where the loader does
                // not start, the application is running when the packet goes out.
                Bench.Ui(() => ComProgExe.DirectResetOFF());
            }
            finally
            {
                // Cleared once the port is open, so later opens get no terminal text.
                Environment.SetEnvironmentVariable("COMPROG_TERMINAL", null);
            }
            // SendPacketCheckPacket is private and static, so it is reached through reflection and
            // invoked on the UI thread like the form's own calls.
            MethodInfo send = typeof(AVRboot).GetMethod("SendPacketCheckPacket", BindingFlags.NonPublic | BindingFlags.Static);
            byte[] packet = { (byte)'S', 0, 0, 0, 3, 0, 0, 0 };
            // The echo comes back mixed with the application's x bytes, so the check returns its
            // data error text.
            Assert.Equal("Check Packet: Data Error", Bench.Ui(() => (string)send.Invoke(null, new object[] { packet, packet.Length })));
        }
    }
}
