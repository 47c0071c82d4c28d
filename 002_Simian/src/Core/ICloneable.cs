using System;

namespace Simian.Core
{
    /// <summary>
    /// Designates a cloneable class
    /// </summary>
    public interface ICloneable<T>
    {
        /// <summary>
        /// Generic version of cloning, so callers get a typed result with no cast.
        /// </summary>
        T Clone();
    }
}
