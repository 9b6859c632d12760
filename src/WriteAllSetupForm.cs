/*
 * Keeps a per-programmer flags byte that chooses which steps a write-all run performs, and lets
 * the user edit it in a dialog. The static WriteAllSet_ is shared by the dialog and the static
 * getters. ImportWriteAllSet_ refreshes it from the configuration entry for the current programmer
 * type and falls back to a default when that entry is zero. On load the dialog ticks its boxes
 * from the bits; the save button rebuilds the byte from the boxes and writes it back.
 */
using System;
using System.Windows.Forms;

namespace ComProg
{
    public partial class WriteAllSetupForm : Form
    {
        /// <summary>
        /// Shared by all instances and the static getters, and holds only the bits of the last
        /// import or edit, so readers re-import first.
        /// </summary>
        static byte WriteAllSet_;
        /// <summary>
        /// Bit masks within WriteAllSet_. AlwaysSetBit_ is ORed into every saved value, so a set
        /// with no boxes ticked is stored as 0x40 rather than 0 and is not replaced by the default
        /// on the next import.
        /// </summary>
        enum WriteAllConfigurationBits
        {
            ChipEraseBit = 0x01,
            WriteCodeBit = 0x02,
            WriteEEPROMBit = 0x04,
            WriteFuseBit = 0x08,
            WriteLockBit = 0x10,
            VerifyAllBit = 0x20,
            AlwaysSetBit_ = 0x40
        };
        /// <summary>
        /// Returns "Ok" after loading, or an error text for any programmer type other than the
        /// three listed; in that case WriteAllSet_ keeps its previous value.
        /// </summary>
        static string ImportWriteAllSet_()
        {
            switch (ComProgForm.ComProgNumber)
            {
                case ComProgForm.ComProgNumberType.AVR:
                case ComProgForm.ComProgNumberType.PIC16:
                case ComProgForm.ComProgNumberType.BootAVR:
                    {
                        WriteAllSet_  = ComProgConfiguration.CP_Configuration[(int)ComProgForm.ComProgNumber].WriteAllSet;
                        break;
                    }
                default:
                    {
                        return " Write All Set: Programmer Type Error";
                    }
            }
            // Zero means nothing has been saved yet, so for example a stored 0x00 becomes the
            // default 0x43.
            if (WriteAllSet_ == 0)
            {
                WriteAllSet_ = GetDefaultWriteAllSet();
            }
            return "Ok";
        }
        public WriteAllSetupForm()
        {
            InitializeComponent();
        }
        private void WriteAllSetupForm_Load(object sender, EventArgs e)
        {
            // For an unsupported programmer type the dialog closes without showing any settings.
            if (ImportWriteAllSet_() != "Ok")
            {
                this.Close();
                return;
            }
            if ((WriteAllSet_ & (byte)WriteAllConfigurationBits.ChipEraseBit) == (byte)WriteAllConfigurationBits.ChipEraseBit)
            {
                ChipEraseCheckBox.Checked = true;
            }
            if ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteCodeBit) == (byte)WriteAllConfigurationBits.WriteCodeBit)
            {
                WriteCodeCheckBox.Checked = true;
            }
            if ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteEEPROMBit) == (byte)WriteAllConfigurationBits.WriteEEPROMBit)
            {
                WriteEEPROMCheckBox.Checked = true;
            }
            if ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteFuseBit) == (byte)WriteAllConfigurationBits.WriteFuseBit)
            {
                WriteFuseCheckBox.Checked = true;
            }
            if ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteLockBit) == (byte)WriteAllConfigurationBits.WriteLockBit)
            {
                WriteLockCheckBox.Checked = true;
            }
            if ((WriteAllSet_ & (byte)WriteAllConfigurationBits.VerifyAllBit) == (byte)WriteAllConfigurationBits.VerifyAllBit)
            {
                VerifyAllCheckBox.Checked = true;
            }
            // Syncs the verify box with the code and EEPROM boxes once, before the handlers are
            // attached, so the Checked assignments above do not fire them.
            VerifyAll_CheckedChange();
            WriteAllFormButton.MouseDown += new MouseEventHandler(WriteAllFormButton_MouseDown);
            WriteCodeCheckBox.CheckedChanged += new EventHandler(WriteCodeEEPROMCheckBox_CheckedChanged);
            WriteEEPROMCheckBox.CheckedChanged += new EventHandler(WriteCodeEEPROMCheckBox_CheckedChanged);
        }
        /// <summary>
        /// Verify is offered only when code or EEPROM is written. With neither ticked, it clears
        /// the verify bit and disables and unticks the box. When one becomes ticked while the box
        /// is disabled, it re-enables the box unticked. An already enabled box is left alone, so a
        /// verify tick loaded from the settings survives.
        /// </summary>
        private void VerifyAll_CheckedChange()
        {
            if ((WriteCodeCheckBox.Checked) || (WriteEEPROMCheckBox.Checked))
            {
                if (VerifyAllCheckBox.Enabled == false)
                {
                    // OR then XOR clears the bit whatever its state: 0x63 | 0x20 = 0x63, then ^
                    // 0x20 = 0x43. Only the static copy changes; the configuration is written only
                    // on save.
                    WriteAllSet_ |= (byte)WriteAllConfigurationBits.VerifyAllBit;
                    WriteAllSet_ ^= (byte)WriteAllConfigurationBits.VerifyAllBit;
                    VerifyAllCheckBox.Enabled = true;
                    VerifyAllCheckBox.Checked = false;
                }
            }
            else
            {
                WriteAllSet_ |= (byte)WriteAllConfigurationBits.VerifyAllBit;
                WriteAllSet_ ^= (byte)WriteAllConfigurationBits.VerifyAllBit;
                VerifyAllCheckBox.Enabled = false;
                VerifyAllCheckBox.Checked = false;
            }
        }
        /// <summary>
        /// Saves on mouse down. It rebuilds the byte from zero out of the box states, so unticked
        /// options end up cleared, then stores it for the current programmer type and closes.
        /// </summary>
        private void WriteAllFormButton_MouseDown(object sender, MouseEventArgs e)
        {
            int idx;
            byte WriteAllSetLocal;
            WriteAllSetLocal = 0;

            if (ChipEraseCheckBox.Checked)
            {
                WriteAllSetLocal |= (byte)WriteAllConfigurationBits.ChipEraseBit;
            }
            if (WriteCodeCheckBox.Checked)
            {
                WriteAllSetLocal |= (byte)WriteAllConfigurationBits.WriteCodeBit;
            }
            if (WriteEEPROMCheckBox.Checked)
            {
                WriteAllSetLocal |= (byte)WriteAllConfigurationBits.WriteEEPROMBit;
            }
            if (WriteFuseCheckBox.Checked)
            {
                WriteAllSetLocal |= (byte)WriteAllConfigurationBits.WriteFuseBit;
            }
            if (WriteLockCheckBox.Checked)
            {
                WriteAllSetLocal |= (byte)WriteAllConfigurationBits.WriteLockBit;
            }
            if (VerifyAllCheckBox.Checked)
            {
                WriteAllSetLocal |= (byte)WriteAllConfigurationBits.VerifyAllBit;
            }
            WriteAllSetLocal |= (byte)WriteAllConfigurationBits.AlwaysSetBit_;
            WriteAllSet_ = WriteAllSetLocal;
            idx = (int)ComProgForm.ComProgNumber;
            // If the index is past the configuration table, only the static copy is updated.
            if (idx < ComProgConfiguration.CP_Configuration.Length)
            {
                ComProgConfiguration.CP_Configuration[idx].WriteAllSet = WriteAllSet_;
            }
            Close();
        }
        private void WriteCodeEEPROMCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            VerifyAll_CheckedChange();
        }
        /// <summary>
        /// Chip erase, write code and the always-set bit give 0x01 | 0x02 | 0x40 = 0x43; the
        /// constant fits a byte, so the int result converts implicitly.
        /// </summary>
        public static byte GetDefaultWriteAllSet()
        {
            return ((int)(WriteAllConfigurationBits.ChipEraseBit) | (int)(WriteAllConfigurationBits.WriteCodeBit) | (int)(WriteAllConfigurationBits.AlwaysSetBit_));
        }
        /// <summary>
        /// Each getter re-imports so it reflects the currently selected programmer, then tests one
        /// mask; the import's result text is not checked.
        /// </summary>
        public static bool GetChipEraseStatus()
        {
            ImportWriteAllSet_();
            return ((WriteAllSet_ & (byte)WriteAllConfigurationBits.ChipEraseBit) == (byte)WriteAllConfigurationBits.ChipEraseBit);
        }
        public static bool GetWriteCodeStatus()
        {
            ImportWriteAllSet_();
            return ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteCodeBit) == (byte)WriteAllConfigurationBits.WriteCodeBit);
        }
        public static bool GetWriteEEPROMStatus()
        {
            ImportWriteAllSet_();
            return ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteEEPROMBit) == (byte)WriteAllConfigurationBits.WriteEEPROMBit);
        }
        public static bool GetWriteFuseStatus()
        {
            ImportWriteAllSet_();
            return ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteFuseBit) == (byte)WriteAllConfigurationBits.WriteFuseBit);
        }
        public static bool GetWriteLockStatus()
        {
            ImportWriteAllSet_();
            return ((WriteAllSet_ & (byte)WriteAllConfigurationBits.WriteLockBit) == (byte)WriteAllConfigurationBits.WriteLockBit);
        }
        public static bool GetVerifyAllStatus()
        {
            ImportWriteAllSet_();
            return ((WriteAllSet_ & (byte)WriteAllConfigurationBits.VerifyAllBit) == (byte)WriteAllConfigurationBits.VerifyAllBit);
        }
    }
}
