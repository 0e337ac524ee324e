/*
 * Holds a settable nullable bool in an object that can be shared, plus an object comparer that
 * matches by reference identity only.
 */
using System.Collections.Generic;

namespace Passwarden.App.Helpers
{
    public class NullableBoolResultObject
    {
        public bool? Result { get; set; }
    }
    public class ReferenceEqualityComparer : EqualityComparer<object>
    {
        public override bool Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }
        public override int GetHashCode(object obj)
        {
            // Null hashes to 0, and the same reference always yields the same hash, so hashes
            // agree with Equals.
            if (obj == null) return 0;
            return obj.GetHashCode();
        }
    }
}
