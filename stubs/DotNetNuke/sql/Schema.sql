-- Stand-in data for the DotNetNuke host: the DNN tables that the DNN stand-in and the parts read
-- (SQLite, run by the SQL Server stand-in).
CREATE TABLE Portals (PortalID INT PRIMARY KEY, PortalName NVARCHAR(128), HomeDirectory NVARCHAR(100), DefaultLanguage NVARCHAR(10), Email NVARCHAR(100), SkinSrc NVARCHAR(200), HomeTabId INT);
CREATE TABLE PortalAlias (PortalAliasID INTEGER PRIMARY KEY, PortalID INT, HTTPAlias NVARCHAR(200));
CREATE TABLE Tabs (TabID INTEGER PRIMARY KEY, TabOrder INT, PortalID INT, TabName NVARCHAR(50), IsVisible BIT DEFAULT 1, ParentId INT, Level INT DEFAULT 0, Title NVARCHAR(200), Description NVARCHAR(500), KeyWords NVARCHAR(500), IsDeleted BIT DEFAULT 0, Url NVARCHAR(255), SkinSrc NVARCHAR(200), ContainerSrc NVARCHAR(200), TabPath NVARCHAR(255), StartDate DATETIME, EndDate DATETIME, IsSecure BIT DEFAULT 0);
CREATE TABLE Users (UserID INTEGER PRIMARY KEY, Username NVARCHAR(100), DisplayName NVARCHAR(128), IsSuperUser BIT DEFAULT 0);
CREATE TABLE UserPortals (UserID INT, PortalID INT);
CREATE TABLE HostSettings (SettingName NVARCHAR(50) PRIMARY KEY, SettingValue NVARCHAR(256));
CREATE TABLE PortalSettings (PortalID INT, SettingName NVARCHAR(50), SettingValue NVARCHAR(2000), PRIMARY KEY (PortalID, SettingName));
CREATE TABLE DesktopModules (DesktopModuleID INTEGER PRIMARY KEY, FolderName NVARCHAR(128), FriendlyName NVARCHAR(128));
CREATE TABLE Modules (ModuleID INTEGER PRIMARY KEY, TabID INT, PortalID INT, DesktopModuleID INT, ModuleTitle NVARCHAR(256));
CREATE TABLE ModuleControls (ModuleControlID INTEGER PRIMARY KEY, DesktopModuleID INT, ControlKey NVARCHAR(50), ControlSrc NVARCHAR(256));
CREATE TABLE ModuleSettings (ModuleID INT, SettingName NVARCHAR(50), SettingValue NVARCHAR(2000), PRIMARY KEY (ModuleID, SettingName));
CREATE TABLE Languages (CultureCode NVARCHAR(10) PRIMARY KEY, CultureName NVARCHAR(200));
