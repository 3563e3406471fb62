/*
 * Holds one product's store, certificate, activation and serial number settings, tied at
 * construction to the application value it describes; every other setting can be freely set.
 */
namespace LiteActivate
{
    /// <summary>
    /// The store, activation and serial number settings of one product.
    /// </summary>
    public class LiteSettings
    {
        private GarreZaApplication _application;

        public LiteSettings(GarreZaApplication application)
        {
            _application = application;
        }

        public GarreZaApplication Application
        {
            get { return _application; }
        }

        public string ApplicationName
        {
            // The name is the application value's ToString text.
            get { return _application.ToString(); }
        }

        public string WebStoreID { get; set; }
        public string SKU { get; set; }
        public string PreviewCertificate { get; set; }
        public string LayoutCertificate { get; set; }
        public string ActivationSet { get; set; }
        public bool BasedOnName { get; set; }
        public string SerialNumberInit { get; set; }
        public string PublisherKey { get; set; }
        public ActivationInfo SerialInfo { get; set; }
    }
}
