SELECT COUNT(*) AS TotalRows FROM ifty_um_Site404Log
WHERE PortalId = @PortalId AND RequestDateTime >= @StartDateTime AND RequestDateTime <= @EndDateTime;
SELECT l.Site404Id, l.SequenceNum, l.RequestDateTime, l.PortalId, l.PortalAliasId, l.TabId, l.Referer, l.Url, l.OriginalUrl, l.UserAgent, l.HostAddress, l.HostName, t.TabName, pa.HTTPAlias
FROM ifty_um_Site404Log l LEFT JOIN Tabs t ON t.TabID = l.TabId LEFT JOIN PortalAlias pa ON pa.PortalAliasID = l.PortalAliasId
WHERE l.PortalId = @PortalId AND l.RequestDateTime >= @StartDateTime AND l.RequestDateTime <= @EndDateTime
ORDER BY l.RequestDateTime DESC, l.SequenceNum DESC
LIMIT @PageSize OFFSET (@PageNumber - 1) * @PageSize;
