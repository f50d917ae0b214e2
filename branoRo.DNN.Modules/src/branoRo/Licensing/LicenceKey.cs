/*
 * Loads a licence XML file, exposes its product, customer, expiry, host and domain entries as
 * editable properties bound directly to the loaded nodes, and checks RSA signatures over them with
 * a public key embedded as an assembly resource. The constructor insists on the LicenceKey root
 * with a version attribute, the product element with versionMajor and versionMinor, customer name
 * and email, and key, and throws InvalidLicenseFormatException when any is missing. Setters and
 * the domain methods change only the in-memory document. IsValid rebuilds the signed text from the
 * current property values through SignatureData, so edits made before calling it change the
 * verification result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Text.RegularExpressions;

namespace branoRo.Licensing {
    class LicenceKey {
        
        /// <summary>
        /// Each node field points into m_xmlLicenceKey, so every getter and setter reads or edits
        /// the loaded document itself rather than a copy.
        /// </summary>
        private XmlNode  m_LicenceKey;
        private XmlNode m_productName;
        private XmlNode m_customerName;
        private XmlNode m_customerEmail;
        private XmlNode m_hostGuid;
        private XmlNode m_licenceType;
        private XmlNode m_registeredDomains;
        private XmlNode m_key;
        private XmlNode m_key2;
        private XmlNode m_expiryDate;

        private XmlAttribute m_licenseVersion; 
        private XmlAttribute m_productVersionMajor;
        private XmlAttribute m_productVersionMinor;
        
        private XmlDocument m_xmlLicenceKey = new XmlDocument();
        /// <summary>
        /// Hash algorithm passed to VerifyData for both signature checks.
        /// </summary>
        private SHA1CryptoServiceProvider sha1Provider = new SHA1CryptoServiceProvider();
        
        public LicenceKey(string fileName) {

            if (fileName == null) {
                throw new ArgumentNullException("fileName");
            }
            if (fileName.Length == 0) {
                throw new ArgumentOutOfRangeException("fileName");
            }

            if (!File.Exists(fileName)) {
                throw new FileNotFoundException("License file does not exist.", fileName);
            }

            // Read XMLLicence
            m_xmlLicenceKey.Load(fileName);
            
            m_LicenceKey = m_xmlLicenceKey.SelectSingleNode("/LicenceKey");
            if (m_LicenceKey == null) {
                throw new InvalidLicenseFormatException();
            }

            m_productName = m_LicenceKey.SelectSingleNode("product");
            if (m_productName == null) {
                throw new InvalidLicenseFormatException();
            }

            // expiryDate, registeredDomains, hostGuid and licenceType are optional at load time;
            // ExpiryDate creates its node on first read, HostGuid and LicenceType fall back to
            // empty, and the domain members expect registeredDomains to be present.
            m_expiryDate = m_LicenceKey.SelectSingleNode("expiryDate");

            m_customerName = m_LicenceKey.SelectSingleNode("customerInfo/customerName");
            if (m_customerName == null) {
                throw new InvalidLicenseFormatException();
            }
            m_customerEmail = m_LicenceKey.SelectSingleNode("customerInfo/customerEmail");
            if (m_customerEmail == null) {
                throw new InvalidLicenseFormatException();
            }

            m_registeredDomains = m_LicenceKey.SelectSingleNode("registeredDomains");

            m_hostGuid = m_LicenceKey.SelectSingleNode("hostGuid");

            m_licenceType = m_LicenceKey.SelectSingleNode("licenceType");

            m_key = m_LicenceKey.SelectSingleNode("key");
            if (m_key == null) {
                throw new InvalidLicenseFormatException();
            }

            // A missing key2 is created empty and appended, so Key2 can always be read and
            // written.
            m_key2 = m_LicenceKey.SelectSingleNode("key2");
            if (m_key2 == null) {
                m_key2 = m_xmlLicenceKey.CreateElement("key2");
                m_LicenceKey.AppendChild(m_key2);
            }

            m_licenseVersion = m_LicenceKey.Attributes["version"];
            if (m_licenseVersion == null) {
                throw new InvalidLicenseFormatException();
            }

            m_productVersionMajor = m_productName.Attributes["versionMajor"];
            if (m_productVersionMajor == null) {
                throw new InvalidLicenseFormatException();
            }

            m_productVersionMinor = m_productName.Attributes["versionMinor"];
            if (m_productVersionMinor == null) {
                throw new InvalidLicenseFormatException();
            }            
        }

        public string ProductName {
            get { return m_productName.InnerText; }
            set { m_productName.InnerText = value; }
        }
        public string ProductVersionMajor {
            get { return m_productVersionMajor.Value; }
            set { m_productVersionMajor.Value = value; }
        }
        public string ProductVersionMinor {
            get { return m_productVersionMinor.Value; }
            set { m_productVersionMinor.Value = value; }
        }

        public string CustomerName {
            get { return m_customerName.InnerText; }
            set { m_customerName.InnerText = value; }
        }
        public string CustomerEmail {
            get { return m_customerEmail.InnerText; }
            set { m_customerEmail.InnerText = value; }
        }

        /// <summary>
        /// On a file without expiryDate, the first read appends one holding a far-future date, so
        /// this getter changes the document. The setter needs the node, so on such a file read the
        /// property once before setting it.
        /// </summary>
        public string ExpiryDate { 
            get {
                if (m_expiryDate == null) {
                    m_expiryDate = m_xmlLicenceKey.CreateElement("expiryDate");
                    m_LicenceKey.AppendChild(m_expiryDate);
                    m_expiryDate.InnerText = "9998-12-31";
                }
                return m_expiryDate.InnerText; 
            }
            set { m_expiryDate.InnerText = value; }
        }        

        /// <summary>
        /// Walks two levels under registeredDomains, each group element and then its mainDomain
        /// children, and returns every domainName whatever its domainType. A child lacking
        /// domainName throws when its Value is read.
        /// </summary>
        public List<string> MainDomains {
            get {
                
                XmlNode MD;

                List<string> foo = new List<string>();

                if (m_registeredDomains.HasChildNodes) {
                    foreach (XmlNode xn1 in m_registeredDomains.ChildNodes) {
                        if (xn1.HasChildNodes) {
                            foreach (XmlNode xn2 in xn1) {
                                MD = xn2;
                                foo.Add(MD.Attributes["domainName"].Value);
                            }
                        }
                    }
                }
                return foo;
            }
        }

        /// <summary>
        /// Same walk as MainDomains, keeping only entries whose domainType, lower-cased and
        /// trimmed, equals test; DonationDomains below does the same for donation.
        /// </summary>
        public List<string> TestDomains {
            get {

                XmlNode MD;

                List<string> foo = new List<string>();

                if (m_registeredDomains.HasChildNodes) {
                    foreach (XmlNode xn1 in m_registeredDomains.ChildNodes) {
                        if (xn1.HasChildNodes) {
                            foreach (XmlNode xn2 in xn1) {
                                MD = xn2;
                                XmlAttribute xa = MD.Attributes["domainType"];
                                if(xa != null && xa.Value.ToLower().Trim() == "test"){
                                    foo.Add(MD.Attributes["domainName"].Value);
                                }
                            }
                        }
                    }
                }
                return foo;
            }
        }

        public List<string> DonationDomains {
            get {

                XmlNode MD;

                List<string> foo = new List<string>();

                if (m_registeredDomains.HasChildNodes) {
                    foreach (XmlNode xn1 in m_registeredDomains.ChildNodes) {
                        if (xn1.HasChildNodes) {
                            foreach (XmlNode xn2 in xn1) {
                                MD = xn2;
                                XmlAttribute xa = MD.Attributes["domainType"];
                                if (xa != null && xa.Value.ToLower().Trim()  == "donation") {
                                    foo.Add(MD.Attributes["domainName"].Value);
                                }
                            }
                        }
                    }
                }
                return foo;
            }
        }

        /// <summary>
        /// Produces name::type strings for typed entries only, with the type lower-cased but not
        /// trimmed; for example domainName a.com with domainType Test gives a.com::test.
        /// SignatureData puts these into the second signed text.
        /// </summary>
        private List<string> DomainsWithType {
            get {

                XmlNode MD;

                List<string> foo = new List<string>();

                if (m_registeredDomains.HasChildNodes) {
                    foreach (XmlNode xn1 in m_registeredDomains.ChildNodes) {
                        if (xn1.HasChildNodes) {
                            foreach (XmlNode xn2 in xn1) {
                                MD = xn2;
                                string domainName = MD.Attributes["domainName"].Value;
                                XmlAttribute xa = MD.Attributes["domainType"];
                                if (xa != null && xa.Value != "") {
                                    foo.Add(domainName + "::" + xa.Value.ToLower());
                                }
                            }
                        }
                    }
                }
                return foo;
            }
        }

        /// <summary>
        /// For each main domain, looks up its node by domainName and collects subDomainName from
        /// its children, so the subdomains of all main domains end up merged in one list. The
        /// lookup path starts with //, which searches the whole document and takes the first match.
        /// </summary>
        public List<string> SubDomains {
            get {
                XmlNode mainXn;
                XmlNode xn;

                List<string> foo = new List<string>();
                if (m_registeredDomains.HasChildNodes) {
                    foreach (string mainDomain in MainDomains) {
                        mainXn = m_registeredDomains.SelectSingleNode("//siteDomains/mainDomain[@domainName='" + mainDomain + "']");
                        foreach (XmlNode xn2 in mainXn) {
                            xn = xn2;
                            if (xn.Attributes.GetNamedItem("subDomainName") != null) {
                                foo.Add(xn.Attributes["subDomainName"].Value);
                            }
                        }
                    }
                }
                return foo;
            }
        }

        /// <summary>
        /// Parses the root version attribute with en-US rules that allow only digits and a decimal
        /// point, so 1.3 gives 1.3; anything that fails, such as a sign or surrounding spaces,
        /// counts as 1.0. The version decides which fields are signed and whether IsExpired checks
        /// dates.
        /// </summary>
        public double LicenceVersion {
            get {
                double version;
                if (Double.TryParse(m_licenseVersion.InnerText, 
                    System.Globalization.NumberStyles.AllowDecimalPoint, 
                    System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), 
                    out version)) {
                        return version;
                } else {
                    return 1.0;
                }
            }
        }

        public string Key { 
            get { return m_key.InnerText; } 
            set { m_key.InnerText = value; }
        }

        public string Key2 {
            get { return m_key2.InnerText; }
            set { m_key2.InnerText = value; }
        }

        public string HostGuid {
            get { 
                if (m_hostGuid != null) {
                    return m_hostGuid.InnerText; 
                }
                return "";
            }
            set { 
                if (m_hostGuid != null) {
                    m_hostGuid.InnerText = value;
                }
            }
        }

        public string LicenceType {
            get { 
                if (m_licenceType != null) {
                    return m_licenceType.InnerText; 
                }
                return "";
            }
            set {
                if (m_licenceType != null) {
                    m_licenceType.InnerText = value;
                }
            }
        }

        /// <summary>
        /// Renames the first mainDomain with the old name; its subDomain children stay under it. An
        /// unknown old name is ignored.
        /// </summary>
        public void ChangeMainDomain(string oldDomain, string newDomain) {
            if (oldDomain == newDomain) {
                return;
            }

            XmlNode mainDomain = GetMainDomain(oldDomain);
            if (mainDomain != null) {
                mainDomain.Attributes["domainName"].Value = newDomain;
            }
        }

        public void AddMainDomain(string mainDomain) {
            AddMainDomain(mainDomain, "full");
        }

        /// <summary>
        /// When no mainDomain with this name exists, the new element goes into the first child of
        /// registeredDomains that has no children, or else into a newly appended siteDomains
        /// element. The domainType attribute is written only for values other than empty and full,
        /// so full is stored as an untyped entry.
        /// </summary>
        public void AddMainDomain(string mainDomain, string domainType) {

            XmlNode xnSite = m_xmlLicenceKey.CreateElement("mainDomain");
            XmlAttribute xaDomainName = m_xmlLicenceKey.CreateAttribute("domainName");
            XmlNode siteDomain = GetSiteDomain(mainDomain);

            if (siteDomain == null && m_registeredDomains.HasChildNodes) {
                
                foreach (XmlNode xn in m_registeredDomains.ChildNodes) {
                    if (!xn.HasChildNodes) {
                        siteDomain = xn;
                        break;
                    }
                }
            }

            if (siteDomain == null) {
                siteDomain = m_xmlLicenceKey.CreateElement("siteDomains");
                m_registeredDomains.AppendChild(siteDomain);
            }

            xaDomainName.Value = mainDomain;

            xnSite.Attributes.Append(xaDomainName);
            if (domainType != "" && domainType != "full") {
                XmlAttribute xaDomainType = m_xmlLicenceKey.CreateAttribute("domainType");
                xaDomainType.Value = domainType;
                xnSite.Attributes.Append(xaDomainType);
            }
            siteDomain.AppendChild(xnSite);
        }
        /// <summary>
        /// When the main domain is not found the new subdomain is dropped without notice; existing
        /// subdomains are not checked for duplicates.
        /// </summary>
        public void AddSubDomain(string mainDomain, string subDomain) {
            XmlNode theDomain = m_xmlLicenceKey.CreateElement("subDomain");
            XmlAttribute attrDomainName = m_xmlLicenceKey.CreateAttribute("subDomainName");
            attrDomainName.Value = subDomain;

            XmlNode mainDomainNode = GetMainDomain(mainDomain);

            theDomain.Attributes.Append(attrDomainName);
            if(mainDomainNode != null){
                mainDomainNode.AppendChild(theDomain);
            }

        }
        /// <summary>
        /// RemoveAll clears the attributes of registeredDomains as well as all its children.
        /// </summary>
        public void ClearDomains() {
            m_registeredDomains.RemoveAll();
        }

        public bool MainDomainExists(string mainDomain) {
            XmlNode xn = GetMainDomain(mainDomain);
            return (xn != null);
        }


        /// <summary>
        /// Licences at version 1.0 or below never expire. Otherwise a missing or unparsable
        /// expiryDate falls back to a fixed date far in the past, which counts as expired. Only
        /// whole days count: with expiry at midnight of day D, noon of D+1 gives 1 day 12 hours and
        /// Days 1, not expired, while noon of D+2 gives Days 2, expired. The date is parsed with
        /// the current culture, and the field is read directly, so no default node is created here.
        /// </summary>
        public bool IsExpired {
            get {
 
                if (LicenceVersion > 1.0) {

                    string sExpireDate = "1800-01-01";
                    DateTime dtExpireDate = DateTime.Parse("1800-01-01");

                    if (m_expiryDate != null) {
                        sExpireDate = m_expiryDate.InnerText;
                    }
                    if (!DateTime.TryParse(sExpireDate, out dtExpireDate)) {
                        dtExpireDate = DateTime.Parse("1800-01-01");
                    }

                    TimeSpan difference = DateTime.Now - dtExpireDate;
                    return (difference.Days > 1);

                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// True only when the main domain exists and one of its subdomains equals subDomain
        /// exactly, with case counting.
        /// </summary>
        public bool SubDomainExists(string mainDomain, string subDomain) {
            bool subDomainFound = false;
            if (MainDomainExists(mainDomain)) {
                List<string> subDomains = GetSubDomainsByMainDomain(mainDomain);
                if(subDomains != null){
                    foreach (string sd in subDomains) {
                        if (sd == subDomain) {
                            subDomainFound = true;
                            break;
                        }
                    }
                }
            }
            return subDomainFound;
        }
        public List<string> GetSubDomainsByMainDomain(string mainDomain) {
            List<string> subDomains = new List<string>();
            XmlNode mainDomainXN = GetMainDomain(mainDomain);
            if (mainDomainXN != null) {
                foreach (XmlNode subd in mainDomainXN) {
                    if (subd.Attributes.GetNamedItem("subDomainName") != null) {
                        subDomains.Add(subd.Attributes["subDomainName"].Value);
                    }
                }
            }
            return subDomains;

        }

        public bool MatchDomain(string mainDomain) {
            bool isValid = false;
            foreach (string content in MainDomains) {
                Regex rx = new Regex(content, RegexOptions.IgnoreCase);
                isValid = rx.IsMatch(mainDomain);
                if (isValid)
                    break;
            }
            return isValid;
        }


        /// <summary>
        /// For each main pattern that matches, tries every entry of the merged SubDomains list but
        /// uses only those registered under that same main domain, checked as exact text by
        /// SubDomainExists, matching each as a regex against subDomain. Both breaks leave only the
        /// subdomain loop, so later main patterns are still tried.
        /// </summary>
        public bool MatchDomain(string mainDomain, string subDomain) {
            bool isValid = false;
            foreach (string content in MainDomains) {
                Regex rx = new Regex(content, RegexOptions.IgnoreCase);
                if (rx.IsMatch(mainDomain)) {
                    foreach (string subContent in SubDomains) {
                        if (SubDomainExists(content, subContent)) {
                            Regex rx2 = new Regex(subContent, RegexOptions.IgnoreCase);
                            isValid = rx2.IsMatch(subDomain);
                            if (isValid)
                                break;
                        }
                        if (isValid)
                            break;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Needs both a domain and subdomain match and a HostGuid equal to hostGuid with case
        /// counting; a file without hostGuid reports an empty HostGuid and matches only an empty
        /// argument.
        /// </summary>
        public bool MatchHostLicence(string hostGuid, string hostPortalDomain, string hostPortalSubDomain) {
            bool isValidDomain = MatchDomain(hostPortalDomain, hostPortalSubDomain);
            bool isValidHost = false;
            if (isValidDomain) {
                if (HostGuid == hostGuid) {
                    isValidHost = true;
                }
            }
            return isValidHost;
        }
        #region Helper Functions
        private XmlNode GetSiteDomain(string mainDomain) {
            XmlNodeList xnl = m_registeredDomains.SelectNodes("//siteDomains/mainDomain[@domainName='" + mainDomain + "']");
            XmlNode xnd = xnl.Item(0);
            return xnd;
        }
        private XmlNode GetMainDomain(string mainDomain) {
            XmlNode mainXn;
            XmlNode siteXn = GetSiteDomain(mainDomain);
            if (siteXn != null) {
                mainXn = siteXn.SelectSingleNode("//siteDomains/mainDomain[@domainName='" + mainDomain + "']");
                return mainXn;
            }
            return null;
        }
        #endregion Helper Functions

        /// <summary>
        /// Builds the signed texts by concatenating values without separators in a fixed order, so
        /// reordering entries or moving text between fields changes the bytes. The first text holds
        /// product name, major version, customer name and email, main domains and subdomains, then
        /// the expiry date above 1.0 and the host guid above 1.1. The second holds typed domains
        /// from 1.4 and the licence type, and is returned only above 1.2. The minor version is in
        /// neither text, and reading ExpiryDate here adds the default node when it is missing.
        /// </summary>
        private List<byte[]> SignatureData {
            get {
                StringBuilder oneKeySb = new StringBuilder(100);
                StringBuilder twoKeySb = new StringBuilder(100);
                List<byte[]> hashes = new List<byte[]>(2); 

                oneKeySb.Append(ProductName);
                oneKeySb.Append(this.ProductVersionMajor);

                oneKeySb.Append(CustomerName);
                oneKeySb.Append(CustomerEmail);
                foreach (string content  in MainDomains) {
                    oneKeySb.Append(content);
                }
                if (LicenceVersion >= 1.4) {
                    foreach (string content2 in DomainsWithType) {
                        twoKeySb.Append(content2);
                    }
                }
                foreach (string content3 in SubDomains) {
                    oneKeySb.Append(content3);
                }
                if (LicenceVersion > 1.0) {
                    oneKeySb.Append(ExpiryDate);
                }
                if (LicenceVersion > 1.1) {
                    oneKeySb.Append(HostGuid);
                }
                if (LicenceVersion > 1.2) {
                    twoKeySb.Append(LicenceType);
                }

                hashes.Add(Encoding.UTF8.GetBytes(oneKeySb.ToString()));
                if (LicenceVersion > 1.2) {
                    hashes.Add(Encoding.UTF8.GetBytes(twoKeySb.ToString()));
                }
                return hashes;
            }
        }

        /// <summary>
        /// Returns the text of the first embedded resource whose name contains PubKey.xml somewhere
        /// after its first character, since IndexOf must be above zero; with no such resource the
        /// result is empty.
        /// </summary>
        private string PublicKey {
            get {
                string[] manifest = GetType().Assembly.GetManifestResourceNames();
                string key = "";
                foreach (string resource in manifest) {
                    if (resource.IndexOf("PubKey.xml") > 0) {
                        StreamReader sr = new StreamReader(GetType().Assembly.GetManifestResourceStream(resource));
                        key = sr.ReadToEnd();
                        break;
                    }
                }
                return key;
            }
        }
        /// <summary>
        /// Checks the first text against Key as an RSA signature with SHA-1, the signature stored
        /// as Base64. When the caller's version is above 1.2 it also checks the second text against
        /// Key2. That argument, not LicenceVersion, decides whether Key2 is checked, while
        /// LicenceVersion decides whether a second text exists, so an argument above 1.2 with a
        /// file version of 1.2 or lower gives false. Text in Key or Key2 that is not Base64 throws
        /// FormatException rather than returning false.
        /// </summary>
        public bool IsValid(double licenceVersion) {
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();

            rsaProvider.FromXmlString(PublicKey);

            List<byte[]> signatureData = SignatureData;

            bool validKeyOne = rsaProvider.VerifyData(signatureData[0], sha1Provider, Convert.FromBase64String(Key));

            if (licenceVersion > 1.2) {
                if (validKeyOne) {
                    if (signatureData.Count > 1) {
                        validKeyOne = rsaProvider.VerifyData(signatureData[1], sha1Provider, Convert.FromBase64String(Key2));
                    } else {
                        validKeyOne = false;
                    }

                }
            }
            return validKeyOne;
        }
    }

    /// <summary>
    /// This exception should be thrown if an invalid
    /// license file is opened
    /// </summary>

    class InvalidLicenseFormatException : Exception {
        private const string m_licenseKeyMessage = "License key format is invalid.";

        public InvalidLicenseFormatException()
            : base(m_licenseKeyMessage) {
        }
    }
}
