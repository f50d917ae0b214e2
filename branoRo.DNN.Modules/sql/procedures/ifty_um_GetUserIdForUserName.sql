SELECT UserID FROM Users WHERE Username = @Username OR REPLACE(Username, ' ', @SpaceReplacement) = @Username;
