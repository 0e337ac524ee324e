/// <summary>
/// Wraps a native keychain-identifier object through CppCryptoModulePINVOKE, built from a string, a
/// native string or byte vectors and read back as a string or as vectors. The instance methods
/// forward the stored handle. The constructors that take an argument, and the init and make
/// methods, check the native pending-exception slot straight after the call. The ownership flag
/// chosen at construction decides whether disposal deletes the native object.
/// </summary>
public class ServiceKeyChainUUID_t : System.IDisposable {
  /// <summary>
  /// Associates the native pointer with this wrapper so the wrapper is not collected during a
  /// native call that uses the pointer.
  /// </summary>
  private System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// False for wrappers returned by initFromCharVector, initFromUCharVector and the
  /// ServiceKeyChain.uuid getter. Those never delete native memory.
  /// </summary>
  protected bool swigCMemOwn;

  internal ServiceKeyChainUUID_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(ServiceKeyChainUUID_t obj) {
    // Null yields a zero handle. This is how the ServiceKeyChain.uuid setter passes a null
    // identifier to native code.
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~ServiceKeyChainUUID_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // A zero handle means the wrapper was already disposed, so the check makes a second Dispose
      // or a finalizer run a no-op.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the native delete, so the object is never deleted twice
          // even when Dispose runs again.
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_ServiceKeyChainUUID_t(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public ServiceKeyChainUUID_t() : this(CppCryptoModulePINVOKE.new_ServiceKeyChainUUID_t__SWIG_0(), true) {
  }

  public ServiceKeyChainUUID_t(string v) : this(CppCryptoModulePINVOKE.new_ServiceKeyChainUUID_t__SWIG_1(v), true) {
    // Failures inside the native constructor are posted to the pending-exception slot, and they
    // are rethrown here as managed exceptions.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public ServiceKeyChainUUID_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_ServiceKeyChainUUID_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    string ret = CppCryptoModulePINVOKE.ServiceKeyChainUUID_t_get(swigCPtr);
    return ret;
  }

  public ServiceKeyChainUUID_t initFromCharVector(CharVector_t v) {
    // Returns a non-owning wrapper. Disposing it only zeroes its own handle.
    ServiceKeyChainUUID_t ret = new ServiceKeyChainUUID_t(CppCryptoModulePINVOKE.ServiceKeyChainUUID_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public ServiceKeyChainUUID_t initFromUCharVector(UnsignedCharVector_t v) {
    ServiceKeyChainUUID_t ret = new ServiceKeyChainUUID_t(CppCryptoModulePINVOKE.ServiceKeyChainUUID_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static ServiceKeyChainUUID_t makeFromCharVector(CharVector_t v) {
    // The static factory returns an owning wrapper, so its native identifier is deleted when the
    // caller disposes it.
    ServiceKeyChainUUID_t ret = new ServiceKeyChainUUID_t(CppCryptoModulePINVOKE.ServiceKeyChainUUID_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static ServiceKeyChainUUID_t makeFromUCharVector(UnsignedCharVector_t v) {
    ServiceKeyChainUUID_t ret = new ServiceKeyChainUUID_t(CppCryptoModulePINVOKE.ServiceKeyChainUUID_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public CharVector_t toCharVector() {
    // The caller owns the returned vector, and its native storage is deleted on its own disposal
    // or finalization.
    CharVector_t ret = new CharVector_t(CppCryptoModulePINVOKE.ServiceKeyChainUUID_t_toCharVector(swigCPtr), true);
    return ret;
  }

  public UnsignedCharVector_t toUCharVector() {
    // Also owning, and independent of this identifier's lifetime once returned.
    UnsignedCharVector_t ret = new UnsignedCharVector_t(CppCryptoModulePINVOKE.ServiceKeyChainUUID_t_toUCharVector(swigCPtr), true);
    return ret;
  }

}
