/*
 * Lets only one copy run by holding a mutex named after the product; the first launch runs the
 * main window with its arguments. A later launch reads the running window's handle from the
 * registry, passes its own arguments through the registry and signals that window, restores a
 * missing tray icon and, when given no arguments, brings the window forward.
 */
using System;
using System.Media;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using System.Management;

namespace CryptionTool
{
    public class WrongKeyException : Exception
    {
        public WrongKeyException(string Message)
            : base(Message)
        {
        }
    }

    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// with parameters passed in here.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string commandLine = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                if (args != null && args.Length > 0)
                {
                    // join by lines
                    commandLine = String.Join("\n", args);
                    // Two arguments a and b become "a\nb\n"; with none, commandLine stays null,
                    // which the later branches treat as no arguments.
                    commandLine += "\n";
                }
            }
            catch (Exception)
            {
            }
            Mutex appMutex = new Mutex(false, Application.ProductName);
            // A zero timeout returns at once; true means this process now owns the mutex and is
            // the first copy.
            if (appMutex.WaitOne(0, false))
            {
                Environment.CurrentDirectory = @"c:\";// default working directory
                Application.Run(new MainForm(commandLine));
            }
            else
            {
                IntPtr existedWindowHandle =
                    (IntPtr)Convert.ToInt32(MainForm.ReadRegisterKey("MAINFORM_HANDLE"));
                
                if(!String.IsNullOrEmpty(commandLine))
                {
                    // The arguments are stored before the signal is sent, so they are already in
                    // the registry when the running window is signalled.
                    MainForm.WriteRegisterKey("CMD_LINE_PARAMETERS", commandLine);
                    MainForm.SendParas(existedWindowHandle);
                }

                if (!Common.CryptionToolTrayIconIsExisted(ZipConstants.FORM_TITLE))
                {
                    MainForm.RenewTrayIcon(existedWindowHandle);
                }


                if (String.IsNullOrEmpty(commandLine))
                {
                    existedWindowHandle =
                        (IntPtr)Convert.ToInt32(MainForm.ReadRegisterKey("MAINFORM_HANDLE"));
                    MainForm.ShowMainform(existedWindowHandle);
                }
            }
            // Keeps the mutex reachable until Main ends, so ownership lasts through the whole of
            // Application.Run.
            GC.KeepAlive(appMutex);
            appMutex.Close();
        }
    }
}
