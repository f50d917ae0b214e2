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
  (9, 9, -1, 'Host', NULL, 0, 'Host', '//Host'),
  (10, 10, -1, 'Friendly Url Settings', 9, 1, 'Friendly Url Settings', '//Host//FriendlyUrlSettings'),
  (11, 11, -1, 'Module Definitions', 9, 1, 'Module Definitions', '//Host//ModuleDefinitions');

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

-- Blog module on the Blog page: one blog with entries, categories and tags
INSERT INTO DesktopModules VALUES (3, 'Blog', 'Blog');
INSERT INTO DesktopModules VALUES (4, 'CATALooKStore', 'Catalook Store');
INSERT INTO DesktopModules VALUES (5, 'PropertyAgent', 'Property Agent');
INSERT INTO Modules VALUES (3, 4, 0, 3, 'Blog');
INSERT INTO Modules VALUES (4, 5, 0, 4, 'Store');
INSERT INTO Modules VALUES (5, 6, 0, 5, 'Properties');
INSERT INTO Blog_Blogs VALUES (1, 0, 2, 'Johns Notes', 4);
INSERT INTO Blog_Entries VALUES (1, 1, 'Hello World', '2026-01-15 10:00:00.000', 1);
INSERT INTO Blog_Entries VALUES (2, 1, 'Friendly Urls in DNN', '2026-02-20 09:30:00.000', 1);
INSERT INTO Blog_Categories VALUES (1, 0, 'News', 'news', NULL);
INSERT INTO Blog_Tags VALUES (1, 0, 'Seo', 'seo');

-- Catalook store on the Store page: categories, an advanced category and products
INSERT INTO CAT_Categories VALUES (1, 0, 'Shirts', 'All our shirts');
INSERT INTO CAT_AdvCats VALUES (1, 0, NULL, 'Summer Sale', 'Summer sale items', 5);
INSERT INTO CAT_Products VALUES (1, 0, 1, 'Red Shirt', 'A red cotton shirt', 'Red Cotton Shirt', '');
INSERT INTO CAT_Products VALUES (2, 0, 1, 'Blue Shirt', 'A blue linen shirt', 'Blue Linen Shirt', '');

-- Property Agent on the Properties page: types, custom fields and properties
INSERT INTO PropertyAgent_PropertyType VALUES (1, 5, NULL, 'Houses', 'Family houses');
INSERT INTO PropertyAgent_PropertyType VALUES (2, 5, 1, 'Villas', 'Villas by the sea');
INSERT INTO PropertyAgent_CustomField VALUES (1, 5, 'Town');
INSERT INTO PropertyAgent_CustomField VALUES (2, 5, 'Headline');
INSERT INTO PropertyAgent_Property VALUES (1, 5, 2, 2, '2026-03-01 12:00:00.000');
INSERT INTO PropertyAgent_PropertyValue VALUES (1, 1, 'Malaga');
INSERT INTO PropertyAgent_PropertyValue VALUES (1, 2, 'Sea View Villa');
