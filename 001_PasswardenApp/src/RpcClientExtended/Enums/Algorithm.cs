    /// <summary>
    /// Algorithm identifiers numbered from 0 in declaration order, so AES_256_GCM is 2.
    /// </summary>
    public enum Algorithm
    {
        ECDSA_secp521 = 0,
        ECDH_secp521,
        AES_256_GCM,
        SHA_512,
    }
