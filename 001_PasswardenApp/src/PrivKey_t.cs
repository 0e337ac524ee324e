/// <summary>
/// Wraps a native private-key object held through CppCryptoModulePINVOKE, letting it be built from
/// strings or byte vectors and read back as a string or as vectors. The instance methods hand the
/// stored handle to the matching native function. Whether disposal deletes the native key depends
/// on the ownership flag fixed at construction.
/// </summary>
public class PrivKey_t : System.IDisposable {
  /// <summary>
  /// Keeps this wrapper alive for the length of each native call that receives the pointer.
  /// </summary>
  private System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// Decides whether Dispose or the finalizer deletes the native key. The constructor chained from
  /// the public constructors sets it to true.
  /// </summary>
  protected bool swigCMemOwn;

  internal PrivKey_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(PrivKey_t obj) {
    // Null becomes a zero handle, so native code receives a null pointer rather than the call
    // failing in managed code.
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~PrivKey_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Dispose, the finalizer and the virtual override all funnel here. Zeroing the handle under
    // the lock makes repeated disposal a no-op.
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_PrivKey_t(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public PrivKey_t() : this(CppCryptoModulePINVOKE.new_PrivKey_t__SWIG_0(), true) {
  }

  public PrivKey_t(string v) : this(CppCryptoModulePINVOKE.new_PrivKey_t__SWIG_1(v), true) {
    // A failure in the native constructor is stored as a pending exception and rethrown here,
    // after the wrapper has already been constructed around the returned pointer.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public PrivKey_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_PrivKey_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    string ret = CppCryptoModulePINVOKE.PrivKey_t_get(swigCPtr);
    return ret;
  }

  public PrivKey_t initFromCharVector(CharVector_t v) {
    // The returned wrapper is non-owning, so disposing it frees nothing native.
    PrivKey_t ret = new PrivKey_t(CppCryptoModulePINVOKE.PrivKey_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public PrivKey_t initFromUCharVector(UnsignedCharVector_t v) {
    PrivKey_t ret = new PrivKey_t(CppCryptoModulePINVOKE.PrivKey_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static PrivKey_t makeFromCharVector(CharVector_t v) {
    // The static factory yields an owning wrapper. The native key is deleted when the caller
    // disposes it or when it is finalized.
    PrivKey_t ret = new PrivKey_t(CppCryptoModulePINVOKE.PrivKey_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static PrivKey_t makeFromUCharVector(UnsignedCharVector_t v) {
    PrivKey_t ret = new PrivKey_t(CppCryptoModulePINVOKE.PrivKey_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public CharVector_t toCharVector() {
    // The vector returned here is owned, so it is freed independently of this key wrapper.
    CharVector_t ret = new CharVector_t(CppCryptoModulePINVOKE.PrivKey_t_toCharVector(swigCPtr), true);
    return ret;
  }

  public UnsignedCharVector_t toUCharVector() {
    UnsignedCharVector_t ret = new UnsignedCharVector_t(CppCryptoModulePINVOKE.PrivKey_t_toUCharVector(swigCPtr), true);
    return ret;
  }

}
