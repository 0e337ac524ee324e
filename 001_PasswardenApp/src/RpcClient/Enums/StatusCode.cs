    /// <summary>
    /// Result codes for the RPC client: ok is 0, unknown_error is -1, and every other code is a
    /// distinct positive value. The enum is not marked [Flags], so each code is compared as a whole
    /// value rather than combined.
    /// </summary>
    public enum StatusCode
    {
        unknown_error = -1,
        ok = 0,
        bad_arguments = 1,
        bad_stream = 2,
        incorrect_password = 3,
        metadata_error = 0x04,
        signature_error = 0x08,
        size_mismatch = 0x10,
        stream_error = 0x20,
        crypto_error = 0x40,
        already_encrypted = 0x080,
        already_exists = 0x081,
        interrupted = 0x100,
        vault_not_found = 0x200,
        keychain_not_found = 0x204,
        keychain_revision_not_found = 0x205,
        service_keychain_not_found =  0x206,
        service_key_changed =  0x207,
        promise =  0x208,
        not_implemented=0x209
    }
