DELETE FROM ifty_um_UserProfileActions WHERE PortalId = @PortalId;
