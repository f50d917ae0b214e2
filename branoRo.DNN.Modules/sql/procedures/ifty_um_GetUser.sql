SELECT UserID, Username, DisplayName FROM Users WHERE UserID = @UserId;
