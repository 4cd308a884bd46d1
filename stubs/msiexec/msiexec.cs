// Stand-in for Windows Installer. "msiexec /i FOLDER" records FOLDER as the install folder and
// hands the install on to Mono's installutil.exe; "msiexec /x" runs the installer class's Uninstall.
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

public class msiexec
{
    public static int Main(string[] args)
    {
        if (args[0] == "/x")
        {
            try
            {
                new MyInstallerClass().Uninstall(new Hashtable());
            }
            catch (InstallException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }

        RegistryKey rk = Registry.LocalMachine.CreateSubKey("Software\\ape");
        rk.SetValue("path", Path.GetFullPath(args[1]));
        rk.Close();

        // installutil takes any argument that starts with "/" for an option: give it a relative name
        ProcessStartInfo info = new ProcessStartInfo("mono");
        info.Arguments = "\"" + Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe") + "\" uninstall.exe";
        info.WorkingDirectory = Path.GetDirectoryName(typeof(MyInstallerClass).Assembly.Location);
        info.UseShellExecute = false;
        Process p = Process.Start(info);
        p.WaitForExit();
        return p.ExitCode;
    }
}
