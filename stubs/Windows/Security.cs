// Stand-in for the Windows Runtime security services the app calls. Random bytes and base64 are
// computed here; the password vault holds nothing (the app stores no credential in it), so each
// lookup throws; Windows Hello needs a device, so it answers that it is not supported.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static IBuffer GenerateRandom(uint length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return new Storage.Streams.Buffer(bytes);
        }

        public static string EncodeToBase64String(IBuffer buffer)
        {
            return Convert.ToBase64String(((Storage.Streams.Buffer)buffer).Bytes);
        }
    }
}

namespace Windows.Security.Credentials
{
    public enum KeyCredentialStatus
    {
        Success,
        UnknownError,
        NotFound,
        UserCanceled
    }

    public enum KeyCredentialCreationOption
    {
        ReplaceExisting
    }

    public sealed class KeyCredential
    {
        private readonly byte[] publicKey;

        internal KeyCredential(byte[] publicKey)
        {
            this.publicKey = publicKey;
        }

        public IBuffer RetrievePublicKey()
        {
            return new Storage.Streams.Buffer(publicKey);
        }
    }

    public sealed class KeyCredentialRetrievalResult
    {
        internal KeyCredentialRetrievalResult(KeyCredentialStatus status)
        {
            Status = status;
        }

        public KeyCredentialStatus Status { get; }

        public KeyCredential Credential { get; }
    }

    /// <summary>
    /// No key credential device is present: nothing is supported, stored or created.
    /// </summary>
    public static class KeyCredentialManager
    {
        public static IAsyncOperation<bool> IsSupportedAsync()
        {
            return AsyncOperation<bool>.FromResult(false);
        }

        public static IAsyncOperation<KeyCredentialRetrievalResult> OpenAsync(string name)
        {
            return AsyncOperation<KeyCredentialRetrievalResult>.FromResult(new KeyCredentialRetrievalResult(KeyCredentialStatus.NotFound));
        }

        public static IAsyncOperation<KeyCredentialRetrievalResult> RequestCreateAsync(string name, KeyCredentialCreationOption option)
        {
            return AsyncOperation<KeyCredentialRetrievalResult>.FromResult(new KeyCredentialRetrievalResult(KeyCredentialStatus.UnknownError));
        }
    }

    public sealed class PasswordCredential
    {
        public string Password { get; }
    }

    public sealed class PasswordVault
    {
        /// <summary>
        /// Nothing in the app stores a credential here, so the vault never holds one and each
        /// lookup throws, as the real vault does for a missing element.
        /// </summary>
        public PasswordCredential Retrieve(string resource, string userName)
        {
            throw new KeyNotFoundException("Element not found.");
        }
    }
}

namespace Windows.Security.Credentials.UI
{
    public enum UserConsentVerificationResult
    {
        Verified,
        DeviceNotPresent
    }

    public static class UserConsentVerifier
    {
        public static IAsyncOperation<UserConsentVerificationResult> RequestVerificationAsync(string message)
        {
            return AsyncOperation<UserConsentVerificationResult>.FromResult(UserConsentVerificationResult.DeviceNotPresent);
        }
    }
}
