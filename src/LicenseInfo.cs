/*
 * Carries a card number and its CD key as a simple settable pair.
 */
namespace UpgradeAccout
{
    public class LicenseInfo
    {
        public string CardNo { get; set; }
        public string CDKey { get; set; }
    }
}
