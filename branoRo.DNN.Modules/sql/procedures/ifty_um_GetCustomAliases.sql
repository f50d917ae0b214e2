SELECT DISTINCT pa.HTTPAlias FROM ifty_um_TabRedirects r JOIN PortalAlias pa ON pa.PortalAliasID = r.PortalAliasId ORDER BY pa.HTTPAlias;
