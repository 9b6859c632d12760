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

        // Helper: runs a job like Bench.Press, answering its file dialogs in turn ( null: Cancel ),
        // and waits until no worker runs: the STOP button stays enabled after a job.
        static string Job(string Handler_, params string[] Files_)
        {
            MethodInfo answer = typeof(Bench).GetMethod("AnswerFileDialog", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo worker = typeof(ComProgExe).GetField("ReadWriteVerifyTread_", BindingFlags.NonPublic | BindingFlags.Static);
            int next = 0;
            Timer timer = null;
            Bench.Ui(() =>
            {
                timer = new Timer();
                timer.Interval = 200;
                timer.Tick += (s, e) =>
                {
                    Timer once = new Timer();
                    once.Start();
                    answer.Invoke(null, new object[] { next < Files_.Length ? Files_[next] : null, once });
                    if (!once.Enabled) next++;
                    once.Dispose();
                };
                timer.Start();
            });
            string trace = Bench.TraceOf(() =>
            {
                Bench.Call(Handler_);
                while (!Bench.Ui(() => ComProgExe.StopFlag && !(worker.GetValue(null) is System.ComponentModel.BackgroundWorker w && w.IsBusy)))
                {
                    Thread.Sleep(50);
                }
            });
            Bench.Ui(() => timer.Dispose());
            return trace;
        }

        static byte[] Pattern(int n, int seed)
        {
            byte[] data = new byte[n];
            new Random(seed).NextBytes(data);
            return data;
        }

        static string BinFile(byte[] data)
        {
            string file = Bench.NewFile(".bin");
            File.WriteAllBytes(file, data);
            return file;
        }

        static byte[] ReadBack(string Handler_)
        {
            string file = Bench.NewFile(".bin");
            Assert.Contains(" - Ok", Job(Handler_, file));
            return File.ReadAllBytes(file);
        }

        static byte[] Padded(byte[] data, int size)
        {
            return data.Concat(Enumerable.Repeat((byte)0xFF, size - data.Length)).ToArray();
        }

        [Fact]
        public void ReadFuse_ShowsSignatureFuseAndLock()
        {
            Open(Mega8(1));
            string trace = Job("ReadFuseButton_MouseDown");
            Assert.Contains("Chip Signature = 0x1E9307FF ( ATmega8 )", trace);
            Assert.Contains("Fuse = D9E1", trace);
            Assert.Contains("Lock = FF", trace);
            Assert.Contains("Read Fuse - Ok", trace);
        }

        [Fact]
        public void ConfigurationBits_WriteFuse_ReadBack()
        {
            Open(Tiny13(2));
            Job("ReadFuseButton_MouseDown");
            Bench.OnDialog<ChipConfiguration>(f =>
            {
                Bench.Control<CheckBox>(f, "Fuse0Bit0").Checked = true;
                Bench.Control<CheckBox>(f, "Fuse1Bit4").Checked = false;
                Bench.Click(f, "FuseSetButton_MouseDown");
            });
            Bench.Call("ConfigureFuseToolStripMenuItem_Click");
            Bench.Ui(() => Bench.Field<ToolStripMenuItem>("WriteFuseEnableToolStripMenuItem").Checked = true);
            Bench.Call("WriteFuseEnableToolStripMenuItem_Click");
            Assert.Contains("Write Fuse - Ok", Job("WriteFuseButton_MouseDown"));
            Assert.Contains("Fuse = EF6B", Job("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void ChipLock_WriteLock_ChipEraseClearsIt()
        {
            Open(Tiny13(3));
            Job("ReadFuseButton_MouseDown");
            Bench.OnDialog<ChipLockForm>(f =>
            {
                Bench.Control<ComboBox>(f, "Box1").SelectedIndex = 2;   // Mode 2
                Bench.Click(f, "ChipLockSetButton_MouseDown");
            });
            Bench.Call("ChipLockToolStripMenuItem_Click");
            Assert.Contains("Write Lock - Ok", Job("WriteLockButton_MouseDown"));
            Assert.Contains("Lock = FE", Job("ReadFuseButton_MouseDown"));
            Assert.Contains("Chip Erase - Ok", Job("ChipEraseButton_MouseDown"));
            Assert.Contains("Lock = FF", Job("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void ChipErase_ErasesEEPROM()
        {
            Open(Tiny13(4));
            Assert.Contains("Write EEPROM - Ok", Job("WriteEEPROMButton_MouseDown", BinFile(Pattern(64, 4))));
            Assert.Contains("Chip Erase - Ok", Job("ChipEraseButton_MouseDown"));
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 64), ReadBack("ReadEEPROMButton_MouseDown"));
        }

        [Fact]
        public void WriteCodeBin_ReadCodeToHexAndBin()
        {
            Open(Tiny13(5));
            byte[] data = Pattern(100, 5);
            Assert.Contains("Write Code - Ok", Job("WriteCodeButton_MouseDown", BinFile(data)));
            Assert.Equal(Padded(data, 1024), ReadBack("ReadCodeButton_MouseDown"));
            string hex = Bench.NewFile(".hex");
            Assert.Contains("Read Code - Ok", Job("ReadCodeButton_MouseDown", hex));
            Assert.Contains(":10000000" + BitConverter.ToString(data, 0, 16).Replace("-", ""), File.ReadAllText(hex));
        }

        [Fact]
        public void WriteCodeHex()
        {
            Open(Tiny13(6));
            string hex = Bench.NewFile(".hex");
            File.WriteAllText(hex, ":0401000001020304F1\r\n:00000001FF\r\n");
            Assert.Contains("Write Code - Ok", Job("WriteCodeButton_MouseDown", hex));
            byte[] code = ReadBack("ReadCodeButton_MouseDown");
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, code.Skip(0x100).Take(4));
            Assert.Equal(1024 - 4, code.Count(b => b == 0xFF));
        }

        [Fact]
        public void WriteEEPROM_ReadEEPROM()
        {
            Open(Mega8(7));
            byte[] data = Pattern(40, 7);
            Assert.Contains("Write EEPROM - Ok", Job("WriteEEPROMButton_MouseDown", BinFile(data)));
            Assert.Equal(Padded(data, 512), ReadBack("ReadEEPROMButton_MouseDown"));
        }

        static void SetWriteAuto(bool erase, bool fuseAndLock)
        {
            Bench.OnDialog<WriteAllSetupForm>(f =>
            {
                Bench.Control<CheckBox>(f, "ChipEraseCheckBox").Checked = erase;
                Bench.Control<CheckBox>(f, "WriteCodeCheckBox").Checked = true;
                Bench.Control<CheckBox>(f, "WriteEEPROMCheckBox").Checked = true;
                Bench.Control<CheckBox>(f, "WriteFuseCheckBox").Checked = fuseAndLock;
                Bench.Control<CheckBox>(f, "WriteLockCheckBox").Checked = fuseAndLock;
                Bench.Control<CheckBox>(f, "VerifyAllCheckBox").Checked = true;
                Bench.Click(f, "WriteAllFormButton_MouseDown");
            });
            Bench.Call("WriteAllToolStripMenuItem_Click");
        }

        [Fact]
        public void WriteAuto_AllSteps_ThenResetFiles()
        {
            Open(Tiny13(8));
            Job("ReadFuseButton_MouseDown");
            Bench.Ui(() => Bench.Field<ToolStripMenuItem>("WriteFuseEnableToolStripMenuItem").Checked = true);
            SetWriteAuto(true, true);
            byte[] code = Pattern(64, 8), eeprom = Pattern(16, 9);
            string trace = Job("WriteAutoButton_MouseDown", BinFile(code), BinFile(eeprom));
            Assert.Contains("Verify Code", trace);
            Assert.Contains("Verify EEPROM", trace);
            Assert.Contains("Verify Fuse - Ok", trace);
            Assert.Contains("Verify Lock - Ok", trace);
            Assert.Equal(Padded(code, 1024), ReadBack("ReadCodeButton_MouseDown"));

            // The files are remembered: a second run asks for none; after Reset Files it asks again.
            SetWriteAuto(true, false);
            Assert.DoesNotContain("Error", Job("WriteAutoButton_MouseDown"));
            Bench.Call("writeAllResetFilesToolStripMenuItem_Click");
            Assert.Contains("Write Cancelled", Job("WriteAutoButton_MouseDown"));
        }

        [Fact]
        public void WriteAuto_VerifyFindsChangedByte()
        {
            Open(Tiny13(9));
            Assert.Contains("Write Code - Ok", Job("WriteCodeButton_MouseDown", BinFile(new byte[] { 0x0F, 0x0F })));
            SetWriteAuto(false, false);
            Bench.Call("writeAllResetFilesToolStripMenuItem_Click");
            string trace = Job("WriteAutoButton_MouseDown", BinFile(new byte[] { 0xF0, 0x0F }), BinFile(new byte[] { 1 }));
            Assert.Contains("Verify Code ) - Error", trace);
        }

        [Fact]
        public void StopEndsRead()
        {
            Open(Mega8(10));
            string hex = Bench.NewFile(".hex");
            File.WriteAllText(hex, ":0400000001020304F2\r\n:041FFC0001020304D7\r\n:00000001FF\r\n");
            Assert.Contains("Write Code - Ok", Job("WriteCodeButton_MouseDown", hex));
            string file = Bench.NewFile(".bin");
            new Thread(() => { Thread.Sleep(2000); Bench.Call("StopButton_MouseDown"); }).Start();
            Job("ReadCodeButton_MouseDown", file);
            byte[] code = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, code.Take(4));
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, code.Skip(8188));
        }

        [Fact]
        public void TerminalMode_ShowsTargetText()
        {
            string text = Bench.NewFile(".txt");
            File.WriteAllText(text, "Hello from the chip\r\n");
            Environment.SetEnvironmentVariable("COMPROG_TERMINAL", text);
            ToolStripMenuItem terminal = Bench.Field<ToolStripMenuItem>("TerminalModeToolStripMenuItem");
            try
            {
                Bench.Ui(() => terminal.Checked = true);
                Open(Tiny13(11));
                Thread.Sleep(1500);
                Assert.Contains("Hello from the chip", Bench.Trace);
            }
            finally
            {
                Bench.Ui(() => terminal.Checked = false);
                Environment.SetEnvironmentVariable("COMPROG_TERMINAL", null);
            }
        }

        [Fact]
        public void AT89S51_EraseWriteReadLock()
        {
            Open(At89S51(12));
            Assert.Contains("Chip Signature = 0x1E5106FF ( AT89S51 )", Job("ChipEraseButton_MouseDown"));
            byte[] data = Pattern(300, 12);
            Assert.Contains("Write Code - Ok", Job("WriteCodeButton_MouseDown", BinFile(data)));
            Assert.Equal(Padded(data, 4096), ReadBack("ReadCodeButton_MouseDown"));
            Bench.OnDialog<ChipLockForm>(f =>
            {
                Bench.Control<ComboBox>(f, "Box1").SelectedIndex = 3;   // Mode 3: LB1, LB2
                Bench.Click(f, "ChipLockSetButton_MouseDown");
            });
            Bench.Call("ChipLockToolStripMenuItem_Click");
            Assert.Contains("Write Lock - Ok", Job("WriteLockButton_MouseDown"));
            Assert.Contains("Lock = EF", Job("ReadFuseButton_MouseDown"));
        }

        [Fact]
        public void NoChipOrUnknownSignatureIsAnError()
        {
            Open("none");
            Assert.Contains("Connect to Chip(1,33), STOP", Job("ReadFuseButton_MouseDown"));
            Open("avr:sig=0x1E0102,id=13");
            string trace = Job("ReadFuseButton_MouseDown");
            Assert.Contains("( Unknown )", trace);
            Assert.Contains("Fuse = Data Absent", trace);
        }

        [Fact]
        public void WriteCode_CancelledEmptyOrBrokenFile()
        {
            Open(Tiny13(14));
            Assert.DoesNotContain("Write Code - Ok", Job("WriteCodeButton_MouseDown", (string)null));
            string empty = Bench.NewFile(".bin");
            File.WriteAllBytes(empty, new byte[0]);
            Assert.DoesNotContain("Write Code - Ok", Job("WriteCodeButton_MouseDown", empty));
            string broken = Bench.NewFile(".hex");
            File.WriteAllText(broken, ":0400000001020304F0\r\n:00000001FF\r\n");
            Assert.DoesNotContain("Write Code - Ok", Job("WriteCodeButton_MouseDown", broken));
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 1024), ReadBack("ReadCodeButton_MouseDown"));
        }
    }
}
