using System;

namespace ComProg
{
    partial class ComProgForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        static internal string CurrentDirectory = null;

        static internal int ErrorCounter = 0;
        static internal int PacketCounter = 0;

        static internal ComProgNumberType ComProgNumber = ComProgNumberType.NotDefined;
        
        static internal System.IO.Ports.SerialPort refComProgSerialPort = null;
        static internal System.Windows.Forms.RichTextBox refTraceRichTextBox = null;

        static internal bool DSR_Status = false;
        static internal bool DCD_Status = false;
        static internal bool CTS_Status = false;

        internal delegate void jobCompleted();

        static internal System.Windows.Forms.ProgressBar ReadWriteVerifyProgressBar = null;
        static private System.Windows.Forms.ToolStripMenuItem WriteFuseEnableMenuItem_ = null;
        static private bool TerminalMode = false;
        static private byte[] TerminalBuffer = new byte[80];
        static private byte TerminalLastByte = 0;
        static private byte TerminalDataTimeout = 0;
        static private int TerminalBufferCounter = 0;

        internal enum ComProgNumberType
        {
            NotDefined = 0,
            AVR = 1,
            PIC16 = 2,
            BootAVR = 3,
            I2CEEP = 4,
            ComProgrammerNumber
        };

        public ComProgForm()
        {
            InitializeComponent();

            Load += new EventHandler(ComProgForm_Load);

            refTraceRichTextBox = TraceRichTextBox;
            refComProgSerialPort = ComProgSerialPort;
            ReadWriteVerifyProgressBar = ReadWriteProgressBar;
            WriteFuseEnableMenuItem_  = WriteFuseEnableToolStripMenuItem;

            ComPortOpenButton.MouseDown   += new System.Windows.Forms.MouseEventHandler(ComPortOpenButton_MouseDown);
            StopButton.MouseDown          += new System.Windows.Forms.MouseEventHandler(StopButton_MouseDown);
            ReadFuseButton.MouseDown      += new System.Windows.Forms.MouseEventHandler(ReadFuseButton_MouseDown);
            WriteFuseButton.MouseDown     += new System.Windows.Forms.MouseEventHandler(WriteFuseButton_MouseDown);
            ChipEraseButton.MouseDown     += new System.Windows.Forms.MouseEventHandler(ChipEraseButton_MouseDown);
            WriteLockButton.MouseDown     += new System.Windows.Forms.MouseEventHandler(WriteLockButton_MouseDown);
            ReadEEPROMButton.MouseDown    += new System.Windows.Forms.MouseEventHandler(ReadEEPROMButton_MouseDown);
            WriteEEPROMButton.MouseDown   += new System.Windows.Forms.MouseEventHandler(WriteEEPROMButton_MouseDown);
            ReadCodeButton.MouseDown      += new System.Windows.Forms.MouseEventHandler(ReadCodeButton_MouseDown);
            WriteCodeButton.MouseDown     += new System.Windows.Forms.MouseEventHandler(WriteCodeButton_MouseDown);
            WriteAutoButton.MouseDown     += new System.Windows.Forms.MouseEventHandler(WriteAutoButton_MouseDown);

            TerminalModeToolStripMenuItem.CheckedChanged += new System.EventHandler(TerminalModeToolStripMenuItem_CheckedChanged);
            TerminalModeTimer.Tick += new System.EventHandler(TerminalModeTimer_Tick);

            TerminalBufferCounter = 0;
        }

        private void ComProgForm_Load(object sender, EventArgs e)
        {
            string ret_ = null;

            OutToTraceTextBox(" COM Programmer: Start ( " + DateTime.Now.Date.Day.ToString() + "." + DateTime.Now.Date.Month.ToString() + "." + DateTime.Now.Date.Year.ToString() + " v " +  System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " ) .NET " + System.Environment.Version.ToString());

            //  File
            CurrentDirectory = System.IO.Directory.GetCurrentDirectory();

            OutToTraceTextBox(" COM Programmer: Load Chip Base ...");
            OutToTraceTextBox(" " + CurrentDirectory + @"\ComProgChipBase.xml");
            if (System.IO.File.Exists(CurrentDirectory + @"\ComProgChipBase.xml") == true)
            {
                ret_ = ChipConfiguration.LoadChipBase();

                if (ret_.IndexOf("ERROR") != -1)
                {
                    ErrorOutToTraceTextBox(" COM Programmer: " + ret_);
                    return;
                }

                if (ret_ != null)
                {
                    OutToTraceTextBox(ret_);
                }

                OutToTraceTextBox(" COM Programmer: Chip Base - Loaded");

                FormClosing += new System.Windows.Forms.FormClosingEventHandler(ComProgrammer_FormClosing);

                //  Controls
                SelectProgrammerToolStripMenuItem.Enabled = true;
                ComPortComboBox.Items.Clear();
                foreach (var _port in System.IO.Ports.SerialPort.GetPortNames())
                {
                    ComPortComboBox.Items.Add(_port);
                }

                if (ComPortComboBox.Items.Count > 0)
                {
                    ComPortComboBox.SelectedIndex = 0;
                }
            }
        }

        private void ComProgrammer_FormClosing(object sender, EventArgs e)
        {
            ComPort_Close();
        }

        internal static void ShowErrorMessageBox(string Message)
        {
            System.Windows.Forms.MessageBox.Show(Message, "COM Programmer: Error",
                                                 System.Windows.Forms.MessageBoxButtons.OK,
                                                 System.Windows.Forms.MessageBoxIcon.Error);
        }

        internal static void OutToTraceTextBox(string Message)
        {
            if (refTraceRichTextBox.InvokeRequired == false)
            {
                if(refTraceRichTextBox != null)
                {
                    refTraceRichTextBox.AppendText(Message + System.Environment.NewLine);
                }
            }
            else
            {
                if (refTraceRichTextBox != null)
                {
                    refTraceRichTextBox.Invoke(new Action<string>(s => refTraceRichTextBox.AppendText(s)), Message + System.Environment.NewLine);
                }
            }
        }

        internal static void ErrorOutToTraceTextBox(string Message)
        {
            if (refTraceRichTextBox.InvokeRequired == false)
            {
                if (refTraceRichTextBox != null)
                {
                    refTraceRichTextBox.SelectionStart   = refTraceRichTextBox.TextLength;
                    refTraceRichTextBox.SelectionLength  = Message.Length;
                    refTraceRichTextBox.SelectionColor   = System.Drawing.Color.Red;
                    refTraceRichTextBox.AppendText(Message + System.Environment.NewLine);
                }
            }
            else
            {
                if (refTraceRichTextBox != null)
                {
                    int start = 1;
                    refTraceRichTextBox.Invoke(new Action<System.Windows.Forms.RichTextBox>(tb => start = tb.TextLength), refTraceRichTextBox);
                    refTraceRichTextBox.Invoke(new Action<System.Windows.Forms.RichTextBox>(tb => tb.SelectionStart = start), refTraceRichTextBox);
                    refTraceRichTextBox.Invoke(new Action<System.Windows.Forms.RichTextBox>(tb => tb.SelectionLength = Message.Length), refTraceRichTextBox);
                    refTraceRichTextBox.Invoke(new Action<System.Windows.Forms.RichTextBox>(tb => tb.SelectionColor = System.Drawing.Color.Red), refTraceRichTextBox);

                    refTraceRichTextBox.Invoke(new Action<string>(s => refTraceRichTextBox.AppendText(s)), Message + System.Environment.NewLine);
                }
            }
        }

        private void TerminalModeTimer_Tick(object sender, EventArgs e)
        {
            if (TerminalMode == true)
            {
                try
                {
                    if (refComProgSerialPort.IsOpen == true)
                    {
                        while (refComProgSerialPort.BytesToRead > 0)
                        {
                            byte _byte = (byte)refComProgSerialPort.ReadByte();

                            switch (_byte)
                            {
                                case 0x00:
                                    continue;


                                case 0x0a:
                                case 0x0d:

                                    if (TerminalBufferCounter > 0)
                                    {
                                        OutToTraceTextBox(" " + System.Text.Encoding.Default.GetString(TerminalBuffer, 0, TerminalBufferCounter));
                                        TerminalBufferCounter = 0;
                                        TerminalDataTimeout = 0;
                                    }
                                    else
                                    {
                                        if (TerminalLastByte == _byte)
                                        {
                                            OutToTraceTextBox(" ");
                                        }
                                    }

                                    break;


                                default:

                                    TerminalBuffer[TerminalBufferCounter++] = _byte;

                                    break;
                            }

                            TerminalLastByte = _byte;

                            if (TerminalBufferCounter == TerminalBuffer.Length)
                            {
                                OutToTraceTextBox(" " + System.Text.Encoding.Default.GetString(TerminalBuffer, 0, TerminalBuffer.Length));
                                TerminalBufferCounter = 0;
                                TerminalDataTimeout = 0;
                            }
                        }

                        if (TerminalBufferCounter > 0)
                        {
                            if (TerminalDataTimeout++ > 4)
                            {
                                OutToTraceTextBox(" " + System.Text.Encoding.Default.GetString(TerminalBuffer, 0, TerminalBufferCounter));
                                TerminalBufferCounter = 0;
                                TerminalDataTimeout = 0;
                            }
                        }
                    }
                }
                catch
                {
                    TerminalModeTimer.Stop();
                    TerminalMode = false;

                    OutToTraceTextBox(" Terminal OFF" + System.Environment.NewLine);
                }
            }
        }

