DELETE FROM ifty_um_TabAliasSkins WHERE TabId = @TabId AND PortalAliasId = @PortalAliasId;
