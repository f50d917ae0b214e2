INSERT OR REPLACE INTO ifty_um_TabAliasSkins (TabId, PortalAliasId, SkinSrc, CreatedByUserId, CreatedOnDate, LastModifiedByUserId, LastModifiedOnDate)
VALUES (@TabId, @PortalAliasId, @SkinSrc, @CreatedByUserId, @CreatedOnDate, @LastModifiedByUserId, @LastModifiedOnDate);
