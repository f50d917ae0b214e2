SELECT TabID AS TabId, AdvCatID AS AdvCatId FROM CAT_AdvCats WHERE PortalID = @portalId AND TabID IS NOT NULL;
