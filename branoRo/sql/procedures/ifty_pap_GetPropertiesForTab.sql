SELECT p.PropertyID, p.PropertyTypeID FROM PropertyAgent_Property p JOIN Modules m ON m.ModuleID = p.ModuleID
WHERE m.TabID = @TabId ORDER BY p.PropertyID;
SELECT t.PropertyTypeID, t.ParentID, t.Name, t.Description FROM PropertyAgent_PropertyType t JOIN Modules m ON m.ModuleID = t.ModuleID
WHERE m.TabID = @TabId ORDER BY t.PropertyTypeID;
SELECT DISTINCT u.UserID, u.DisplayName FROM PropertyAgent_Property p JOIN Modules m ON m.ModuleID = p.ModuleID JOIN Users u ON u.UserID = p.AuthorID
WHERE m.TabID = @TabId ORDER BY u.UserID;
SELECT v.PropertyID, v.CustomFieldID, v.CustomValue FROM PropertyAgent_PropertyValue v JOIN PropertyAgent_Property p ON p.PropertyID = v.PropertyID JOIN Modules m ON m.ModuleID = p.ModuleID
WHERE m.TabID = @TabId ORDER BY v.PropertyID, v.CustomFieldID;
