using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Westwind.Windows;
using Westwind.Windows.Dialogs;
using daldarel;
using Xunit;

// The tests share the registry, the current folder and the open forms of one process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Machine
{
    // Keeps Mono's HKEY_LOCAL_MACHINE in a temporary folder, before the first registry use
    static Machine()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
    }

    // Makes an empty temporary folder and records it as value "path" of HKLM\Software\NAME
    public static string NewFolder(string name = null)
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        if (name != null)
            Registry.LocalMachine.CreateSubKey("Software\\" + name).SetValue("path", folder);
        return folder;
    }

    // Writes the throwaway application: ape.exe, which leaves the file "started" in its folder
    public static void WriteApe(string folder)
    {
        string ape = Path.Combine(folder, "ape.exe");
        File.WriteAllText(ape, "#!/bin/sh\ntouch started\n");
        Process.Start("chmod", "+x " + ape).WaitForExit();
    }

    // Whether the throwaway application started within five seconds
    public static bool ApeStarted(string folder)
    {
        string mark = Path.Combine(folder, "started");
        for (int i = 0; i < 50 && !File.Exists(mark); i++)
            Thread.Sleep(100);
        return File.Exists(mark);
    }

    // Runs job while a timer answers the forms that it opens: the InputForm gets text and OK
    // (Cancel when text is null), any other form is closed; returns the titles of the forms answered
    public static List<string> Answering(string text, Action job)
    {
        List<Form> answered = new List<Form>();
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
        {
            timer.Interval = 200;
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !answered.Contains(f));
                if (form == null)
                    return;
                answered.Add(form);
                if (!(form is InputForm))
                    form.Close();
                else if (text == null)
                    form.CancelButton.PerformClick();
                else
                {
                    form.Controls.OfType<wwTextBox>().Single().Text = text;
                    form.AcceptButton.PerformClick();
                }
            };
            timer.Start();
            job();
        }
        return answered.ConvertAll(f => f.Text);
    }
}

public class InstallerTests
{
    // Install folder with the application and its settings, recorded as the setup does
    private static string InstallFolder(string settings)
    {
        string folder = Machine.NewFolder("ape");
        Machine.WriteApe(folder);
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(settings);
        new ncrypt().EncryptFile(ref doc, Path.Combine(folder, "cfig.dat"), "CONFIG_KEY");
        return folder;
    }

    [Fact]
    public void InstallStartsTheApplicationFromTheRecordedFolder()
    {
        string folder = InstallFolder("<config/>");
        MyInstallerClass installer = new MyInstallerClass();
        Hashtable state = new Hashtable();
        installer.Install(state);
        installer.Commit(state);
        Assert.True(Machine.ApeStarted(folder));
    }

    [Fact]
    public void UninstallAsksForTheAdminPassword()
    {
        string folder = InstallFolder("<config><adminPassword>s3cret</adminPassword></config>");
        List<string> titles = Machine.Answering("s3cret", () => new MyInstallerClass().Uninstall(new Hashtable()));
        Assert.Equal(new[] { "Authentication" }, titles);
        Assert.False(File.Exists(Path.Combine(folder, "started")));
    }

    [Theory]
    [InlineData("wrong", false)]
    [InlineData(null, false)]
    [InlineData("s3cret", true)]
    public void UninstallAbortsAndRestartsTheApplication(string answer, bool unreadable)
    {
        string folder = InstallFolder("<config><adminPassword>s3cret</adminPassword></config>");
        if (unreadable)
            File.WriteAllText(Path.Combine(folder, "cfig.dat"), "not encrypted");
        List<string> titles = Machine.Answering(answer, () =>
        {
            InstallException ex = Assert.Throws<InstallException>(() => new MyInstallerClass().Uninstall(new Hashtable()));
            Assert.Equal("Uninstall Aborted!", ex.Message);
        });
        Assert.Equal(unreadable ? 1 : 2, titles.Count);
        Assert.True(Machine.ApeStarted(folder));
    }

    [Fact]
    public void UninstallWithoutAdminPasswordDoesNotAsk()
    {
        InstallFolder("<config/>");
        Assert.Empty(Machine.Answering("", () => new MyInstallerClass().Uninstall(new Hashtable())));
    }
}
