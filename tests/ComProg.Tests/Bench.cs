using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using System.Windows.Forms;
using ComProg;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComProg.Tests
{
    /// <summary>
    /// Runs the program's main form on its own UI thread, as Program.Main does, and works it as a
    /// user would: menu and button handlers, the port list, file dialogs and the trace box.
    /// The device stand-in must be preloaded (README); its port is COMPROG_PORT or /dev/ttyS80.
    /// </summary>
    internal static class Bench
    {
        static ComProgForm form_;
        static string startError_;
        static Form answered_;
        public static readonly string Port = Environment.GetEnvironmentVariable("COMPROG_PORT") ?? "/dev/ttyS80";
        public static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "comprog-tests-" + Environment.GetEnvironmentVariable("USER"))).FullName;

        public static ComProgForm Form
        {
            get
            {
                if (form_ == null)
                {
                    Assert.True(startError_ == null, startError_);
                    ManualResetEvent loaded = new ManualResetEvent(false);
                    Thread ui = new Thread(() =>
                    {
                        try
                        {
                            // ComProgExe's static file dialogs belong to the UI thread, as in the program.
                            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ComProgExe).TypeHandle);
                            ComProgForm form = new ComProgForm();
                            form.Shown += (s, e) => { form_ = form; loaded.Set(); };
                            Application.Run(form);
                        }
                        catch (Exception e)
                        {
                            startError_ = "main form did not start: " + e.Message;
                            loaded.Set();
                        }
                    });
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.IsBackground = true;
                    ui.Start();
                    if (!loaded.WaitOne(30000)) startError_ = "main form did not start";
                    Assert.True(startError_ == null, startError_);
                }
                return form_;
            }
        }

        public static T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }
        public static void Ui(Action a) { Form.Invoke(a); }

        public static T Field<T>(string name)
        {
            return (T)typeof(ComProgForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>Calls a handler of the form ( menu: EventArgs, button: MouseEventArgs ) on its thread.</summary>
        public static void Call(string handler, object sender = null)
        {
            MethodInfo m = typeof(ComProgForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            object e = m.GetParameters()[1].ParameterType == typeof(MouseEventArgs)
                ? new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) : EventArgs.Empty;
            IAsyncResult done = Form.BeginInvoke((Action)(() => m.Invoke(Form, new object[] { sender, e })));
            if (!done.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(5)))
            {
                // A dialog nobody answers would hold the UI thread for good: close it and fail.
                Form.BeginInvoke((Action)(() => { foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form_).ToArray()) open.Close(); }));
                done.AsyncWaitHandle.WaitOne(60000);
                Assert.Fail(handler + " did not return: a dialog stayed open");
            }
            Form.EndInvoke(done);
        }

        public static string Trace { get { return Ui(() => ComProgForm.refTraceRichTextBox.Text); } }

        /// <summary>Text added to the trace box while Action_ ran.</summary>
        public static string TraceOf(Action Action_)
        {
            int mark = Trace.Length;
            Action_();
            return Trace.Substring(mark);
        }

        /// <summary>Selects a programmer: "AVR", "PIC", "BootAVR" or "I2C" ( its menu handler ).</summary>
        public static void Select(string programmer)
        {
            ClosePort();
            SelectPort();
            string handler = programmer == "BootAVR" ? "BootAVRtoolStripMenuItem_Click"
                           : programmer == "I2C" ? "i2CEEPROMToolStripMenuItem_Click"
                           : "ComProg" + programmer + "ToolStripMenuItem_Click";
            Call(handler);
        }

        /// <summary>Chooses the target ( COMPROG_TARGET ) and presses Open Port on the stand-in's port.</summary>
        public static string OpenPort(string target)
        {
            ClosePort();
            Environment.SetEnvironmentVariable("COMPROG_TARGET", target);
            SelectPort();
            return TraceOf(() => Call("ComPortOpenButton_MouseDown"));
        }

        /// <summary>Picks the stand-in's port in the port list ( its settings are kept per port ).</summary>
        public static void SelectPort()
        {
            ComboBox ports = Field<ComboBox>("ComPortComboBox");
            Ui(() => { ports.SelectedItem = Port; });
            Assert.Equal(Port, Ui(() => (string)ports.SelectedItem));
        }

        public static void ClosePort()
        {
            if (Ui(() => Field<Button>("ComPortOpenButton").Text) == "Close Port")
            {
                Call("ComPortOpenButton_MouseDown");
            }
        }

        /// <summary>
        /// Presses a button ( its handler ), answers the file dialogs it opens in turn with Files_
        /// ( past the last, or null: Cancel ), waits until no job runs and returns what it added
        /// to the trace.
        /// </summary>
        public static string Press(string handler, params string[] Files_)
        {
            FieldInfo worker = typeof(ComProgExe).GetField("ReadWriteVerifyTread_", BindingFlags.NonPublic | BindingFlags.Static);
            int next = 0;
            Timer answer = null;
            Ui(() =>
            {
                answer = new Timer();
                answer.Interval = 200;
                answer.Tick += (s, e) => { if (AnswerFileDialog(Files_ != null && next < Files_.Length ? Files_[next] : null)) next++; };
                answer.Start();
            });
            string trace = TraceOf(() =>
            {
                Call(handler);
                while (!Ui(() => ComProgExe.StopFlag && !(worker.GetValue(null) is System.ComponentModel.BackgroundWorker w && w.IsBusy)))
                {
                    Thread.Sleep(50);
                }
            });
            Ui(() => answer.Dispose());
            return trace;
        }

        /// <summary>Answers the open file dialog, if there is one, with File_ ( null: Cancel ).</summary>
        static bool AnswerFileDialog(string File_)
        {
            foreach (string name in new[] { "SaveDataDialog_", "LoadDataDialog_" })
            {
                FileDialog dialog = (FileDialog)typeof(ComProgExe).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Form dialogForm = (Form)typeof(CommonDialog).GetField("form", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                // A dialog answered already stays visible for a moment while it closes.
                if (dialogForm == null || !dialogForm.Visible || dialogForm == answered_)
                {
                    continue;
                }
                answered_ = dialogForm;
                EventHandler hidden = null;
                hidden = (s, e) => { if (!dialogForm.Visible) { answered_ = null; dialogForm.VisibleChanged -= hidden; } };
                dialogForm.VisibleChanged += hidden;
                if (File_ == null)
                {
                    DialogField<Button>(dialog, "cancelButton").PerformClick();
                }
                else
                {
                    DialogField<ComboBox>(dialog, "fileNameComboBox").Text = File_;
                    DialogField<Button>(dialog, "openSaveButton").PerformClick();
                }
                return true;
            }
            return false;
        }

        static T DialogField<T>(FileDialog Dialog_, string Name_)
        {
            return (T)typeof(FileDialog).GetField(Name_, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Dialog_);
        }

        /// <summary>
        /// Works the next dialog of type TForm that the UI thread shows with Action_ ( which should
        /// close it ); call before the handler that shows it.
        /// </summary>
        public static void OnDialog<TForm>(Action<TForm> Action_) where TForm : Form
        {
            Ui(() =>
            {
                Timer timer = new Timer();
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open is TForm && open.Visible)
                        {
                            timer.Dispose();
                            Action_((TForm)open);
                            return;
                        }
                    }
                };
                timer.Start();
            });
        }

        /// <summary>A control of a dialog by its name.</summary>
        public static T Control<T>(Form Form_, string Name_) where T : Control
        {
            return (T)Form_.Controls.Find(Name_, true)[0];
        }

        /// <summary>Presses a dialog's button through its MouseDown handler, as a click does.</summary>
        public static void Click(Form Form_, string Handler_)
        {
            Form_.GetType().GetMethod(Handler_, BindingFlags.NonPublic | BindingFlags.Instance)
                 .Invoke(Form_, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        }

        /// <summary>Answers the next message box with its button Text_.</summary>
        public static void OnMessageBox(string Text_)
        {
            Ui(() =>
            {
                Timer timer = new Timer();
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToArray())
                    {
                        timer.Dispose();
                        box.Controls.OfType<Button>().First(b => b.Text == Text_).PerformClick();
                    }
                };
                timer.Start();
            });
        }

        public static byte[] Pattern(int n, int seed)
        {
            byte[] data = new byte[n];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>Data_ padded with erased bytes to Size_.</summary>
        public static byte[] Padded(byte[] Data_, int Size_)
        {
            return Data_.Concat(Enumerable.Repeat((byte)0xFF, Size_ - Data_.Length)).ToArray();
        }

        public static string BinFile(params byte[] Data_)
        {
            string file = NewFile(".bin");
            File.WriteAllBytes(file, Data_);
            return file;
        }

        /// <summary>Runs a read job into a new file and returns the file's bytes.</summary>
        public static byte[] ReadBack(string Handler_, string Extension_ = ".bin")
        {
            string file = NewFile(Extension_);
            Assert.Contains(" - Ok", Press(Handler_, file));
            return File.ReadAllBytes(file);
        }

        /// <summary>Write Auto - Configuration: sets the steps, with verify, and presses its button.</summary>
        public static void SetWriteAuto(bool Erase_, bool Code_, bool EEPROM_, bool Fuse_, bool Lock_)
        {
            OnDialog<WriteAllSetupForm>(f =>
            {
                Control<CheckBox>(f, "ChipEraseCheckBox").Checked = Erase_;
                Control<CheckBox>(f, "WriteCodeCheckBox").Checked = Code_;
                Control<CheckBox>(f, "WriteEEPROMCheckBox").Checked = EEPROM_;
                Control<CheckBox>(f, "WriteFuseCheckBox").Checked = Fuse_;
                Control<CheckBox>(f, "WriteLockCheckBox").Checked = Lock_;
                Control<CheckBox>(f, "VerifyAllCheckBox").Checked = true;
                Click(f, "WriteAllFormButton_MouseDown");
            });
            Call("WriteAllToolStripMenuItem_Click");
        }

        /// <summary>
        /// Read Fuse, then Chip Lock: selects Index_ in the box Box_, sets and writes it; returns
        /// the text the box opened on.
        /// </summary>
        public static string WriteLock(string Box_, int Index_)
        {
            string opened = null;
            Press("ReadFuseButton_MouseDown");
            OnDialog<ChipLockForm>(f =>
            {
                ComboBox box = Control<ComboBox>(f, Box_);
                opened = (string)box.SelectedItem;
                box.SelectedIndex = Index_;
                Click(f, "ChipLockSetButton_MouseDown");
            });
            Call("ChipLockToolStripMenuItem_Click");
            Assert.Contains("Write Lock - Ok", Press("WriteLockButton_MouseDown"));
            return opened;
        }

        /// <summary>
        /// Turns Terminal Mode on, gives the target the UART text Text_ ( COMPROG_TERMINAL ) and
        /// opens the port with Open_; returns the trace of the next moments.
        /// </summary>
        public static string TerminalMode(string Text_, Action Open_)
        {
            string file = NewFile(".txt");
            File.WriteAllText(file, Text_ + "\r\n");
            Environment.SetEnvironmentVariable("COMPROG_TERMINAL", file);
            ToolStripMenuItem terminal = Field<ToolStripMenuItem>("TerminalModeToolStripMenuItem");
            try
            {
                Ui(() => terminal.Checked = true);
                return TraceOf(() => { Open_(); Thread.Sleep(1500); });
            }
            finally
            {
                Ui(() => terminal.Checked = false);
                Environment.SetEnvironmentVariable("COMPROG_TERMINAL", null);
            }
        }

        /// <summary>A new path in the test folder ( the save dialog would ask before overwriting ).</summary>
        public static string NewFile(string extension)
        {
            return Path.Combine(Dir, Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
        }
    }
}
