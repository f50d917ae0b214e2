INSERT OR REPLACE INTO ifty_um_TabRedirects (TabId, SeqNum, Url, HttpStatus, RedirectTabId, CultureCode, PortalAliasId, PortalAliasUsage)
VALUES (@TabId, @SeqNum, @Url, @HttpStatus, @RedirectTabId, @CultureCode, @PortalAliasId, @PortalAliasUsage);
