/*
 * Tests three helpers: an encryptor that writes an XML config to a file under a key and reads it
 * back, a lock that keeps resource.dat unwritable until it is disabled, and a text box that
 * refuses keystrokes outside its input type. Machine supplies scratch folders and returns the
 * titles gathered while its callback runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Westwind.Windows;
using daldarel;
using Xunit;

public class HelperClassTests
{
    [Theory]
    [InlineData("CONFIG_KEY")]
    [InlineData("key")]
    public void NcryptReadsBackWhatItWrote(string key)
    {
        string file = Path.Combine(Machine.NewFolder(), "cfig.dat");
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<config><adminPassword>s3cret</adminPassword></config>");
        ncrypt enc = new ncrypt();
        XmlDocument back = new XmlDocument();
        XmlDocument wrong = new XmlDocument();
        List<string> titles = Machine.Answering(null, () =>
        {
            enc.EncryptFile(ref doc, file, key);
            enc.DecryptFile(ref back, file, key);
            // With the wrong key, the test expects one "Error" title and an empty document. The
            // two correct-key calls add no titles.
            enc.DecryptFile(ref wrong, file, "wrong");
        });
        Assert.Equal(doc.OuterXml, back.OuterXml);
        Assert.Equal(new[] { "Error" }, titles);
        Assert.Null(wrong.DocumentElement);
    }

    [Fact]
    public void LockFilesHoldsResourceDatUntilDisabled()
    {
        string file = Path.Combine(Machine.NewFolder("daldarel"), "resource.dat");
        // The file must exist before lockFiles is built, because the next assertion expects it to
        // be locked already.
        File.WriteAllText(file, "");
        lockFiles locks = new lockFiles();
        Assert.Throws<IOException>(() => File.OpenWrite(file));
        locks.disableLocks();
        File.OpenWrite(file).Dispose();
    }

    // Raises the protected OnKeyPress and tells which keys it refuses
    private class KeyBox : wwTextBox
    {
        public string Refused(string keys)
        {
            string refused = "";
            foreach (char key in keys)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(key);
                OnKeyPress(e);
                // Handled marks a refused key. Refused keys are kept in input order.
                if (e.Handled)
                    refused += key;
            }
            return refused;
        }
    }

    [Theory]
    [InlineData(TextBoxInputTypes.Numeric, "/ apmx")]
    [InlineData(TextBoxInputTypes.Date, "x")]
    [InlineData(TextBoxInputTypes.Text, "")]
    public void WwTextBoxRestrictsKeysToItsInputType(TextBoxInputTypes type, string refused)
    {
        KeyBox box = new KeyBox();
        box.InputType = type;
        // Every type gets the same keys. Numeric refuses only "/", space, a, p, m and x, and keeps
        // digits, point, comma, minus and backspace.
        Assert.Equal(refused, box.Refused("0129.,-\b/ apmx"));
    }
}
