/*
 * Loads an XML licence file and exposes its product, customer, expiry, host, licence-type and
 * domain data as read/write properties backed directly by nodes of the loaded document. The
 * constructor caches node references and throws InvalidLicenseFormatException when a required node
 * or attribute is missing; optional nodes stay null and each accessor handles that in its own way.
 * Domain members walk a tree of registeredDomains children, mainDomain grandchildren and subDomain
 * great-grandchildren, and the MatchDomain methods treat the stored names as regular expressions.
 * IsValid rebuilds the signed payload through SignatureData, whose content depends on the version
 * attribute, and verifies Key and, for newer licences, Key2 against a public key read from an
 * embedded resource.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace branoRo.Licensing
{
    /// <summary>
    /// Every property reads and writes the cached nodes in place, so edits made through setters or
    /// the Add methods change what SignatureData hashes. Nothing here writes the document back to
    /// disk.
    /// </summary>
    class LicenceKey
    {
        XmlNode m_LicenceKey;
        XmlNode m_productName;
        XmlNode m_customerName;
        XmlNode m_customerEmail;
        XmlNode m_hostGuid;
        XmlNode m_licenceType;
        XmlNode m_registeredDomains;
        XmlNode m_key;
        XmlNode m_key2;
        XmlNode m_expiryDate;
        XmlAttribute m_licenseVersion;
        XmlAttribute m_productVersionMajor;
        XmlAttribute m_productVersionMinor;
        /// <summary>
        /// Owner of every cached node; new elements and attributes must be created from this same
        /// document before they can be appended to its nodes.
        /// </summary>
        XmlDocument m_xmlLicenceKey = new XmlDocument();
        /// <summary>
        /// Passed to every VerifyData call in IsValid to select SHA-1 as the hash over the payload
        /// bytes.
        /// </summary>
        SHA1CryptoServiceProvider sha1Provider = new SHA1CryptoServiceProvider();

        public LicenceKey(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            if (fileName.Length == 0)
                throw new ArgumentOutOfRangeException("fileName");

            if (!File.Exists(fileName))
                throw new FileNotFoundException("License file does not exist.", fileName);

            // Malformed XML throws from Load itself, before any of the format checks below run.
            m_xmlLicenceKey.Load(fileName);

            // The root element must be named LicenceKey; any other root name gives a null here and
            // a format exception.
            m_LicenceKey = m_xmlLicenceKey.SelectSingleNode("/LicenceKey");

            if (m_LicenceKey == null)
                throw new InvalidLicenseFormatException();

            m_productName = m_LicenceKey.SelectSingleNode("product");

            if (m_productName == null)
                throw new InvalidLicenseFormatException();

            // Optional; a null here is handled later by the ExpiryDate getter, which creates the
            // node, and by IsExpired, which falls back to a fixed early date.
            m_expiryDate = m_LicenceKey.SelectSingleNode("expiryDate");

            m_customerName = m_LicenceKey.SelectSingleNode("customerInfo/customerName");
            if (m_customerName == null)
                throw new InvalidLicenseFormatException();

            m_customerEmail = m_LicenceKey.SelectSingleNode("customerInfo/customerEmail");
            if (m_customerEmail == null)
                throw new InvalidLicenseFormatException();


            // Parent of the whole domain tree; MainDomains, SubDomains, the Add methods and
            // ClearDomains all work through this node.
            m_registeredDomains = m_LicenceKey.SelectSingleNode("registeredDomains");

            // Optional; HostGuid returns an empty string while this stays null.
            m_hostGuid = m_LicenceKey.SelectSingleNode("hostGuid");

            // Optional; LicenceType returns an empty string while this stays null.
            m_licenceType = m_LicenceKey.SelectSingleNode("licenceType");

            m_key = m_LicenceKey.SelectSingleNode("key");

            if (m_key == null)
                throw new InvalidLicenseFormatException();

            // Licences that carry only key get an empty key2 element added in memory, so Key2 can
            // read and write it without a null check.
            m_key2 = m_LicenceKey.SelectSingleNode("key2");

            if (m_key2 == null)
            {
                m_key2 = m_xmlLicenceKey.CreateElement("key2");
                m_LicenceKey.AppendChild(m_key2);                                
            }

            // The version attribute is required, but its text is only parsed lazily by
            // LicenceVersion.
            m_licenseVersion = m_LicenceKey.Attributes["version"];
            if (m_licenseVersion == null)
                throw new InvalidLicenseFormatException();

            // Only the major version takes part in the signed payload; the minor version is
            // required here but not hashed.
            m_productVersionMajor = m_productName.Attributes["versionMajor"];
            if (m_productVersionMajor == null)
                throw new InvalidLicenseFormatException();

            m_productVersionMinor = m_productName.Attributes["versionMinor"];
            if (m_productVersionMinor == null)
                throw new InvalidLicenseFormatException();
        }

        public string ProductName
        {
            get
            {
                return m_productName.InnerText;
            }
            set
            {
                m_productName.InnerText = value;
            }
        }

        public string ProductVersionMajor
        {
            get
            {
                return m_productVersionMajor.Value;
            }
            set
            {
                m_productVersionMajor.Value = value;
            }
        }

        public string ProductVersionMinor
        {
            get
            {
                return m_productVersionMinor.Value;
            }
            set
            {
                m_productVersionMinor.Value = value;
            }
        }

        public string CustomerName
        {
            get
            {
                return m_customerName.InnerText;
            }
            set
            {
                m_customerName.InnerText = value;
            }
        }

        public string CustomerEmail
        {
            get
            {
                return m_customerEmail.InnerText;
            }
            set
            {
                m_customerEmail.InnerText = value;
            }
        }

        /// <summary>
        /// Reading this when the file had no expiryDate appends a default element, so the first
        /// read changes the document and later reads, IsExpired and SignatureData all see the
        /// default value. The setter needs the node to exist, either from the file or from an
        /// earlier get.
        /// </summary>
        public string ExpiryDate
        {
            get
            {
                //Get assigned or default date
                if (m_expiryDate == null)
                {
                    m_expiryDate = m_xmlLicenceKey.CreateElement("expiryDate");
                    m_LicenceKey.AppendChild(m_expiryDate);
                    m_expiryDate.InnerText = "9998-12-31";
                }

                return m_expiryDate.InnerText;                
            }
            set
            {
                m_expiryDate.InnerText = value;
            }
        }

        /// <summary>
        /// Collects the domainName attribute of every grandchild of registeredDomains, whatever its
        /// domainType, in document order. Example: two siteDomains holding one and two mainDomain
        /// entries give three names. Each grandchild needs a domainName attribute.
        /// </summary>
        public List<string> MainDomains
        {
            get
            {
                List<string> mainDomains = new List<string>();
                if(m_registeredDomains.HasChildNodes)
                {
                    foreach (XmlNode siteDomain in m_registeredDomains.ChildNodes)
                    {
                        if (siteDomain.HasChildNodes)
                        {
                            foreach (XmlNode mainDomain in siteDomain)
                            {
                                mainDomains.Add(mainDomain.Attributes["domainName"].Value);
                            }
                        }
                    }
                }
                return mainDomains;
            }
        }

        /// <summary>
        /// Same walk as MainDomains, but keeps only entries whose domainType, lower-cased and
        /// trimmed, equals test; a value of " Test " qualifies, while entries with no domainType
        /// are skipped.
        /// </summary>
        public List<string> TestDomains
        {
            get
            {
                List<string> mainDomains = new List<string>();
                if (m_registeredDomains.HasChildNodes)
                {
                    XmlAttribute dTypeAttribute;
                    foreach (XmlNode siteDomain in m_registeredDomains.ChildNodes)
                    {
                        if (siteDomain.HasChildNodes)
                        {
                            foreach (XmlNode mainDomain in siteDomain)
                            {
                                dTypeAttribute = mainDomain.Attributes["domainType"];
                                if (dTypeAttribute != null && dTypeAttribute.Value.ToLower().Trim() == "test")
                                {
                                    mainDomains.Add(mainDomain.Attributes["domainName"].Value);
                                }
                            }
                        }
                    }
                }
                return mainDomains;
            }
        }

        /// <summary>
        /// Same filter as TestDomains with the value donation instead of test.
        /// </summary>
        public List<string> DonationDomains
        {
            get
            {
                List<string> mainDomains = new List<string>();
                if (m_registeredDomains.HasChildNodes)
                {
                    XmlAttribute dTypeAttribute;
                    foreach (XmlNode siteDomain in m_registeredDomains.ChildNodes)
                    {
                        if (siteDomain.HasChildNodes)
                        {
                            foreach (XmlNode mainDomain in siteDomain)
                            {
                                dTypeAttribute = mainDomain.Attributes["domainType"];
                                if (dTypeAttribute != null && dTypeAttribute.Value.ToLower().Trim() == "donation")
                                {
                                    mainDomains.Add(mainDomain.Attributes["domainName"].Value);
                                }
                            }
                        }
                    }
                }
                return mainDomains;
            }
        }

        /// <summary>
        /// Pairs each typed entry as name::type with the type lower-cased but not trimmed;
        /// domainName="a.com" domainType="Test" gives "a.com::test". Entries without a type or with
        /// an empty one are omitted. Only SignatureData uses this, for licences of version 1.4 and
        /// above.
        /// </summary>
        private List<string> DomainsWithType
        {
            get
            {
                List<string> mainDomains = new List<string>();
                if (m_registeredDomains.HasChildNodes)
                {
                    string domain;
                    XmlAttribute dTypeAttribute;
                    foreach (XmlNode siteDomain in m_registeredDomains.ChildNodes)
                    {
                        if (siteDomain.HasChildNodes)
                        {
                            foreach (XmlNode mainDomain in siteDomain)
                            {
                                domain = mainDomain.Attributes["domainName"].Value;
                                dTypeAttribute = mainDomain.Attributes["domainType"];
                                if (dTypeAttribute != null && dTypeAttribute.Value != "")
                                {
                                    mainDomains.Add(domain + "::" + dTypeAttribute.Value.ToLower());
                                }
                            }
                        }
                    }
                }
                return mainDomains;
            }
        }
                
        /// <summary>
        /// For each main domain name, finds its mainDomain node by XPath and collects the
        /// subDomainName attribute of each child that has one. The query starts with //, so it
        /// searches the whole document and returns the first node with that name; a name listed
        /// twice yields that node's sub-domains twice.
        /// </summary>
        public List<string> SubDomains
        {
            get
            {
                List<string> subDomains = new List<string>();
                if (m_registeredDomains.HasChildNodes)
                {
                    XmlNode siteDomain;
                    foreach (string mainDomain in MainDomains)
                    {
                        siteDomain = m_registeredDomains.SelectSingleNode("//siteDomains/mainDomain[@domainName='" + mainDomain + "']");
                        foreach (XmlNode subDomain in siteDomain)
                        {
                            if (subDomain.Attributes.GetNamedItem("subDomainName") != null)
                            {
                                subDomains.Add(subDomain.Attributes["subDomainName"].Value);
                            }
                        }
                    }
                }
                return subDomains;
            }
        }

        /// <summary>
        /// Parses with en-US rules and only a decimal point allowed, so "1.3" gives 1.3, while
        /// "1,3", " 1.3" or "-1" fail to parse and fall back to 1, the oldest format.
        /// </summary>
        public double LicenceVersion
        {
            get
            {
                double value;
                return double.TryParse(m_licenseVersion.InnerText, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"), out value) ? value : 1;
            }
        }
                
        public string Key
        {
            get
            {
                return m_key.InnerText;
            }
            set
            {
                m_key.InnerText = value;
            }
        }

        public string Key2
        {
            get
            {
                return m_key2.InnerText;
            }
            set
            {
                m_key2.InnerText = value;
            }
        }

        /// <summary>
        /// An empty string is returned when the element is absent, and writes are then silently
        /// dropped; the empty value is still hashed for versions above 1.1.
        /// </summary>
        public string HostGuid
        {
            get
            {
                if (m_hostGuid != null)
                {
                    return m_hostGuid.InnerText;
                }

                return "";
            }
            set
            {
                if (m_hostGuid != null)
                    m_hostGuid.InnerText = value;
            }
        }

        public string LicenceType
        {
            get
            {
                if (m_licenceType != null)
                {
                    return m_licenceType.InnerText;
                }

                return "";
            }
            set
            {
                if (m_licenceType != null)
                    m_licenceType.InnerText = value;
            }
        }

        /// <summary>
        /// Renames only the first mainDomain whose name equals oldDomain; its sub-domains stay
        /// attached, and an unknown oldDomain leaves the document unchanged.
        /// </summary>
        public void ChangeMainDomain(string oldDomain, string newDomain)
        {
            if (oldDomain == newDomain)
            {
                return;
            }

            XmlNode mainDomain = GetMainDomain(oldDomain);
            if (mainDomain != null)
            {
                mainDomain.Attributes["domainName"].Value = newDomain;
            }
        }

        /// <summary>
        /// The type full means no domainType attribute is written, so the entry counts only in
        /// MainDomains.
        /// </summary>
        public void AddMainDomain(string mainDomain)
        {
            AddMainDomain(mainDomain, "full");
        }
        /// <summary>
        /// When no entry with this name exists, the first child of registeredDomains that has no
        /// children is reused as the container; when there is none, a new siteDomains element is
        /// appended.
        /// </summary>
        public void AddMainDomain(string mainDomain, string domainType)
        {
            XmlNode mainDomainNode = m_xmlLicenceKey.CreateElement("mainDomain");
            XmlAttribute attribute = m_xmlLicenceKey.CreateAttribute("domainName");
            XmlNode siteDomain = GetSiteDomain(mainDomain);
            if (siteDomain == null)
            {
                if (m_registeredDomains.HasChildNodes)
                {
                    foreach (XmlNode siteDomainNode in m_registeredDomains.ChildNodes)
                    {
                        if (!siteDomainNode.HasChildNodes)
                        {
                            siteDomain = siteDomainNode;
                            break;
                        }
                    }
                }
            }

            if (siteDomain == null)
            {
                siteDomain = m_xmlLicenceKey.CreateElement("siteDomains");
                m_registeredDomains.AppendChild(siteDomain);
            }

            attribute.Value = mainDomain;
            mainDomainNode.Attributes.Append(attribute);
            XmlAttribute attributet;
            // An empty or full type writes no domainType attribute, so AddMainDomain("a.com")
            // yields a bare mainDomain with domainName="a.com" that TestDomains, DonationDomains
            // and DomainsWithType all ignore.
            if (domainType != "" && domainType != "full")
            {
                attributet = m_xmlLicenceKey.CreateAttribute("domainType");
                attributet.Value = domainType;
                mainDomainNode.Attributes.Append(attributet);
            }

            //Append main domain to site domain
            siteDomain.AppendChild(mainDomainNode);                     
        }

        /// <summary>
        /// The subDomain node is always built but appended only when the main domain is found; for
        /// an unknown main domain the call has no effect.
        /// </summary>
        public void AddSubDomain(string mainDomain, string subDomain)
        {
            XmlNode subDomainNode = m_xmlLicenceKey.CreateElement("subDomain");
            XmlAttribute attribute = m_xmlLicenceKey.CreateAttribute("subDomainName");
            attribute.Value = subDomain;

            XmlNode main = GetMainDomain(mainDomain);
            subDomainNode.Attributes.Append(attribute);
            if (main != null)
            {
                main.AppendChild(subDomainNode);
            }            
        }

        /// <summary>
        /// RemoveAll drops the children and the attributes of registeredDomains, but the element
        /// itself stays, so later Add calls still have a parent to append to.
        /// </summary>
        public void ClearDomains()
        {
            m_registeredDomains.RemoveAll();
        }

        /// <summary>
        /// The XPath comparison is exact and case-sensitive, so Example.com does not find
        /// example.com.
        /// </summary>
        public bool MainDomainExists(string mainDomain)
        {
            XmlNode mainDomainNode = GetMainDomain(mainDomain);
            return !(mainDomainNode == null);            
        }

        /// <summary>
        /// Version 1, including any unparsable version, never expires. Otherwise a missing or
        /// unparsable expiry date falls back to a fixed early date and so counts as expired. Days
        /// truncates the whole-day difference from midnight of the expiry day: on day D+1 at 23:00
        /// it is 1, not expired; from midnight of day D+2 it is 2, expired. The expiryDate field is
        /// read directly, so no default node is created here.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                if (LicenceVersion > 1)
                {
                    string expDate = "1800-01-01";
                    DateTime d = DateTime.Parse("1800-01-01");
                    if (m_expiryDate != null)
                    {
                        expDate = m_expiryDate.InnerText;
                    }

                    if (!DateTime.TryParse(expDate, out d))
                    {
                        d = DateTime.Parse("1800-01-01");
                    }

                    return (DateTime.Now - d).Days > 1;
                }

                return false;
            }
        }

        /// <summary>
        /// Sub-domain names are compared as plain, case-sensitive strings, unlike the regex
        /// matching done by MatchDomain.
        /// </summary>
        public bool SubDomainExists(string mainDomain, string subDomain)
        {
            bool exists = false;
            if (MainDomainExists(mainDomain))
            {
                List<string> subDomains = GetSubDomainsByMainDomain(mainDomain);
                if (subDomains != null)
                {
                    foreach (string sub in subDomains)
                    {
                        if (sub == subDomain)
                        {
                            exists = true;
                            break;
                        }
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// An unknown main domain gives an empty list rather than null.
        /// </summary>
        public List<string> GetSubDomainsByMainDomain(string mainDomain)
        {
            List<string> subDomains = new List<string>();            

            XmlNode mainDomainNode = GetMainDomain(mainDomain);

            if (mainDomainNode != null)
            {
                foreach (XmlNode subDomainNode in mainDomainNode)
                {
                    if (subDomainNode.Attributes.GetNamedItem("subDomainName") != null)
                    {
                        subDomains.Add(subDomainNode.Attributes["subDomainName"].Value);
                    }
                }
            }

            return subDomains;
        }

        /// <summary>
        /// Each stored main domain is used as a case-insensitive, unanchored regex pattern, so a
        /// stored example.com also matches myexample.com and exampleXcom, because the dot matches
        /// any character. The loop stops at the first pattern that matches.
        /// </summary>
        public bool MatchDomain(string mainDomain)
        {
            bool match = false;

            foreach (string domain in MainDomains)
            {
                Regex regEx = new Regex(domain, RegexOptions.IgnoreCase);

                match = regEx.IsMatch(mainDomain);

                if (match)
                {
                    break;
                }
            }

            return match;
        }

        /// <summary>
        /// For each stored main-domain pattern that matches mainDomain, every sub-domain from the
        /// whole licence is considered, but only those listed under that pattern's own entry are
        /// tried as regexes against subDomain. It is false when no main pattern matches or when
        /// that entry has no sub-domains.
        /// </summary>
        public bool MatchDomain(string mainDomain, string subDomain)
        {
            bool match = false;
            
            foreach (string domain in MainDomains)
            {
                Regex regEx = new Regex(domain, RegexOptions.IgnoreCase);

                if (regEx.IsMatch(mainDomain))
                {
                    foreach (string subDomainPattern in SubDomains)
                    {
                        if (SubDomainExists(domain, subDomainPattern))
                        {
                            Regex regEx2 = new Regex(subDomainPattern, RegexOptions.IgnoreCase);

                            match = regEx2.IsMatch(subDomain);

                            if (match)
                            {
                                break;
                            }
                        }

                        if (match)
                        {
                            break;
                        }
                    }
                }
            }            

            return match;
        }

        /// <summary>
        /// Both the domain pair and the host GUID must match; the GUID comparison is exact and
        /// case-sensitive, and with no hostGuid element only an empty argument matches.
        /// </summary>
        public bool MatchHostLicence(string hostGuid, string hostPortalDomain, string hostPortalSubDomain)
        {
            bool domainMatch = MatchDomain(hostPortalDomain, hostPortalSubDomain); //May be Host Domain Portal

            bool match = false;
            if (domainMatch)
            {
                if (HostGuid == hostGuid)
                    match = true;
            }

            return match;
        }


        /// <summary>
        /// Returns the first mainDomain element anywhere in the document whose domainName equals
        /// the argument, or null. The name is placed inside a single-quoted XPath literal, so a
        /// name containing an apostrophe makes the expression invalid and the call throws.
        /// </summary>
        XmlNode GetSiteDomain(string mainDomain)
        {
            XmlNodeList mainDomainList = m_registeredDomains.SelectNodes("//siteDomains/mainDomain[@domainName='" + mainDomain + "']");            
            XmlNode mainDomainNode = mainDomainList.Item(0);
            return mainDomainNode;
        }

        /// <summary>
        /// The second query also starts with //, so it searches from the document root and returns
        /// the same first match that GetSiteDomain found.
        /// </summary>
        XmlNode GetMainDomain(string mainDomain)
        {
            XmlNode mainDomainNode;

            XmlNode siteDomain = GetSiteDomain(mainDomain);

            if (siteDomain != null)
            {
                mainDomainNode = siteDomain.SelectSingleNode("//siteDomains/mainDomain[@domainName='" + mainDomain + "']");
                return mainDomainNode;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The signer must have concatenated the same fields in the same order without separators.
        /// The first string is product name, major version, customer name, email, all main domains
        /// and all sub-domains, then the expiry date above version 1 and the host GUID above 1.1.
        /// The second string exists only above 1.2: typed domains from 1.4 on, then the licence
        /// type. For version 1.3 it is just LicenceType. A missing expiryDate is signed as the
        /// default text the ExpiryDate getter inserts.
        /// </summary>
        List<byte[]> SignatureData
        {
            get
            {                
                StringBuilder stringToHashBuilder = new StringBuilder(100);
                StringBuilder stringToHashBuilder2 = new StringBuilder(100);
                List<byte[]> list = new List<byte[]>();
                                
                stringToHashBuilder.Append(ProductName);
                stringToHashBuilder.Append(ProductVersionMajor);
                stringToHashBuilder.Append(CustomerName);
                stringToHashBuilder.Append(CustomerEmail);

                foreach (string domain in MainDomains)
                {
                    stringToHashBuilder.Append(domain);
                }
                if (LicenceVersion >= 1.4)
                {
                    foreach (string domain in DomainsWithType)
                    {
                        stringToHashBuilder2.Append(domain);
                    }
                }
                foreach (string subDomain in SubDomains)
                {
                    stringToHashBuilder.Append(subDomain);
                }
                if (LicenceVersion > 1) stringToHashBuilder.Append(ExpiryDate);
                if (LicenceVersion > 1.1) stringToHashBuilder.Append(HostGuid);
                if (LicenceVersion > 1.2) stringToHashBuilder2.Append(LicenceType);
                

                list.Add(Encoding.UTF8.GetBytes(stringToHashBuilder.ToString()));
                if (LicenceVersion > 1.2) list.Add(Encoding.UTF8.GetBytes(stringToHashBuilder2.ToString()));

                return list;
            }
        }

        /// <summary>
        /// Takes the first manifest resource whose name contains PubKey.xml after its first
        /// character and returns its full text, or an empty string when no resource matches;
        /// IsValid loads this text as RSA key XML.
        /// </summary>
        string PublicKey
        {
            get
            {
                string[] resNames = this.GetType().Assembly.GetManifestResourceNames();
                string text = "";
                foreach (string resName in resNames)
                {
                    if (resName.IndexOf("PubKey.xml") > 0)
                    {

                        StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream(resName));

                        text = sr.ReadToEnd();

                        break;
                    }
                }

                return text;
            }
        }

        /// <summary>
        /// The argument, not the file's own version, decides whether Key2 is checked, while
        /// SignatureData uses the file's version to decide whether a second payload exists.
        /// Argument 1.3 with a file at 1.2 gives one payload and so returns false; argument 1.0
        /// with a file at 1.4 checks Key alone.
        /// </summary>
        public bool IsValid(double licenceVersion)
        {            
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();

            rsaProvider.FromXmlString(PublicKey);

            List<byte[]> listToHash = SignatureData;            

            // Key must be Base64 text; malformed text makes FromBase64String throw a
            // FormatException instead of returning false.
            bool valid = rsaProvider.VerifyData(listToHash[0], sha1Provider, Convert.FromBase64String(Key));
            // The else belongs to the inner if: when the second check is required and the first
            // passed but no second payload exists, the result is false.
            if (licenceVersion > 1.2 && valid)
                if (listToHash.Count > 1)
                    valid = rsaProvider.VerifyData(listToHash[1], sha1Provider, Convert.FromBase64String(Key2));
                else
                    valid = false;

            return valid;
        }
    }

    /// <summary>
    /// Thrown by the LicenceKey constructor for every missing required node or attribute, always
    /// with the same fixed message.
    /// </summary>
    class InvalidLicenseFormatException : Exception
    {
        const string m_licenseKeyMessage = "License key format is invalid.";
        public InvalidLicenseFormatException() : base(m_licenseKeyMessage) { }
    }
}
