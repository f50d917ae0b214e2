-- UrlMaster's own tables: page redirects and custom urls, alias skins, user profile actions and
-- the 404 log.
CREATE TABLE ifty_um_TabRedirects (TabId INT NOT NULL, SeqNum INT NOT NULL, Url NVARCHAR(255), HttpStatus NVARCHAR(3), RedirectTabId INT, CultureCode NVARCHAR(10), PortalAliasId INT, PortalAliasUsage INT, PRIMARY KEY (TabId, SeqNum));
CREATE TABLE ifty_um_TabAliasSkins (TabId INT NOT NULL, PortalAliasId INT NOT NULL, SkinSrc NVARCHAR(200), CreatedByUserId INT, CreatedOnDate DATETIME, LastModifiedByUserId INT, LastModifiedOnDate DATETIME, PRIMARY KEY (TabId, PortalAliasId));
CREATE TABLE ifty_um_UserProfileActions (PortalId INT PRIMARY KEY, DestinationTabId INT, ParameterName NVARCHAR(100), DoRedirect BIT, AllowOtherParameters BIT, OtherParameters NVARCHAR(255), ProfileType NVARCHAR(50));
CREATE TABLE ifty_um_Site404Log (Site404Id UNIQUEIDENTIFIER PRIMARY KEY, SequenceNum INTEGER, RequestDateTime DATETIME, PortalId INT, PortalAliasId INT, TabId INT, Referer NVARCHAR(500), Url NVARCHAR(500), OriginalUrl NVARCHAR(500), UserAgent NVARCHAR(500), HostAddress NVARCHAR(50), HostName NVARCHAR(100));
