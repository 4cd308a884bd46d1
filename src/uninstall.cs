/*
 * Installs and uninstalls the ape application through the .NET Installer framework. Both Install
 * and Uninstall read the install folder from the registry and make it the current directory, so
 * the relative file names used later resolve there. Uninstall stops any running ape process and
 * decrypts cfig.dat with ncrypt. If the decrypted document has an adminPassword element, the user
 * must type that password into InputForm before removal goes on. The file also holds a text box
 * that filters keystrokes by input type, and a file-locking helper.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;



using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Configuration.Install;
using System.Security.Cryptography;

using System.Xml;
using System.Xml.Schema;

using Microsoft.Win32;

using Westwind.Windows;
using Westwind.Windows.Dialogs;

using daldarel;





/// <summary>
/// Marked with RunInstaller(true) so the installer framework discovers this class and runs its
/// overrides during setup and removal.
/// </summary>
[RunInstaller(true)]
public class MyInstallerClass : System.Configuration.Install.Installer
{
    private wwTextBox txtResult;


    // Constructor: Hooks up the commit events
    public MyInstallerClass()
    {
        this.Committed += new InstallEventHandler(MyInstaller_Committed);
        this.Committing += new InstallEventHandler(MyInstaller_Committing);
    }


    // Event Handler for Committing Event, writes two blank lines to the console
    private void MyInstaller_Committing(object sender, InstallEventArgs e)
    {
        Console.WriteLine("");
        Console.WriteLine("");
    }


    // Event Handler for Committed Event, writes two blank lines to the console
    private void MyInstaller_Committed(object sender, InstallEventArgs e)
    {
        Console.WriteLine("");
        Console.WriteLine("");
    }


    // Override Install to grant the Users group full access to the
    // application folder, then start the application and open the web site
    public override void Install(IDictionary savedState)
    {
        // The base installation runs first, so the registry key read below already exists when the
        // rest of this method runs.
        base.Install(savedState);

        // OpenSubKey returns null when the key is missing, so a missing key or path value throws
        // here and Install fails.
        RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\ape", true);
        string path = rk.GetValue("path").ToString();
        rk.Close();
        // Process.Start("ape.exe") further down uses a relative name that depends on this working
        // directory.
        Directory.SetCurrentDirectory(path);


        RegistryKey rk1 = Registry.LocalMachine.OpenSubKey("Software\\ape");
        // Quotes keep a folder path that contains spaces as a single argument to cacls.
        string quotedPath = "\"" + rk1.GetValue("path").ToString() + "\"";
        rk1.Close();
        try
        {
            Process p = new Process();
            p.StartInfo.FileName = "cacls.exe";
            // /T recurses into subfolders, /E edits the existing ACL instead of replacing it, and
            // /G Users:F grants full control.
            p.StartInfo.Arguments = quotedPath + " /T /E /G Users:F";
            p.Start();
            // Waiting here makes the permission change finish before the application is launched.
            p.WaitForExit();
            p.Close();
        }
        catch { }
        
        try
        { 
            // Any launch failure is swallowed, so Install still succeeds.
            Process.Start("ape.exe");
            Process.Start("explorer.exe", "http://www.vendor-site.example");
        }
        catch { }
    }


    // Override Commit, defers to the base implementation
    public override void Commit(IDictionary savedState)
    {
        base.Commit(savedState);
    }


    // Override Rollback, defers to the base implementation. This function is
    // called if a failure occurs during installation.
    public override void Rollback(IDictionary savedState)
    {
        base.Rollback(savedState);
    }

    /// <summary>
    /// The base uninstall runs before the password check below, and the check can still abort by
    /// throwing InstallException.
    /// </summary>
    public override void Uninstall(IDictionary savedState)
    {

        base.Uninstall(savedState);

        RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\ape", true);
        string path = rk.GetValue("path").ToString();
        rk.Close();
        Directory.SetCurrentDirectory(path);


        XmlDocument xmlDoc = new XmlDocument();
        ncrypt enc = new ncrypt();

        // Only the first matching process is killed. The two-second pause separates the kill from
        // reading the config file.
        Process[] procs = Process.GetProcessesByName("ape");
        if (procs.Length > 0)
            procs[0].Kill();
        System.Threading.Thread.Sleep(2000);
        // On any error DecryptFile shows a message and returns, leaving xmlDoc empty, so the root
        // check that follows aborts the uninstall.
        enc.DecryptFile(ref xmlDoc, "cfig.dat", "CONFIG_KEY");

        XmlNode root = xmlDoc.DocumentElement;
        // Each abort path restarts ape.exe from the install folder before it throws.
        if (root == null)
        {
            Directory.SetCurrentDirectory(path);
            Process.Start("ape.exe");
            throw new InstallException("Uninstall Aborted!");
        }
        XmlNode adminPasswordNode = root.SelectSingleNode("./adminPassword");
        // When the config has no adminPassword element, the method returns and the uninstall goes
        // ahead without a prompt.
        if (adminPasswordNode == null)
            return;
        // null here means the dialog was cancelled or closed. Pressing OK with an empty box gives
        // "" instead, which then goes to the comparison below.
        string passwd = InputForm.InputBox("Please enter the Administrative password", "Authentication", "");
        if (passwd == null)
        {
            MessageBox.Show("The Admin password is required for uninstall");
            Directory.SetCurrentDirectory(path);
            Process.Start("ape.exe");
            throw new InstallException("Uninstall Aborted!");
        }

        // Exact, case-sensitive comparison against the element's text.
        if (passwd != adminPasswordNode.InnerText)
        {
            MessageBox.Show("Password Incorrect!");
            Directory.SetCurrentDirectory(path);
            Process.Start("ape.exe");
            throw new InstallException("Uninstall Aborted!");
        }

        try { Process.Start("explorer.exe", "http://www.vendor-site.example"); }
        catch { }

    }


    // Entry point; does nothing
    public static void Main()
    {
    }


}

namespace daldarel
{
    /// <summary>
    /// Holds StreamReaders open on the listed files in the daldarel install folder.
    /// </summary>
    public class lockFiles
    { 
        private string[] fileList = new string[] {"resource.dat"};
        /// <summary>
        /// The reader array has five slots, so fileList can have at most five entries.
        /// </summary>
        private System.IO.StreamReader[] locks = new System.IO.StreamReader[5];

        public lockFiles() {
            createLocks();
        }
        //the following two methods are to lock the system critical files that malicious user may delete
        public bool createLocks() {
            // The folder comes from HKLM\Software\daldarel, and the constructor runs this, so
            // building the object throws if that key is absent.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\daldarel", true);
            String path = rk.GetValue("path").ToString();
            rk.Close();
            Directory.SetCurrentDirectory(path);
            
           
            int i = 0;
            foreach (string fileName in fileList) {
                // OpenText throws if a listed file does not exist in the folder.
                locks[i] = System.IO.File.OpenText(fileName);
                i++;
            }
            return true;
        }
        public bool disableLocks() {
            for (int i = 0; i < fileList.Length; i++, i++) {
                locks[i].Close();
            }
            return true;
        }
    }

    /// <summary>
    /// Encrypts and decrypts XML documents with RijndaelManaged, deriving the key from a password
    /// string.
    /// </summary>
    public class ncrypt
    {
        /// <summary>
        /// Default constructor for the ncrypt class object.
        /// </summary>
        public ncrypt()
        {
        }

        /// <summary>
        ///Encrypts and XML document into and encrypted file.
        /// </summary>
        /// <param name="xmlDoc">XML document to encrypt</param>
        /// <param name="fileOut">Name of the file where encrypted XML is stored</param>
        /// <param name="password">Encryption key. Cut or padded to 8 chars</param>
        public void EncryptFile(ref XmlDocument xmlDoc, string fileOut, string password)
        {
            try
            {
                // Sets the password to exactly 8 characters. Longer strings are cut, and shorter
                // ones get the digits 0, 1, 2… appended: "abc" becomes "abc01234".
                if (password.Length > 8)
                    password = password.Substring(0, 8);
                else if (password.Length < 8)
                {
                    int i = 8 - password.Length;
                    for (int j = 0; j < i; j++)
                        password += j;
                }
                System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
                // UTF-16 gives 2 bytes per character, so 8 characters make a 16-byte (128-bit)
                // key. The same array is also passed as the IV, which matches the default 16-byte
                // block size.
                byte[] key = ByteConverter.GetBytes(password);

                MemoryStream msOut = new MemoryStream();

                //saving XML(input parameter "xmlDoc"- which is the source of encryption) into MemoryStream
                xmlDoc.Save(msOut);

                using (FileStream fsOut = new FileStream(fileOut, FileMode.Create))
                {
                    //formating encrypting algorithm(RijndaelManaged). Encryption won't work otherwise
                    RijndaelManaged rijndaelCipher = new RijndaelManaged();
                    // DecryptFile must derive the key and IV the same way, or it cannot read this
                    // output.
                    CryptoStream csEncryptedOut = new CryptoStream(fsOut, rijndaelCipher.CreateEncryptor(key, key), CryptoStreamMode.Write);

                    //ncryption algorithm reads data in one byte past it is being told to, moving pointer just in case
                    msOut.Position = msOut.Position + 1;

                    //move pointer to the begining of character stream...
                    msOut.Position = 0;

                    //...writing one byte at the time into encrypted file(through Cryrpto stream) until reach beyond the end of the file
                    int data;
                    // Copies the serialized XML one byte at a time into the encrypting stream.
                    while ((data = msOut.ReadByte()) != -1)
                        csEncryptedOut.WriteByte((byte)data);
                    msOut.Close();
                    // Closing the CryptoStream writes the final padded block. Without it the file
                    // is truncated and cannot be decrypted.
                    csEncryptedOut.Close();
                    fsOut.Close();
                }
            }
            catch
            {
                MessageBox.Show("Encryption faild!", "Error");
            }
        }


        public void DecryptFile(ref XmlDocument xmlDoc, string fileIn, string password)
        {
            try
            {
                // Uses the same 8-character normalization as EncryptFile, so "CONFIG_KEY" is cut
                // to its first eight characters in both methods.
                if (password.Length > 8)
                    password = password.Substring(0, 8);
                else if (password.Length < 8)
                {
                    int i = 8 - password.Length;
                    for (int j = 0; j < i; j++)
                        password += j;
                }
                System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
                byte[] key = ByteConverter.GetBytes(password);


                using (FileStream fsIn = new FileStream(fileIn, FileMode.Open))
                {
                    //Create a new Rijndael object with the specified key 
                    //set the filestream
                    RijndaelManaged rijndaelCipher = new RijndaelManaged();
                    CryptoStream csDecryptedOut = new CryptoStream(fsIn, rijndaelCipher.CreateDecryptor(key, key), CryptoStreamMode.Read);


                    // Load reads the whole stream through the decryptor. A wrong key usually fails
                    // on padding or XML parsing, and the catch below handles it.
                    xmlDoc.Load(csDecryptedOut);

                    csDecryptedOut.Close();
                    fsIn.Close();
                }
            }
            catch
            {
                // Errors are reported only by this message box. The caller has to check xmlDoc to
                // tell whether decryption failed.
                MessageBox.Show("Decryption faild! Probably password is incorrect", "Error");

            }

        }
       
    }
}
namespace Westwind.Windows
{
    public enum TextBoxInputTypes
    {
        Text,
        Numeric,
        Date
    }

    /// <summary>
    /// Text box that can restrict input to numeric or date characters
    /// </summary>
    [ToolboxBitmap(typeof(TextBox))]
    [DefaultProperty("Text")]

    public class wwTextBox : TextBox
    {

        public wwTextBox()
        {
        }

        TextBoxInputTypes eInputType = TextBoxInputTypes.Text;

        #region Port Stuff
        protected Control ParentContainer=null;
        #endregion
        /// <summary>
        /// Setting the type also sets the alignment: Numeric right-aligns, and every other type
        /// left-aligns.
        /// </summary>
        public  TextBoxInputTypes InputType
        {
            get { return eInputType; }
            set 
            {
                eInputType = value;
                if (value == TextBoxInputTypes.Numeric)
                    this.TextAlign = HorizontalAlignment.Right;
                else
                    this.TextAlign = HorizontalAlignment.Left;
            }
        }
      


        #region InputType Processing
        /// <summary>
        /// Setting e.Handled to true stops the character from entering the text. In Text mode every
        /// key is accepted.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (eInputType == TextBoxInputTypes.Text)
                return;

            char lcKey = e.KeyChar;

            if (InputType == TextBoxInputTypes.Numeric)
            {
                // Numeric mode allows digits, '.', ',', '-' and backspace. For example, typing 'x'
                // is rejected.
                if ((lcKey < '0' || lcKey > '9') && lcKey != '.' && lcKey != ',' && lcKey != '-' && lcKey != (char)8)
                    e.Handled = true;
            }
            else if (InputType == TextBoxInputTypes.Date)
            {
                // Date mode also allows '/', space and lowercase 'a', 'p', 'm'. Uppercase 'A' or
                // 'P' is rejected.
                if ((lcKey < '0' || lcKey > '9') && lcKey != '.' && lcKey != ',' && lcKey != '-' && lcKey != '/' &&
                    lcKey != (char)8 && lcKey != ' ' && lcKey != 'a' && lcKey != 'p' && lcKey != 'm')
                    e.Handled = true;                
            }

        }
        #endregion

    
    }
}
namespace Westwind.Windows.Dialogs
{
    /// <summary>
    /// Small modal dialog that asks for one line of text
    /// </summary>
    public class InputForm : Form
    {
        private wwTextBox txtResult;

        /// <summary>
        /// Builds the dialog in code: a label, a filtering text box with the default text, and OK
        /// and Cancel buttons, each with a fixed pixel position.
        /// </summary>
        private InputForm(string message, string caption, string defaultText)
        {
            Label lblMessage = new Label();
            lblMessage.Text = message;
            lblMessage.SetBounds(12, 12, 300, 20);

            txtResult = new wwTextBox();
            txtResult.Text = defaultText;
            txtResult.SetBounds(12, 36, 300, 20);

            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(156, 68, 75, 23);

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(237, 68, 75, 23);

            this.Text = caption;
            this.ClientSize = new Size(324, 103);
            this.Controls.AddRange(new Control[] { lblMessage, txtResult, btnOk, btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            // With these two settings, Enter triggers OK and Escape triggers Cancel, which sets
            // the DialogResult that InputBox checks.
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Shows the dialog and returns the text entered, or null when it is cancelled or closed
        /// </summary>
        public static string InputBox(string message, string caption, string defaultText)
        {
            // The using block disposes the form after the text has been read from txtResult.
            using (InputForm form = new InputForm(message, caption, defaultText))
            {
                // Any result other than OK, including closing the window, returns null.
                if (form.ShowDialog() != DialogResult.OK)
                    return null;
                return form.txtResult.Text;
            }
        }
    }
}
