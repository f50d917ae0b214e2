SELECT
  SUM(CASE WHEN r.HttpStatus = '200' THEN 1 ELSE 0 END) AS CustomUrlCount,
  SUM(CASE WHEN r.HttpStatus <> '200' THEN 1 ELSE 0 END) AS RedirectUrlCount,
  SUM(CASE WHEN r.PortalAliasId > 0 THEN 1 ELSE 0 END) AS CustomAliasCount,
  SUM(CASE WHEN IFNULL(r.CultureCode, '') <> '' THEN 1 ELSE 0 END) AS CultureCodeCount,
  COUNT(*) AS TotalCount
FROM ifty_um_TabRedirects r JOIN Tabs t ON t.TabID = r.TabId WHERE t.PortalID = @PortalId;
