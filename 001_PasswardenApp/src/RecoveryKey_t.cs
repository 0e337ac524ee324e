/// <summary>
/// Wraps a native recovery-key object through CppCryptoModulePINVOKE, building it from a string, a
/// native string or byte vectors and reading it back as a string or vectors. The instance methods
/// forward the stored handle. Native failures in the constructors that take an argument and in the
/// init and make methods come back through the pending-exception slot. Native deletion happens only
/// for wrappers created as owners.
/// </summary>
public class RecoveryKey_t : System.IDisposable {
  /// <summary>
  /// Pairs the native pointer with this wrapper so it is not collected in the middle of a native
  /// call that uses the pointer.
  /// </summary>
  private System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// Set true by the public constructors and the static factories, and false by the init methods.
  /// Only owning wrappers delete their native object.
  /// </summary>
  protected bool swigCMemOwn;

  internal RecoveryKey_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(RecoveryKey_t obj) {
    // Returns a zero handle for null, so a native function receives a null pointer instead of this
    // method throwing.
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~RecoveryKey_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Guarded by a lock and a zero-handle check. After the first pass the handle is zero, so
      // repeated Dispose calls, or a finalizer run that still happens, change nothing.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_RecoveryKey_t(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public RecoveryKey_t() : this(CppCryptoModulePINVOKE.new_RecoveryKey_t__SWIG_0(), true) {
  }

  public RecoveryKey_t(string v) : this(CppCryptoModulePINVOKE.new_RecoveryKey_t__SWIG_1(v), true) {
    // The native constructor does not signal failure in its return value, so the pending-exception
    // slot is read and its exception thrown here.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public RecoveryKey_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_RecoveryKey_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    string ret = CppCryptoModulePINVOKE.RecoveryKey_t_get(swigCPtr);
    return ret;
  }

  public RecoveryKey_t initFromCharVector(CharVector_t v) {
    // Gives back a non-owning wrapper, so disposing it leaves the native recovery key in place.
    RecoveryKey_t ret = new RecoveryKey_t(CppCryptoModulePINVOKE.RecoveryKey_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public RecoveryKey_t initFromUCharVector(UnsignedCharVector_t v) {
    RecoveryKey_t ret = new RecoveryKey_t(CppCryptoModulePINVOKE.RecoveryKey_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static RecoveryKey_t makeFromCharVector(CharVector_t v) {
    // This factory's result owns its native object and should be disposed by the caller.
    RecoveryKey_t ret = new RecoveryKey_t(CppCryptoModulePINVOKE.RecoveryKey_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static RecoveryKey_t makeFromUCharVector(UnsignedCharVector_t v) {
    RecoveryKey_t ret = new RecoveryKey_t(CppCryptoModulePINVOKE.RecoveryKey_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public CharVector_t toCharVector() {
    // The returned vector owns its native storage, separately from this key wrapper.
    CharVector_t ret = new CharVector_t(CppCryptoModulePINVOKE.RecoveryKey_t_toCharVector(swigCPtr), true);
    return ret;
  }

  public UnsignedCharVector_t toUCharVector() {
    UnsignedCharVector_t ret = new UnsignedCharVector_t(CppCryptoModulePINVOKE.RecoveryKey_t_toUCharVector(swigCPtr), true);
    return ret;
  }

}
