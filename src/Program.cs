using System;
using System.Windows.Forms;



namespace ComProg
{
    static class Program
    {
        

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // An exception that escapes the form is shown, and the process ends with exit code 1.
            try
            {
                Application.Run(new ComProgForm());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "COM Programmer");
                Environment.ExitCode = 1;
            }
        }


        



    }
}
