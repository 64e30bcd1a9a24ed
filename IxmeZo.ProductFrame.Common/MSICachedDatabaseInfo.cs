using Microsoft.Win32;
using WindowsInstaller;

namespace IxmeZo.ProductFrame.Common {
    /// <summary>
    /// Class acts as a container read from registry install package
    /// </summary>
    public class MSICachedDatabaseInfo {
        private string productVersion;
        private string productCode;
        private bool rebootRequired;
        private string[] msiFeatures;
        private string productName;
        private string upgradeCode;
        private int installLevel;
        private MsiFeatureNode[] rootMSIFeatureNode;
        private MsiFeatureReference[] allFeatures;
        private MsiSummaryInfo msiSummaryInfo;

        /// <summary>
        /// Gets or sets the product version.
        /// </summary>
        /// <value>The product version.</value>
        public string ProductVersion {
            // The version is kept as the raw string, so comparing two versions here compares text,
            // not numbers.
            get { return productVersion; }
            set { productVersion = value; }
        }

        /// <summary>
        /// Gets or sets the product code.
        /// </summary>
        /// <value>The product code.</value>
        public string ProductCode {
            get { return productCode; }
            set { productCode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [reboot required].
        /// </summary>
        /// <value><c>true</c> if [reboot required]; otherwise, <c>false</c>.</value>
        public bool RebootRequired {
            // Defaults to false until a caller sets it.
            get { return rebootRequired; }
            set { rebootRequired = value; }
        }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        /// <value>The product name.</value>
        public string ProductName {
            get { return productName; }
            set { productName = value; }
        }

        /// <summary>
        /// Gets or sets the upgrade code.
        /// </summary>
        /// <value>The upgrade code.</value>
        public string UpgradeCode {
            get { return upgradeCode; }
            set { upgradeCode = value; }
        }

        /// <summary>
        /// Gets or sets the install level.
        /// </summary>
        /// <value>The install level.</value>
        public int InstallLevel {
            // Any int is accepted. No range check is made on the stored value.
            get { return installLevel; }
            set { installLevel = value; }
        }

        /// <summary>
        /// Gets or sets the root MSI feature node.
        /// </summary>
        /// <value>The root MSI feature node.</value>
        public MsiFeatureNode[] RootMsiFeatureNode {
            get { return rootMSIFeatureNode; }
            // The array is stored and returned by reference, so changes a caller makes to its
            // elements are seen through this object. Null is accepted.
            set { rootMSIFeatureNode = value; }
        }

        /// <summary>
        /// Gets or sets all features.
        /// </summary>
        /// <value>All features.</value>
        public MsiFeatureReference[] AllFeatures {
            // Like RootMsiFeatureNode, the array is kept without copying and may be null. Nothing
            // here checks that it matches the nodes in the feature tree.
            get { return allFeatures; }
            set { allFeatures = value; }
        }

        /// <summary>
        /// Holds the package's summary information as set by the caller. It stays null until it is
        /// assigned.
        /// </summary>
        public MsiSummaryInfo MsiSummaryInfo {
            get { return msiSummaryInfo; }
            set { msiSummaryInfo = value; }
        }
    }
}
