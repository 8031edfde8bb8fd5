/*
 * Starts the application as a single instance and installs global exception handlers that report
 * errors and then call Util.FindAndKillFFMpeg. Main registers both handlers, then hands the
 * command line to SingleInstanceController, whose framework base either shows frmMain or, when
 * another copy is already running, passes the new command line to the running copy. In the running
 * copy, one argument holding '*'-separated paths is split and sent to frmMain.LoadArgs. An
 * exception thrown out of Run is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;
namespace LanleRo
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            // Both handlers are attached before the controller runs, so errors raised while the
            // main form is being built are reported too.
            AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);  
            Application.ThreadException +=new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            String[] arguments = Environment.GetCommandLineArgs();

            // With IsSingleInstance set, a second launch gives its command line to the running
            // copy's StartupNextInstance event instead of opening another window.
            SingleInstanceController controller = new SingleInstanceController();
            try
            {
                controller.Run(arguments);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }           
        }
        //Global exception handler for threads in the app domain
        public static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                MessageBox.Show("Fatal Error!\n\n" +ex.Message, "Oopsie!", MessageBoxButtons.OK, MessageBoxIcon.Error);    
            }
            finally
            {
                // Placed in finally so Util.FindAndKillFFMpeg still runs when showing the message
                // throws.
                Util.FindAndKillFFMpeg();
            }
        }

        //Global exception handler for threads in the application
        public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                MessageBox.Show("Fatal Error! \n\n" + e.Exception.Message, "Oopsie!", MessageBoxButtons.OK, MessageBoxIcon.Error);    
            }
            finally
            {
                Util.FindAndKillFFMpeg();
            }
        }
    }

    public class SingleInstanceController : WindowsFormsApplicationBase
    {
        public SingleInstanceController()
        {
            IsSingleInstance = true;
            StartupNextInstance += new StartupNextInstanceEventHandler(this_StartupNextInstance);
        }

        private void this_StartupNextInstance(object sender, StartupNextInstanceEventArgs e)
        {
            try
            {
                // Only the second element is read. For example, "C:\My%20Clips\a.avi*C:\b.mp4"
                // becomes the two paths "C:\My Clips\a.avi" and "C:\b.mp4". When there are too few
                // arguments, or MainForm is not a frmMain, the exception is swallowed by the empty
                // catch.
                frmMain mainWindow = MainForm as frmMain;
                String[] arguments = new string[e.CommandLine.Count];
                e.CommandLine.CopyTo(arguments, 0);
                String arg = arguments[1];
                  arg = arg.Replace("%20", " ");   
               String[] files = arg.Split('*');                
               mainWindow.LoadArgs(files);
            }
            catch
            {
            }       
        }

        protected override void OnCreateMainForm()
        {        
            // The framework shows the form assigned here, and this_StartupNextInstance casts it
            // back to frmMain.
            MainForm = new frmMain();            
        }       
    }
}
