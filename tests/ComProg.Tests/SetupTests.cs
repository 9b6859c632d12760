/*
 * Checks the program's start-up and set-up: chip base loading and lookup, programmer selection,
 * and the configuration file that holds per-programmer pin and auto-write settings. Set-up dialogs
 * are driven by registering a handler with Bench.OnDialog before calling the menu handler that
 * opens them; the configuration is then reloaded from the file to prove the change was saved. Chip
 * sizes, the programmer name, the current directory and configuration entries are static and
 * shared, so tests that change them put them back in finally blocks.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ComProg;
using Xunit;

namespace ComProg.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// The configuration file sits in the program's current directory, so it moves if
        /// CurrentDirectory is changed.
        /// </summary>
        static string ConfigFile { get { return Path.Combine(ComProgForm.CurrentDirectory, "ComProgConfig.xml"); } }

        // Start again from the file, as a restart of the program does.
        static void ReloadConfiguration()
        {
            ComProgConfiguration.ComProgrammerConfigurationXml = null;
            ComProgConfiguration.LoadConfiguration(Bench.Port);
        }

        [Fact]
        public void StartLoadsChipBaseAndListsPorts()
        {
            // The trace is taken first; it holds the start-up messages checked below.
            string trace = Bench.Trace;
            Bench.ClosePort();

            Assert.Contains("COM Programmer: Start", trace);
            Assert.Contains("Chip Base - Loaded", trace);
            Assert.True(Bench.Ui(() => Bench.Field<ToolStripMenuItem>("SelectProgrammerToolStripMenuItem").Enabled));
            Assert.True(Bench.Ui(() => Bench.Field<ComboBox>("ComPortComboBox").Items.Contains(Bench.Port)));
        }

        [Fact]
        public void BrokenOrMissingChipBaseIsAnError()
        {
            Bench.Form.ToString();
            string saved = ComProgForm.CurrentDirectory;
            try
            {
                ComProgForm.CurrentDirectory = Path.Combine(Bench.Dir, "nochipbase");
                Directory.CreateDirectory(ComProgForm.CurrentDirectory);
                // The file is cut off mid-element, so loading it is expected to report an error.
                File.WriteAllText(Path.Combine(ComProgForm.CurrentDirectory, "ComProgChipBase.xml"), "<ComProgChipBase><Chip");
                Assert.Contains("ERROR", ChipConfiguration.LoadChipBase());
            }
            finally
            {
                // Restored in finally so later tests find the real chip base directory.
                ComProgForm.CurrentDirectory = saved;
            }
            // A lookup still works after the failed load, so the chip base already in memory stays
            // usable.
            Assert.Equal("ATmega8", LookUp("AVR", "0x1E930700"));
        }

        [Fact]
        public void SelectProgrammerLoadsConfigurationAndAddsItsItems()
        {
            ToolStripMenuItem configuration = Bench.Field<ToolStripMenuItem>("ConfigurationToolStripMenu");

            Bench.Select("PIC");
            Assert.Equal("Com Programmer ( PIC16 High Voltage )", Bench.Ui(() => Bench.Form.Text));
            // Each programmer adds its own Configuration items; after switching to BootAVR the PIC
            // item Low Voltage is gone.
            Assert.True(Bench.Ui(() => configuration.DropDownItems.ContainsKey("Erase Configuration") && configuration.DropDownItems.ContainsKey("Low Voltage")));
            Assert.True(File.Exists(ConfigFile));

            Bench.Select("BootAVR");
            Assert.Equal("Com Programmer ( AVR boot )", Bench.Ui(() => Bench.Form.Text));
            Assert.True(Bench.Ui(() => configuration.DropDownItems.ContainsKey("SelfErase") && configuration.DropDownItems.ContainsKey("AutoErase")));
            Assert.False(Bench.Ui(() => configuration.DropDownItems.ContainsKey("Low Voltage")));

            Bench.Select("I2C");
            Assert.Equal("Com Programmer ( I2C EEPROM )", Bench.Ui(() => Bench.Form.Text));
            Bench.Select("AVR");
            Assert.Equal("Com Programmer ( AVR )", Bench.Ui(() => Bench.Form.Text));
            // The test ends on AVR, leaving ProgrammerName set to it.
            Assert.Equal("AVR", ComProgExe.ProgrammerName);
        }

        [Fact]
        public void BrokenConfigurationValueIsReplacedByItsDefault()
        {
            Bench.Select("AVR");
            // WriteAllSet "x" cannot be read as a number, and the pin entry's Value of 0 is also
            // replaced by the default, as the assertions show.
            File.WriteAllText(ConfigFile, "<?xml version=\"1.0\"?><ComProgrammerConfiguration><AVR><WriteAllSet Value=\"x\" />"
                + "<PinConfiguration Port=\"\" Value=\"0\" Time=\"6553700\" ChargeTime=\"20000\" /></AVR></ComProgrammerConfiguration>");
            ReloadConfiguration();

            Assert.Equal(ComProgPinConfigForm.GetDefaultPinConfiguration(), ComProgConfiguration.CP_Configuration[1].PinConfiguration);
            Assert.Equal(WriteAllSetupForm.GetDefaultWriteAllSet(), ComProgConfiguration.CP_Configuration[1].WriteAllSet);
            // The default is written back to the file, not just used in memory.
            Assert.Contains("Value=\"" + ComProgPinConfigForm.GetDefaultPinConfiguration() + "\"", File.ReadAllText(ConfigFile));
        }

        [Fact]
        public void PinConfigurationChangeIsSavedAndUsedByOpenPort()
        {
            Bench.Select("AVR");
            Bench.OnDialog<ComProgPinConfigForm>(f =>
            {
                Bench.Control<ComboBox>(f, "UARTBitRateComboBox").SelectedItem = "9600";
                // MISO choice 2 is the one read back as DSR by isMISO_DSR.
                Bench.Control<ComboBox>(f, "MISOComboBox").SelectedIndex = 2;
                Bench.Click(f, "PinConfigFormButton_MouseDown");
            });
            Bench.Call("PinConfigurationToolStripMenuItem_Click");
            try
            {
                ReloadConfiguration();
                Assert.True(ComProgPinConfigForm.isMISO_DSR());
                Assert.Equal(9600, ComProgPinConfigForm.GetConfiguration_UartBitRate());

                Bench.OpenPort("none");
                Assert.Equal(9600, ComProgForm.refComProgSerialPort.BaudRate);
                // Opening the port applies the stored bit rate and uses Mark parity.
                Assert.Equal(System.IO.Ports.Parity.Mark, ComProgForm.refComProgSerialPort.Parity);
            }
            finally
            {
                Bench.ClosePort();
                // The default pin set-up is restored and saved so later tests do not open at 9600.
                ComProgConfiguration.CP_Configuration[1].PinConfiguration = ComProgPinConfigForm.GetDefaultPinConfiguration();
                ComProgConfiguration.SaveConfiguration(Bench.Port);
            }
        }

        [Fact]
        public void PinConfigurationDecode()
        {
            Bench.Select("AVR");
            uint saved = ComProgConfiguration.CP_Configuration[1].PinConfiguration;
            try
            {
                // SCK inverted TxD, MOSI inverted RTS, RESET DTR, MISO inverted DCD, 38400, MODE 1
                ComProgConfiguration.CP_Configuration[1].PinConfiguration = 2u | 4u << 4 | 1u << 8 | 6u << 12 | 2u << 16 | 1u << 20;
                Assert.True(ComProgPinConfigForm.isSCK_InvertedTxD() && !ComProgPinConfigForm.isSCK_TxD());
                Assert.True(ComProgPinConfigForm.isMOSI_InvertedRTS() && !ComProgPinConfigForm.isMOSI_DTR());
                Assert.True(ComProgPinConfigForm.isReset_DTR() && !ComProgPinConfigForm.isReset_RTS());
                Assert.True(ComProgPinConfigForm.isMISO_InvertedCD() && !ComProgPinConfigForm.isMISO_CTS());
                Assert.Equal(38400, ComProgPinConfigForm.GetConfiguration_UartBitRate());
                Assert.Equal(1, ComProgPinConfigForm.GetBootMODE());

                // SCK = neither TxD ( I2C SCL on MOSI ); codes out of range fall back to the default lines
                ComProgConfiguration.CP_Configuration[1].PinConfiguration = 3u | 0xFu << 12 | 9u << 16;
                Assert.False(ComProgPinConfigForm.isSCK_TxD() || ComProgPinConfigForm.isSCK_InvertedTxD());
                Assert.True(ComProgPinConfigForm.isMISO_CTS() && ComProgPinConfigForm.isMOSI_DTR() && ComProgPinConfigForm.isReset_RTS());
                Assert.Equal(115200, ComProgPinConfigForm.GetConfiguration_UartBitRate());
                Assert.Equal(0, ComProgPinConfigForm.GetBootMODE());
            }
            finally
            {
                ComProgConfiguration.CP_Configuration[1].PinConfiguration = saved;
            }
        }

        [Fact]
        public void WriteAutoConfigurationChangeIsSaved()
        {
            Bench.Select("AVR");
            byte before = ComProgConfiguration.CP_Configuration[1].WriteAllSet;
            Bench.OnDialog<WriteAllSetupForm>(f =>
            {
                CheckBox eeprom = Bench.Control<CheckBox>(f, "WriteEEPROMCheckBox");
                // Toggling the EEPROM box flips bit 0x04 of WriteAllSet; the change is not undone
                // afterwards.
                eeprom.Checked = !eeprom.Checked;
                Bench.Click(f, "WriteAllFormButton_MouseDown");
            });
            Bench.Call("WriteAllToolStripMenuItem_Click");
            ReloadConfiguration();

            // Bit 0x20 is left out of the comparison; for a value of 0x07 before, 0x03 is
            // expected.
            Assert.Equal(before ^ 0x04, ComProgConfiguration.CP_Configuration[1].WriteAllSet & ~0x20);
        }

        [Fact]
        public void AboutShowsNameAndVersion()
        {
            string text = null;
            // The handler closes the dialog itself so the call that shows it can return.
            Bench.OnDialog<HelpForm>(f => { text = Bench.Control<Label>(f, "AboutLabel").Text; f.Close(); });
            Bench.Call("aboutToolStripMenuItem_Click");

            Assert.Contains("COM Programmer", text);
            Assert.Contains(typeof(ComProgForm).Assembly.GetName().Version.ToString(), text);
        }

        static string LookUp(string programmer, string signature)
        {
            string saved = ComProgExe.ProgrammerName;
            // ProgrammerName picks which chip family is searched, and the lookup also sets the
            // static chip sizes; the old name is restored in finally.
            ComProgExe.ProgrammerName = programmer;
            try
            {
                return ChipConfiguration.GetChipNameSetChipSize(signature);
            }
            finally
            {
                ComProgExe.ProgrammerName = saved;
            }
        }

        [Fact]
        public void ChipBaseLookUpSetsSizesPerFamily()
        {
            Bench.Form.ToString();

            // A hit sets code, page and EEPROM sizes; these three asserts read the values left by
            // this lookup.
            Assert.Equal("ATtiny13", LookUp("AVR", "0x1E9007FF"));
            Assert.Equal(1024u, ComProgExe.ChipCodeSize);
            Assert.Equal(32, ComProgExe.ChipCodePageSize);
            Assert.Equal(64u, ComProgExe.ChipEEPROMSize);
            Assert.Equal("AT89S52", LookUp("Boot AVR", "0x1E520600"));
            Assert.NotNull(ChipConfiguration.ChipBaseLockTextXmlNode);
            Assert.Equal("PIC16F628A", LookUp("PIC16", "0x00001066"));
            Assert.Equal("PIC16F84A", LookUp("PIC16", "0x00000563"));
            Assert.NotNull(ChipConfiguration.ChipBaseLockTextUpdateXmlNode);
            Assert.Equal("24C16", LookUp("I2C EEPROM", "0x24C16000"));
            Assert.Equal(2048u, ComProgExe.ChipEEPROMSize);

            Assert.Equal("Unknown", LookUp("AVR", "0x1E990100"));
            // A signature from another family is not found, and a malformed one such as "0xZZ"
            // also gives "Unknown".
            Assert.Equal("Unknown", LookUp("PIC16", "0x1E930700"));
            Assert.Equal("Unknown", LookUp("AVR", "0xZZ"));
        }
    }
}
