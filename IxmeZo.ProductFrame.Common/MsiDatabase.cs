using System.Collections.Generic;
using System.Xml.Serialization;
using WindowsInstaller;

namespace IxmeZo.ProductFrame.Common
{
    /// <summary>
    /// A feature of an MSI, by the Id of its row in the Feature table.
    /// </summary>
    public class MsiFeatureReference
    {
        [XmlAttribute]
        public string Id;
    }

    /// <summary>
    /// A feature of an MSI with the features whose parent it is.
    /// </summary>
    public class MsiFeatureNode : MsiFeatureReference
    {
        public List<MsiFeatureNode> Children = new List<MsiFeatureNode>();
    }

    /// <summary>
    /// The summary information stream of an MSI package.
    /// </summary>
    public class MsiSummaryInfo
    {
    }

    /// <summary>
    /// Reads an MSI's Feature table through the Windows Installer.
    /// </summary>
    public static class MsiDatabase
    {
        /// <summary>
        /// The feature tree: the features without a parent in the table, each with its children.
        /// </summary>
        public static MsiFeatureNode[] GetRootMSIFeatureNodesFromMSI(string strMsiFile)
        {
            Installer installer = new Installer();
            Database database = installer.OpenDatabase(strMsiFile, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
            View view = database.OpenView("SELECT `Feature`, `Feature_Parent` FROM `Feature`");
            view.Execute(null);
            Dictionary<string, MsiFeatureNode> nodes = new Dictionary<string, MsiFeatureNode>();
            Dictionary<MsiFeatureNode, string> parents = new Dictionary<MsiFeatureNode, string>();
            for (Record record = view.Fetch(); record != null; record = view.Fetch())
            {
                MsiFeatureNode node = new MsiFeatureNode();
                node.Id = record.get_StringData(1);
                nodes[node.Id] = node;
                parents[node] = record.get_StringData(2);
            }
            view.Close();

            List<MsiFeatureNode> roots = new List<MsiFeatureNode>();
            foreach (KeyValuePair<MsiFeatureNode, string> pair in parents)
            {
                MsiFeatureNode parent;
                if (nodes.TryGetValue(pair.Value, out parent))
                {
                    parent.Children.Add(pair.Key);
                }
                else
                {
                    roots.Add(pair.Key);
                }
            }
            return roots.ToArray();
        }

        /// <summary>
        /// Every feature of the tree, parents before their children.
        /// </summary>
        public static MsiFeatureReference[] GetAllFeatures(MsiFeatureNode[] rootNodes, string strMsiFile)
        {
            List<MsiFeatureReference> features = new List<MsiFeatureReference>();
            AddFeatures(rootNodes, features);
            return features.ToArray();
        }

        private static void AddFeatures(IEnumerable<MsiFeatureNode> nodes, List<MsiFeatureReference> features)
        {
            foreach (MsiFeatureNode node in nodes)
            {
                features.Add(node);
                AddFeatures(node.Children, features);
            }
        }
    }
}
