// Example of daldarel.ncrypt, and how to make the settings file that Uninstall reads:
// "example SETTINGS.xml OUT" encrypts the XML file into OUT as the application keeps its
// cfig.dat, then reads OUT back and prints it.
using System;
using System.Xml;
using daldarel;

public class example
{
    public static void Main(string[] args)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(args[0]);
        ncrypt enc = new ncrypt();
        enc.EncryptFile(ref doc, args[1], "CONFIG_KEY");

        XmlDocument back = new XmlDocument();
        enc.DecryptFile(ref back, args[1], "CONFIG_KEY");
        Console.WriteLine(back.OuterXml);
    }
}
