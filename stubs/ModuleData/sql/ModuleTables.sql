-- Stand-in data: the tables of the Blog, Catalook and Property Agent modules (other products that
-- the module providers 002-004 read), reduced to the columns their procedures use.
CREATE TABLE Blog_Blogs (BlogID INTEGER PRIMARY KEY, PortalID INT, UserID INT, Title NVARCHAR(512), TabID INT);
CREATE TABLE Blog_Entries (EntryID INTEGER PRIMARY KEY, BlogID INT, Title NVARCHAR(255), AddedDate DATETIME, Published BIT DEFAULT 1);
CREATE TABLE Blog_Categories (CatID INTEGER PRIMARY KEY, PortalID INT, Category NVARCHAR(255), Slug NVARCHAR(255), ParentID INT);
CREATE TABLE Blog_Tags (TagID INTEGER PRIMARY KEY, PortalID INT, Tag NVARCHAR(255), Slug NVARCHAR(255));

CREATE TABLE CAT_Categories (CategoryID INTEGER PRIMARY KEY, PortalID INT, CategoryName NVARCHAR(100), CategoryDescription NVARCHAR(500));
CREATE TABLE CAT_AdvCats (AdvCatID INTEGER PRIMARY KEY, PortalID INT, ParentID INT, AdvCatName NVARCHAR(100), AdvCatDescription NVARCHAR(500), TabID INT);
CREATE TABLE CAT_Products (ProductID INTEGER PRIMARY KEY, PortalID INT, CategoryID INT, ModelName NVARCHAR(200), Description NVARCHAR(2000), MetaTitle NVARCHAR(200), CultureCode NVARCHAR(10));

CREATE TABLE PropertyAgent_PropertyType (PropertyTypeID INTEGER PRIMARY KEY, ModuleID INT, ParentID INT, Name NVARCHAR(50), Description NVARCHAR(255));
CREATE TABLE PropertyAgent_Property (PropertyID INTEGER PRIMARY KEY, ModuleID INT, PropertyTypeID INT, AuthorID INT, DateCreated DATETIME);
CREATE TABLE PropertyAgent_CustomField (CustomFieldID INTEGER PRIMARY KEY, ModuleID INT, Name NVARCHAR(50));
CREATE TABLE PropertyAgent_PropertyValue (PropertyID INT, CustomFieldID INT, CustomValue NVARCHAR(4000), PRIMARY KEY (PropertyID, CustomFieldID));
