// Stand-in for the client of the online licence service (LicenseSpring). The service cannot be
// reached here, so this client always refuses: activation fails and there is no current licence.
// No key makes it pass.
using System;

namespace LicenseSpring
{
    public class Configuration
    {
        public Configuration(string apiKey, string sharedKey, string productCode, string appName, string appVersion, object extendedOptions)
        {
        }
    }

    public class LicenseID
    {
        private LicenseID() { }
        public static LicenseID FromKey(string key) => new LicenseID();
    }

    public interface ILicense
    {
        bool IsValid();
        string Key();
        DateTime ValidityPeriod();
    }

    public interface ILicenseManager
    {
        void Initialize(Configuration configuration, object extendedOptions);
        ILicense CurrentLicense();
        ILicense ActivateLicense(LicenseID licenseId);
    }

    public class LicenseManager : ILicenseManager
    {
        private static readonly LicenseManager _instance = new LicenseManager();
        private LicenseManager() { }

        public static ILicenseManager GetInstance() => _instance;

        public void Initialize(Configuration configuration, object extendedOptions) { }

        /// <summary>No licence is ever activated here.</summary>
        public ILicense CurrentLicense() => null;

        /// <summary>The licence server is not reachable: every activation is refused.</summary>
        public ILicense ActivateLicense(LicenseID licenseId) =>
            throw new InvalidOperationException("The licence server cannot be reached; the licence is not activated.");
    }
}
