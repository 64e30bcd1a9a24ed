namespace IxmeZo.ProductFrame
{
    using System;
    
    /// <summary>
    /// This class is generated during build by a pre-build event.
    /// </summary>
    /// <remarks>
    /// The Version number has the format {Release Candidate}.{Development - M}.{Development - S}.{Build}.<br />
    /// Development - M is set to 0 for all releases deployed from trunk.<br />
    /// Development - M is set to 1 for all releases deployed from branches.<br />
    /// Development - M is a monotonically increasing version number that indicates a change to the released interface or controls (FI)
    /// or a major feature implementation or substantial change (IS).<br />
    /// Development - S is a monotonically increasing version number that indicates non-interface impacting changes, bug fixes, and improvements (IMP).<br />
    /// Build is the local Date and Time that the build was run with the format yyMMDD.HHmm.<br />
    /// <br />
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Version Incrementer", "1.0.0.0")]
    internal class ProductFrameVersionInfo
    {
        /// <summary>
        /// The Version number has the format {Release Candidate}.{Development - M}.{Development - S}.{Build}.<br />
        /// Development - M is set to 0 for all releases deployed from trunk.<br />
        /// Development - M is set to 1 for all releases deployed from branches.<br />
        /// Development - M is a monotonically increasing version number that indicates a change to the released interface or controls (FI)
        /// or a major feature implementation or substantial change (IS).<br />
        /// Development - S is a monotonically increasing version number that indicates non-interface impacting changes, bug fixes, and improvements (IMP).<br />
        /// Build is the local Date and Time that the build was run with the format yyMMDD.HHmm.<br />
        /// <br />
        /// </summary>
        public const string Version = "2.2.0.219";
    }
}
