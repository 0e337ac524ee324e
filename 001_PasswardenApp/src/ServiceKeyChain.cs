/// <summary>
/// Wraps a native keychain record through CppCryptoModulePINVOKE, exposing its identifiers, salt,
/// two key pairs and encrypted key as properties. Each getter asks the native side for a member
/// pointer and wraps it without ownership. Each setter passes the value's handle to a native
/// setter. Only the keychain wrapper itself, when built by its public constructor, deletes native
/// memory on disposal.
/// </summary>
public class ServiceKeyChain : System.IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper alive until each native getter or setter that receives the
  /// pointer has returned.
  /// </summary>
  private System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// When true, Dispose or the finalizer deletes the native keychain. The public constructor sets
  /// it.
  /// </summary>
  protected bool swigCMemOwn;

  internal ServiceKeyChain(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(ServiceKeyChain obj) {
    // A null keychain maps to a zero handle, which is then passed to native code as a null
    // pointer.
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~ServiceKeyChain() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Zeroing the handle under the lock makes later Dispose calls, or a finalizer run, do
      // nothing.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_ServiceKeyChain(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public ServiceKeyChainUUID_t uuid {
    set {
      // getCPtr maps a null value to a zero handle, so assigning null passes a null pointer to the
      // native setter.
      CppCryptoModulePINVOKE.ServiceKeyChain_uuid_set(swigCPtr, ServiceKeyChainUUID_t.getCPtr(value));
    } 
    get {
      global::System.IntPtr cPtr = CppCryptoModulePINVOKE.ServiceKeyChain_uuid_get(swigCPtr);
      // A zero pointer becomes null. Otherwise the wrapper is created non-owning, so disposing it
      // does not delete the member.
      return (cPtr == global::System.IntPtr.Zero) ? null : new ServiceKeyChainUUID_t(cPtr, false);
    } 
  }

  public KeyChainUUID_t parent_uuid {
    set {
      CppCryptoModulePINVOKE.ServiceKeyChain_parent_uuid_set(swigCPtr, KeyChainUUID_t.getCPtr(value));
    } 
    get {
      global::System.IntPtr cPtr = CppCryptoModulePINVOKE.ServiceKeyChain_parent_uuid_get(swigCPtr);
      return (cPtr == global::System.IntPtr.Zero) ? null : new KeyChainUUID_t(cPtr, false);
    } 
  }

  public KeyChainRevisionUUID_t parent_revision_uuid {
    set {
      CppCryptoModulePINVOKE.ServiceKeyChain_parent_revision_uuid_set(swigCPtr, KeyChainRevisionUUID_t.getCPtr(value));
    } 
    get {
      global::System.IntPtr cPtr = CppCryptoModulePINVOKE.ServiceKeyChain_parent_revision_uuid_get(swigCPtr);
      return (cPtr == global::System.IntPtr.Zero) ? null : new KeyChainRevisionUUID_t(cPtr, false);
    } 
  }

  public KeyChainSalt_t client_salt {
    set {
      CppCryptoModulePINVOKE.ServiceKeyChain_client_salt_set(swigCPtr, KeyChainSalt_t.getCPtr(value));
    } 
    get {
      global::System.IntPtr cPtr = CppCryptoModulePINVOKE.ServiceKeyChain_client_salt_get(swigCPtr);
      return (cPtr == global::System.IntPtr.Zero) ? null : new KeyChainSalt_t(cPtr, false);
    } 
  }

  public KeyPair keypair_sign {
    set {
      // The same pattern as the other properties: the value's handle goes to the native setter,
      // and a null value becomes a zero handle.
      CppCryptoModulePINVOKE.ServiceKeyChain_keypair_sign_set(swigCPtr, KeyPair.getCPtr(value));
    } 
    get {
      global::System.IntPtr cPtr = CppCryptoModulePINVOKE.ServiceKeyChain_keypair_sign_get(swigCPtr);
      // A new non-owning KeyPair wrapper is built on every read, so two reads give distinct
      // managed objects.
      return (cPtr == global::System.IntPtr.Zero) ? null : new KeyPair(cPtr, false);
    } 
  }

  public KeyPair keypair_encrypt {
    set {
      CppCryptoModulePINVOKE.ServiceKeyChain_keypair_encrypt_set(swigCPtr, KeyPair.getCPtr(value));
    } 
    get {
      global::System.IntPtr cPtr = CppCryptoModulePINVOKE.ServiceKeyChain_keypair_encrypt_get(swigCPtr);
      return (cPtr == global::System.IntPtr.Zero) ? null : new KeyPair(cPtr, false);
    } 
  }

  public EncryptedKey_t encrypted_key {
    set {
      CppCryptoModulePINVOKE.ServiceKeyChain_encrypted_key_set(swigCPtr, EncryptedKey_t.getCPtr(value));
    } 
    get {
      global::System.IntPtr cPtr = CppCryptoModulePINVOKE.ServiceKeyChain_encrypted_key_get(swigCPtr);
      // A zero native pointer becomes null, and any other pointer is wrapped without ownership.
      return (cPtr == global::System.IntPtr.Zero) ? null : new EncryptedKey_t(cPtr, false);
    } 
  }

  /// <summary>
  /// Creates the native keychain and takes ownership of it, so disposing this wrapper deletes the
  /// native record.
  /// </summary>
  public ServiceKeyChain() : this(CppCryptoModulePINVOKE.new_ServiceKeyChain(), true) {
  }

}
