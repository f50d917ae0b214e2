-- The example site's data: one portal with two aliases, a few pages, the UrlMaster admin pages
-- (portal "Portal Urls" and host "Friendly Url Settings") and a host user. The start command puts
-- the web host's port in place of 8080.
INSERT INTO Portals VALUES (0, 'Example Site', 'Portals/0/', 'en-US', 'admin@example.test', '', 1);
INSERT INTO PortalAlias VALUES (1, 0, '127.0.0.1:8080');
INSERT INTO PortalAlias VALUES (2, 0, 'localhost:8080');
INSERT INTO Languages VALUES ('en-US', 'English (United States)');
INSERT INTO Users VALUES (1, 'host', 'Host Account', 1);
INSERT INTO Users VALUES (2, 'john', 'John Smith', 0);
INSERT INTO UserPortals VALUES (1, 0);
INSERT INTO UserPortals VALUES (2, 0);
INSERT INTO HostSettings VALUES ('GUID', '5F1B7C3E-2A4D-4E8F-9B6A-0C1D2E3F4A5B');
INSERT INTO HostSettings VALUES ('HostPortalId', '0');
INSERT INTO HostSettings VALUES ('HttpCompression', '0');

INSERT INTO Tabs (TabID, TabOrder, PortalID, TabName, ParentId, Level, Title, TabPath) VALUES
  (1, 1, 0, 'Home', NULL, 0, 'Home', '//Home'),
  (2, 2, 0, 'About Us', NULL, 0, 'About Us', '//AboutUs'),
  (3, 3, 0, 'Our Team', 2, 1, 'Our Team', '//AboutUs//OurTeam'),
  (4, 4, 0, 'Blog', NULL, 0, 'Blog', '//Blog'),
  (5, 5, 0, 'Store', NULL, 0, 'Store', '//Store'),
  (6, 6, 0, 'Properties', NULL, 0, 'Properties', '//Properties'),
  (7, 7, 0, 'Admin', NULL, 0, 'Admin', '//Admin'),
  (8, 8, 0, 'Portal Urls', 7, 1, 'Portal Urls', '//Admin//PortalUrls'),
  (9, 9, NULL, 'Host', NULL, 0, 'Host', '//Host'),
  (10, 10, NULL, 'Friendly Url Settings', 9, 1, 'Friendly Url Settings', '//Host//FriendlyUrlSettings'),
  (11, 11, NULL, 'Module Definitions', 9, 1, 'Module Definitions', '//Host//ModuleDefinitions');

-- the UrlMaster module: its portal screen (page list) and its host screen (options)
INSERT INTO DesktopModules VALUES (1, 'branoRo.UrlMaster', 'Portal Urls');
INSERT INTO DesktopModules VALUES (2, 'branoRo.UrlMaster', 'Friendly Url Settings');
INSERT INTO ModuleControls (DesktopModuleID, ControlKey, ControlSrc) VALUES
  (1, '', 'DesktopModules/branoRo.UrlMaster/PageList.ascx'),
  (2, '', 'DesktopModules/branoRo.UrlMaster/UrlOptions.ascx');
INSERT INTO ModuleControls (DesktopModuleID, ControlKey, ControlSrc)
  SELECT d.DesktopModuleID, c.ControlKey, c.ControlSrc FROM DesktopModules d, (
    SELECT 'Site404Log' AS ControlKey, 'DesktopModules/branoRo.UrlMaster/Site404Logs.ascx' AS ControlSrc
    UNION ALL SELECT 'ProviderSettings', 'DesktopModules/branoRo.UrlMaster/ProviderSettings.ascx'
    UNION ALL SELECT 'Uninstall', 'DesktopModules/branoRo.UrlMaster/Uninstall.ascx'
    UNION ALL SELECT 'LicenceDetails', 'DesktopModules/branoRo.UrlMaster/LicenceDetails.ascx'
    UNION ALL SELECT 'Licence', 'DesktopModules/branoRo.UrlMaster/LicenceUpload.ascx') c;
INSERT INTO Modules VALUES (1, 8, 0, 1, 'Portal Urls');
INSERT INTO Modules VALUES (2, 10, -1, 2, 'Friendly Url Settings');
