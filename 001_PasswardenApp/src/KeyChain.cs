using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native key chain revision. Each field is exposed through borrowed wrappers.
/// </summary>
public class KeyChain : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal KeyChain(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(KeyChain obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~KeyChain() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_KeyChain(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public KeyChainUUID_t uuid {
    set {
      CppCryptoModulePINVOKE.KeyChain_uuid_set(swigCPtr, KeyChainUUID_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyChain_uuid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyChainUUID_t(cPtr, false);
    }
  }

  public KeyChainRevisionUUID_t revision_uuid {
    set {
      CppCryptoModulePINVOKE.KeyChain_revision_uuid_set(swigCPtr, KeyChainRevisionUUID_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyChain_revision_uuid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyChainRevisionUUID_t(cPtr, false);
    }
  }

  public KeyChainRevisionUUID_t replaced_by_uuid {
    set {
      CppCryptoModulePINVOKE.KeyChain_replaced_by_uuid_set(swigCPtr, KeyChainRevisionUUID_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyChain_replaced_by_uuid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyChainRevisionUUID_t(cPtr, false);
    }
  }

  public KeyChainSalt_t client_salt {
    set {
      CppCryptoModulePINVOKE.KeyChain_client_salt_set(swigCPtr, KeyChainSalt_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyChain_client_salt_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyChainSalt_t(cPtr, false);
    }
  }

  public EncryptedKey_t encrypted_key {
    set {
      CppCryptoModulePINVOKE.KeyChain_encrypted_key_set(swigCPtr, EncryptedKey_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyChain_encrypted_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new EncryptedKey_t(cPtr, false);
    }
  }

  public KeyPair keypair_sign {
    set {
      CppCryptoModulePINVOKE.KeyChain_keypair_sign_set(swigCPtr, KeyPair.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyChain_keypair_sign_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyPair(cPtr, false);
    }
  }

  public KeyPair keypair_encrypt {
    set {
      CppCryptoModulePINVOKE.KeyChain_keypair_encrypt_set(swigCPtr, KeyPair.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyChain_keypair_encrypt_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyPair(cPtr, false);
    }
  }

  public KeyChain() : this(CppCryptoModulePINVOKE.new_KeyChain(), true) {
  }

}
