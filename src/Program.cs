/*
 * The entry point either hashes one file for the console or starts the configuration window. A
 * first argument of /hash prints "name|md5" for the path given as the second argument and exits.
 * With /install or /remove, TARSConfig is constructed in that mode but no message loop starts.
 * With no argument or any other argument, the window opens.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace TARS_Config
{
    static class Program
    {
        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool AttachConsole(int dwProcessId);

        private const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()  
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string[] args;
            PluginArgs pluginArg = PluginArgs.doNothing;

            args = Environment.GetCommandLineArgs();

            if (args.Length > 1)
            {
                // Attaches to the console of the launching process so Console.WriteLine output
                // reaches it; the result is ignored.
                AttachConsole(ATTACH_PARENT_PROCESS);

                if (args[1] == "/hash")
                {
                    try
                    {
                        // With no second argument this indexing throws, and the catch reports it
                        // in a message box.
                        string path = args[2];
                        FileSpec fs = new FileSpec(path);
                        Console.WriteLine(fs.getName() + "|" + fs.getMD5() + "\r\n");	//We use | instead of , because paths can contain a , but will not have a |
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("An exception occurred in command-line mode: " + e.Message);
                    }
                    return;
                }
                else if (args[1] == "/install")
                {
                    pluginArg = PluginArgs.install;
                }
                else if (args[1] == "/remove")
                {
                    pluginArg = PluginArgs.remove;
                }
            }
            try
            {
                TARSConfig config = new TARSConfig(pluginArg);
                if (pluginArg == PluginArgs.doNothing)
                {
                    // Only the doNothing mode reaches the message loop, and it runs a TARSConfig
                    // built here rather than the one created just above.
                    Application.Run(new TARSConfig(pluginArg));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("The TARS Control panel encountered an unhandled exception and needs to stop.\n\n" + e.Message);
                Application.Exit();
            }
        }
    }
}
