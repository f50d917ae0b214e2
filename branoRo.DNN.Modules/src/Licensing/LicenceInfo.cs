/*
 * Gives a read-only summary of a parsed licence key: customer, contact, domains, version, type and
 * trial and expiry flags. Its internal constructor copies fields from the key and derives the
 * timed-trial flag from the expiry date and the trial flag from the customer name. It also counts
 * live and test domains. LicenseController.GetLicenceInfo builds it from whichever licence file
 * exists, and GetLicenceSummary turns it into short type and domain-count codes.
 */
using System;
using System.Collections.Generic;

namespace branoRo.DNN.Modules.Licensing
{
    public class LicenceInfo
    {
        List<string>    _domains;
        string          _customerName;
        string          _contactEmail;
        string          _hostGuid;
        bool            _isExpired;
        bool            _isValid;
        DateTime        _expiryDate;
        bool            _isTimedTrial;
        bool            _isTrial;
        string          _productName;
        string          _productVersion;
        /// <summary>
        /// Holds the key's licence type, with " Trial" appended for timed trials, e.g. "Host"
        /// becomes "Host Trial".
        /// </summary>
        string          _licenceType;
        int             _testDomains;
        int             _liveDomains;

        public List<string> Domains
        {
            get { return _domains; }
            set { _domains = value; }
        }

        public string CustomerName
        {
            get { return _customerName; }
            set { _customerName = value; }
        }

        public string ContactEmail
        {
            get { return _contactEmail; }
            set { _contactEmail = value; }
        }

        public string HostGuid
        {
            get { return _hostGuid; }
            set { _hostGuid = value; }
        }

        public bool IsExpired
        {
            get { return _isExpired; }
            set { _isExpired = value; }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        public DateTime ExpiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }

        public bool IsTimedTrial
        {
            get { return _isTimedTrial; }
            set { _isTimedTrial = value; }
        }

        public bool IsTrial
        {
            get { return _isTrial; }
            set { _isTrial = value; }
        }

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        public string LicenceType
        {
            get { return _licenceType; }
        }

        public int TestDomains
        {
            get { return _testDomains; }
        }

        public int LiveDomains
        {
            get { return _liveDomains; }
        }

        // No default constructor, so it can only be built by called subs in this dll
        internal LicenceInfo(branoRo.Licensing.LicenceKey keyFile)
        {
            _domains        = keyFile.MainDomains;
            _customerName   = keyFile.CustomerName;
            _contactEmail   = keyFile.CustomerEmail;

            // An expiry date that cannot be parsed means no time limit; MaxValue keeps the next
            // check from marking it as a timed trial.
            if (DateTime.TryParse(keyFile.ExpiryDate, out _expiryDate) == false)
            {
                _expiryDate    = DateTime.MaxValue;
                _isTimedTrial  = false;
            }
            // Any date before 9998-12-31 counts as a timed trial, e.g. 2030-01-01. The expired
            // value set here is replaced a few steps below by the key's own IsExpired flag.
            if (_expiryDate < DateTime.Parse("9998-12-31"))
            {
                _isTimedTrial = true;
                if (_expiryDate < DateTime.Now)
                {
                    _isExpired = true;
                }
            }
            // A trial is recognised only by this exact customer name, the same test
            // LicenseController.IsLicensed uses to return Demo.
            if (keyFile.CustomerName == "Trial Version")
            {
                _isTrial = true;
            }
            _hostGuid       = keyFile.HostGuid;
            _isExpired      = keyFile.IsExpired;
            // Passes the same 1.4 argument that CheckForValidUrl uses for its validity checks.
            _isValid        = keyFile.IsValid(1.4);
            _productName    = keyFile.ProductName;
            // Builds the version as major.minor text, e.g. "3" and "1" give "3.1".
            _productVersion = keyFile.ProductVersionMajor + "." + keyFile.ProductVersionMinor;
            if (_isTimedTrial)
            {
                _licenceType = keyFile.LicenceType + " Trial";
            }
            else
            {
                _licenceType = keyFile.LicenceType;
            }
            // These counts become the two numbers at the end of the type code built by
            // GetLicenceSummary.
            _testDomains  = keyFile.TestDomains.Count;
            _liveDomains  = keyFile.MainDomains.Count;
        }
    }
}
