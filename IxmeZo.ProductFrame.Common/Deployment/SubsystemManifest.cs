using System.Xml.Serialization;
using IxmeZo.ProductFrame.Common;

namespace IxmeZo.ProductFrame.Deployment
{
    /// <summary>
    /// An installer file of a subsystem, by its name in the unpacked package.
    /// </summary>
    public class MsiFile
    {
        public enum InstallFileType
        {
            ADD,
            REMOVE
        }

        [XmlAttribute]
        public string FileName;
        [XmlAttribute]
        public InstallFileType Type;
    }

    /// <summary>
    /// A custom script run around a subsystem's installation.
    /// </summary>
    public class InstallScript
    {
        public enum InstallScriptType
        {
            PREINSTALL,
            POSTINSTALL
        }

        [XmlAttribute]
        public string FileName;
        [XmlAttribute]
        public InstallScriptType Type;
    }

    /// <summary>
    /// A property set of a subsystem and the MSI features it depends on.
    /// </summary>
    public class PropertySet
    {
        public MsiFeatureReference[] DependentFeatures = new MsiFeatureReference[0];
    }

    /// <summary>
    /// What a subsystem of a deployment package holds: its installer files, property sets and
    /// custom scripts (SubsystemManifest.xsd, with the types of PackageManifest.xsd).
    /// </summary>
    public class SubsystemManifest
    {
        public MsiFile[] InstallerFiles = new MsiFile[0];
        public PropertySet[] PropertySets = new PropertySet[0];
        public InstallScript[] CustomScripts = new InstallScript[0];
    }
}
