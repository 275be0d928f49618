/*
 * Extension methods on LamaMainParser that load the XML file at the configured path and pass it to
 * LicenseXmlParser to read or replace the license node.
 */
using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;
using LayerManager.Parser;

namespace LayerManagerUI.License
{
    internal static class LicenseMainParser
    {
        // Expected Structure
        // /Lama/LamaLicense

        // 1. LAMA LAMALICENSE
        // 1.1 Main Read
        internal static LamaLicense ReadLamaLicense(this LamaMainParser lamaMainParser)
        {
            // Null only when the file cannot be loaded; a file without the license node still
            // yields a license whose key is the empty default.
            if (XmlHelpers.TryLoadXmlDoc(LamaDoc.Instance.Settings.LamaFilePath, out var xmlDoc))
            {
                var lmLicense = new LamaLicense();
                var xmlLicenseParser = new LicenseXmlParser();
                xmlLicenseParser.ReadLamaLicense(lmLicense, xmlDoc);
                return lmLicense;
            }
            return null;
        }
        // 1.2 Main Write
        internal static void WriteLamaLicense(this LamaMainParser lamaMainParser, LamaLicense lmLicense)
        {
            // Nothing is written unless the configured path is a valid Lama file; writing replaces
            // the node and saves the whole document back to the same path.
            if (!MiscHelpers.IsValidLamaFilePath(LamaDoc.Instance.Settings.LamaFilePath))
                return;

            XmlHelpers.TryLoadXmlDoc(LamaDoc.Instance.Settings.LamaFilePath, out var xmlDoc);
            var xmlLicenseParser = new LicenseXmlParser();
            xmlLicenseParser.WriteLamaLicense(lmLicense, xmlDoc);
            xmlDoc.Save(LamaDoc.Instance.Settings.LamaFilePath);
        }
    }
}
