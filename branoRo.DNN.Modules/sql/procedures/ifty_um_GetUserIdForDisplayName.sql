SELECT u.UserID FROM Users u JOIN UserPortals up ON up.UserID = u.UserID
WHERE up.PortalID = @PortalId AND (u.DisplayName = @DisplayName OR REPLACE(u.DisplayName, ' ', @SpaceReplacement) = @DisplayName);
