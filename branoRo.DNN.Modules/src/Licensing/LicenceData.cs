/*
 * Holds the inputs and some outputs of one licence check: the product's names, the URI the request
 * came in on, an optional host identifier and the main and trial licence file paths built from the
 * module folder. LicenseController reads these values to find and validate a key file. It then
 * writes back the running product version, the key's customer name and, when DoDebug is set,
 * diagnostic text, so one instance serves as both the request and part of the result.
 */
using System;

namespace branoRo.DNN.Modules.Licensing
{
    public class LicenceData
    {
        /// <summary>
        /// Only the Host part of this URI is matched against the licence's domains; the first
        /// constructor builds it from separate subdomain and domain names.
        /// </summary>
        private Uri                            _requestingUri;
        private string                         _productName;
        private string                         _productFriendlyName;
        private string                         _licenceFilePath;
        private string                         _demoLicenceFilePath;
        private string                         _productUrl;
        /// <summary>
        /// Set only by the constructor that takes a host identifier and null otherwise, so
        /// host-licence comparisons against it only match when that constructor was used.
        /// </summary>
        private string                         _hostGUID;
        /// <summary>
        /// Some steps of IsLicensed replace this text and others append to it, so it holds the last
        /// few findings rather than a full log.
        /// </summary>
        private string                         _debugData;
        private bool                           _doDebug;
        private string                         _productVersion;
        private string                         _customerName;
        private LicenseController.LicenceTypeEnum _licenceType;

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        public LicenseController.LicenceTypeEnum LicenceType
        {
            get { return _licenceType; }
            set { _licenceType = value; }
        }

        public Uri RequestingUri
        {
            get { return _requestingUri; }
            set { _requestingUri = value; }
        }

        public string HostGUID
        {
            get { return _hostGUID; }
        }

        public string ProductName
        {
            get { return _productName; }
        }

        public string ProductFriendlyName
        {
            get { return _productFriendlyName; }
        }

        public string ProductUrl
        {
            get { return _productUrl; }
        }

        public string LicenceFilePath
        {
            get { return _licenceFilePath; }
            set { _licenceFilePath = value; }
        }

        public string TrialLicenceFilePath
        {
            get { return _demoLicenceFilePath; }
        }

        public string CustomerName
        {
            get { return _customerName; }
            set { _customerName = value; }
        }

        public bool DoDebug
        {
            get { return _doDebug; }
            set { _doDebug = value; }
        }

        public string DebugData
        {
            get { return _debugData; }
            set { _debugData = value; }
        }

        public LicenceData(
            string productName, 
            string productFriendlyName, 
            string domainName, 
            string subDomainName,
            string modulePath, 
            string productUrl)
        {
            _requestingUri = new Uri("http://" + subDomainName + "." + domainName);

            // Ensures a trailing backslash so the Licence subfolder joins cleanly, e.g.
            // C:\Mods\Url becomes C:\Mods\Url\Licence\Prod.Licence.xml for product "Prod".
            if (modulePath.EndsWith("\\") == false)
            {
                modulePath += "\\";
            }

            _licenceFilePath = modulePath + "Licence\\" + productName + ".Licence.xml";
            // In this constructor the trial file carries the "demo." prefix, e.g.
            // Licence\demo.Prod.Licence.xml.
            _demoLicenceFilePath = modulePath + "Licence\\demo." + productName + ".Licence.xml";
            _productUrl = productUrl;
            _productName = productName;
            _productFriendlyName = productFriendlyName;
        }

        public LicenceData(
            string productName, 
            string productFriendlyName, 
            Uri requestUri, 
            string modulePath, 
            string productUrl)
        {
            _requestingUri = requestUri;

            if (modulePath.EndsWith("\\") == false)
            {
                modulePath += "\\";
            }

            _licenceFilePath = modulePath + "Licence\\" + productName + ".Licence.xml";
            // Here the trial file carries the "Trial." prefix, e.g.
            // Licence\Trial.Prod.Licence.xml.
            _demoLicenceFilePath = modulePath + "Licence\\Trial." + productName + ".Licence.xml";
            _productUrl = productUrl;
            _productName = productName;
            _productFriendlyName = productFriendlyName;
        }

        /// <summary>
        /// Same as the URI constructor but also records the host identifier, which IsLicensed needs
        /// when the key file is a host licence.
        /// </summary>
        public LicenceData(
            string hostGUID, 
            string productName,
            string productFriendlyName, 
            Uri requestUri, 
            string modulePath, 
            string productUrl)
        {
            _requestingUri = requestUri;

            if (modulePath.EndsWith("\\") == false)
            {
                modulePath += "\\";
            }

            _licenceFilePath = modulePath + "Licence\\" + productName + ".Licence.xml";
            _demoLicenceFilePath = modulePath + "Licence\\Trial." + productName + ".Licence.xml";
            _productUrl = productUrl;
            _productName = productName;
            _productFriendlyName = productFriendlyName;
            _hostGUID = hostGUID;
        }
    }
}
