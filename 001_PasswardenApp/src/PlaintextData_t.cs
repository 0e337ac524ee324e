/// <summary>
/// Wraps one native plaintext object reached through CppCryptoModulePINVOKE, and converts it to and
/// from strings, char vectors and unsigned-char vectors. The instance methods pass the stored
/// handle to a native function. The constructors that take an argument, and the init and make
/// methods, check the native pending-exception slot straight after the call. The ownership flag set
/// at construction decides whether disposal or finalization deletes the native object.
/// </summary>
public class PlaintextData_t : System.IDisposable {
  /// <summary>
  /// HandleRef ties the native pointer to this wrapper, so the wrapper stays reachable until a
  /// native call that receives it has returned.
  /// </summary>
  private System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True when disposal must delete the native object. It is false for wrappers returned by
  /// initFromCharVector and initFromUCharVector.
  /// </summary>
  protected bool swigCMemOwn;

  internal PlaintextData_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(PlaintextData_t obj) {
    // A null wrapper maps to a zero handle, so passing null sends a null pointer to the native
    // side instead of throwing here.
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~PlaintextData_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // The lock stops two threads disposing at once. The flag is cleared before the delete and
      // the handle is zeroed afterwards, so a second call finds a zero handle and does nothing.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_PlaintextData_t(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public PlaintextData_t() : this(CppCryptoModulePINVOKE.new_PlaintextData_t__SWIG_0(), true) {
  }

  public PlaintextData_t(string v) : this(CppCryptoModulePINVOKE.new_PlaintextData_t__SWIG_1(v), true) {
    // The native constructor reports failure through the pending-exception slot rather than
    // through its return value, so the slot is read here and its exception is rethrown.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public PlaintextData_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_PlaintextData_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    string ret = CppCryptoModulePINVOKE.PlaintextData_t_get(swigCPtr);
    return ret;
  }

  public PlaintextData_t initFromCharVector(CharVector_t v) {
    // The result is marked non-owning, so disposing it never deletes the native object it points
    // to.
    PlaintextData_t ret = new PlaintextData_t(CppCryptoModulePINVOKE.PlaintextData_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public PlaintextData_t initFromUCharVector(UnsignedCharVector_t v) {
    PlaintextData_t ret = new PlaintextData_t(CppCryptoModulePINVOKE.PlaintextData_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static PlaintextData_t makeFromCharVector(CharVector_t v) {
    // Unlike initFromCharVector, this static factory returns an owning wrapper that the caller is
    // expected to dispose.
    PlaintextData_t ret = new PlaintextData_t(CppCryptoModulePINVOKE.PlaintextData_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static PlaintextData_t makeFromUCharVector(UnsignedCharVector_t v) {
    PlaintextData_t ret = new PlaintextData_t(CppCryptoModulePINVOKE.PlaintextData_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public CharVector_t toCharVector() {
    // The caller owns the returned vector, and its native memory is deleted when that vector is
    // disposed or finalized.
    CharVector_t ret = new CharVector_t(CppCryptoModulePINVOKE.PlaintextData_t_toCharVector(swigCPtr), true);
    return ret;
  }

  public UnsignedCharVector_t toUCharVector() {
    UnsignedCharVector_t ret = new UnsignedCharVector_t(CppCryptoModulePINVOKE.PlaintextData_t_toUCharVector(swigCPtr), true);
    return ret;
  }

}
