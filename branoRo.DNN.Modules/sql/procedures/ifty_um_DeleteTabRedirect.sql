DELETE FROM ifty_um_TabRedirects WHERE TabId = @TabId AND SeqNum = @SeqNum;
