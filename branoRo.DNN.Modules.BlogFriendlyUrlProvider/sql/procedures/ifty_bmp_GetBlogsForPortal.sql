SELECT b.BlogID AS BlogId, IFNULL(u.DisplayName, '') AS DisplayName, b.Title, IFNULL(u.Username, '') AS username
FROM Blog_Blogs b LEFT JOIN Users u ON u.UserID = b.UserID WHERE b.PortalID = @portalId ORDER BY b.BlogID;
