SELECT e.BlogID AS BlogId, e.EntryID AS ItemId, e.Title, e.AddedDate
FROM Blog_Entries e JOIN Blog_Blogs b ON b.BlogID = e.BlogID
WHERE b.TabID = @TabId AND e.Published = 1 AND e.EntryID >= @startingItemId
ORDER BY e.EntryID;
SELECT b.BlogID AS BlogId, b.Title, u.DisplayName, u.Username
FROM Blog_Blogs b LEFT JOIN Users u ON u.UserID = b.UserID
WHERE b.TabID = @TabId ORDER BY b.BlogID;
SELECT c.CatID AS CatId, c.Category, c.Slug, c.ParentID AS ParentId
FROM Blog_Categories c JOIN Tabs t ON t.PortalID = c.PortalID WHERE t.TabID = @TabId ORDER BY c.CatID;
SELECT g.TagID AS TagId, g.Tag, g.Slug
FROM Blog_Tags g JOIN Tabs t ON t.PortalID = g.PortalID WHERE t.TabID = @TabId ORDER BY g.TagID;
SELECT 0 AS IsBlog6;
