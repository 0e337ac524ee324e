/// <summary>
/// Wraps a native character-buffer object through CppCryptoModulePINVOKE, built from nothing, from
/// an unsigned-char vector or from a string. It exposes a native cleanup call, a non-owning view of
/// its bytes and a string form. Disposal deletes the native object only when this wrapper owns it.
/// </summary>
public class SensitiveChars_t : System.IDisposable {
  private System.Runtime.InteropServices.HandleRef swigCPtr;
  /// <summary>
  /// True for wrappers made by the public constructors, so Dispose or the finalizer deletes the
  /// native object.
  /// </summary>
  protected bool swigCMemOwn;

  internal SensitiveChars_t(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static System.Runtime.InteropServices.HandleRef getCPtr(SensitiveChars_t obj) {
    return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~SensitiveChars_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      // The handle is zeroed under the lock, so a second disposal finds nothing to delete.
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_SensitiveChars_t(swigCPtr);
        }
        swigCPtr = new System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public SensitiveChars_t() : this(CppCryptoModulePINVOKE.new_SensitiveChars_t__SWIG_0(), true) {
  }

  public SensitiveChars_t(UnsignedCharVector_t v) : this(CppCryptoModulePINVOKE.new_SensitiveChars_t__SWIG_1(UnsignedCharVector_t.getCPtr(v)), true) {
    // A native failure is left in the pending-exception slot and rethrown here.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public SensitiveChars_t(string s) : this(CppCryptoModulePINVOKE.new_SensitiveChars_t__SWIG_2(s), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public void cleanup() {
    // Leaves the handle and the ownership flag unchanged, so the object still has to be disposed
    // afterwards.
    CppCryptoModulePINVOKE.SensitiveChars_t_cleanup(swigCPtr);
  }

  public UnsignedCharVector_t get() {
    // The vector wrapper is non-owning, so disposing it never deletes native memory.
    UnsignedCharVector_t ret = new UnsignedCharVector_t(CppCryptoModulePINVOKE.SensitiveChars_t_get__SWIG_0(swigCPtr), false);
    return ret;
  }

  public string toString() {
    // This is a separate method from Object.ToString, which is not overridden, so string
    // interpolation of this object does not call it.
    string ret = CppCryptoModulePINVOKE.SensitiveChars_t_toString(swigCPtr);
    return ret;
  }

}
