SELECT r.TabId, r.SeqNum, r.Url, r.HttpStatus, r.RedirectTabId, r.CultureCode, r.PortalAliasId, r.PortalAliasUsage
FROM ifty_um_TabRedirects r JOIN Tabs t ON t.TabID = r.TabId
WHERE (@TabId = -1 AND t.PortalID = @PortalId) OR r.TabId = @TabId
ORDER BY r.TabId, r.SeqNum;
SELECT s.TabId, s.PortalAliasId, s.SkinSrc, s.CreatedByUserId, s.CreatedOnDate, s.LastModifiedByUserId, s.LastModifiedOnDate, pa.HTTPAlias
FROM ifty_um_TabAliasSkins s JOIN Tabs t ON t.TabID = s.TabId LEFT JOIN PortalAlias pa ON pa.PortalAliasID = s.PortalAliasId
WHERE (@TabId = -1 AND t.PortalID = @PortalId) OR s.TabId = @TabId
ORDER BY s.TabId, s.PortalAliasId;
