INSERT OR REPLACE INTO ifty_um_UserProfileActions (PortalId, DestinationTabId, ParameterName, DoRedirect, AllowOtherParameters, OtherParameters, ProfileType)
VALUES (@PortalId, @DestinationTabId, @ParameterName, @DoRedirect, @AllowOtherParameters, @OtherParameters, @ProfileType);
