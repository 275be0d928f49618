using LayerManager.Data;
using LayerManager.Helpers;
using System;

namespace LayerManagerUI.License
{
    /// <summary>
    /// Holds one key read from the project file and checks it through a LicenseParser of its own.
    /// </summary>
    internal class LamaLicense
    {
        // 1. Fields
        internal string LicenseKey { get; set; }

        // String parser -> f(key) -> ...
        private LicenseParser LicenseParser = new LicenseParser();

        // 2. Constructors
        internal LamaLicense()
        {
            LicenseKey = String.Empty; ;
        }
        internal LamaLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }

        // 3. Methods
        internal bool CheckLicenseKey() { return CheckLicenseKey(true); }
        internal bool CheckLicenseKey(bool allowActivate)
        {
            // A malformed key fails at once with no online call.
            if (!DataHelpers.IsKey(LicenseKey))
                return false;

            // We only test if the files are the same when using CheckLicenseKey()
            // Otherwise when testing a new license, this license is not saved within the original doc
            // So they are definitely not the same
            var current = LicenseParser.GetLicenseKey();
            // The current manager key is empty unless activation succeeded in this parser, so the
            // first check always activates when allowed.
            if (LicenseKey == current && LicenseParser.IsValidLicense())
                return true;

            return allowActivate ? LicenseParser.TryActivateLicense(LicenseKey) : false;
        }

        internal bool TryGetExpiryDate(out DateTime expiryDate)
        {
            return LicenseParser.TryGetExpiryDateTime(out expiryDate);
        }

        /// <summary>
        /// Data with more than two element tables is refused; null data or no element tables
        /// passes.
        /// </summary>
        internal bool CheckLamaData(LamaData lmData)
        {
            if (lmData != null)
            {
                var elTables = lmData.LamaTables.RhinoElementTables();
                if (elTables?.Count > 2)
                    return false;
            }

            return true;
        }
    }
}
