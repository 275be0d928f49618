/*
 * Wraps the LicenseSpring license manager: each new instance takes the manager from
 * LicenseManager.GetInstance and initializes it with the configuration. The private IsValidKey
 * flag starts false and only TryActivateLicense sets it. IsValidLicense and GetLicenseKey both
 * return their failure values while it is false, so a fresh instance reports no key and no valid
 * license until an activation through it succeeds.
 */
using LicenseSpring;

namespace LayerManagerUI.License
{
    internal class LicenseParser
    {

        internal enum CheckMessage { None, LicenseKey, RhinoTables }

        internal ILicenseManager licenseManager { get; set; }

        Configuration configuration = new Configuration("YOUR_API_KEY",
                                "YOUR_SHARED_KEY",
                                "lama",
                                "Lama - LayerManager",
                                "-",
                                null);

        private bool IsValidKey = false;

        internal LicenseParser()
        {
            Init();
        }

        private void Init()
        {
            licenseManager = LicenseManager.GetInstance();
            licenseManager.Initialize(configuration, null);
        }

        internal bool TryGetExpiryDateTime(out System.DateTime expiryDate)
        {
            if (IsValidLicense())
            {
                // Returns true even when the current license or its validity period is null, with
                // the current time as the date.
                expiryDate = licenseManager.CurrentLicense()?.ValidityPeriod() ?? System.DateTime.Now;
                return true;
            }
            else
            {
                expiryDate = System.DateTime.Now;
                return false;
            }
                
        }

        /// <summary>
        /// Any exception from the manager is caught and reported as not valid.
        /// </summary>
        internal bool IsValidLicense()
        {
            if (licenseManager == null || !IsValidKey)
                return false;
            try
            {
                var license = licenseManager.CurrentLicense();
                if (license == null)
                    return false;

                return license.IsValid();
            }
            catch { return false; }          
        }

        /// <summary>
        /// Success means only that neither key parsing nor activation threw; the result sets
        /// IsValidKey either way.
        /// </summary>
        internal bool TryActivateLicense(string licenseKey)
        {
            try
            {
                var licenseID2 = LicenseID.FromKey(licenseKey);
                ILicense license = licenseManager.ActivateLicense(licenseID2);
            }
            catch
            {
                IsValidKey = false;
                return false;
            }
            IsValidKey = true;
            return true;
        }

        /// <summary>
        /// Empty string for every failure case, including exceptions.
        /// </summary>
        internal string GetLicenseKey()
        {
            if (licenseManager == null || !IsValidKey)
                return "";
            try
            {
                var license = licenseManager.CurrentLicense();
                if (license == null)
                    return "";
                
                return license.Key();
            }
            catch { return ""; }
        }
    }
}
