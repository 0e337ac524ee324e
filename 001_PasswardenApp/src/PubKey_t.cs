/// <summary>
/// Wraps a native public-key object through CppCryptoModulePINVOKE, with constructors from strings,
/// conversions from and to char and unsigned-char vectors, and a string getter. The native pointer
/// and an ownership flag are fixed when the wrapper is built. That flag decides whether Dispose or
/// the finalizer deletes the native key.
/// </summary>
public class PubKey_t : System.IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable while a native call that was given the pointer is still
  /// running.
  /// </summary>
  private System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// When false, disposal only zeroes the handle and leaves the native object alone.
  /// </summary>
  protected bool swigCMemOwn;

  internal PubKey_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(PubKey_t obj) {
    // Mapping null to a zero handle lets callers pass a null key to native functions without a
    // managed null dereference.
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~PubKey_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // Only a non-zero handle is processed. Clearing the flag before the delete and zeroing the
      // handle after it make any later Dispose or finalizer run do nothing.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_PubKey_t(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public PubKey_t() : this(CppCryptoModulePINVOKE.new_PubKey_t__SWIG_0(), true) {
  }

  public PubKey_t(string v) : this(CppCryptoModulePINVOKE.new_PubKey_t__SWIG_1(v), true) {
    // Errors raised inside the native constructor surface through the pending-exception slot,
    // which is checked right after construction.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public PubKey_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_PubKey_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    string ret = CppCryptoModulePINVOKE.PubKey_t_get(swigCPtr);
    return ret;
  }

  public PubKey_t initFromCharVector(CharVector_t v) {
    // Marked non-owning, so the native object behind the result is not deleted when this wrapper
    // is disposed.
    PubKey_t ret = new PubKey_t(CppCryptoModulePINVOKE.PubKey_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public PubKey_t initFromUCharVector(UnsignedCharVector_t v) {
    PubKey_t ret = new PubKey_t(CppCryptoModulePINVOKE.PubKey_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static PubKey_t makeFromCharVector(CharVector_t v) {
    // Returns an owning wrapper, unlike the instance init methods, so its native key is deleted on
    // disposal.
    PubKey_t ret = new PubKey_t(CppCryptoModulePINVOKE.PubKey_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static PubKey_t makeFromUCharVector(UnsignedCharVector_t v) {
    PubKey_t ret = new PubKey_t(CppCryptoModulePINVOKE.PubKey_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public CharVector_t toCharVector() {
    // The vector is created as owning, and its native memory belongs to the caller from here on.
    CharVector_t ret = new CharVector_t(CppCryptoModulePINVOKE.PubKey_t_toCharVector(swigCPtr), true);
    return ret;
  }

  public UnsignedCharVector_t toUCharVector() {
    UnsignedCharVector_t ret = new UnsignedCharVector_t(CppCryptoModulePINVOKE.PubKey_t_toUCharVector(swigCPtr), true);
    return ret;
  }

}
