using System;
using System.IO;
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
        public static readonly string Port = Environment.GetEnvironmentVariable("COMPROG_PORT") ?? "/dev/ttyS80";
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "comprog-tests-" + Environment.GetEnvironmentVariable("USER"));

        public static ComProgForm Form
        {
            get
            {
                if (form_ == null)
                {
                    ManualResetEvent loaded = new ManualResetEvent(false);
                    Thread ui = new Thread(() =>
                    {
                        ComProgForm form = new ComProgForm();
                        form.Shown += (s, e) => { form_ = form; loaded.Set(); };
                        Application.Run(form);
                    });
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.IsBackground = true;
                    ui.Start();
                    Assert.True(loaded.WaitOne(30000), "main form did not start");
                    Directory.CreateDirectory(Dir);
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
            Ui(() => { m.Invoke(Form, new object[] { sender, e }); });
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
        /// Presses a button ( its handler ), answers the file dialog it opens with File_ ( null:
        /// Cancel ), waits until the job ends and returns what it added to the trace.
        /// </summary>
        public static string Press(string handler, string File_ = null, Action<string> DuringJob_ = null)
        {
            Timer answer = null;
            Ui(() =>
            {
                answer = new Timer();
                answer.Interval = 200;
                answer.Tick += (s, e) => AnswerFileDialog(File_, answer);
                answer.Start();
            });
            string trace = TraceOf(() =>
            {
                Call(handler);
                DateTime end = DateTime.Now.AddMinutes(5);
                while (Ui(() => Field<Button>("StopButton").Enabled && !Field<Button>("ComPortOpenButton").Enabled) && DateTime.Now < end)
                {
                    if (DuringJob_ != null) DuringJob_(Trace);
                    Thread.Sleep(50);
                }
            });
            Ui(() => answer.Dispose());
            return trace;
        }

        static void AnswerFileDialog(string File_, Timer Timer_)
        {
            foreach (string name in new[] { "SaveDataDialog_", "LoadDataDialog_" })
            {
                FileDialog dialog = (FileDialog)typeof(ComProgExe).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Form dialogForm = (Form)typeof(CommonDialog).GetField("form", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                if (dialogForm == null || !dialogForm.Visible)
                {
                    continue;
                }
                Timer_.Stop();
                if (File_ == null)
                {
                    DialogField<Button>(dialog, "cancelButton").PerformClick();
                }
                else
                {
                    DialogField<ComboBox>(dialog, "fileNameComboBox").Text = File_;
                    DialogField<Button>(dialog, "openSaveButton").PerformClick();
                }
            }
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

        /// <summary>A new path in the test folder ( the save dialog would ask before overwriting ).</summary>
        public static string NewFile(string extension)
        {
            return Path.Combine(Dir, Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
        }
    }
}
