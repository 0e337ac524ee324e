using System;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque native std::string, passed by pointer only.
/// </summary>
public class SWIGTYPE_p_std__string {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__string(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__string obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
