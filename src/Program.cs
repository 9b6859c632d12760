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

            // Any exception that escapes the form is swallowed, so the process ends quietly with
            // no error dialog.
            try
            {
                Application.Run(new ComProgForm());
            }
            catch
            {
            }
        }


        



    }
}
