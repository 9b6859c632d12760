/*
 * Drives a serial chip programmer: it detects the chip, reads, writes and verifies its code and
 * EEPROM, and handles fuses, lock bits, erase and reset. Each step goes to the AVR, boot AVR,
 * PIC16 or I2C EEPROM back end chosen by ProgrammerName. ReadWriteVerify detects the chip, sizes a
 * buffer, picks and loads a file, then starts a BackgroundWorker whose DoWork walks the buffer
 * address by address. ReadWriteVerify_WorkCompleted then either chains the next auto-mode step
 * through ReadWriteVerify or calls Command_Exit, which logs the outcome and saves read data. All
 * state sits in static fields shared by the UI thread and the worker.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace ComProg
{
    /// <summary>
    /// All fields and methods are static, so the class holds one programming session: the chip
    /// description, the loaded images and the state of the single background job.
    /// </summary>
    class ComProgExe
    {
        /// <summary>
        /// Job the worker carries out. ReadWriteVerify accepts every value but NoCommand, which
        /// falls to its wrong-command error. Auto mode sets NoCommand before finalising, so
        /// Command_Exit then has no command to name or save for.
        /// </summary>
        public enum BackgroundWorkerCommand {NoCommand, ReadCode, WriteCode, VerifyCode, ReadEEPROM, WriteEEPROM, VerifyEEPROM };
        /// <summary>
        /// Built once on first use and reused for every command, with DoWork, RunWorkerCompleted
        /// and ProgressChanged wired at that time. RunWorkerAsync throws while a run is still busy,
        /// so only one job can be in flight.
        /// </summary>
        private static BackgroundWorker ReadWriteVerifyTread_ = null;
        /// <summary>
        /// Both dialogs live for the whole session, so each command only retitles them and sets the
        /// filter. The folder and name from the last use carry over.
        /// </summary>
        private static SaveFileDialog SaveDataDialog_  = new SaveFileDialog();
        private static OpenFileDialog LoadDataDialog_  = new OpenFileDialog();
        /// <summary>
        /// Per-byte marks of which addresses of CodeData came from a loaded file. The worker skips
        /// unmarked addresses when verifying code, and null means no marks, so every address is
        /// handled. A code read clears them.
        /// </summary>
        private static bool[] CodeDataVolatileFlags    = null;
        /// <summary>
        /// Same marks for EEPROMData; they are used both when writing and when verifying EEPROM,
        /// and an EEPROM read clears them.
        /// </summary>
        private static bool[] EEPROMDataVolatileFlags  = null;

        /// <summary>
        /// Set from the signature during detection, and "Unknown" after ChipNameReset. A change of
        /// name drops the stored lock and fuse bytes.
        /// </summary>
        public static string ChipName                   = null;
        /// <summary>
        /// Images of the chip memories. CodeData and EEPROMData are replaced by the work buffer
        /// after a read or when a write starts, and the verify commands compare against them.
        /// FuseData and ChipLockData hold the first values read, which later reads are compared
        /// with.
        /// </summary>
        public static byte[] CodeData                   = null;
        public static byte[] EEPROMData                 = null;
        public static byte[] FuseData                   = null;
        public static byte[] CalibrationData            = null;
        public static byte[] ChipLockData               = null;
        /// <summary>
        /// Chip geometry, read after ChipConfiguration runs during detection. The code and EEPROM
        /// sizes set the work buffer length (PIC16 EEPROM doubled), and ChipCodePageSize is the
        /// step of the write-code loop.
        /// </summary>
        public static uint  ChipCodeSize                = 0;
        public static UInt16 ChipCodePageSize           = 0;
        public static uint  ChipEEPROMSize              = 0;
        public static byte  FuseDataSize		        = 0;
        public static byte  CalibrationDataSize	        = 0;
        public static byte  ChipLockDataSize            = 0;
        public static int   MaxWriteTimeout_ms          = 0;
        public static int   EEPMWriteTimeout_ms         = 0;
        /// <summary>
        /// Bytes that matched during the current verify. It is cleared just before the verify
        /// worker starts and printed in auto mode.
        /// </summary>
        private static uint  ByteCompared_              = 0;

        /// <summary>
        /// Selects the back end for every operation. The names handled are "AVR", "Boot AVR",
        /// "PIC16" and "I2C EEPROM", and other names end in an unknown-programmer error. Lock,
        /// fuse, erase and reset have no I2C EEPROM branch.
        /// </summary>
        public static string ProgrammerName             = null;
        /// <summary>
        /// True after a detection that recognised the chip and read its lock; in auto mode it lets
        /// ChipConnectChipDetect return "Ok" at once. DirectResetOFF, ChipNameReset and a failed
        /// lock read turn it off.
        /// </summary>
        public static bool   ChipConnected              = false;

        /// <summary>
        /// Run/stop switch shared by the UI thread and the worker, where true means idle or stop.
        /// ReadWriteVerify sets it true first and clears it only in the branch that starts the
        /// worker. The worker checks it once per address, so errors on either side end the loop by
        /// setting it.
        /// </summary>
        public static bool   StopFlag                   = true;
        /// <summary>
        /// Auto mode runs a chain of commands (write code, optional write EEPROM, then the
        /// verifies) from stored file names. A stop in the worker or an error while preparing a
        /// command clears it.
        /// </summary>
        public static bool   AutoMode                   = false;
        /// <summary>
        /// Set by the completion handler. ReadWriteVerify reads it after the save dialog closes to
        /// learn whether the read had already finished.
        /// </summary>
        private static bool   ReadWriteWorkerCompleted_  = false;

        public static bool   UseBoot                    = false; // flag to use boot for this progrsmming
        /// <summary>
        /// Read only by the boot-loader write path, where each page is erased before it is written.
        /// </summary>
        public static bool CodePageAutoErase    = false;
        /// <summary>
        /// Raised when a PIC16 hex file also carries configuration words, which are then merged
        /// into FuseData.
        /// </summary>
        public static bool WriteFuseEnableSet   = false;
        /// <summary>
        /// Bit flags for commands. ChipErase tests the PIC16 EraseConfiguration bit to choose
        /// whether configuration is erased as well.
        /// </summary>
        public static uint CommandParameter     = 0;

        public static bool ResetDisable         = false;

        private static BackgroundWorkerCommand ReadWriteVerifyCommand_ = BackgroundWorkerCommand.NoCommand;
        /// <summary>
        /// Handshake for reads. It is true only when the save dialog closed with OK while the
        /// worker was still running, so the completion handler does the save; otherwise
        /// ReadWriteVerify does it itself.
        /// </summary>
        public static bool SaveFileDialogOk                             = false;
        /// <summary>
        /// Pending auto-mode verify steps. Each is set when its write is done, consumed one at a
        /// time by the completion handler, and cleared by Command_Exit.
        /// </summary>
        private static bool AutoVerifyCodeFlag                          = false;
        private static bool AutoVerifyEEPROMflag                        = false;

        /// <summary>
        /// Work buffer the worker reads into or writes from, passed by ref to the back ends. After
        /// a read it becomes CodeData or EEPROMData; for a write it already is that image.
        /// </summary>
        private static byte[] BackgroundWorkerData_      = null;
        /// <summary>
        /// Outcome of the last job: null on success, else the text of the first error or stop.
        /// Command_Exit branches on it.
        /// </summary>
        public  static string BackgroundWorkerResult     = null;
        /// <summary>
        /// Number of addresses the worker walks. It is set from the chip or image size, and for
        /// writes it is cut to the extent of the loaded data.
        /// </summary>
        internal static uint BackgroundWorkerDataSize_   = 0;
        /// <summary>
        /// Back-end family for the worker, set only when a job is about to start. "Boot AVR" maps
        /// to "AVR", and UseBoot tells the two apart.
        /// </summary>
        private static string BackgroundWorker_ChipType_ = null; 

        // Code and EEEPM file names for read and save functions     
        private static string Code_PathFileName          = null;
        private static string EEPROM_PathFileName        = null;

        //used for autoprogramming/operation to store persistant file names across multiple chip operations
        //for example setup would write code from file supplied, then read eeprom into specifed file
        public static string AutoLoadCode_PathFileName   = null;
        public static string AutoLoadEEPROM_PathFileName = null;


        /// <summary>
        /// Hex text of the detected signature with a 0x prefix; it is looked up in
        /// ChipConfiguration and printed in the trace.
        /// </summary>
        private static string ChipSignature             = null;
        /// <summary>
        /// Holds a start time in ticks until ElapsedTimeSet turns it into elapsed milliseconds.
        /// </summary>
        private static long ElapsedTime_                = 0;

        /// <summary>
        /// Hold the boot loader's counters taken at detection. The report paths subtract them to
        /// show the packets and errors of the command alone.
        /// </summary>
        private static Int32 PacketCounter_             = 0;       // Boot Statistic
        private static Int32 PacketErrorCounter_        = 0;       // Boot Statistic

        /// <summary>
        /// Caller's callback, stored by ReadWriteVerify and invoked after Command_Exit when a job
        /// ends through the completion handler. Auto-mode steps pass it along.
        /// </summary>
        private static ComProgForm.jobCompleted ExtCommandExit_ = null;


        /// <summary>
        /// Runs on the worker thread. It checks its inputs, then walks addresses 0 to
        /// BackgroundWorkerDataSize_ - 1 and calls the back end for the current command, one byte
        /// per call except code writes, which go a page at a time. Errors and mismatches go into
        /// BackgroundWorkerResult and end the loop through StopFlag.
        /// </summary>
        private static void ReadWriteVerify_DoWork(object sender, DoWorkEventArgs e)
        {
            uint i, n, q;
            UInt32 dataSize__ = 0;

            // Cleared first, so a null on exit means the job succeeded.
            BackgroundWorkerResult = null;
        
            // Each failed check sets a result and StopFlag. A null buffer falls through to the
            // "Worker: " prefix below, while the size and type checks return at once without it.
            if (BackgroundWorkerData_ == null)
            {
                BackgroundWorkerResult = "Data = null";
                StopFlag = true;
            }
            else
            {
                if (BackgroundWorkerDataSize_ == 0)
                {
                    BackgroundWorkerResult = "Data Size 0";
                    StopFlag = true;
                    return;
                }
                if (BackgroundWorker_ChipType_ == null)
                {
                    BackgroundWorkerResult = "Chip Type = null";
                    StopFlag = true;
                    return;
                }
            }
        
            if (BackgroundWorkerResult != null)
            {
                BackgroundWorkerResult = "Worker: " + BackgroundWorkerResult;
                return;
            }

            dataSize__= BackgroundWorkerDataSize_;

            // Progress step: n is about one 128th of the size, rounded to nearest, so t counts up
            // to about 128 over the job. For 8192 bytes, n = (8192 + 64) >> 7 = 64, and t rises by
            // one every 64 addresses.
            n = (dataSize__ + 64) >> 7;

            // Sizes below 64 give n = 0, and the step loop below could then never bring q under n,
            // so n is forced to 1.
            if (n == 0)
            {
                n = 1;
            }

              
            // q counts addresses since the last step, and t is the value sent to ProgressChanged.
            q = 0;
            string err;
            int t = 0;

            // Only these three types run the loop; for any other type the worker touches no
            // device.
            if (BackgroundWorker_ChipType_ == "AVR" || BackgroundWorker_ChipType_ == "PIC16" || BackgroundWorker_ChipType_ == "I2C EEPROM")
            {
                for (i = 0; i < dataSize__; i++)
                {
                    q++;
                    // Once q passes n, whole steps are taken out of it. The do/while matters for
                    // code writes, where q jumps by a page at once: with n = 64 and 128-byte
                    // pages, q goes 129 → 65 → 1 and t rises by two.
                    if (q > n)
                    {
                        do
                        {
                            q -= n;
                            t++;
                        }
                        while (q > n);

                        // Values above 128 are not reported. The report comes before the stop
                        // check, so a step can still be shown on the pass that stops.
                        if (t <= 128)
                        {
                            ReadWriteVerifyTread_.ReportProgress(t);
                        }
                    }
                
                    // Checked once per address, so a stop from the UI, or an error on the previous
                    // pass, ends the loop before the next device call.
                    if (StopFlag)
                    {
                        break;
                    }

                    switch (ReadWriteVerifyCommand_)
                    {
                        // Reads fill BackgroundWorkerData_[i] through the back end. Only AVR (ISP
                        // or boot) and PIC16 can read code.
                        case BackgroundWorkerCommand.ReadCode:
                            switch (BackgroundWorker_ChipType_)
                            {
                                case "AVR":
                                    if (UseBoot)
                                    {
                                        err = AVRboot.ReadCode(ref BackgroundWorkerData_, i);
                                    }
                                    else
                                    {
                                        err = AtmeLISP.ReadCode(ref BackgroundWorkerData_, i);
                                    }
                                    break;
                                case "PIC16":
                                    err = PIC16ISP.ReadCode(ref BackgroundWorkerData_, i);
                                    break;
                                default:
                                    err = "Unknown Programmer";
                                    break;
                            }
                            if (err != null)
                            {
                                BackgroundWorkerResult = err;
                                StopFlag = true;
                            }
                            break;

                        // The error is preset, so a type with no case here ends the job; I2C
                        // EEPROM has an EEPROM read.
                        case BackgroundWorkerCommand.ReadEEPROM:
                            err = "Unknown Programmer";

                            switch (BackgroundWorker_ChipType_)
                            {
                                case "AVR":
                                    if (UseBoot )
                                    {
                                        err = AVRboot.ReadEEPROM(ref BackgroundWorkerData_, i);
                                    }
                                    else
                                    {
                                        err = AtmeLISP.ReadEEPROM(ref BackgroundWorkerData_, i);
                                    }
                                    break;
                                case "PIC16":
                                    err = PIC16ISP.ReadEEPROM(ref BackgroundWorkerData_, i);
                                    break;
                                case "I2C EEPROM":
                                    err = i2cEEPROM.ReadEEPROM(ref BackgroundWorkerData_, i);
                                    break;
                            }

                            if (err != null)
                            {
                                BackgroundWorkerResult = err;
                                StopFlag = true;
                            }
                            break;

                        // Each call writes one page starting at i, sized by the detected chip's
                        // page size.
                        case BackgroundWorkerCommand.WriteCode:
                            switch (BackgroundWorker_ChipType_)
                            {
                                case "AVR":
                                    if (UseBoot)
                                    {
                                        err = null;
                                        // With the boot loader the page is erased first when
                                        // CodePageAutoErase is set; a failed erase skips the
                                        // write.
                                        if (CodePageAutoErase)
                                        {
                                            err = AVRboot.EraseCodePage(i);
                                        }
                                        if (err == null)
                                        {
                                            err = AVRboot.WriteCodePage(ref BackgroundWorkerData_, i, ChipCodePageSize);
                                        }
                                    }
                                    else
                                    {
                                        err = AtmeLISP.WriteCodePage(ref BackgroundWorkerData_, i, ChipCodePageSize);
                                    }
                                    break;
                                case "PIC16":
                                    err = PIC16ISP.WriteCodePage(ref BackgroundWorkerData_, i, ChipCodePageSize);
                                    break;
                                default:
                                    err = "Unknown Programmer";
                                    break;
                            }
                            if (err != null)
                            {
                                BackgroundWorkerResult = err;
                                StopFlag = true;
                            }
                            // Moves i and q to the last address of the page, so the loop's i++
                            // lands on the next page start: with 64-byte pages, i goes 0, 64, 128.
                            // q gets the same jump so progress follows the bytes written.
                            i += (ChipCodePageSize - 1u);
                            q += (ChipCodePageSize - 1u);
                            break;

                        case BackgroundWorkerCommand.WriteEEPROM:
                            // Addresses not marked by the loaded file are skipped without touching
                            // the chip, and a null flag array means every address is written. The
                            // skip comes after the progress count, so progress still covers those
                            // addresses.
                            if (EEPROMDataVolatileFlags != null && EEPROMDataVolatileFlags[i] == false)
                            {
                                continue;
                            }

                            switch (BackgroundWorker_ChipType_)
                            {
                                case "AVR":
                                    if (UseBoot)
                                    {
                                        err = AVRboot.WriteEEPROM(i, ref BackgroundWorkerData_);
                                    }
                                    else
                                    {
                                        err = AtmeLISP.WriteEEPROM(i, ref BackgroundWorkerData_);
                                    }
                                    break;
                                case "PIC16":
                                    err = PIC16ISP.WriteEEPROM(i, ref BackgroundWorkerData_);
                                    break;
                                case "I2C EEPROM":
                                    err = i2cEEPROM.WriteEEPROM(ref BackgroundWorkerData_, i);
                                    break;
                                default:
                                    err = "Unknown Programmer";
                                    break;
                            }

                            if (err != null)
                            {
                                BackgroundWorkerResult = err;
                                StopFlag = true;
                            }
                            break;

                        case BackgroundWorkerCommand.VerifyCode:
                            // Only marked bytes of the last loaded image are read back and
                            // compared; with no marks every address is compared.
                            if (CodeDataVolatileFlags != null && CodeDataVolatileFlags[i] == false )
                            {
                                continue;
                            }

                            switch (BackgroundWorker_ChipType_)
                            {
                                case "AVR":
                                    if (UseBoot)
                                    {
                                        err = AVRboot.ReadCode(ref BackgroundWorkerData_, i);
                                    }
                                    else
                                    {
                                        err = AtmeLISP.ReadCode(ref BackgroundWorkerData_, i);
                                    }
                                    break;
                                case "PIC16":
                                    err = PIC16ISP.ReadCode(ref BackgroundWorkerData_, i);
                                    break;
                                default:
                                    err = "Unknown Programmer";
                                    break;
                            }

                            if (err != null)
                            {
                                BackgroundWorkerResult = err;
                                StopFlag = true;
                            }
                            else
                            {
                                // A match adds to ByteCompared_. A mismatch reports address,
                                // expected and read values in decimal and stops. An address past
                                // CodeData, or no CodeData at all, also stops, each with its own
                                // message.
                                if (CodeData != null)
                                {
                                    if (i < CodeData.Length)
                                    {
                                        if (CodeData[i] != BackgroundWorkerData_[i])
                                        {
                                            BackgroundWorkerResult = "Worker: Verify Code Error" + System.Environment.NewLine
                                                                    + " Address = " + i + "  Data = " + CodeData[i] + "  Read = " + BackgroundWorkerData_[i];
                                            StopFlag = true;
                                        }
                                        else
                                        {
                                            ByteCompared_ += 1;
                                        }
                                    }
                                    else
                                    {
                                        BackgroundWorkerResult = "Verify Code Error 101";
                                        StopFlag = true;
                                    }
                                }
                                else
                                {
                                    BackgroundWorkerResult = "Verify Code Error 102";
                                    StopFlag = true;
                                }
                            }
                            break;

                        // Same as the code verify, but against EEPROMData; here I2C EEPROM falls
                        // to the default error.
                        case BackgroundWorkerCommand.VerifyEEPROM:
                            if (EEPROMDataVolatileFlags != null && EEPROMDataVolatileFlags[i] == false)
                            {
                                continue;
                            }

                            switch (BackgroundWorker_ChipType_)
                            {
                                case "AVR":
                                    if (UseBoot)
                                    {
                                        err = AVRboot.ReadEEPROM(ref BackgroundWorkerData_, i);
                                    }
                                    else
                                    {
                                        err = AtmeLISP.ReadEEPROM(ref BackgroundWorkerData_, i);
                                    }
                                    break;
                                case "PIC16":
                                    err = PIC16ISP.ReadEEPROM(ref BackgroundWorkerData_, i);
                                    break;
                                default:
                                    err = "Unknown Programmer";
                                    break;
                            }

                            if (err != null)
                            {
                                BackgroundWorkerResult = err;
                                StopFlag = true;
                            }
                            else
                            {
                                if (EEPROMData != null)
                                {
                                    if (i < EEPROMData.Length)
                                    {
                                        if (EEPROMData[i] != BackgroundWorkerData_[i])
                                        {
                                            BackgroundWorkerResult = "Worker: Verify EEPROM Error" + System.Environment.NewLine
                                                                    + " Address = " + i + ", Data = " + EEPROMData[i] + ", Read = " + BackgroundWorkerData_[i];
                                            StopFlag = true;
                                        }
                                        else
                                        {
                                            ByteCompared_ += 1;
                                        }
                                    }
                                    else
                                    {
                                        BackgroundWorkerResult = "Verify EEPROM Error 101";
                                        StopFlag = true;
                                    }
                                }
                                else
                                {
                                    BackgroundWorkerResult = "Verify EEPROM Error 102";
                                    StopFlag = true;
                                }
                            }
                            break;
                    }
                }
            }

            // StopFlag is still false only when the loop ran to the end, and any stop cancels auto
            // mode.
            if (StopFlag)
            {
                AutoMode = false;

                if (BackgroundWorkerResult == null)
                {
                    // For reads, STOP is a normal end, so no stop message is set, and a null
                    // result still lets the save of what was read run. A cancelled save dialog
                    // sets its own result, so nothing is saved.
                    switch (ReadWriteVerifyCommand_)
                    {
                        case BackgroundWorkerCommand.ReadCode :
                        case BackgroundWorkerCommand.ReadEEPROM :
                        break;

                        default :
                            BackgroundWorkerResult = "Stop Signal";
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread after DoWork returns. A finished job in auto mode picks the next
        /// step, and a finished manual read waits for its save dialog. Every other case goes to
        /// Command_Exit and then the caller's callback.
        /// </summary>
        private static void ReadWriteVerify_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string err = null;

            // ReadWriteVerify reads this after its save dialog closes to decide who performs the
            // save.
            ReadWriteWorkerCompleted_ = true;

            if (StopFlag == false)
            {
                if (AutoMode)
                {
                    // After a code write, the code verify is queued, and EEPROM is written next if
                    // the setup form asks for it and the chip has EEPROM. When that job starts,
                    // this handler returns and runs again when the job ends.
                    if (ReadWriteVerifyCommand_ == BackgroundWorkerCommand.WriteCode)
                    {
                        AutoVerifyCodeFlag = true;

                        if (WriteAllSetupForm.GetWriteEEPROMStatus())
                        {
                            if (ChipEEPROMSize != 0)
                            {
                                ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): Write EEPROM ...");
                                AutoVerifyEEPROMflag = true;
                                err = ReadWriteVerify(BackgroundWorkerCommand.WriteEEPROM, ExtCommandExit_);   // call for write eeprom
                                if (err == "Ok")
                                {
                                    return;
                                }

                                // A failed start leaves err set, which skips the verify steps and
                                // the finalise; Command_Exit then reports it under the current
                                // command.
                                ComProgForm.ErrorOutToTraceTextBox(" COM Programmer (Auto Mode): Write EEPROM - Error");
                            }
                            else
                            {
                                // Only a warning: err stays null, so the chain goes on to
                                // verification.
                                ComProgForm.ErrorOutToTraceTextBox(" COM Programmer (Auto Mode): Warning: No EEPROM");
                            }
                        }
                    }
                    // With verification enabled, the verify that just ended is reported, then a
                    // pending code verify runs before a pending EEPROM verify. Full chain: write
                    // code → write EEPROM → verify code → verify EEPROM → finalise, each step
                    // re-entering this handler.
                    if (WriteAllSetupForm.GetVerifyAllStatus())
                    {
                        if (err == null)
                        {
                            switch (ReadWriteVerifyCommand_)
                            {
                                case BackgroundWorkerCommand.VerifyCode:
                                    ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): " + ByteCompared_ + " bytes compared");
                                    ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Code - Ok");
                                    break;

                                case BackgroundWorkerCommand.VerifyEEPROM:
                                    ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): " + ByteCompared_ + " bytes compared");
                                    ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify EEPROM - Ok");
                                    break;
                            }

                            if (AutoVerifyCodeFlag)
                            {
                                AutoVerifyCodeFlag = false;
                                ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify Code ...");
                                err = ReadWriteVerify(BackgroundWorkerCommand.VerifyCode, ExtCommandExit_);       // call for verify code
                                if (err == "Ok")
                                {
                                    return;
                                }
                            ComProgForm.ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Start Verify Code - Error");
                            }
                            else
                            {
                                if (AutoVerifyEEPROMflag)
                                {
                                    AutoVerifyEEPROMflag = false;
                                    ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): Verify EEPROM ...");
                                    err = ReadWriteVerify(BackgroundWorkerCommand.VerifyEEPROM, ExtCommandExit_); // call for verify eeprom
                                    if (err == "Ok")
                                    {
                                        return;
                                    }
                                    ComProgForm.ErrorOutToTraceTextBox(" COM Programmer ( Auto Mode ): Start Verify EEPROM - Error");
                                }
                            }
                        }
                    }
                    if (err == null)
                    {
                        // Clears the command before finalising, so Command_Exit has no command to
                        // name or save for.
                        ReadWriteVerifyCommand_ = BackgroundWorkerCommand.NoCommand;
                        err = ComProgForm.AutoModeFinalise();
                    }
                    if (err == null)
                    {
                        ComProgForm.OutToTraceTextBox(" COM Programmer ( Auto Mode ): Ok");
                    }

                    BackgroundWorkerResult = err;
                }
                else
                {
                    // Outside auto mode, a read whose save dialog has not yet closed with OK
                    // returns here. The modal dialog's message loop still delivers this event;
                    // when it closes, ReadWriteVerify sees ReadWriteWorkerCompleted_ and calls
                    // Command_Exit itself.
                    switch (ReadWriteVerifyCommand_)
                    {
                        case BackgroundWorkerCommand.ReadCode:
                        case BackgroundWorkerCommand.ReadEEPROM:
                            if (SaveFileDialogOk == false)
                            {
                                return;
                            }
                            break;
                    }
                }
            }

            // Reached by errors, stops, finished writes and verifies, and reads whose dialog
            // closed first; the callback is invoked only on this path.
            Command_Exit();

            if (ExtCommandExit_ != null)
            {
                ExtCommandExit_.Invoke();
            }
        }

        /// <summary>
        /// Prints the outcome of the job. For a successful read it stores the buffer as the new
        /// image and writes it to the chosen file. It is called from the completion handler, or
        /// from ReadWriteVerify for a read that finished during the save dialog, in both cases once
        /// the data and the file name both exist.
        /// </summary>
        private static void Command_Exit()
        {
            String message = null;

            // Pending auto verifies end with any exit, so a new chain starts clean.
            AutoVerifyCodeFlag = false;
            AutoVerifyEEPROMflag = false;

            // A non-null result is an error or a stop. The trace names only the command, and the
            // text itself stays in BackgroundWorkerResult.
            if (BackgroundWorkerResult != null)
            {
                switch (ReadWriteVerifyCommand_)
                {
                    case BackgroundWorkerCommand.ReadCode:
                        message = "Command ( Read Code ) - Error";
                        break;

                    case BackgroundWorkerCommand.ReadEEPROM:
                        message = "Command ( Read EEPROM ) - Error";
                        break;

                    case BackgroundWorkerCommand.WriteCode:
                        message = "Command ( Write Code ) - Error";
                        break;

                    case BackgroundWorkerCommand.WriteEEPROM:
                        message = "Command ( Write EEPROM ) - Error";
                        break;

                    case BackgroundWorkerCommand.VerifyCode:
                        message = "Command ( Verify Code ) - Error";
                        break;

                    case BackgroundWorkerCommand.VerifyEEPROM:
                        message ="Command ( Verify EEPROM ) - Error";
                        break;

                    default:
                        message = null;
                        break;
                }

                if (message != null)
                {
                    ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: " + message);
                }
            }
            else
            {
                // Packet counts are differences from the snapshots taken at detection. The time
                // runs from detection, or from the start of a manual write.
                if (ProgrammerName == "Boot AVR")
                {
                    PacketCounter_ = AVRboot.GetPacketCounter() - PacketCounter_;
                    PacketErrorCounter_ = AVRboot.GetErrorCounter() - PacketErrorCounter_;
                    ComProgForm.OutToTraceTextBox(" COM Programmer: Boot Statistic: " + PacketCounter_ + " / " + PacketErrorCounter_);
                }

                ElapsedTimeSet();
                ComProgForm.OutToTraceTextBox(" COM Programmer: Elapsed Time " + ElapsedTime_ + " ms");

                switch (ReadWriteVerifyCommand_)
                {
                    case BackgroundWorkerCommand.ReadCode:
                        message = ": Read Code - Ok";
                        break;
                    case BackgroundWorkerCommand.ReadEEPROM:
                        message = ": Read EEPROM - Ok";
                        break;
                    case BackgroundWorkerCommand.WriteCode:
                        message = ": Write Code - Ok";
                        break;
                    case BackgroundWorkerCommand.WriteEEPROM:
                        message = ": Write EEPROM - Ok";
                        break;
                    case BackgroundWorkerCommand.VerifyCode:
                        message = ": Verify Code - Ok";
                        break;
                    case BackgroundWorkerCommand.VerifyEEPROM:
                        message = ": Verify EEPROM - Ok";
                        break;
                }
                // In auto mode the per-command line gives way to a single auto-mode Ok line.
                if (AutoMode)
                {
                    message = " ( Auto Mode ): Ok";
                }
                ComProgForm.OutToTraceTextBox(" COM Programmer" + message);

                switch (ReadWriteVerifyCommand_)
                {
                    case BackgroundWorkerCommand.ReadCode:
                    case BackgroundWorkerCommand.ReadEEPROM:
                        // Guards the save against a missing buffer.
                        if (BackgroundWorkerData_ == null)
                        {
                            ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Save File - Error ( No Data )");
                            return;
                        }
                        break;
                }

                switch (ReadWriteVerifyCommand_)
                {
                    case BackgroundWorkerCommand.ReadCode:
                        if (Code_PathFileName == null)
                        {
                            ComProgForm.ErrorOutToTraceTextBox(" COM Programmer ( Save Code ): File Name = NULL");
                            return;
                        }

                        // The read buffer becomes CodeData, so a following verify compares against
                        // what was read, and with its marks cleared every address is compared. A
                        // .hex name gets hex text from Hex2Bin.ReverseConvert; any other name gets
                        // the raw bytes.
                        CodeData = BackgroundWorkerData_;

                        ComProgForm.OutToTraceTextBox(" COM Programmer: Save File ( Code ) ...");
                        ComProgForm.OutToTraceTextBox(" " + Code_PathFileName);

                        if (Path.GetExtension(Code_PathFileName) == ".hex")
                        {
                            message = Hex2Bin.ReverseConvert(ref CodeData, 0, true);

                            try
                            {
                                File.WriteAllText(Code_PathFileName, message);
                                ComProgForm.OutToTraceTextBox(" COM Programmer: Save File - Ok");
                            }
                            catch
                            {
                                ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Save File - Error");
                            }
                        }
                        else
                        {
                            try
                            {
                                File.WriteAllBytes(Code_PathFileName, CodeData);
                            }
                            catch
                            {
                                ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Save File - Error");
                            }
                        }
                        break;

                    case BackgroundWorkerCommand.ReadEEPROM:
                        if (EEPROM_PathFileName == null)
                        {
                            ComProgForm.ErrorOutToTraceTextBox(" COM Programmer ( Save EEPROM ): File Name = NULL");
                            return;
                        }

                        EEPROMData = BackgroundWorkerData_;

                        ComProgForm.OutToTraceTextBox(" COM Programmer: Save File ( EEPROM ) ...");
                        ComProgForm.OutToTraceTextBox(" " + EEPROM_PathFileName);

                        // EEPROM hex output depends on the back end. PIC16 data is placed at
                        // Offset_, the EEPROM start ReadWriteVerify set for this read, with the
                        // last argument false; the others start at 0 with true.
                        if (Path.GetExtension(EEPROM_PathFileName) == ".hex")
                        {
                            switch (ProgrammerName)
                            {
                                case "AVR":
                                case "Boot AVR":
                                    message = Hex2Bin.ReverseConvert(ref EEPROMData, 0, true);
                                    break;
                                case "PIC16":
                                    message = Hex2Bin.ReverseConvert(ref EEPROMData, (int)Offset_, false);
                                    break;
                                case "I2C EEPROM":
                                    message = Hex2Bin.ReverseConvert(ref EEPROMData, 0, true);
                                    break;
                                default:
                                    message = "COM Programmer( Save EEPROM ): Unknown Programmer";
                                    break;
                            }
                            try
                            {
                                File.WriteAllText(EEPROM_PathFileName, message);
                                ComProgForm.OutToTraceTextBox(" COM Programmer: Save File - Ok");
                            }
                            catch
                            {
                                ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Save File - Error");
                            }
                        }
                        else
                        {
                            try
                            {
                                File.WriteAllBytes(EEPROM_PathFileName, EEPROMData);
                                ComProgForm.OutToTraceTextBox(" COM Programmer: Save File - Ok");
                            }
                            catch
                            {
                                ComProgForm.ErrorOutToTraceTextBox(" COM Programmer: Save File - Error");
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Blocking delay through the SPI low-level layer; ReadWriteVerify uses it before non-boot
        /// jobs.
        /// </summary>
        public static void Delay_ms(int timeout_)
        {
            ComProgLowLeveLSPI.SPI_Delay_ms(timeout_);
        }

        /// <summary>
        /// ElapsedTime_ must hold the start ticks when this runs, and it is replaced by the
        /// difference in milliseconds, a tick being 100 ns. Example: 25,000,000 ticks → 2500 ms.
        /// The next call needs a new start first.
        /// </summary>
        private static void ElapsedTimeSet()
        {
            ElapsedTime_ = DateTime.Now.Ticks - ElapsedTime_;
            ElapsedTime_ /= 10000;
        }

        /// <summary>
        /// Forgets the chip: the name becomes "Unknown", every size goes to zero, every image is
        /// dropped and the chip is marked disconnected. Detection failures call it so no stale
        /// geometry is used.
        /// </summary>
        public static void ChipNameReset()
        {
            ChipName            = "Unknown";
            ChipCodeSize	    = 0;
            FuseDataSize	    = 0;
            ChipEEPROMSize	    = 0;
            ChipCodePageSize	= 0;
            ChipLockDataSize	= 0;
            MaxWriteTimeout_ms  = 0;
            CalibrationDataSize = 0;
            FuseData            = null;
            CodeData            = null;
            EEPROMData          = null;
            ChipLockData        = null;
            CalibrationData     = null;
            ChipConnected       = false;
        }

        /// <summary>
        /// Releases the target from reset through the selected back end, with a per-family value
        /// passed to the ISP low-level call. The chip counts as disconnected afterwards even if the
        /// call failed, so the next command detects it again.
        /// </summary>
        public static string DirectResetOFF()
        {
            string err = null;

            switch (ProgrammerName)
            {
                case "AVR":
                    err = ComProgLowLeveLSPI.DirectResetOFF(100);
                    break;

                case "Boot AVR":
                    err = AVRboot.ResetOFF();
                    break;

                case "PIC16":
                    err = ComProgLowLeveLSPI.DirectResetOFF(500);
                    break;

                default:
                    err = "Unknown Programmer";
                    break;
            }
            ChipConnected = false;

            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            return err;
        }

        /// <summary>
        /// Holds the target in reset through the selected back end; unlike DirectResetOFF, it
        /// leaves ChipConnected as it is.
        /// </summary>
        public static string DirectResetON()
        {
            string err = null;
            switch (ProgrammerName)
            {
                case "AVR":
                    err = ComProgLowLeveLSPI.DirectResetON();
                    break;

                case "Boot AVR":
                    err = AVRboot.ResetON();
                    break;

                case "PIC16":
                    err = PIC16LowLevel.DirectResetON();
                    break;
              
                default:
                    err = "Unknown Programmer";
                    break;
            }
            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            return err;
        }

        /// <summary>
        /// Identifies the chip before a command. It starts the clock and boot counters, reads the
        /// signature, looks up name and geometry, and reads the lock bytes when none are held. It
        /// returns "Ok" on success, an error text on failure, or null when the chip is unknown or
        /// its sizes are out of range, so callers test for "Ok".
        /// </summary>
        public static string ChipConnectChipDetect()
        {
            string err;
            string ChipName_Pervious = null;

            // In auto mode a chip already connected is not probed again, and the clock and
            // counters keep the earlier start.
            if (ChipConnected && AutoMode)
            {
                return "Ok";
            }

            ElapsedTime_ = DateTime.Now.Ticks;

            // Boot counters are captured here so later reports can print only this command's
            // packets.
            if (ProgrammerName == "Boot AVR")
            {
                PacketCounter_ = AVRboot.GetPacketCounter();    // Boot Statistic
                PacketErrorCounter_ = AVRboot.GetErrorCounter();// Boot Statistic
            }

            // No port, or a closed port, forgets the chip before returning.
            if (ComProgForm.refComProgSerialPort == null)
            {
                ChipNameReset();
                return " COM Programmer: Chip Connect ERROR: No COM port";
            }

            if (ComProgForm.refComProgSerialPort.IsOpen == false)
            {
                ChipNameReset();
                return " COM Programmer: Chip Connect ERROR: COM Port - Not Open";
            }

            err = "COM Programmer: Unknown Programmer";
            if (ProgrammerName == "Boot AVR")
            {
                err = AVRboot.BootConnect_GetSignature(ChipConnected);
            }
            if (ProgrammerName == "AVR")
            {
                err = AtmeLISP.ChipConnect_GetSignature(ChipConnected);
            }

            if (ProgrammerName == "PIC16")
            {
                err = PIC16ISP.ChipConnect_GetSignature(ChipConnected);
            }

            if (ProgrammerName == "I2C EEPROM")
            {
                err = i2cEEPROM.ChipConnect_GetSignature(ChipConnected);
            }

            // The back ends return either the signature as short hex text or an error message, and
            // anything longer than 10 characters counts as an error. An unknown ProgrammerName
            // keeps the preset message, which is long enough to fail here.
            if (err.Length > 10)
            {
                ChipNameReset();
                return " COM Programmer: Chip Connect - Error" + System.Environment.NewLine + " " + err;
            }

            ChipSignature = "0x" + err;

            ChipName_Pervious = ChipName;

            ChipName = ChipConfiguration.GetChipNameSetChipSize(ChipSignature);

            // A different chip, or the first detection, drops the stored lock and fuse bytes. The
            // lock read below then captures them anew instead of comparing with another chip's
            // values.
            if (ChipName_Pervious != ChipName || ChipName_Pervious == null)
            {
                ChipLockData = null;
                FuseData = null;
            }

            // From here on, null means an unknown chip or out-of-range sizes; that path leaves err
            // null and ChipConnected unchanged.
            err = null;

            // Limits: code below 2 MiB (2,097,152 bytes) and EEPROM below 128 KiB (131,072 bytes).
            if (ChipName != "Unknown" && ChipCodeSize < (1024 * 1024 * 2) && ChipEEPROMSize < (1024 * 128))
            {
                // AVR ISP picks its low-level variant from the chip name: "AT90" in the first four
                // characters (case ignored), or exactly ATmega103.
                if (ProgrammerName == "AVR")
                {
                    if (ChipName.IndexOf("AT90", 0, 4, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        AtmelLowLevel.AtmelLowlevelType = "AT90";
                    }
                    if (ChipName == "ATmega103")
                    {
                            AtmelLowLevel.AtmelLowlevelType = "ATmega1";
                    }
                }
                // Lock bytes are read only when none are held, so they are captured once per chip.
                // A failed read clears them and marks the chip disconnected.
                if (ChipLockData == null && ChipLockDataSize != 0)
                {
                    err = Read_OR_Verify_Lock_Data();
                    if (err != null)
                    {
                        ChipLockData = null;
                        err = " COM Programmer: Read Lock - Error" + System.Environment.NewLine + " " + err;
                    }
                }
                if (err == null)
                {
                    ChipConnected = true;
                    err = "Ok";
                }
                else
                {
                    ChipConnected = false;
                }
            }
            // The signature line is printed whether or not the chip was recognised; for I2C EEPROM
            // the bus address is added as two hex digits.
            string signatureLine = " COM Programmer: " + "Chip Signature = " + ChipSignature + " ( " + ChipName + " )";
            if (ProgrammerName == "I2C EEPROM")
            {
                signatureLine += " at address " + i2cEEPROM.I2C_Address_.ToString("X2");
            }
            ComProgForm.OutToTraceTextBox(signatureLine);
            return err;
        }

        /// <summary>
        /// Reads the lock bytes into a fresh buffer. With no stored lock it keeps them; otherwise
        /// it compares byte by byte and reports the first difference as stored &gt;&gt;&gt; read.
        /// It returns null on success.
        /// </summary>
        public static string Read_OR_Verify_Lock_Data()
        {
            byte i;
            byte[] lockBytes;
            string err;

            // A chip with no lock bytes clears the stored lock and reports that as an error.
            if (ChipLockDataSize == 0)
            {
                ChipLockData = null;
                return " COM Programmer: Lock Data Size = 0";
            }

            lockBytes = new byte[ChipLockDataSize];

            switch (ProgrammerName)
            {
                case "AVR":
                    err = AtmeLISP.ReadLock(ref lockBytes);
                    break;
                case "Boot AVR":
                    err = AVRboot.ReadLock(ref lockBytes);
                    break;
                case "PIC16":
                    err = PIC16ISP.ReadLock(ref lockBytes);
                    break;
                default:
                    err = "Unknown Programmer";
                    break;
            }

            if (err == null)
            {
                if (ChipLockData == null)
                {
                    ChipLockData = lockBytes;
                }
                else
                {
                    for (i = 0; i < ChipLockDataSize; i++)
                    {
                        if (ChipLockData[i] != lockBytes[i])
                        {
                            err = "Lock Compare: " + ChipLockData[i].ToString("X2") + " >>> " + lockBytes[i].ToString("X2");
                            break;
                        }
                    }
                }
            }
            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            return err;
        }

        /// <summary>
        /// Erases the boot loader itself after a fresh detection; only the "Boot AVR" programmer
        /// supports it.
        /// </summary>
        public static string BootSelfErase()
        {
            string err = ChipConnectChipDetect();
            if (err == "Ok")
            {
                switch (ProgrammerName)
                {
                    case "Boot AVR":
                        err = AVRboot.EraseBoot();
                        break;

                    default:
                        err = "Unknown Programmer";
                        break;
                }
            }
            else if (err == null)
            {
                // A null from detection would otherwise pass as success here.
                err = "Chip Connect - Error";
            }

            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            else if (AutoMode == false)
            {
                // Outside auto mode the detection above restarted the clock and boot counters, so
                // the printed time and packet counts cover this erase.
                ElapsedTimeSet();
                if (ProgrammerName == "Boot AVR")
                {
                    PacketCounter_      = AVRboot.GetPacketCounter()-PacketCounter_;
                    PacketErrorCounter_ = AVRboot.GetErrorCounter()-PacketErrorCounter_;
                    ComProgForm.OutToTraceTextBox(" COM Programmer: Boot Statistic: " + PacketCounter_ + "(" + PacketErrorCounter_ + ")");
                }
                ComProgForm.OutToTraceTextBox(" COM Programmer: Boot Self Erase Time: " + ElapsedTime_ + " ms");
            }
            return err;
        }

        /// <summary>
        /// Writes ChipLockData through the selected back end without detecting the chip first; with
        /// no lock size or data it returns "No Lock Data". The printed time runs from the last
        /// start of the clock.
        /// </summary>
        public static string WriteLock()
        {
            string err = "No Lock Data";

            if (ChipLockDataSize != 0 && ChipLockData != null)
            {
                switch (ProgrammerName)
                {
                    case "AVR":
                        err = AtmeLISP.WriteLock(ref ChipLockData);
                        break;
                    case "Boot AVR":
                        err = AVRboot.WriteLock(ref ChipLockData);
                        break;
                    case "PIC16":
                        err = PIC16ISP.WriteLock(ref ChipLockData);
                        break;
                    default:
                        err = "Unknown Programmer";
                        break;
                }
            }
            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            else if (AutoMode == false)
            {
                ElapsedTimeSet();
                if (ProgrammerName == "Boot AVR")
                {
                    PacketCounter_      = AVRboot.GetPacketCounter() - PacketCounter_;
                    PacketErrorCounter_ = AVRboot.GetErrorCounter() - PacketErrorCounter_;
                    ComProgForm.OutToTraceTextBox(" COM Programmer: Boot Statistic: " + PacketCounter_ + "(" + PacketErrorCounter_ + ")");
                }
                ComProgForm.OutToTraceTextBox(" COM Programmer: Write Lock Time: " + ElapsedTime_ + " ms");
            }
            return err;
        }

        /// <summary>
        /// Detects the chip, then erases it. For "AVR" the erase runs even when detection did not
        /// return "Ok"; the other programmers erase only after a successful detection.
        /// </summary>
        public static string ChipErase()
        {
            string err;
            err = ChipConnectChipDetect();

            if (ProgrammerName == "AVR" || err == "Ok")
            {
                switch (ProgrammerName)
                {
                    case "AVR":
                        err = AtmeLISP.ChipErase();
                        break;
                    case "Boot AVR":
                        err = AVRboot.ChipErase();
                        break;
                    case "PIC16":
                        // The EraseConfiguration bit of CommandParameter decides whether the PIC16
                        // erase also clears configuration.
                        if ((ComProgExe.CommandParameter & (uint)PIC16ISP.PIC16Parameter.EraseConfiguration) != 0)
                        {
                            err = PIC16ISP.ChipErase(true);
                        }
                        else
                        {
                            err = PIC16ISP.ChipErase(false);
                        }
                        break;
                    default:
                        err = "Unknown Programmer";
                        break;
                }
            }
            else if (err == null)
            {
                // Detection gives null for an unknown or unsupported chip: nothing was erased.
                err = "Chip Connect - Error";
            }

            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            else if (AutoMode == false)
            {
                // Time and packet counts run from the detection above, since auto mode skips this
                // report.
                ElapsedTimeSet();
                if (ProgrammerName == "Boot AVR")
                {
                    PacketCounter_      = AVRboot.GetPacketCounter() - PacketCounter_;
                    PacketErrorCounter_ = AVRboot.GetErrorCounter() - PacketErrorCounter_;
                    ComProgForm.OutToTraceTextBox(" COM Programmer: Boot Statistic: " + PacketCounter_ +"(" + PacketErrorCounter_ + ")");
                }
                ComProgForm.OutToTraceTextBox(" COM Programmer: Chip Erase Time: " + ElapsedTime_ + " ms");
            }
            return err;
        }

        /// <summary>
        /// Writes FuseData as currently held, whether read from the chip or merged from a PIC16 hex
        /// file, without detecting the chip first; with no fuse size or data it returns "No Fuse
        /// Data".
        /// </summary>
        public static string WriteFuse()
        {
            string err = "No Fuse Data";

            if (FuseDataSize != 0 && FuseData != null)
            {
                switch (ProgrammerName)
                {
                    case "AVR":
                        err = AtmeLISP.WriteFuse(ref FuseData);
                        break;
                    case "Boot AVR":
                        err = AVRboot.WriteFuse(ref FuseData);
                        break;
                    case "PIC16":
                        err = PIC16ISP.WriteFuse(ref FuseData);
                        break;
                    default:
                        err = "Unknown Programmer";
                        break;
                }
            }
            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            else if (AutoMode == false)
            {
                ElapsedTimeSet();
                if (ProgrammerName == "Boot AVR")
                {
                    PacketCounter_      = AVRboot.GetPacketCounter() - PacketCounter_;
                    PacketErrorCounter_ = AVRboot.GetErrorCounter() - PacketErrorCounter_;
                    ComProgForm.OutToTraceTextBox(" COM Programmer: Boot Statistic: " + PacketCounter_ + "(" + PacketErrorCounter_ + ")");
                }
                ComProgForm.OutToTraceTextBox(" COM Programmer: Write Fuse Time: " + ElapsedTime_ + " ms");
            }
            return err;
        }
        /// <summary>
        /// Reads the fuse bytes. While FuseData is null the bytes are stored and the time is
        /// printed; later reads compare with them and report the first difference as stored
        /// &gt;&gt;&gt; read. For PIC16 the calibration data is read as well.
        /// </summary>
        public static string Read_OR_Verify_Fuse_Data()
        {
            byte i;
            byte[] fuseBytes;
            string err;

            if (FuseDataSize == 0)
            {
                FuseData = null;
                return " COM Programmer: Fuse Data Size = 0";
            }

            fuseBytes = new byte[FuseDataSize];

            switch (ProgrammerName)
            {
                case "AVR":
                    err = AtmeLISP.ReadFuse(ref fuseBytes);
                    break;
                case "Boot AVR":
                    err = AVRboot.ReadFuse(ref fuseBytes);
                    break;
                case "PIC16":
                    err = PIC16ISP.ReadFuse(ref fuseBytes);
                    // Calibration is read only when the chip has some, and CalibrationData is
                    // allocated on first use. FuseDataSize goes to the back end along with it.
                    if (err == null && CalibrationDataSize != 0)
                    {
                        if (CalibrationData == null)
                        {
                            CalibrationData = new byte[CalibrationDataSize];
                        }
                        err = PIC16ISP.ReadCalibrationData(FuseDataSize, ref CalibrationData);
                    }
                    break;
                default:
                    err = "Unknown Programmer";
                    break;
            }

            if (err == null)
            {
                if (FuseData == null)
                {
                    FuseData = fuseBytes;

                    ElapsedTimeSet();
                    if (ProgrammerName == "Boot AVR")
                    {
                        PacketCounter_      = AVRboot.GetPacketCounter() - PacketCounter_;
                        PacketErrorCounter_ = AVRboot.GetErrorCounter() - PacketErrorCounter_;
                        ComProgForm.OutToTraceTextBox(" COM Programmer: Boot Statistic: " + PacketCounter_ + "(" + PacketErrorCounter_ + ")");
                    }
                    ComProgForm.OutToTraceTextBox(" COM Programmer: Read Fuse Time: " + ElapsedTime_ + " ms");
                }
                else
                {
                    for (i = 0; i < FuseDataSize; i++)
                    {
                        // PIC16 high bytes sit at odd indexes and carry only six bits, so they are
                        // masked to 0x3f before comparing; 0x3f is also the blank fill
                        // ReadWriteVerify uses for them.
                        if (ProgrammerName == "PIC16")
                        {
                            if ((i & 1) != 0)
                            {
                                fuseBytes[i] &= 0x3f;
                            }
                        }
                        if (FuseData[i] != fuseBytes[i])
                        {
                            err = "Fuse Compare: " + FuseData[i].ToString("X2") + " >>> " + fuseBytes[i].ToString("X2");
                            break;
                        }
                    }
                }
            }
            if (err != null)
            {
                err = " COM Programmer: " + err;
            }
            return err;
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress, receiving the step count t from DoWork,
        /// at most 128.
        /// </summary>
        private static void ReadWriteVerify_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ComProgForm.ReadWriteVerifyProgressBar.Enabled = true;
            ComProgForm.ReadWriteVerifyProgressBar.Value   = e.ProgressPercentage;
            ComProgForm.ReadWriteVerifyProgressBar.Refresh();
        }

        /// <summary>
        /// Start of EEPROM data inside a hex image. ReadWriteVerify sets it for EEPROM reads and
        /// writes, and to 0 otherwise, and it is used when hex data is converted in or out.
        /// </summary>
        private static uint Offset_;                    // using to PIC16 EEPROM read/write

        /// <summary>
        /// Prepares and starts one job, returning "Ok" once the worker runs. It resets shared
        /// state, detects the chip, fills a fresh buffer, asks for a file, loads and trims write
        /// data from .bin or .hex, installs it as the image and starts the worker. A read that
        /// ended during the save dialog is saved here and returns null, which is also what an
        /// unknown chip gives. The outcome arrives later through ReadWriteVerify_WorkCompleted.
        /// </summary>
        public static string ReadWriteVerify(BackgroundWorkerCommand Command_, ComProgForm.jobCompleted CommandExitCallback)
        {
            uint i, n;
            bool[] DataVolatileFlags_ = null;

            string err = null,
                   pathFileName = null;

            // Reset for every command. StopFlag starts true and is cleared only by the branch that
            // starts the worker.
            Offset_ = 0;

            BinaryReader br = null;

            UseBoot             = false;
            StopFlag            = true;
            SaveFileDialogOk    = false;

            ReadWriteWorkerCompleted_ = false;
            BackgroundWorker_ChipType_ = null; 
            ReadWriteVerifyCommand_ = Command_;
            ExtCommandExit_ = CommandExitCallback;

            // The worker is built once, and later calls reuse it with the same handlers.
            if (ReadWriteVerifyTread_ == null)
            {
                ReadWriteVerifyTread_ = new BackgroundWorker();
                ReadWriteVerifyTread_.DoWork += new DoWorkEventHandler(ReadWriteVerify_DoWork);
                ReadWriteVerifyTread_.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReadWriteVerify_WorkCompleted);
                ReadWriteVerifyTread_.WorkerReportsProgress = true;
                ReadWriteVerifyTread_.ProgressChanged += new ProgressChangedEventHandler(ReadWriteVerify_ProgressChanged);
            }

            // With the boot-loader programmer the worker calls AVRboot instead of AtmeLISP for the
            // AVR type.
            if (ProgrammerName == "Boot AVR")
            {
                UseBoot = true;
            }
            else
            {
                Delay_ms(2);
            }

            i = 0;

            ComProgForm.ReadWriteVerifyProgressBar.Value = 0;

            // Detection also sets the chip sizes used below and starts the clock. Any result other
            // than "Ok", including null for an unknown chip, ends auto mode and is returned as it
            // stands.
            err = ChipConnectChipDetect();
            if (err != "Ok")
            {
                AutoMode = false;
            }
            else
            {
                switch (Command_)
                {
                    case BackgroundWorkerCommand.ReadCode:
                    case BackgroundWorkerCommand.WriteCode:
                        SaveDataDialog_.Title = "Save File ( Read Code )";
                        LoadDataDialog_.Title = "Open File ( Write Code )";
                        // Code reads and writes cover the whole chip. Auto mode offers the stored
                        // auto file name, and manual mode the last manual one.
                        BackgroundWorkerDataSize_ = ChipCodeSize;

                        if (AutoMode)
                        {
                            pathFileName = AutoLoadCode_PathFileName;
                        }
                        else
                        {
                            pathFileName = Code_PathFileName;
                        }
                        break;

                    case BackgroundWorkerCommand.ReadEEPROM:
                    case BackgroundWorkerCommand.WriteEEPROM:
                        SaveDataDialog_.Title = "Save File ( Read EEPROM )";
                        LoadDataDialog_.Title = "Open File ( Write EEPROM )";
                        BackgroundWorkerDataSize_ = ChipEEPROMSize;

                        if (AutoMode)
                        {
                            pathFileName = AutoLoadEEPROM_PathFileName;
                        }
                        else
                        {
                            pathFileName = EEPROM_PathFileName;
                        }
                        break;

                    case BackgroundWorkerCommand.VerifyCode:
                        // Verify needs CodeData from an earlier write or read; without it the size
                        // is 0, which ends the command below. The length is capped at the chip
                        // size.
                        BackgroundWorkerDataSize_ = CodeData == null ? 0 : (uint) CodeData.Length;
                        if (BackgroundWorkerDataSize_ > ChipCodeSize)
                        {
                            BackgroundWorkerDataSize_ = ChipCodeSize;
                        }
                        break;

                    case BackgroundWorkerCommand.VerifyEEPROM:
                        // A PIC16 image holds each EEPROM byte in a word, so its cap is twice the
                        // chip size.
                        uint cap_ = ProgrammerName == "PIC16" ? ChipEEPROMSize << 1 : ChipEEPROMSize;
                        BackgroundWorkerDataSize_ = EEPROMData == null ? 0 : (uint)EEPROMData.Length;
                        if (BackgroundWorkerDataSize_ > cap_)
                        {
                            BackgroundWorkerDataSize_ = cap_;
                        }
                        break;

                    default:
                        AutoMode = false;
                        err = " Wrong Command ( " + Command_ + " )";
                        break;
                }

                // err still holds "Ok" from detection unless the command was wrong, and every
                // later step keeps that convention.
                if (err == "Ok")
                {
                    // An image or chip with no bytes ends the command.
                    if (BackgroundWorkerDataSize_ == 0)
                    {
                        AutoMode = false;
                        err = " DataSize = 0";
                    }
                    else
                    {
                      
                        // For EEPROM jobs the PIC16 buffer doubles, e.g. 256 chip bytes → 512, and
                        // Offset_ takes the back end's EEPROM start, which places hex data. I2C
                        // EEPROM keeps 0.
                        if (Command_ == BackgroundWorkerCommand.ReadEEPROM ||
                               Command_ == BackgroundWorkerCommand.WriteEEPROM)
                        {
                            switch (ProgrammerName)
                            {
                                case "PIC16":
                                    BackgroundWorkerDataSize_ <<= 1;
                                    Offset_ = PIC16ISP.EEPROMstart;
                                    break;
                                case "AVR":
                                    Offset_ = AtmeLISP.EEPROMstart;
                                    break;
                                case "Boot AVR":
                                    Offset_ = AVRboot.EEPROMstart;
                                    break;
                            }
                        }

                    
                        // Fresh buffer for every command, filled with blank values (0xff, and 0x3f
                        // for PIC16 high bytes) so addresses a hex file leaves out hold blank
                        // data. All marks start cleared.
                        BackgroundWorkerData_ = new byte[BackgroundWorkerDataSize_];
                        DataVolatileFlags_    = new bool[BackgroundWorkerDataSize_];

                        for (i = 0; i < BackgroundWorkerData_.Length; i++)
                        {
                            if (((i & 1) != 0) && ProgrammerName == "PIC16")
                            {
                                BackgroundWorkerData_[i] = 0x3f;
                            }
                            else
                            {
                                BackgroundWorkerData_[i] = 0xff;
                            }
                            DataVolatileFlags_[i] = false;
                        }

                        switch (Command_)
                        {
                            case BackgroundWorkerCommand.ReadCode:
                            case BackgroundWorkerCommand.ReadEEPROM:
                                // The read replaces the image of its own memory, so that image's
                                // flags go.
                                if (Command_ == BackgroundWorkerCommand.ReadCode)
                                {
                                    // The read replaces that memory's image, so its marks go.
                                    CodeDataVolatileFlags = null;
                                }
                                else
                                {
                                    EEPROMDataVolatileFlags = null;
                                }

                                switch (ProgrammerName)
                                {
                                    case "AVR":
                                    case "Boot AVR":
                                        BackgroundWorker_ChipType_ = "AVR";
                                        StopFlag = false;
                                        break;
                                    case "PIC16":
                                        BackgroundWorker_ChipType_ = "PIC16";
                                        StopFlag = false;
                                        break;
                                    case "I2C EEPROM":
                                        BackgroundWorker_ChipType_ = "I2C EEPROM";
                                        StopFlag = false;
                                        break;
                                    default:
                                        StopFlag = true;
                                        break;
                                }

                                if (StopFlag)
                                {
                                    err = " Unknown Programmer";
                                }
                                else
                                {
                                    // The worker starts before the save dialog opens, so the chip
                                    // is read while the user picks a file, and the modal dialog
                                    // still lets the completion event run. The dialog offers the
                                    // last file's folder and name.
                                    ReadWriteVerifyTread_.RunWorkerAsync();
                                    SaveDataDialog_.Filter = "*.bin|*.bin|*.hex|*.hex";

                                    if (pathFileName != null)
                                    {
                                        SaveDataDialog_.InitialDirectory = System.IO.Path.GetDirectoryName(pathFileName);
                                        SaveDataDialog_.FileName = System.IO.Path.GetFileNameWithoutExtension(pathFileName);
                                    }

                                    // Cancel stops the worker at its next address and gives it a
                                    // result, so nothing is saved.
                                    if (SaveDataDialogResult() != DialogResult.OK)
                                    {
                                        StopFlag = true;
                                        err = " Read Cancelled";
                                        BackgroundWorkerResult = err;
                                    }
                                    else
                                    {
                                        pathFileName = SaveDataDialog_.FileName;
                                    }
                                }
                                break;

                            case BackgroundWorkerCommand.WriteCode:
                            case BackgroundWorkerCommand.WriteEEPROM:
                                LoadDataDialog_.Filter = "*.bin|*.bin|*.hex|*.hex";

                                switch (ProgrammerName)
                                {
                                    case "AVR":
                                    case "Boot AVR":
                                        BackgroundWorker_ChipType_ = "AVR";
                                        StopFlag = false;
                                        break;
                                    case "PIC16":
                                        BackgroundWorker_ChipType_ = "PIC16";
                                        StopFlag = false;
                                        break;
                                    case "I2C EEPROM":
                                        BackgroundWorker_ChipType_ = "I2C EEPROM";
                                        StopFlag = false;
                                        break;
                                    default:
                                        StopFlag = true;
                                        break;
                                }

                                if (StopFlag)
                                {
                                    err = " Unknown Programmer";
                                }
                                else
                                {
                                    if (pathFileName != null)
                                    {
                                        LoadDataDialog_.FileName = System.IO.Path.GetFileName(pathFileName);
                                        LoadDataDialog_.InitialDirectory = System.IO.Path.GetDirectoryName(pathFileName);
                                    }

                                    // In auto mode the stored file is used without asking. Only
                                    // when none is stored does the dialog open, and cancelling it
                                    // ends the command; a missing file ends auto mode.
                                    if (AutoMode)
                                    {
                                        if (pathFileName == null)
                                        {
                                            if (LoadDataDialog_.ShowDialog() == DialogResult.OK)
                                            {
                                                pathFileName = LoadDataDialog_.FileName;
                                            }
                                            ChipConnected = false;
                                            if (pathFileName == null)
                                            {
                                                err = " Write Cancelled ( Auto Mode )";
                                                break;
                                            }
                                        }
                                        if (File.Exists(pathFileName))
                                        {
                                            try
                                            {
                                                br = new BinaryReader( File.Open(pathFileName, FileMode.Open));
                                            }
                                            catch
                                            {
                                                err = " File Open Error ( Auto Mode )" + System.Environment.NewLine + " " + pathFileName;
                                            }
                                        }
                                        else
                                        {
                                            AutoMode = false;
                                            err = " File not Exists ( Auto Mode )" + System.Environment.NewLine + " " + pathFileName;
                                        }
                                    }
                                    else
                                    {
                                        // Manual writes always ask. A chosen file that does not
                                        // exist leaves br null, which is reported below.
                                        if (LoadDataDialog_.ShowDialog() != DialogResult.OK)
                                        {
                                            StopFlag = true;
                                            err = " Write Cancelled";
                                        }
                                        else
                                        {
                                            pathFileName = LoadDataDialog_.FileName;
                                            if (File.Exists(pathFileName))
                                            {
                                                try
                                                {
                                                    br = new BinaryReader(File.Open(pathFileName, FileMode.Open));
                                                }
                                                catch
                                                {
                                                    err = " File Open Error" + System.Environment.NewLine + " " + pathFileName;
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                        }

                        if (err == "Ok")
                        {
                            switch (Command_)
                            {
                                case BackgroundWorkerCommand.WriteCode:
                                case BackgroundWorkerCommand.WriteEEPROM:
                                    if (br == null)
                                    {
                                        AutoMode = false;
                                        err = " Read File = NULL";
                                        break;
                                    }

                                    // n starts as the file length, and after loading it is the
                                    // number of addresses to write.
                                    n = (uint) br.BaseStream.Length;
                                    if (n == 0)
                                    {
                                        AutoMode = false;
                                        err = " ReadWriteVerify: Read File: Size = 0";
                                        br.Close();
                                        break;
                                    }

                                    ComProgForm.OutToTraceTextBox(" COM Programmer: Read File:");
                                    ComProgForm.OutToTraceTextBox(" " + pathFileName);
                                    try
                                    {
                                        // A .hex file (any case) is decoded by Hex2Bin.Convert
                                        // into the blank-filled buffer at Offset_, which marks the
                                        // bytes it fills and updates n. The result is capped at
                                        // the buffer size.
                                        if (Path.GetExtension(pathFileName).ToLower() == ".hex")
                                        {
                                            byte[] tmpData = new byte[n];
                                            tmpData = br.ReadBytes((int)n);
                                            err = Hex2Bin.Convert(ref n, ref tmpData, ref BackgroundWorkerData_, Offset_, ref DataVolatileFlags_);
                                            if (err != null)
                                            {
                                                err = "Write Hex Error: " + err;
                                                br.Close();
                                                break;
                                            }
                                            else
                                            {
                                                if (n > BackgroundWorkerDataSize_)
                                                {
                                                    n = BackgroundWorkerDataSize_;
                                                }
                                                // A PIC16 hex file may carry configuration words, so
                                                // the same text is decoded again at
                                                // PIC16ISP.CONFIGstart into a blank fuse buffer. If
                                                // any are found, fuse writing is enabled. The file's
                                                // marked bytes then replace those in FuseData, or
                                                // the whole buffer becomes FuseData when none is
                                                // held.
                                                if (ProgrammerName == "PIC16" && FuseDataSize != 0)
                                                {
                                                    uint configData_Size = 0;
                                                    byte[] configData_ = new byte[FuseDataSize];
                                                    bool[] configDataVolatileFlags_ = new bool[FuseDataSize];

                                                    for (i = 0; i < FuseDataSize; i++)
                                                    {
                                                        configData_[i] = 0xff;
                                                        configDataVolatileFlags_[i] = false;
                                                    }
                                                    err = Hex2Bin.Convert(ref configData_Size, ref tmpData, ref configData_, PIC16ISP.CONFIGstart, ref configDataVolatileFlags_);
                                                    if (configData_Size != 0)
                                                    {
                                                        WriteFuseEnableSet = true;
                                                        if (FuseData == null)
                                                        {
                                                            FuseData = configData_;
                                                        }
                                                        else
                                                        {
                                                            for (i = 0; i < FuseDataSize; i++)
                                                            {
                                                                if (configDataVolatileFlags_[i])
                                                                {
                                                                    FuseData[i] = configData_[i];
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A binary file is taken from address 0. ReadBytes
                                            // returns a new array of n bytes, which replaces the
                                            // blank buffer, and every byte is marked. Example: a
                                            // 3000-byte file for 8192-byte code gives a 3000-byte
                                            // buffer.
                                            if (n > BackgroundWorkerDataSize_)
                                            {
                                                n = BackgroundWorkerDataSize_;
                                            }
                                            BackgroundWorkerData_ = br.ReadBytes((int)n);
                                            for (i = 0; i < n; i++)
                                            {
                                                DataVolatileFlags_[i] = true;
                                            }
                                        }
                                        err = "Ok";
                                    }
                                    catch
                                    {
                                        // A failed read leaves no buffer, and the check below
                                        // turns that into an error.
                                        BackgroundWorkerData_ = null;
                                        ComProgForm.OutToTraceTextBox(" COM Programmer: Read File Error");
                                    }

                                    if (BackgroundWorkerData_ == null)
                                    {
                                        AutoMode = false;
                                        err = " Read File: Data Size = 0";
                                        br.Close();
                                        break;
                                    }

                                    if (n != 0)
                                    {
                                        // For PIC16, trailing blank bytes are dropped. Stepping
                                        // back from the end, an odd count tests a low byte against
                                        // 0xff and an even count tests a high byte against 0x3f,
                                        // unmarking each blank byte until a non-blank one.
                                        // Example: 12 34 FF 3F FF 3F gives n = 6 → 2.
                                        i = n;

                                        if (ProgrammerName == "PIC16")
                                        {
                                            while (i > 0)
                                            {
                                                if ((i & 1) != 0)
                                                {
                                                    if (BackgroundWorkerData_[i - 1] != 0xff)
                                                    {
                                                        break;
                                                    }
                                                    DataVolatileFlags_[i - 1] = false;
                                                }
                                                else
                                                {
                                                    if (BackgroundWorkerData_[i - 1] != 0x3f)
                                                    {
                                                        break;
                                                    }
                                                    DataVolatileFlags_[i - 1] = false;
                                                }
                                                i--;
                                            }
                                            n = i;
                                        }
                                        if (n != 0)
                                        {
                                            // For PIC16 and I2C EEPROM, n is cut to just past the
                                            // last marked byte (index 0 always kept), and every
                                            // byte below it is marked, so gaps inside the data are
                                            // written with their blank fill. Example: marks at 0–3
                                            // and 10 with n = 16 give n = 11, with 0–10 all
                                            // marked.
                                            if (ProgrammerName == "PIC16" || ProgrammerName == "I2C EEPROM")
                                            {
                                                for (i = (n - 1); i > 0; i--)
                                                {
                                                    if (DataVolatileFlags_[i])
                                                    {
                                                        break;
                                                    }
                                                }
                                                n = (i + 1);
                                            }
                                        }

                                        if (ProgrammerName == "PIC16" || ProgrammerName == "I2C EEPROM")
                                        {
                                            for (i = 0; i < n; i++)
                                            {
                                                DataVolatileFlags_[i] = true;
                                            }
                                        }
                                    }

                                    // The worker walks only this many addresses; AVR keeps the
                                    // length from the file, with its marks as loaded.
                                    BackgroundWorkerDataSize_ = n;
                                    br.Close();
                                    break;

                                case BackgroundWorkerCommand.ReadCode:
                                    // The chosen save name is kept for Command_Exit and offered
                                    // next time.
                                    Code_PathFileName = pathFileName;
                                    break;

                                case BackgroundWorkerCommand.ReadEEPROM:
                                    EEPROM_PathFileName = pathFileName;
                                    break;
                            }

                            if (err == "Ok")
                            {
                                switch (Command_)
                                {
                                    case BackgroundWorkerCommand.ReadCode:
                                    case BackgroundWorkerCommand.ReadEEPROM:
                                        // If the read finished while the dialog was open, its
                                        // completion handler returned early, so the save happens
                                        // now and null is returned. Otherwise SaveFileDialogOk
                                        // tells the handler to save when the read ends.
                                        SaveFileDialogOk = ReadWriteWorkerCompleted_ == false;
                                        if (SaveFileDialogOk == false)
                                        {
                                            Command_Exit();
                                            err = null;
                                        }
                                        break;

                                    case BackgroundWorkerCommand.WriteCode:
                                        // The loaded buffer becomes CodeData with its marks, so a
                                        // later verify checks only bytes that came from the file.
                                        // Manual writes restart the clock here, leaving out the
                                        // dialog and the file load. Auto writes keep the name for
                                        // the next chip.
                                        CodeDataVolatileFlags = null;
                                        if (BackgroundWorkerData_ != null)
                                        {
                                            CodeData = BackgroundWorkerData_;
                                            CodeDataVolatileFlags = DataVolatileFlags_;
                                            if (AutoMode)
                                            {
                                                AutoLoadCode_PathFileName = pathFileName;
                                            }
                                            else
                                            {
                                                Code_PathFileName = pathFileName;

                                                ElapsedTime_ = DateTime.Now.Ticks;
                                            }
                                        }
                                        StopFlag = false;
                                        ReadWriteVerifyTread_.RunWorkerAsync();
                                        break;

                                    case BackgroundWorkerCommand.WriteEEPROM:
                                        // Same as for code, with EEPROMData and its marks; the
                                        // EEPROM write loop also uses these marks to skip bytes.
                                        EEPROMDataVolatileFlags = null;
                                        if (BackgroundWorkerData_ != null)
                                        {
                                            EEPROMData = BackgroundWorkerData_;
                                            EEPROMDataVolatileFlags = DataVolatileFlags_;
                                            if (AutoMode)
                                            {
                                                AutoLoadEEPROM_PathFileName = pathFileName;
                                            }
                                            else
                                            {
                                                EEPROM_PathFileName = pathFileName;
                                                ElapsedTime_ = DateTime.Now.Ticks;
                                            }
                                        }
                                        StopFlag = false;
                                        ReadWriteVerifyTread_.RunWorkerAsync();
                                        break;

                                    // Verifies need only a chip type; the images and marks are
                                    // those left by the last read or write.
                                    case BackgroundWorkerCommand.VerifyCode:
                                    case BackgroundWorkerCommand.VerifyEEPROM:
                                        switch (ProgrammerName)
                                        {
                                            case "AVR":
                                            case "Boot AVR":
                                                BackgroundWorker_ChipType_ = "AVR";
                                                StopFlag = false;
                                                break;
                                            case "PIC16":
                                                BackgroundWorker_ChipType_ = "PIC16";
                                                StopFlag = false;
                                                break;
                                            case "I2C EEPROM":
                                                BackgroundWorker_ChipType_ = "I2C EEPROM";
                                                StopFlag = false;
                                                break;
                                            default:
                                                StopFlag = true;
                                                break;
                                        }
                                        if (StopFlag)
                                        {
                                            err = " Unknown Programmer";
                                        }
                                        else
                                        {
                                            // Cleared just before the start so the count covers
                                            // only this verify.
                                            ByteCompared_ = 0;
                                            ReadWriteVerifyTread_.RunWorkerAsync();
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Shows the save dialog modally on the calling thread.
        /// </summary>
        private static DialogResult SaveDataDialogResult()
        {
            return SaveDataDialog_.ShowDialog();
        }
    }
}
