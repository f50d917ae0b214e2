INSERT INTO ifty_um_Site404Log (Site404Id, SequenceNum, RequestDateTime, PortalId, PortalAliasId, TabId, Referer, Url, OriginalUrl, UserAgent, HostAddress, HostName)
VALUES (@Site404Id, (SELECT IFNULL(MAX(SequenceNum), 0) + 1 FROM ifty_um_Site404Log), @RequestDateTime, @PortalId, @PortalAliasId, @TabId, @Referer, @Url, @OriginalUrl, @UserAgent, @HostAddress, @HostName);
DELETE FROM ifty_um_Site404Log WHERE PortalId = @PortalId AND SequenceNum NOT IN
  (SELECT SequenceNum FROM ifty_um_Site404Log WHERE PortalId = @PortalId ORDER BY SequenceNum DESC LIMIT @MaxLogSize);
