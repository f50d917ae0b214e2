SELECT PortalId, DestinationTabId, ParameterName, DoRedirect, AllowOtherParameters, OtherParameters, ProfileType
FROM ifty_um_UserProfileActions WHERE PortalId = @PortalId;
