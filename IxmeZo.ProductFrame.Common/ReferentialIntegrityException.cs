using System;

using IxmeZo.ProductFrame.PropertySets;

namespace IxmeZo.ProductFrame.Common {
    /// <summary>
    /// Exception for unmet referential integrity
    /// </summary>
    public class ReferentialIntegrityException : Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferentialIntegrityException"/> class.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public ReferentialIntegrityException(string msg)
            : base(msg) {
        }
    }
}
