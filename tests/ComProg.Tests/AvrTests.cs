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
    /// The ComProg AVR programmer against the stand-in's AVR and AT89S chips ( stubs/avr.c ).
    /// Every test names its own chip ( id= ), so it starts from erased memory.
    /// </summary>
    public class AvrTests
    {
        static string Tiny13(int id) { return "avr:sig=0x1E9007,flash=1024,page=32,eeprom=64,lfuse=0x6A,hfuse=0xFF,lockmask=0x03,teeprom=4000,terase=4000,id=" + id; }
        static string Mega8(int id) { return "avr:sig=0x1E9307,flash=8192,page=64,eeprom=512,lfuse=0xE1,hfuse=0xD9,lockmask=0x3F,id=" + id; }
        static string At89S51(int id) { return "at89:sig=0x1E5106,flash=4096,id=" + id; }

        static void Open(string target)
        {
            Bench.Select("AVR");
            Assert.Contains("COM Port Open - Ok", Bench.OpenPort(target));
        }

        [Fact]
        public void ReadFuse_ShowsSignatureFuseAndLock()
        {
            Open(Mega8(1));
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("Chip Signature = 0x1E9307FF ( ATmega8 )", trace);
            Assert.Contains("Fuse = D9E1", trace);
            Assert.Contains("Lock = FF", trace);
            Assert.Contains("Read Fuse - Ok", trace);
        }

        [Fact]
        public void ConfigurationBits_WriteFuse_ReadBack()
        {
            Open(Tiny13(2));
            Bench.Press("ReadFuseButton_MouseDown");
            Bench.OnDialog<ChipConfiguration>(f =>
            {
                Bench.Control<CheckBox>(f, "Fuse0Bit0").Checked = true;
                Bench.Control<CheckBox>(f, "Fuse1Bit4").Checked = false;
                Bench.Click(f, "FuseSetButton_MouseDown");
            });
            Bench.Call("ConfigureFuseToolStripMenuItem_Click");
            Bench.Ui(() => Bench.Field<ToolStripMenuItem>("WriteFuseEnableToolStripMenuItem").Checked = true);
            Bench.Call("WriteFuseEnableToolStripMenuItem_Click");
            Assert.Contains("Write Fuse - Ok", Bench.Press("WriteFuseButton_MouseDown"));
            Assert.Contains("Fuse = EF6B", Bench.Press("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void ChipLock_WriteLock_ChipEraseClearsIt()
        {
            Open(Tiny13(3));
            Bench.WriteLock("Box1", 2);   // Mode 2
            Assert.Contains("Lock = FE", Bench.Press("ReadFuseButton_MouseDown"));
            Assert.Contains("Chip Erase - Ok", Bench.Press("ChipEraseButton_MouseDown"));
            Assert.Contains("Lock = FF", Bench.Press("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void WriteCodeBin_ReadCodeToHexAndBin()
        {
            Open(Tiny13(5));
            byte[] data = Bench.Pattern(100, 5);
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(data)));
            Assert.Equal(Bench.Padded(data, 1024), Bench.ReadBack("ReadCodeButton_MouseDown"));
            string hex = Bench.NewFile(".hex");
            Assert.Contains("Read Code - Ok", Bench.Press("ReadCodeButton_MouseDown", hex));
            Assert.Contains(":10000000" + BitConverter.ToString(data, 0, 16).Replace("-", ""), File.ReadAllText(hex));

            // A save dialog cancelled while the read runs saves nothing over the last file.
            string saved = File.ReadAllText(hex);
            Assert.DoesNotContain("Read Code - Ok", Bench.Press("ReadCodeButton_MouseDown", (string)null));
            Assert.Equal(saved, File.ReadAllText(hex));
        }

        [Fact]
        public void WriteCodeHex()
        {
            Open(Tiny13(6));
            string hex = Bench.NewFile(".hex");
            File.WriteAllText(hex, ":0401000001020304F1\r\n:00000001FF\r\n");
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", hex));
            byte[] code = Bench.ReadBack("ReadCodeButton_MouseDown");
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, code.Skip(0x100).Take(4));
            Assert.Equal(1024 - 4, code.Count(b => b == 0xFF));

            // Segment 0x0020 puts the data at 0x200; a start address record is taken and ignored.
            File.WriteAllText(hex, ":020000020020DC\r\n:0400000005060708E2\r\n:04000005000000CD2A\r\n:00000001FF\r\n");
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", hex));
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, Bench.ReadBack("ReadCodeButton_MouseDown").Skip(0x200).Take(4));
        }

        [Fact]
        public void WriteEEPROM_ReadEEPROM()
        {
            Open(Mega8(7));
            byte[] data = Bench.Pattern(40, 7);
            Assert.Contains("Write EEPROM - Ok", Bench.Press("WriteEEPROMButton_MouseDown", Bench.BinFile(data)));
            Assert.Equal(Bench.Padded(data, 512), Bench.ReadBack("ReadEEPROMButton_MouseDown"));
        }

        [Fact]
        public void WriteAuto_AllSteps_ThenResetFiles()
        {
            Open(Tiny13(8));
            Bench.Press("ReadFuseButton_MouseDown");
            Bench.Ui(() => Bench.Field<ToolStripMenuItem>("WriteFuseEnableToolStripMenuItem").Checked = true);
            Bench.SetWriteAuto(true, true, true, true, true);
            Bench.Call("writeAllResetFilesToolStripMenuItem_Click");
            byte[] code = Bench.Pattern(64, 8), eeprom = Bench.Pattern(16, 9);
            string trace = Bench.Press("WriteAutoButton_MouseDown", Bench.BinFile(code), Bench.BinFile(eeprom));
            Assert.Contains("Verify Code", trace);
            Assert.Contains("Verify EEPROM", trace);
            Assert.Contains("Verify Fuse - Ok", trace);
            Assert.Contains("Verify Lock - Ok", trace);
            Assert.Equal(Bench.Padded(code, 1024), Bench.ReadBack("ReadCodeButton_MouseDown"));

            // The files are remembered: a second run asks for none; after Reset Files it asks again.
            Bench.SetWriteAuto(true, true, true, false, false);
            Assert.DoesNotContain("Error", Bench.Press("WriteAutoButton_MouseDown"));
            Bench.Call("writeAllResetFilesToolStripMenuItem_Click");
            Assert.Contains("Write Cancelled", Bench.Press("WriteAutoButton_MouseDown"));

            // Erase alone ends the run and gives the buttons back.
            Bench.SetWriteAuto(true, false, false, false, false);
            Assert.Contains("( Auto Mode ): Ok", Bench.Press("WriteAutoButton_MouseDown"));
            Assert.True(Bench.Ui(() => Bench.Field<Button>("WriteAutoButton").Enabled));
        }

        [Fact]
        public void WriteAuto_VerifyFindsChangedByte()
        {
            Open(Tiny13(9));
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(new byte[] { 0x0F, 0x0F })));
            Bench.SetWriteAuto(false, true, true, false, false);
            Bench.Call("writeAllResetFilesToolStripMenuItem_Click");
            string trace = Bench.Press("WriteAutoButton_MouseDown", Bench.BinFile(new byte[] { 0xF0, 0x0F }), Bench.BinFile(new byte[] { 1 }));
            Assert.Contains("Verify Code ) - Error", trace);
        }

        [Fact]
        public void StopEndsRead()
        {
            Open(Mega8(10));
            string hex = Bench.NewFile(".hex");
            File.WriteAllText(hex, ":0400000001020304F2\r\n:041FFC0001020304D7\r\n:00000001FF\r\n");
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", hex));
            string file = Bench.NewFile(".bin");
            new Thread(() => { Thread.Sleep(2000); Bench.Call("StopButton_MouseDown"); }).Start();
            Bench.Press("ReadCodeButton_MouseDown", file);
            byte[] code = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, code.Take(4));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, code.Skip(8188));
        }

        [Fact]
        public void TerminalMode_ShowsTargetText()
        {
            Assert.Contains("Hello from the chip", Bench.TerminalMode("Hello from the chip", () => Open(Tiny13(11))));
        }

        [Fact]
        public void AT89S51_EraseWriteReadLock()
        {
            Open(At89S51(12));
            Assert.Contains("Chip Signature = 0x1E5106FF ( AT89S51 )", Bench.Press("ChipEraseButton_MouseDown"));
            byte[] data = Bench.Pattern(300, 12);
            Assert.Contains("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", Bench.BinFile(data)));
            Assert.Equal(Bench.Padded(data, 4096), Bench.ReadBack("ReadCodeButton_MouseDown"));

            // An unlocked chip opens on "Mode 1: no lock"; writing it programs no lock bit.
            Assert.Equal("Mode 1: no lock", Bench.WriteLock("Box1", 0));
            Assert.Contains("Lock = E3", Bench.Press("ReadFuseButton_MouseDown"));
            Assert.Equal(Bench.Padded(data, 4096), Bench.ReadBack("ReadCodeButton_MouseDown"));
            Bench.WriteLock("Box1", 1);   // Mode 2: LB1 programmed
            Assert.Contains("Lock = E7", Bench.Press("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void NoChipOrUnknownSignatureIsAnError()
        {
            Open("none");
            Assert.Contains("Connect to Chip(1,33), STOP", Bench.Press("ReadFuseButton_MouseDown"));
            Open("avr:sig=0x1E0102,id=13");
            string trace = Bench.Press("ReadFuseButton_MouseDown");
            Assert.Contains("( Unknown )", trace);
            Assert.Contains("Fuse = Data Absent", trace);
        }

        [Fact]
        public void WriteCode_CancelledEmptyOrBrokenFile()
        {
            Open(Tiny13(14));
            Assert.DoesNotContain("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", (string)null));
            string empty = Bench.NewFile(".bin");
            File.WriteAllBytes(empty, new byte[0]);
            Assert.DoesNotContain("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", empty));
            string broken = Bench.NewFile(".hex");
            File.WriteAllText(broken, ":0400000001020304F0\r\n:00000001FF\r\n");
            Assert.DoesNotContain("Write Code - Ok", Bench.Press("WriteCodeButton_MouseDown", broken));
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 1024), Bench.ReadBack("ReadCodeButton_MouseDown"));
        }
    }
}
