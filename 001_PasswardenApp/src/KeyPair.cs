using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native key pair: the public key and the sealed private key.
/// </summary>
public class KeyPair : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal KeyPair(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(KeyPair obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~KeyPair() {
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
          CppCryptoModulePINVOKE.delete_KeyPair(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public PrivKey_t privkey {
    set {
      CppCryptoModulePINVOKE.KeyPair_privkey_set(swigCPtr, PrivKey_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyPair_privkey_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PrivKey_t(cPtr, false);
    }
  }

  public PubKey_t pubkey {
    set {
      CppCryptoModulePINVOKE.KeyPair_pubkey_set(swigCPtr, PubKey_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.KeyPair_pubkey_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PubKey_t(cPtr, false);
    }
  }

  public KeyPair() : this(CppCryptoModulePINVOKE.new_KeyPair(), true) {
  }

}
