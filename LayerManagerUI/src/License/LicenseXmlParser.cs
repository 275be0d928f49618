/*
 * Maps LamaLicense.LicenseKey to the LicenseKey attribute of the /Lama/LamaLicense node. Writing
 * deletes and recreates that node, while reading takes the first LamaLicense element anywhere in
 * the document.
 */
using LayerManager.Helpers;
using System.Linq;
using System.Xml;

namespace LayerManagerUI.License
{
    internal class LicenseXmlParser
    {
        // Struktur
        // /Lama/LamaLicense
        internal LicenseXmlParser()
        { }


        // 1. LamaLicense
        // 1.1 PARSING
        // 1.1.1 WRITE

        // Writer
        // Attribute "LicenseKey"
        internal bool WriteLamaLicense(LamaLicense lmLicense, XmlDocument xmlDoc)
        {
            // A null license writes nothing and returns false.
            if (lmLicense == null)
                return false;

            // 1. Delete
            // /Lama/LamaLicense
            XmlHelpers.DeleteSingleNode(xmlDoc, "/Lama/LamaLicense");

            // 2. Write
            
            // 2.1 Lama
            XmlNode lamaNode = XmlHelpers.GetOrCreateNode(xmlDoc, "Lama");

            // 2.2 LamaLicense
            XmlNode licenseNode = XmlHelpers.GetOrCreateNode(xmlDoc, "LamaLicense", lamaNode);

            // The attribute value comes from LicenseKey, so that property must not be null here.
            XmlAttribute licenseAttribute = xmlDoc.CreateAttribute("LicenseKey");
            licenseAttribute.Value = lmLicense.LicenseKey.ToString();
            licenseNode.Attributes.Append(licenseAttribute);

            return true;
        }

        // 1.1.2 READ
        // Reader
        internal bool ReadLamaLicense(LamaLicense lmLicense, XmlDocument xmlDoc)
        {
            // An empty document or a missing node returns false and leaves the key at its current
            // value.
            if (xmlDoc.DocumentElement == null)
                return false;

            XmlNode licenseNode = xmlDoc.SelectSingleNode("//LamaLicense");
            if (licenseNode == null)
                return false;

            // A node without the attribute gives an empty key rather than null.
            lmLicense.LicenseKey = licenseNode.Attributes["LicenseKey"]?.Value ?? string.Empty;
            return true;
        }
    }
}
