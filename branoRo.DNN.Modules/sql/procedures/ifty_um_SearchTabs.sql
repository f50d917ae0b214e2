SELECT TabID FROM Tabs
WHERE (PortalID = @PortalId OR @PortalId < 0) AND TabName LIKE '%' || @SearchString || '%'
ORDER BY TabOrder;
