using System;
using System.IO;
using ComProg;
using Xunit;

namespace ComProg.Tests
{
    /// <summary>
    /// The I2C EEPROM programmer against the stand-in's 24Cxx ( stubs/i2c.c ): Open / Close Port,
    /// chip detection, Read and Write EEPROM to and from .bin and .hex, on both wirings.
    /// </summary>
    public class I2cTests
    {
        static string Open(string target)
        {
            Bench.Select("I2C");
            return Bench.OpenPort(target);
        }

        static string ReadBin(out byte[] data)
        {
            string file = Bench.NewFile(".bin");
            string trace = Bench.Press("ReadEEPROMButton_MouseDown", file);
            data = File.Exists(file) ? File.ReadAllBytes(file) : null;
            return trace;
        }

        static string WriteBin(byte[] data)
        {
            return Bench.Press("WriteEEPROMButton_MouseDown", Bench.BinFile(data));
        }

        /// <summary>Writes Data_ and reads it back as .bin; returns the write's trace.</summary>
        static string WriteReadBack(byte[] Data_, int ChipSize_)
        {
            byte[] back;
            string trace = WriteBin(Data_);
            Assert.Contains("Write EEPROM - Ok", trace);
            Assert.Contains("Read EEPROM - Ok", ReadBin(out back));
            Assert.Equal(ChipSize_, back.Length);
            Assert.Equal(Data_, back);
            return trace;
        }

        /// <summary>Port Pin Configuration, saved per port as the dialog's Ok does.</summary>
        static void SetPinConfiguration(uint PinConfiguration_)
        {
            Bench.Ui(() =>
            {
                ComProgConfiguration.CP_Configuration[(int)ComProgForm.ComProgNumber].PinConfiguration = PinConfiguration_;
                ComProgConfiguration.SaveConfiguration(Bench.Port);
            });
        }

        [Fact]
        public void OpenPort_WriteBin_ReadBin_24C02()
        {
            Assert.Contains("COM Port Open - Ok", Open("i2c:size=256"));
            string trace = WriteReadBack(Bench.Pattern(256, 1), 256);
            Assert.Contains("Chip Signature = 0x24C02000 ( 24C02 ) at address A0", trace);
            Bench.ClosePort();
            Assert.Equal("Open Port", Bench.Ui(() => Bench.Field<System.Windows.Forms.Button>("ComPortOpenButton").Text));
        }

        [Fact]
        public void WriteHex_ReadHex_24C16()
        {
            byte[] data = Bench.Pattern(2048, 2);
            string hex = Hex2Bin.ReverseConvert(ref data, 0, true);
            string inFile = Bench.NewFile(".hex"), outFile = Bench.NewFile(".hex");
            File.WriteAllText(inFile, hex);
            Open("i2c:size=2048");

            string trace = Bench.Press("WriteEEPROMButton_MouseDown", inFile);
            Assert.Contains("Chip Signature = 0x24C16000 ( 24C16 ) at address A0", trace);
            Assert.Contains("Write EEPROM - Ok", trace);
            Assert.Contains("Read EEPROM - Ok", Bench.Press("ReadEEPROMButton_MouseDown", outFile));
            Assert.Equal(hex, File.ReadAllText(outFile));
        }

        [Fact]
        public void SclOnMosiWiring_WriteBin_ReadBin_24C02()
        {
            Bench.Select("I2C");
            SetPinConfiguration(ComProgPinConfigForm.GetDefaultPinConfiguration() & ~0x0Fu | 3u);
            Environment.SetEnvironmentVariable("COMPROG_WIRING", "sck=dtr");
            try
            {
                Bench.OpenPort("i2c:size=256,a=1");
                byte[] data = Bench.Pattern(256, 3), back;
                Assert.Contains("( 24C02 ) at address A2", WriteReadBack(data, 256));

                // A write that ends inside a page ends its transfer: the read right after it
                // finds the chip, the new bytes and the old ones after them.
                byte[] part = Bench.Pattern(100, 4);
                part.CopyTo(data, 0);
                Assert.Contains("Write EEPROM - Ok", WriteBin(part));
                Assert.Contains("Read EEPROM - Ok", ReadBin(out back));
                Assert.Equal(data, back);
            }
            finally
            {
                Bench.ClosePort();
                Environment.SetEnvironmentVariable("COMPROG_WIRING", null);
                SetPinConfiguration(ComProgPinConfigForm.GetDefaultPinConfiguration());
            }
        }

        // Get_Chip_Type: the size is the span of addresses that answer ( pins A2..A0 set the
        // base ); Read / WriteEEPROM put address bits 8.. in the device address ( block bits ).
        [Theory]
        [InlineData("i2c:size=512,a=6", 512, "0x24C04000 ( 24C04 ) at address AC")]
        [InlineData("i2c:size=1024,a=4", 1024, "0x24C08000 ( 24C08 ) at address A8")]
        public void ChipSizeFromAddressSpan_BlockBits(string Target_, int Size_, string Detected_)
        {
            Open(Target_);
            Assert.Contains(Detected_, WriteReadBack(Bench.Pattern(Size_, Size_), Size_));
        }

        [Fact]
        public void NoChipOnTheBus()
        {
            Open("i2c:size=0");
            byte[] back;
            string trace = ReadBin(out back);
            Assert.Contains("I2C EEPROM: Chip not found", trace);
            Assert.Null(back);
        }

        [Fact]
        public void FileBiggerThanChip_IsCutToTheChipSize()
        {
            Open("i2c:size=256,a=7");
            byte[] data = Bench.Pattern(300, 4), back;
            Assert.Contains("Write EEPROM - Ok", WriteBin(data));
            ReadBin(out back);
            Assert.Equal(new ArraySegment<byte>(data, 0, 256), back);
        }

        // WriteEEPROM stops at each page end ( the chip writes the page ) and waits WriteTimeout
        // ms: a chip still busy then does not acknowledge the next page's device address.
        [Fact]
        public void PageEndStop_NoAckWhileTheWriteCycleLasts()
        {
            Open("i2c:size=256,twr=200");
            byte[] data = Bench.Pattern(16, 5), back;
            string trace = WriteBin(data);
            Assert.Contains("I2C Write EEPROM(2): 1", trace);
            Assert.Contains("Command ( Write EEPROM ) - Error", trace);
            System.Threading.Thread.Sleep(200);
            ReadBin(out back);
            Assert.Equal(new ArraySegment<byte>(data, 0, 8), new ArraySegment<byte>(back, 0, 8));
            Assert.Equal(0xFF, back[8]);
        }
    }
}
