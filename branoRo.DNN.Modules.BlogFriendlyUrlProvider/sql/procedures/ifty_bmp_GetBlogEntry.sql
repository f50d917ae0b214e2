SELECT BlogID AS BlogId, Title, AddedDate FROM Blog_Entries WHERE EntryID = @itemId;