        private void TerminalModeToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (((System.Windows.Forms.ToolStripMenuItem)sender).Checked == true)
            {
                TerminalModeTimer.Start();
            }
            else
            {
                TerminalModeTimer.Stop();
                TerminalMode = false;

                OutToTraceTextBox(" Terminal OFF" + System.Environment.NewLine);
                System.Threading.Thread.Sleep(200);
            }
        }

        private void DisableFormButtons()
        {
            foreach (System.Windows.Forms.Control _item in Controls)
            {
                if (_item.GetType() == typeof(System.Windows.Forms.Button))
                {
                    _item.Enabled = false;
                }
            }

            Refresh();
        }

        private void DisableMenuDisableButtons()
        {
            DisableFormButtons();

            HelpToolStripMenuItem.Enabled               = false;
            ConfigurationToolStripMenu.Enabled          = false;
            SelectProgrammerToolStripMenuItem.Enabled   = false;
            
            if (TerminalModeToolStripMenuItem.Checked == true)
            {
                TerminalMode = false;

                OutToTraceTextBox(" Terminal OFF" + System.Environment.NewLine);
            }
        }

        private void EnableFormButtons()
        {
            foreach (System.Windows.Forms.Control _item in Controls)
            {
                if (_item.GetType() == typeof(System.Windows.Forms.Button))
                {
                    _item.Enabled = true;
                }
            }
        }

        private void SetMenuSetButtons()
        {
            ComProgExe.StopFlag = true;

            // Controls
            HelpToolStripMenuItem.Enabled           = true;
            ConfigurationToolStripMenu.Enabled      = true;
            StopButton.Enabled                      = false;

            if (refComProgSerialPort.IsOpen == true)
            {
                EnableFormButtons();


                if (ComProgExe.ProgrammerName == "I2C EEPROM")
                {
                    ChipEraseButton.Enabled = false;
                    WriteFuseButton.Enabled = false;
                    ReadCodeButton.Enabled  = false;
                    WriteCodeButton.Enabled = false;
                    WriteLockButton.Enabled = false;
                    ReadFuseButton.Enabled  = false;
                    WriteAutoButton.Enabled = false;
                }


                if ((ComProgExe.FuseDataSize == 0) || (ComProgExe.FuseData == null))
                {
                    ConfigureFuseToolStripMenuItem.Enabled       = false;
                    WriteFuseEnableToolStripMenuItem.Enabled     = false;
                    WriteFuseEnableToolStripMenuItem.Checked     = false;
                }
                else
                {
                    ConfigureFuseToolStripMenuItem.Enabled = true;
                    WriteFuseEnableToolStripMenuItem.Enabled = true;

                    if (ComProgExe.WriteFuseEnableSet == true)
                    {
                        WriteFuseEnableToolStripMenuItem.Checked = true;
                        ComProgExe.WriteFuseEnableSet            = false;
                    }
                }

                if ((WriteFuseEnableToolStripMenuItem.Checked == false) || (ComProgExe.FuseDataSize == 0) || (ComProgExe.FuseData == null))
                {
                    WriteFuseButton.Enabled = false;
                }

                if ((ComProgExe.ChipLockData == null) || (ComProgExe.ChipLockDataSize == 0))
                {
                    WriteLockButton.Enabled         = false;
                    ChipLockToolStripMenuItem.Enabled = false;
                }
                else
                {
                    ChipLockToolStripMenuItem.Enabled = true;
                }

                ReadWriteProgressBar.Value = 0;
                ReadWriteProgressBar.Enabled = false;

                HelpToolStripMenuItem.Enabled           = true;
                ComProgExe.AutoMode                     = false;
                ComProgExe.UseBoot                      = false;

                if (ComProgExe.ProgrammerName == "Boot AVR")
                {
                    if (ConfigurationToolStripMenu.DropDownItems.ContainsKey("SelfErase") == true)
                    {
                        ConfigurationToolStripMenu.DropDownItems.Find("SelfErase", false)[0].Enabled = true;
                    }
                    if (ConfigurationToolStripMenu.DropDownItems.ContainsKey("AutoErase") == true)
                    {
                        ConfigurationToolStripMenu.DropDownItems.Find("AutoErase", false)[0].Enabled = true;

                        if (((System.Windows.Forms.ToolStripMenuItem)ConfigurationToolStripMenu.DropDownItems.Find("AutoErase", false)[0]).Checked == true)
                        {
                            ComProgExe.CodePageAutoErase = true;
                        }
                        else
                        {
                            ComProgExe.CodePageAutoErase = false;
                        }
                    }
                }

                if (TerminalModeToolStripMenuItem.Checked == true)
                {
                    ComProgExe.DirectResetOFF();

                    OutToTraceTextBox(System.Environment.NewLine + " Terminal ON:");

                    TerminalMode = true;
                }
            }
        }

        private void ComPortComboBoxRefresh()
        {
            int _idx = ComPortComboBox.SelectedIndex;

            ComPortComboBox.Items.Clear();

            string[] _ports = System.IO.Ports.SerialPort.GetPortNames();
            foreach (var _port in _ports)
            {
                ComPortComboBox.Items.Add(_port);
            }

            if (ComPortComboBox.Items.Count > 0)
            {
                if (_idx < ComPortComboBox.Items.Count)
                {
                    ComPortComboBox.SelectedIndex = _idx;
                }
                else
                {
                    ComPortComboBox.SelectedIndex = 0;
                }
            }
        }

        private void ComPortOpenButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ComProgExe.StopFlag         = true;
            ComProgExe.AutoMode         = false;
            ComProgExe.ChipConnected    = false;
            ComProgExe.ChipNameReset();

            DisableMenuDisableButtons();

            ComPortOpenButton.Enabled    = true;

            OutToTraceTextBox(" ----------------------------------------");

            // Com Port Check
            if (ComPortComboBox.Items.Count > 0)
            {
                if (ComPortOpenButton.Text == "Close Port")
                {
                    ComPortOpenButton.Enabled   = false;

                    if (refComProgSerialPort.IsOpen == true)
                    {
                        ComProgExe.DirectResetON();
                        ComProgExe.DirectResetOFF();
                    }

                    ComPortOpenButton.Text      = "Open Port";
                    ComPortOpenButton.Enabled   = true;
                    ComPort_Close();
                    ComPortComboBox.Enabled     = true;
                    HelpToolStripMenuItem.Enabled                   = true;
                    ConfigurationToolStripMenu.Enabled              = true;
                    PinConfigurationToolStripMenuItem.Enabled       = true;
                    SelectProgrammerToolStripMenuItem.Visible       = true;
                    SelectProgrammerToolStripMenuItem.Enabled       = true;
                    
                    ComPortComboBoxRefresh();
                }
                else
                {
                    ComProgConfiguration.LoadConfiguration(ComPortComboBox.SelectedItem.ToString());
                    refComProgSerialPort.PortName   = ComPortComboBox.SelectedItem.ToString();
                    refComProgSerialPort.BaudRate   = ComProgPinConfigForm.GetConfiguration_UartBitRate();
                    refComProgSerialPort.DataBits   = 8;
                    if ((refComProgSerialPort.BaudRate == 9600) || (ComProgExe.ProgrammerName == "Boot AVR"))
                    {
                        refComProgSerialPort.Parity     = System.IO.Ports.Parity.Mark;
                        refComProgSerialPort.StopBits   = System.IO.Ports.StopBits.Two;
                    }
                    else
                    {
                        refComProgSerialPort.Parity     = System.IO.Ports.Parity.None;
                        refComProgSerialPort.StopBits   = System.IO.Ports.StopBits.One;
                    }
                    refComProgSerialPort.Handshake  = System.IO.Ports.Handshake.None;

                    try
                    {
                        GC.SuppressFinalize(refComProgSerialPort);
                        refComProgSerialPort.Open();

                        ComProgLowLeveLSPI.Line_Level_Init_State();

                        ComPortComboBox.Enabled     = false;
                        SetMenuSetButtons();

                        ComPortOpenButton.Text      = "Close Port";

                        OutToTraceTextBox(" COM Programmer: COM Port Open - Ok");

                        SelectProgrammerToolStripMenuItem.Visible   = false;

                        PinConfigurationToolStripMenuItem.Enabled   = false;
                        SelectProgrammerToolStripMenuItem.Enabled   = false;
                    }
                    catch (Exception _ex)
                    {
                        if (refComProgSerialPort.IsOpen == true)
                        {
                            ComPortComboBox.Enabled     = false;
                            SetMenuSetButtons();

                            ComPortOpenButton.Text      = "Close Port";

                            OutToTraceTextBox(" COM Programmer: COM Port Open - Ok");

                            SelectProgrammerToolStripMenuItem.Visible   = false;

                            PinConfigurationToolStripMenuItem.Enabled   = false;
                            SelectProgrammerToolStripMenuItem.Enabled   = false;
                        }
                        else
                        {
                            ComPortComboBoxRefresh();

                            HelpToolStripMenuItem.Enabled               = true;
                            ConfigurationToolStripMenu.Enabled          = true;
                            SelectProgrammerToolStripMenuItem.Visible   = true;
                            PinConfigurationToolStripMenuItem.Enabled   = true;
                            SelectProgrammerToolStripMenuItem.Enabled   = true;

                            ErrorOutToTraceTextBox(" COM Programmer: " + refComProgSerialPort.PortName + " Port Open - Fail");
                            if (_ex is System.UnauthorizedAccessException)
                            {
                                ShowErrorMessageBox("COM Port: Access is denied to the port    ");
                            }
                            else
                            {
                                ShowErrorMessageBox("COM Port: Open - ERROR    ");
                            }
                        }
                    }
                }
            }
            else
            {
                ShowErrorMessageBox("COM Port: Absent   ");
            }
        }

        private void ComPortError_Close()
        {
            ErrorOutToTraceTextBox(" COM Programmer: Com Port - Error");

            ComPortComboBoxRefresh();

            ComPort_Close();
        }

        private void ComPort_Close()
        {
            ComProgExe.StopFlag         = true;
            ComProgExe.AutoMode         = false;
            ComProgExe.ResetDisable     = false;
            ComProgExe.CodePageAutoErase = false;
            ComProgExe.ChipNameReset();

            DisableMenuDisableButtons();

            WriteFuseEnableToolStripMenuItem.Checked        = false;
            WriteFuseEnableToolStripMenuItem.Enabled        = false;
            ConfigureFuseToolStripMenuItem.Enabled          = false;
            ChipLockToolStripMenuItem.Enabled               = false;

            ComPortOpenButton.Text                          = "Open Port";
            ComPortComboBox.Enabled                         = true;
            ComPortOpenButton.Enabled                       = true;
            PinConfigurationToolStripMenuItem.Enabled       = true;
            SelectProgrammerToolStripMenuItem.Visible       = true;
            SelectProgrammerToolStripMenuItem.Enabled       = true;
            HelpToolStripMenuItem.Enabled                   = true;
            ConfigurationToolStripMenu.Enabled              = true;

            if (refComProgSerialPort.IsOpen == true)
            {
                OutToTraceTextBox(" COM Programmer: Com Port Close ...");

                int _counter;

                String _ret_ = ComProgLowLeveLSPI.ClearSerialPort();
                if (_ret_ != null)
                {
                    ErrorOutToTraceTextBox(" Com Port Close: " + System.Environment.NewLine + _ret_);
                }

                _ret_ = ComProgLowLeveLSPI.TxD_Set_State(ComProgLowLeveLSPI.TxD_Level_Type.TxD_PassiveLevel);
                if (_ret_ != null)
                {
                    ErrorOutToTraceTextBox(" Com Port Close: ( Set TxD passive ):" + System.Environment.NewLine + _ret_);
                }

                for (_counter = 0; _counter++ <= 20; )
                {
                    _ret_ = ComProgLowLeveLSPI.Data_Set_State(ComProgLowLeveLSPI.Data_Level_Type.Data_PassiveLevel);
                    if (_ret_ == null)
                    {
                        break;
                    }
                }
                if (_counter > 21)
                {
                    ErrorOutToTraceTextBox(" Com Port Close: Data OFF - ERROR");
                }

                ComProgExe.Delay_ms(250);

                for (_counter = 0; _counter++ < 20; )
                {
                    try
                    {
                        refComProgSerialPort.RtsEnable = false;
                    }
                    catch
                    {
                        ComProgExe.Delay_ms(2);
                        continue;
                    }
                    break;
                }
                if (_counter > 20)
                {
                    ErrorOutToTraceTextBox(" Com Port Close: RTS OFF - ERROR");
                }

                for (_counter = 0; _counter++ < 20; )
                {
                    try
                    {
                        refComProgSerialPort.DtrEnable = false;
                    }
                    catch
                    {
                        ComProgExe.Delay_ms(2);
                        continue;
                    }
                    break;
                }
                if (_counter > 20)
                {
                    ErrorOutToTraceTextBox(" Com Port Close: DTR OFF - ERROR");
                }

                for (_counter = 0; _counter++ < 40; )
                {
                    try
                    {
                        refComProgSerialPort.Close();
                        
                        try
                        {
                            GC.ReRegisterForFinalize(refComProgSerialPort);
                        }
                        catch
                        {

                        }
                    }
                    catch
                    {
                        ComProgExe.Delay_ms(2);
                        continue;
                    }
                    break;
                }
                if (_counter > 40)
                {
                    ErrorOutToTraceTextBox(" Com Port Close: Close - ERROR");
                }

                ComProgExe.Delay_ms(100);
            }
        }

        private void StopButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ComProgExe.StopFlag = true;
        }

        private void CommandFinalize(string Result_)
        {
            WriteFuseEnableToolStripMenuItem.Checked    = false;
            WriteFuseEnableToolStripMenuItem.Enabled    = false;
            ConfigureFuseToolStripMenuItem.Enabled      = false;
            ChipLockToolStripMenuItem.Enabled           = false;
            ComProgExe.WriteFuseEnableSet               = false;

            ErrorOutToTraceTextBox(Result_);

            if (Result_.IndexOf("ERROR") != -1)
            {
                ComPortError_Close();
            }
        }

        private void ReadEEPROMButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");

            ComProgExe.AutoMode = false;

            OutToTraceTextBox(" COM Programmer: Read EEPROM ...");

            StopButton.Enabled = true;

            jobCompleted ReadWriteVerify_CommandExit_ = new jobCompleted(ReadWriteVerify_CommandExit);

            String ret_ = ComProgExe.ReadWriteVerify(ComProgExe.BackgroundWorkerCommand.ReadEEPROM, ReadWriteVerify_CommandExit_);

            if (ret_ != "Ok")
            {
                SetMenuSetButtons();

                if (ret_ != null)
                {
                    ErrorOutToTraceTextBox(ret_);

                    if (ret_.IndexOf("ERROR") != -1)
                    {
                        ComPortError_Close();
                    }
                }
            }
        }

        private void WriteEEPROMButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");

            ComProgExe.AutoMode = false;

            OutToTraceTextBox(" COM Programmer: Write EEPROM ...");

            StopButton.Enabled = true;

            jobCompleted ReadWriteVerify_CommandExit_ = new jobCompleted(ReadWriteVerify_CommandExit);

            String ret_ = ComProgExe.ReadWriteVerify(ComProgExe.BackgroundWorkerCommand.WriteEEPROM, ReadWriteVerify_CommandExit_);

            if (ret_ != "Ok")
            {
                SetMenuSetButtons();

                if (ret_ != null)
                {
                    ErrorOutToTraceTextBox(ret_);

                    if (ret_.IndexOf("ERROR") != -1)
                    {
                        ComPortError_Close();
                    }
                }
            }
        }

        private void ReadCodeButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");

            ComProgExe.AutoMode = false;

            OutToTraceTextBox(" COM Programmer: Read Code ...");

            StopButton.Enabled = true;

            jobCompleted ReadWriteVerify_CommandExit_ = new jobCompleted(ReadWriteVerify_CommandExit);

            String ret_ = ComProgExe.ReadWriteVerify(ComProgExe.BackgroundWorkerCommand.ReadCode, ReadWriteVerify_CommandExit_);

            if (ret_ != "Ok")
            {
                SetMenuSetButtons();
  
                if (ret_ != null)
                {
                    ErrorOutToTraceTextBox(ret_);

                    if (ret_.IndexOf("ERROR") != -1)
                    {
                        ComPortError_Close();
                    }
                }
            }
        }

        private void WriteCodeButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");

            ComProgExe.AutoMode = false;

            OutToTraceTextBox(" COM Programmer: Write Code ...");

            StopButton.Enabled = true;

            jobCompleted ReadWriteVerify_CommandExit_ = new jobCompleted(ReadWriteVerify_CommandExit);

            String ret_ = ComProgExe.ReadWriteVerify(ComProgExe.BackgroundWorkerCommand.WriteCode, ReadWriteVerify_CommandExit_);

            if (ret_ != "Ok")
            {
                SetMenuSetButtons();

                if (ret_ != null)
                {
                    ErrorOutToTraceTextBox(ret_);

                    if (ret_.IndexOf("ERROR") != -1)
                    {
                        ComPortError_Close();
                    }
                }
            }
        }

        private void WriteAutoButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            jobCompleted      ReadWriteVerify_CommandExit_ = new jobCompleted(ReadWriteVerify_CommandExit);
            string            ret_                         = " Write Auto: Wrong Configuration";

            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");

            StopButton.Enabled = true;

            ComProgExe.AutoMode         = true;
            ComProgExe.ChipConnected    = false;
            if (WriteAllSetupForm.GetChipEraseStatus() == true)
            {
                OutToTraceTextBox(" COM Programmer ( Auto Mode ): Chip Erase ...");
                ret_ = ComProgExe.ChipErase();
                if (ret_ != null)
                {
                    ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Chip Erase - Error");

                    if (ret_.IndexOf("ERROR") != -1)
                    {
                        ComPortError_Close();
                        return;
                    }
                }
                else
                {
                    OutToTraceTextBox(" Ok");
                    ret_ = "Ok";
                }
            }

            if (WriteAllSetupForm.GetWriteCodeStatus() == true)
            {
                OutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Code ...");
                ret_ = ComProgExe.ReadWriteVerify(ComProgExe.BackgroundWorkerCommand.WriteCode, ReadWriteVerify_CommandExit_);
                if (ret_ == null)
                {
                    ret_ = " ERROR: Unknown Chip";
                }

                if (ret_ != "Ok")
                {
                    ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Code - Error");
                }
                else
                {
                    ret_ = null;
                }
            }
            else
            if (WriteAllSetupForm.GetWriteEEPROMStatus() == true)
            {
                OutToTraceTextBox(" COM Programmer ( Auto Mode ): Write EEPROM ...");
                ComProgExe.AutoMode = true;
                ret_ = ComProgExe.ReadWriteVerify(ComProgExe.BackgroundWorkerCommand.WriteEEPROM, ReadWriteVerify_CommandExit_);
                if (ret_ == null)
                {
                    ret_ = " ERROR: Unknown Chip";
                }

                if (ret_ != "Ok")
                {
                    ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Write EEPROM - Error");
                }
                else
                {
                    ret_ = null;
                }
            }

            // With no write started, the erase ends the chain: the fuse and lock steps follow
            // here.
            if (ret_ == "Ok")
            {
                ret_ = AutoModeFinalise() ?? "Ok";
            }

            if (ret_ != null)
            {
                SetMenuSetButtons();
  
                if (ret_ != "Ok")
                {
                    ErrorOutToTraceTextBox(" COM Programmer: Auto Mode Error:");
                    ErrorOutToTraceTextBox(ret_);

                    if (ret_.IndexOf("ERROR") != -1)
                    {
                        ComPortError_Close();
                    }
                }
                else
                {
                    OutToTraceTextBox(" COM Programmer ( Auto Mode ): Ok");
                }
            }
        }

        static internal string AutoModeFinalise()
        {
            String ret_ = null;

            if (WriteAllSetupForm.GetWriteFuseStatus() == true)
            {
                if (WriteFuseEnableMenuItem_.Checked == true)
                {
                    OutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Fuse ...");
                    ret_ = ComProgExe.WriteFuse();
                    if (ret_ != null)
                    {
                        ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Fuse - Error");
                    }
                    else
                    {
                        OutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Fuse - Ok");

                        if (WriteAllSetupForm.GetVerifyAllStatus() == true)
                        {
                            OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Fuse ...");
                            ret_ = ComProgExe.Read_OR_Verify_Fuse_Data();
                        }

                        if (ret_ != null)
                        {
                            ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Fuse - Error");
                        }
                        else
                        {
                            OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Fuse - Ok");
                        }
                    }
                }
                else
                {
                    ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Fuse - Disabled");
                }
            }

            if (ret_ == null)
            {
                if (WriteAllSetupForm.GetWriteLockStatus() == true)
                {
                    OutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Lock ...");
                    ret_ = ComProgExe.WriteLock();
                    if (ret_ != null)
                    {
                        ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Lock - Error");
                    }
                    else
                    {
                        OutToTraceTextBox(" COM Programmer ( Auto Mode ): Write Lock - Ok");

                        if (WriteAllSetupForm.GetVerifyAllStatus() == true)
                        {
                            OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Lock ...");
                            ret_ = ComProgExe.Read_OR_Verify_Lock_Data();

                            if (ret_ != null)
                            {
                                ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Lock - Error");
                            }
                            else
                            {
                                OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Lock - Ok");
                            }
                        }
                    }
                }
            }

            return ret_;
        }

        private void ReadWriteVerify_CommandExit()
        {
            string ret_;

            SetMenuSetButtons();
  
            if (ComProgExe.BackgroundWorkerResult != null)
            {
                ErrorOutToTraceTextBox(" " + ComProgExe.BackgroundWorkerResult);

                if (ComProgExe.BackgroundWorkerResult.IndexOf("ERROR") != -1)
                {
                    ComPortError_Close();
                }
            }
            else
            {
                if (refComProgSerialPort.IsOpen == true)
                {
                    refComProgSerialPort.DiscardInBuffer();
                }

                switch (ComProgExe.ProgrammerName)
                {
                    case "PIC16":

                        ret_ = ComProgLowLeveLSPI.DirectResetON_HighVoltage_OFF_Connect();
                        if (ret_ != null)
                        {
                            OutToTraceTextBox(" COM Programmer: Command - Ok ...");
                            OutToTraceTextBox(" COM Programmer: High Voltage_OFF: " + ret_);
                        }

                        break;


                    default:


                        break;
                }
            }
        }

        private void WriteAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Form _form = new WriteAllSetupForm();

            UInt16 _writeall = ComProgConfiguration.CP_Configuration[(int)ComProgNumber].WriteAllSet;
            _form.ShowDialog();
            if (_writeall != ComProgConfiguration.CP_Configuration[(int)ComProgNumber].WriteAllSet)
            {
                if (ComPortComboBox.Items.Count > 0)
                {
                    ComProgConfiguration.SaveConfiguration(ComPortComboBox.SelectedItem.ToString());
                }
                else
                {
                    ComProgConfiguration.SaveConfiguration("");
                }
            }
        }

        private void PinConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //  Pin Configuration Form Start
            System.Windows.Forms.Form _pin_configuration_form = new ComProgPinConfigForm();

            uint _pinConfiguration = ComProgConfiguration.CP_Configuration[(int)ComProgNumber].PinConfiguration;
            _pin_configuration_form.ShowDialog();
            if (_pinConfiguration != ComProgConfiguration.CP_Configuration[(int)ComProgNumber].PinConfiguration)
            {
                if (ComPortComboBox.Items.Count > 0)
                {
                    ComProgConfiguration.SaveConfiguration(ComPortComboBox.SelectedItem.ToString());
                }
                else
                {
                    ComProgConfiguration.SaveConfiguration("");
                }
            }
        }

        private void WriteFuseEnableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //  Fuse Write Option Start
            if ((ComProgExe.FuseData != null) && (ComProgExe.FuseDataSize != 0) && (WriteFuseEnableToolStripMenuItem.Checked == true))
            {
                WriteFuseButton.Enabled = true;
            }
            else
            {
                WriteFuseButton.Enabled = false; 
            }
        }

        private void ChipLockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //  Chip Lock Setup
            System.Windows.Forms.Form _chiplock_form = new ChipLockForm();

            _chiplock_form.ShowDialog();
        }

        private void ConfigureFuseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //  Chip Fuse Configuration
            System.Windows.Forms.Form _fuse_configuration_form = new ChipConfiguration();

            _fuse_configuration_form.ShowDialog();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Form _help_form = new HelpForm();

            _help_form.ShowDialog();
        }

        private void writeAllResetFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComProgExe.AutoLoadCode_PathFileName = null;
            ComProgExe.AutoLoadEEPROM_PathFileName = null;
        }

        private void ChipEraseButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");
            OutToTraceTextBox(" COM Programmer: Chip Erase ...");

            String Result_ = ComProgExe.ChipErase();

            SetMenuSetButtons();

            if (Result_ == null)
            {
                OutToTraceTextBox(" COM Programmer: Chip Erase - Ok");
            }
            else
            {
                ErrorOutToTraceTextBox(" COM Programmer: Command ( Chip Erase ) - Error");
                CommandFinalize(Result_);
            }
        }

        private void ReadFuseButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");
            OutToTraceTextBox(" COM Programmer: Read Fuse ...");

            ComProgExe.ResetDisable = false;
            ComProgExe.ChipLockData = null;

            //  Prepare
            String Result_ = ComProgExe.ChipConnectChipDetect();

            if (Result_ == "Ok")
            {
                Result_ = null;

                if (ComProgExe.FuseDataSize != 0)
                {
                    ComProgExe.FuseData = null;
                    Result_ = ComProgExe.Read_OR_Verify_Fuse_Data();
                }
            }

            if (Result_ == null)
            {
                OutFuseToTraceTextBox();
                OutChipLockToTraceTextBox();

                OutToTraceTextBox(" COM Programmer: Read Fuse - Ok");
            }
            else
            {
                ErrorOutToTraceTextBox(" COM Programmer: Command ( Read Fuse ) - Error");

                ComProgExe.ResetDisable = true;

                CommandFinalize(Result_);    
            }

            SetMenuSetButtons();
        }

        private void WriteFuseButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            WriteFuseEnableToolStripMenuItem.Checked = false;

            OutToTraceTextBox(" ----------------------------------------");
            OutToTraceTextBox(" COM Programmer: Write Fuse ...");

            String Result_ = ComProgExe.ChipConnectChipDetect();

            if (Result_ == "Ok")
            {
                Result_ = ComProgExe.WriteFuse();
            }
            else if (Result_ == null)
            {
                Result_ = " COM Programmer: Chip Connect - Error";
            }

            if (Result_ == null)
            {
                OutFuseToTraceTextBox();

                OutToTraceTextBox(" COM Programmer: Write Fuse - Ok");
            }
            else
            {
                ErrorOutToTraceTextBox(" COM Programmer: Command ( Write Fuse ) - Error");

                CommandFinalize(Result_);
            }

            SetMenuSetButtons();
        }

        private void WriteLockButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DisableMenuDisableButtons();

            OutToTraceTextBox(" ----------------------------------------");
            OutToTraceTextBox(" COM Programmer: Write Lock ...");

            String Result_ = ComProgExe.ChipConnectChipDetect();

            if (Result_ == "Ok")
            {
                Result_ = ComProgExe.WriteLock();
            }
            else if (Result_ == null)
            {
                Result_ = " COM Programmer: Chip Connect - Error";
            }

            if ((Result_ == null) || (Result_ == "Ok"))
            {
                OutChipLockToTraceTextBox();

                OutToTraceTextBox(" COM Programmer: Write Lock - Ok");
            }
            else
            {
                ErrorOutToTraceTextBox(" COM Programmer: Command ( Write Lock ) - Error");

                CommandFinalize(Result_);
            }

            SetMenuSetButtons();
        }

        private void OutFuseToTraceTextBox()
        {
            String _string = " COM Programmer: Fuse = ";
                        
            if ((ComProgExe.FuseData == null) || (ComProgExe.FuseDataSize == 0))
            {
                _string += "Data Absent, Error";
            }
            else
            {
                for (byte _byteidx = ComProgExe.FuseDataSize; _byteidx > 0; _byteidx--)
                {
                    _string += ComProgExe.FuseData[_byteidx - 1].ToString("X2");
                }
            }

            if (ComProgExe.CalibrationData != null)
            {
                _string += System.Environment.NewLine + " COM Programmer: Calibration Data = ";

                for (byte _byteidx = 0; _byteidx < ComProgExe.CalibrationDataSize; _byteidx++)
                {
                    _string += ComProgExe.CalibrationData[_byteidx].ToString("X2");
                    if (_byteidx != (ComProgExe.CalibrationDataSize - 1))
                    {
                        _string += ", ";
                    }
                }
            }

            if (_string.IndexOf("Error") != -1)
            {
                ErrorOutToTraceTextBox(_string);
            }
            else
            {
                OutToTraceTextBox(_string);
            }
        }

        private void OutChipLockToTraceTextBox()
        {
            String _string = " COM Programmer: Lock = ";

            if ((ComProgExe.ChipLockData == null) || (ComProgExe.ChipLockDataSize == 0))
            {
                _string += "Data Absent, Error";
            }
            else
            {
                for (byte _byteidx = ComProgExe.ChipLockDataSize; _byteidx > 0; _byteidx--)
                {
                    _string += ComProgExe.ChipLockData[_byteidx - 1].ToString("X2");
                    if (_byteidx > 1)
                    {
                        _string += ", ";
                    } 
                }
            }

            if (_string.IndexOf("Error") != -1)
            {
                ErrorOutToTraceTextBox(_string);
            }
            else
            {
                OutToTraceTextBox(_string);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComProgForm));
            this.ComPortComboBox = new System.Windows.Forms.ComboBox();
            this.ComProgMenuStrip = new System.Windows.Forms.MenuStrip();
            this.ConfigurationToolStripMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.ConfigureFuseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.WriteAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PinConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ChipLockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.WriteFuseEnableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writeAllResetFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TerminalModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.HelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SelectProgrammerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ComProgAVRToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ComProgPICToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ComProgBootAVRToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.i2CEEPROMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ComPortOpenButton = new System.Windows.Forms.Button();
            this.ChipEraseButton = new System.Windows.Forms.Button();
            this.WriteFuseButton = new System.Windows.Forms.Button();
            this.ReadCodeButton = new System.Windows.Forms.Button();
            this.WriteCodeButton = new System.Windows.Forms.Button();
            this.WriteLockButton = new System.Windows.Forms.Button();
            this.ReadFuseButton = new System.Windows.Forms.Button();
            this.WriteAutoButton = new System.Windows.Forms.Button();
            this.ReadEEPROMButton = new System.Windows.Forms.Button();
            this.WriteEEPROMButton = new System.Windows.Forms.Button();
            this.StopButton = new System.Windows.Forms.Button();
            this.TraceRichTextBox = new System.Windows.Forms.RichTextBox();
            this.ReadWriteProgressBar = new System.Windows.Forms.ProgressBar();
            this.ComProgSerialPort = new System.IO.Ports.SerialPort(this.components);
            this.TerminalModeTimer = new System.Windows.Forms.Timer(this.components);
            this.ComProgMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // ComPortComboBox
            this.ComPortComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComPortComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ComPortComboBox.FormattingEnabled = true;
            this.ComPortComboBox.Location = new System.Drawing.Point(30, 40);
            this.ComPortComboBox.Name = "ComPortComboBox";
            this.ComPortComboBox.Size = new System.Drawing.Size(121, 26);
            this.ComPortComboBox.Sorted = true;
            this.ComPortComboBox.TabIndex = 0;
            // ComProgMenuStrip
            this.ComProgMenuStrip.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ComProgMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConfigurationToolStripMenu,
            this.HelpToolStripMenuItem,
            this.SelectProgrammerToolStripMenuItem});
            this.ComProgMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.ComProgMenuStrip.Name = "ComProgMenuStrip";
            this.ComProgMenuStrip.Size = new System.Drawing.Size(478, 24);
            this.ComProgMenuStrip.TabIndex = 1;
            this.ComProgMenuStrip.Text = "MainMenuStrip";
            // ConfigurationToolStripMenu
            this.ConfigurationToolStripMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConfigureFuseToolStripMenuItem,
            this.WriteAllToolStripMenuItem,
            this.PinConfigurationToolStripMenuItem,
            this.ChipLockToolStripMenuItem,
            this.WriteFuseEnableToolStripMenuItem,
            this.writeAllResetFilesToolStripMenuItem,
            this.TerminalModeToolStripMenuItem});
            this.ConfigurationToolStripMenu.Enabled = false;
            this.ConfigurationToolStripMenu.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ConfigurationToolStripMenu.Name = "ConfigurationToolStripMenu";
            this.ConfigurationToolStripMenu.Size = new System.Drawing.Size(107, 20);
            this.ConfigurationToolStripMenu.Text = "Configuration";
            // ConfigureFuseToolStripMenuItem
            this.ConfigureFuseToolStripMenuItem.Enabled = false;
            this.ConfigureFuseToolStripMenuItem.Name = "ConfigureFuseToolStripMenuItem";
            this.ConfigureFuseToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.ConfigureFuseToolStripMenuItem.Text = "Configuration(Fuse) Bits";
            this.ConfigureFuseToolStripMenuItem.Click += new System.EventHandler(this.ConfigureFuseToolStripMenuItem_Click);
            // WriteAllToolStripMenuItem
            this.WriteAllToolStripMenuItem.Enabled = false;
            this.WriteAllToolStripMenuItem.Name = "WriteAllToolStripMenuItem";
            this.WriteAllToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.WriteAllToolStripMenuItem.Text = "Write Auto - Configuration";
            this.WriteAllToolStripMenuItem.Click += new System.EventHandler(this.WriteAllToolStripMenuItem_Click);
            // PinConfigurationToolStripMenuItem
            this.PinConfigurationToolStripMenuItem.Enabled = false;
            this.PinConfigurationToolStripMenuItem.Name = "PinConfigurationToolStripMenuItem";
            this.PinConfigurationToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.PinConfigurationToolStripMenuItem.Text = "Port Pin Configuration";
            this.PinConfigurationToolStripMenuItem.Click += new System.EventHandler(this.PinConfigurationToolStripMenuItem_Click);
            // ChipLockToolStripMenuItem
            this.ChipLockToolStripMenuItem.Enabled = false;
            this.ChipLockToolStripMenuItem.Name = "ChipLockToolStripMenuItem";
            this.ChipLockToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.ChipLockToolStripMenuItem.Text = "Chip Lock";
            this.ChipLockToolStripMenuItem.Click += new System.EventHandler(this.ChipLockToolStripMenuItem_Click);
            // WriteFuseEnableToolStripMenuItem
            this.WriteFuseEnableToolStripMenuItem.CheckOnClick = true;
            this.WriteFuseEnableToolStripMenuItem.Enabled = false;
            this.WriteFuseEnableToolStripMenuItem.Name = "WriteFuseEnableToolStripMenuItem";
            this.WriteFuseEnableToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.WriteFuseEnableToolStripMenuItem.Text = "Write Fuse Enable";
            this.WriteFuseEnableToolStripMenuItem.Click += new System.EventHandler(this.WriteFuseEnableToolStripMenuItem_Click);
            // writeAllResetFilesToolStripMenuItem
            this.writeAllResetFilesToolStripMenuItem.Enabled = false;
            this.writeAllResetFilesToolStripMenuItem.Name = "writeAllResetFilesToolStripMenuItem";
            this.writeAllResetFilesToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.writeAllResetFilesToolStripMenuItem.Text = "Write Auto - Reset Files";
            this.writeAllResetFilesToolStripMenuItem.Click += new System.EventHandler(this.writeAllResetFilesToolStripMenuItem_Click);
            // TerminalModeToolStripMenuItem
            this.TerminalModeToolStripMenuItem.CheckOnClick = true;
            this.TerminalModeToolStripMenuItem.Enabled = false;
            this.TerminalModeToolStripMenuItem.Name = "TerminalModeToolStripMenuItem";
            this.TerminalModeToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.TerminalModeToolStripMenuItem.Text = "Terminal Mode";
            // HelpToolStripMenuItem
            this.HelpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.HelpToolStripMenuItem.Name = "HelpToolStripMenuItem";
            this.HelpToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.HelpToolStripMenuItem.Text = "Help";
            // aboutToolStripMenuItem
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(129, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // SelectProgrammerToolStripMenuItem
            this.SelectProgrammerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.SelectProgrammerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ComProgAVRToolStripMenuItem,
            this.ComProgPICToolStripMenuItem,
            this.ComProgBootAVRToolStripMenuItem,
            this.i2CEEPROMToolStripMenuItem});
            this.SelectProgrammerToolStripMenuItem.Enabled = false;
            this.SelectProgrammerToolStripMenuItem.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.SelectProgrammerToolStripMenuItem.Name = "SelectProgrammerToolStripMenuItem";
            this.SelectProgrammerToolStripMenuItem.Size = new System.Drawing.Size(144, 20);
            this.SelectProgrammerToolStripMenuItem.Text = "Select Programmer";
            // ComProgAVRToolStripMenuItem
            this.ComProgAVRToolStripMenuItem.CheckOnClick = true;
            this.ComProgAVRToolStripMenuItem.Name = "ComProgAVRToolStripMenuItem";
            this.ComProgAVRToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.ComProgAVRToolStripMenuItem.Text = "ComProg AVR";
            this.ComProgAVRToolStripMenuItem.Click += new System.EventHandler(this.ComProgAVRToolStripMenuItem_Click);
            // ComProgPICToolStripMenuItem
            this.ComProgPICToolStripMenuItem.CheckOnClick = true;
            this.ComProgPICToolStripMenuItem.Name = "ComProgPICToolStripMenuItem";
            this.ComProgPICToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.ComProgPICToolStripMenuItem.Text = "ComProg PIC16";
            this.ComProgPICToolStripMenuItem.Click += new System.EventHandler(this.ComProgPICToolStripMenuItem_Click);
            // ComProgBootAVRToolStripMenuItem
            this.ComProgBootAVRToolStripMenuItem.CheckOnClick = true;
            this.ComProgBootAVRToolStripMenuItem.Name = "ComProgBootAVRToolStripMenuItem";
            this.ComProgBootAVRToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.ComProgBootAVRToolStripMenuItem.Text = "BootLoader AVR";
            this.ComProgBootAVRToolStripMenuItem.Click += new System.EventHandler(this.BootAVRtoolStripMenuItem_Click);
            // i2CEEPROMToolStripMenuItem
            this.i2CEEPROMToolStripMenuItem.Name = "i2CEEPROMToolStripMenuItem";
            this.i2CEEPROMToolStripMenuItem.Size = new System.Drawing.Size(196, 22);
            this.i2CEEPROMToolStripMenuItem.Text = "I2C EEPROM";
            this.i2CEEPROMToolStripMenuItem.Click += new System.EventHandler(this.i2CEEPROMToolStripMenuItem_Click);
            // ComPortOpenButton
            this.ComPortOpenButton.Enabled = false;
            this.ComPortOpenButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ComPortOpenButton.Location = new System.Drawing.Point(176, 40);
            this.ComPortOpenButton.Name = "ComPortOpenButton";
            this.ComPortOpenButton.Size = new System.Drawing.Size(125, 27);
            this.ComPortOpenButton.TabIndex = 2;
            this.ComPortOpenButton.Text = "Open Port";
            this.ComPortOpenButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ComPortOpenButton.UseVisualStyleBackColor = true;
            // ChipEraseButton
            this.ChipEraseButton.Enabled = false;
            this.ChipEraseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ChipEraseButton.Location = new System.Drawing.Point(323, 40);
            this.ChipEraseButton.Name = "ChipEraseButton";
            this.ChipEraseButton.Size = new System.Drawing.Size(125, 27);
            this.ChipEraseButton.TabIndex = 3;
            this.ChipEraseButton.Text = "Chip Erase";
            this.ChipEraseButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ChipEraseButton.UseVisualStyleBackColor = true;
            // WriteFuseButton
            this.WriteFuseButton.Enabled = false;
            this.WriteFuseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.WriteFuseButton.Location = new System.Drawing.Point(30, 80);
            this.WriteFuseButton.Name = "WriteFuseButton";
            this.WriteFuseButton.Size = new System.Drawing.Size(125, 27);
            this.WriteFuseButton.TabIndex = 4;
            this.WriteFuseButton.Text = "Write Fuse";
            this.WriteFuseButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.WriteFuseButton.UseVisualStyleBackColor = true;
            // ReadCodeButton
            this.ReadCodeButton.Enabled = false;
            this.ReadCodeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ReadCodeButton.Location = new System.Drawing.Point(176, 80);
            this.ReadCodeButton.Name = "ReadCodeButton";
            this.ReadCodeButton.Size = new System.Drawing.Size(125, 27);
            this.ReadCodeButton.TabIndex = 5;
            this.ReadCodeButton.Text = "Read Code";
            this.ReadCodeButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ReadCodeButton.UseVisualStyleBackColor = true;
            // WriteCodeButton
            this.WriteCodeButton.Enabled = false;
            this.WriteCodeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.WriteCodeButton.Location = new System.Drawing.Point(323, 80);
            this.WriteCodeButton.Name = "WriteCodeButton";
            this.WriteCodeButton.Size = new System.Drawing.Size(125, 27);
            this.WriteCodeButton.TabIndex = 6;
            this.WriteCodeButton.Text = "Write Code";
            this.WriteCodeButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.WriteCodeButton.UseVisualStyleBackColor = true;
            // WriteLockButton
            this.WriteLockButton.Enabled = false;
            this.WriteLockButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.WriteLockButton.Location = new System.Drawing.Point(30, 120);
            this.WriteLockButton.Name = "WriteLockButton";
            this.WriteLockButton.Size = new System.Drawing.Size(124, 27);
            this.WriteLockButton.TabIndex = 7;
            this.WriteLockButton.Text = "Write Lock";
            this.WriteLockButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.WriteLockButton.UseVisualStyleBackColor = true;
            // ReadFuseButton
            this.ReadFuseButton.Enabled = false;
            this.ReadFuseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ReadFuseButton.Location = new System.Drawing.Point(176, 120);
            this.ReadFuseButton.Name = "ReadFuseButton";
            this.ReadFuseButton.Size = new System.Drawing.Size(125, 27);
            this.ReadFuseButton.TabIndex = 8;
            this.ReadFuseButton.Text = "Read Fuse";
            this.ReadFuseButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ReadFuseButton.UseVisualStyleBackColor = true;
            // WriteAutoButton
            this.WriteAutoButton.Enabled = false;
            this.WriteAutoButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.WriteAutoButton.Location = new System.Drawing.Point(323, 120);
            this.WriteAutoButton.Name = "WriteAutoButton";
            this.WriteAutoButton.Size = new System.Drawing.Size(125, 27);
            this.WriteAutoButton.TabIndex = 9;
            this.WriteAutoButton.Text = "Write Auto";
            this.WriteAutoButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.WriteAutoButton.UseVisualStyleBackColor = true;
            // ReadEEPROMButton
            this.ReadEEPROMButton.Enabled = false;
            this.ReadEEPROMButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ReadEEPROMButton.Location = new System.Drawing.Point(30, 160);
            this.ReadEEPROMButton.Name = "ReadEEPROMButton";
            this.ReadEEPROMButton.Size = new System.Drawing.Size(140, 27);
            this.ReadEEPROMButton.TabIndex = 10;
            this.ReadEEPROMButton.Text = "Read EEPROM";
            this.ReadEEPROMButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ReadEEPROMButton.UseVisualStyleBackColor = true;
            // WriteEEPROMButton
            this.WriteEEPROMButton.Enabled = false;
            this.WriteEEPROMButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.WriteEEPROMButton.Location = new System.Drawing.Point(191, 160);
            this.WriteEEPROMButton.Name = "WriteEEPROMButton";
            this.WriteEEPROMButton.Size = new System.Drawing.Size(140, 27);
            this.WriteEEPROMButton.TabIndex = 11;
            this.WriteEEPROMButton.Text = "Write EEPROM";
            this.WriteEEPROMButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.WriteEEPROMButton.UseVisualStyleBackColor = true;
            // StopButton
            this.StopButton.Enabled = false;
            this.StopButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.StopButton.Location = new System.Drawing.Point(353, 160);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(95, 27);
            this.StopButton.TabIndex = 12;
            this.StopButton.Text = "STOP";
            this.StopButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.StopButton.UseCompatibleTextRendering = true;
            this.StopButton.UseVisualStyleBackColor = true;
            // TraceRichTextBox
            this.TraceRichTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TraceRichTextBox.Location = new System.Drawing.Point(28, 250);
            this.TraceRichTextBox.MaxLength = 32768;
            this.TraceRichTextBox.Name = "TraceRichTextBox";
            this.TraceRichTextBox.Size = new System.Drawing.Size(421, 135);
            this.TraceRichTextBox.TabIndex = 13;
            this.TraceRichTextBox.Text = "";
            this.TraceRichTextBox.WordWrap = false;
            // ReadWriteProgressBar
            this.ReadWriteProgressBar.Enabled = false;
            this.ReadWriteProgressBar.Location = new System.Drawing.Point(28, 205);
            this.ReadWriteProgressBar.Maximum = 128;
            this.ReadWriteProgressBar.Name = "ReadWriteProgressBar";
            this.ReadWriteProgressBar.Size = new System.Drawing.Size(421, 25);
            this.ReadWriteProgressBar.TabIndex = 14;
            // ComProgSerialPort
            this.ComProgSerialPort.BaudRate = 115200;
            this.ComProgSerialPort.ReadBufferSize = 8192;
            this.ComProgSerialPort.ReadTimeout = 1000;
            this.ComProgSerialPort.WriteTimeout = 1000;
            // TerminalModeTimer
            this.TerminalModeTimer.Interval = 10;
            // ComProgForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(478, 408);
            this.Controls.Add(this.ReadWriteProgressBar);
            this.Controls.Add(this.TraceRichTextBox);
            this.Controls.Add(this.StopButton);
            this.Controls.Add(this.WriteEEPROMButton);
            this.Controls.Add(this.ReadEEPROMButton);
            this.Controls.Add(this.WriteAutoButton);
            this.Controls.Add(this.ReadFuseButton);
            this.Controls.Add(this.WriteLockButton);
            this.Controls.Add(this.WriteCodeButton);
            this.Controls.Add(this.ReadCodeButton);
            this.Controls.Add(this.WriteFuseButton);
            this.Controls.Add(this.ChipEraseButton);
            this.Controls.Add(this.ComPortOpenButton);
            this.Controls.Add(this.ComPortComboBox);
            this.Controls.Add(this.ComProgMenuStrip);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.ComProgMenuStrip;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximumSize = new System.Drawing.Size(484, 444);
            this.Name = "ComProgForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Com Programmer";
            this.ComProgMenuStrip.ResumeLayout(false);
            this.ComProgMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.ComboBox ComPortComboBox;
        private System.Windows.Forms.MenuStrip ComProgMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem ConfigurationToolStripMenu;
        private System.Windows.Forms.ToolStripMenuItem ConfigureFuseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem WriteAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PinConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ChipLockToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem WriteFuseEnableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SelectProgrammerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HelpToolStripMenuItem;
        private System.Windows.Forms.Button ComPortOpenButton;
        private System.Windows.Forms.Button ChipEraseButton;
        private System.Windows.Forms.Button WriteFuseButton;
        private System.Windows.Forms.Button ReadCodeButton;
        private System.Windows.Forms.Button WriteCodeButton;
        private System.Windows.Forms.Button WriteLockButton;
        private System.Windows.Forms.Button ReadFuseButton;
        private System.Windows.Forms.Button WriteAutoButton;
        private System.Windows.Forms.Button ReadEEPROMButton;
        private System.Windows.Forms.Button WriteEEPROMButton;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.RichTextBox TraceRichTextBox;
        private System.Windows.Forms.ProgressBar ReadWriteProgressBar;
        private System.Windows.Forms.ToolStripMenuItem ComProgAVRToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ComProgPICToolStripMenuItem;
        public System.IO.Ports.SerialPort ComProgSerialPort;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ComProgBootAVRToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem writeAllResetFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem TerminalModeToolStripMenuItem;
        private System.Windows.Forms.Timer TerminalModeTimer;
        private System.Windows.Forms.ToolStripMenuItem i2CEEPROMToolStripMenuItem;



        private bool ToolStripMenuItemRemove(System.Windows.Forms.ToolStripMenuItem MenuItemsUpdate_, string DelTag_)
        {
            try
            {
                foreach (System.Windows.Forms.ToolStripMenuItem item in MenuItemsUpdate_.DropDownItems)
                {
                    if ((item.Tag != null))
                    {
                        if (item.Tag.ToString() == DelTag_)
                        {
                            if (item.HasDropDownItems == true)
                            {
                                while (ToolStripMenuItemRemove(item, DelTag_)) ;
                            }

                            item.Click -= new System.EventHandler(bootSelfEraseToolStripItem_Click);
                            item.Click -= new System.EventHandler(PIConfigurationToolStripItem_Click);

                            MenuItemsUpdate_.DropDownItems.Remove(item);
                        }
                    }
                }
            }
            catch
            {
                return true;
            }

            return false;
        }



        private void ComProgAVRToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComProgAVRToolStripMenuItem.Checked     = true;
            ComProgPICToolStripMenuItem.Checked     = false;
            ComProgBootAVRToolStripMenuItem.Checked = false;
            i2CEEPROMToolStripMenuItem.Checked      = false;

            if (ComProgExe.ProgrammerName != "AVR")
            {
                Text = "Com Programmer ( AVR )";
                ComProgNumber                       = ComProgNumberType.AVR;
                if (ComPortComboBox.Items.Count > 0)
                {
                    ComProgConfiguration.LoadConfiguration(ComPortComboBox.SelectedItem.ToString());
                }
                else
                {
                    ComProgConfiguration.LoadConfiguration("");
                }
                
                while (ToolStripMenuItemRemove(ConfigurationToolStripMenu, ComProgExe.ProgrammerName)) ;

                ComPortComboBox.Enabled             = true;
                ComPortOpenButton.Enabled           = true;

                WriteAllToolStripMenuItem.Enabled   = true;
                ConfigurationToolStripMenu.Enabled  = true;
                TerminalModeToolStripMenuItem.Enabled = true;               
                PinConfigurationToolStripMenuItem.Enabled = true;
                writeAllResetFilesToolStripMenuItem.Enabled = true;
            }

            ComProgExe.ProgrammerName = "AVR";
        }

        private void ComProgPICToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComProgAVRToolStripMenuItem.Checked     = false;
            ComProgPICToolStripMenuItem.Checked     = true;
            ComProgBootAVRToolStripMenuItem.Checked = false;
            i2CEEPROMToolStripMenuItem.Checked = false;

            if (ComProgExe.ProgrammerName != "PIC16")
            {
                ComProgNumber = ComProgNumberType.PIC16;
                if (ComPortComboBox.Items.Count > 0)
                {
                    ComProgConfiguration.LoadConfiguration(ComPortComboBox.SelectedItem.ToString());
                }
                else
                {
                    ComProgConfiguration.LoadConfiguration("");
                }

                while (ToolStripMenuItemRemove(ConfigurationToolStripMenu, ComProgExe.ProgrammerName)) ;

                System.Windows.Forms.ToolStripMenuItem _item;

                _item = new System.Windows.Forms.ToolStripMenuItem("Erase Configuration");
                _item.Enabled       = true;
                _item.CheckOnClick  = true;
                _item.Checked       = false;
                _item.Tag           = "PIC16";
                _item.Name          = "Erase Configuration";
                _item.Click         += new System.EventHandler(PIConfigurationToolStripItem_Click);
                ConfigurationToolStripMenu.DropDownItems.Add(_item);

                _item = new System.Windows.Forms.ToolStripMenuItem("Low Voltage ( MCHP )");
                _item.Enabled       = true;
                _item.CheckOnClick  = true;
                _item.Checked       = false;
                _item.Tag           = "PIC16";
                _item.Name          = "Low Voltage";
                _item.Click         += new System.EventHandler(PIConfigurationToolStripItem_Click);
                ConfigurationToolStripMenu.DropDownItems.Add(_item);

                ComPortComboBox.Enabled = true;
                ComPortOpenButton.Enabled = true;

                WriteAllToolStripMenuItem.Enabled = true;
                ConfigurationToolStripMenu.Enabled = true;
                TerminalModeToolStripMenuItem.Enabled = true;
                PinConfigurationToolStripMenuItem.Enabled = true;
                writeAllResetFilesToolStripMenuItem.Enabled = true;
            }

            ComProgExe.ProgrammerName = "PIC16";
            Text = "Com Programmer ( PIC16 High Voltage )";
            ComProgExe.CommandParameter |= (uint)PIC16ISP.PIC16Parameter.LowVoltage;
            ComProgExe.CommandParameter ^= (uint)PIC16ISP.PIC16Parameter.LowVoltage;
        }

        private void PIConfigurationToolStripItem_Click(object sender, EventArgs e)
        {
            if (((System.Windows.Forms.ToolStripMenuItem)sender).Name == "Erase Configuration")
            {
                ComProgExe.CommandParameter |= (uint)PIC16ISP.PIC16Parameter.EraseConfiguration;

                if (((System.Windows.Forms.ToolStripMenuItem)sender).Checked == false)
                {
                    ComProgExe.CommandParameter ^= (uint)PIC16ISP.PIC16Parameter.EraseConfiguration;
                }
            }

            if (((System.Windows.Forms.ToolStripMenuItem)sender).Name == "Low Voltage")
            {
                ComProgExe.CommandParameter |= (uint)PIC16ISP.PIC16Parameter.LowVoltage;

                if (((System.Windows.Forms.ToolStripMenuItem)sender).Checked == false)
                {
                    ComProgExe.CommandParameter ^= (uint)PIC16ISP.PIC16Parameter.LowVoltage;

                    Text = "Com Programmer ( PIC16 High Voltage )";
                }
                else
                {
                    Text = "Com Programmer ( PIC16 Low Voltage )";
                }
            }
        }

        private void BootAVRtoolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComProgAVRToolStripMenuItem.Checked     = false;
            ComProgPICToolStripMenuItem.Checked     = false;
            ComProgBootAVRToolStripMenuItem.Checked = true;
            i2CEEPROMToolStripMenuItem.Checked      = false;

            if (ComProgExe.ProgrammerName != "Boot AVR")
            {
                Text = "Com Programmer ( AVR boot )";
                ComProgNumber = ComProgNumberType.BootAVR;
                if (ComPortComboBox.Items.Count > 0)
                {
                    ComProgConfiguration.LoadConfiguration(ComPortComboBox.SelectedItem.ToString());
                }
                else
                {
                    ComProgConfiguration.LoadConfiguration("");
                }

                while (ToolStripMenuItemRemove(ConfigurationToolStripMenu, ComProgExe.ProgrammerName)) ;

                System.Windows.Forms.ToolStripMenuItem _item = new System.Windows.Forms.ToolStripMenuItem("Boot Self Erase");
                _item.Enabled       = false;
                _item.Checked       = false;
                _item.Tag           = "Boot AVR";
                _item.Name          = "SelfErase";
                ConfigurationToolStripMenu.DropDownItems.Add(_item);
                _item.Click        += new System.EventHandler(bootSelfEraseToolStripItem_Click);

                _item               = new System.Windows.Forms.ToolStripMenuItem("Page Auto Erase");
                _item.Enabled       = false;
                _item.Checked       = false;
                _item.CheckOnClick  = true;
                _item.Tag           = "Boot AVR";
                _item.Name          = "AutoErase";
                ConfigurationToolStripMenu.DropDownItems.Add(_item);
                _item.Click        += new System.EventHandler(CodePageAutoEraseToolStripItem_Click);

                ComPortComboBox.Enabled = true;
                ComPortOpenButton.Enabled = true;

                WriteAllToolStripMenuItem.Enabled = true;
                ConfigurationToolStripMenu.Enabled = true;
                TerminalModeToolStripMenuItem.Enabled = true;
                PinConfigurationToolStripMenuItem.Enabled = true;
                writeAllResetFilesToolStripMenuItem.Enabled = true;
            }

            ComProgExe.ProgrammerName = "Boot AVR";
        }

        private void bootSelfEraseToolStripItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.DialogResult drslt = System.Windows.Forms.MessageBox.Show("Boot Self Erase ?", " " + Text,
                                                                      System.Windows.Forms.MessageBoxButtons.OKCancel,
                                                                      System.Windows.Forms.MessageBoxIcon.Question);

            if (drslt == System.Windows.Forms.DialogResult.OK)
            {
                DisableMenuDisableButtons();

                OutToTraceTextBox(" ----------------------------------------");

                String Result_ = ComProgExe.BootSelfErase();

                SetMenuSetButtons();

                if (Result_ == null)
                {
                    OutToTraceTextBox(" COM Programmer: Boot Self Erase - Ok");
                }
                else
                {
                    ErrorOutToTraceTextBox(" COM Programmer: Command ( Chip Erase ) - Error");
                    CommandFinalize(Result_);
                }
            }
        }

        private void CodePageAutoEraseToolStripItem_Click(object sender, EventArgs e)
        {
            ComProgExe.CodePageAutoErase = false;

            if (((System.Windows.Forms.ToolStripMenuItem)sender).Checked == true)
            {
                ComProgExe.CodePageAutoErase = true;
            }
        }

        private void i2CEEPROMToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ComProgAVRToolStripMenuItem.Checked     = false;
            ComProgPICToolStripMenuItem.Checked     = false;
            ComProgBootAVRToolStripMenuItem.Checked = false;
            i2CEEPROMToolStripMenuItem.Checked      = true;

            if (ComProgExe.ProgrammerName != "I2C EEPROM")
            {
                Text = "Com Programmer ( I2C EEPROM )";
                ComProgNumber = ComProgNumberType.I2CEEP;

                if (ComPortComboBox.Items.Count > 0)
                {
                    ComProgConfiguration.LoadConfiguration(ComPortComboBox.SelectedItem.ToString());
                }
                else
                {
                    ComProgConfiguration.LoadConfiguration("");
                }

                while (ToolStripMenuItemRemove(ConfigurationToolStripMenu, ComProgExe.ProgrammerName)) ;

                ComPortComboBox.Enabled = true;
                ComPortOpenButton.Enabled = true;

                WriteAllToolStripMenuItem.Enabled = false;
                ConfigurationToolStripMenu.Enabled = true;
                TerminalModeToolStripMenuItem.Enabled = false;
                PinConfigurationToolStripMenuItem.Enabled = true;
                writeAllResetFilesToolStripMenuItem.Enabled = false;
            }

            ComProgExe.ProgrammerName = "I2C EEPROM";
        }
    }
}
