SELECT * FROM (
  SELECT p.ProductID AS ItemId, p.CategoryID AS ParentId, 'product' AS ItemType, 1 AS UrlNum, IFNULL(NULLIF(p.CultureCode, ''), @primaryCultureCode) AS CultureCode,
    p.ModelName AS UrlFragment1, p.Description AS UrlFragment2, p.MetaTitle AS UrlFragment3
  FROM CAT_Products p WHERE p.PortalID = @portalId AND p.ProductID >= @startingProductId
  UNION ALL
  SELECT c.CategoryID, NULL, 'category', 1, @primaryCultureCode, c.CategoryName, c.CategoryDescription, NULL
  FROM CAT_Categories c WHERE c.PortalID = @portalId
  UNION ALL
  SELECT a.AdvCatID, a.ParentID, 'advcategory', 1, @primaryCultureCode, a.AdvCatName, a.AdvCatDescription, NULL
  FROM CAT_AdvCats a WHERE a.PortalID = @portalId)
WHERE ItemId = @itemId AND ItemType = LOWER(@itemType);
