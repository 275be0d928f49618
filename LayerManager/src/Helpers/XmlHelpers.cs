/*
 * Extension helpers on XmlDocument: finding or creating a node, stamping a version attribute on
 * the "Lama" node, deleting a node, and loading a file where any failure is reported as false.
 */
using System.Xml;

namespace LayerManager.Helpers {
    internal static class XmlHelpers {
        public static XmlNode GetOrCreateNode(this XmlDocument xmlDoc, string nodePath) {
            // nodePath is used both as an XPath query and as the new element's name, so it must be
            // a plain element name.
            XmlNode node = xmlDoc.SelectSingleNode(nodePath); // Try to get existing node
            if (node == null) {
                XmlElement elem = xmlDoc.CreateElement(nodePath);
                // Appending to the document makes the element a root; the XML DOM throws if a root
                // element already exists.
                node = xmlDoc.AppendChild(elem);
            }
            return node;
        }
        public static void SetLamaFileVersion(this XmlDocument xmlDoc, string version) {
            XmlNode node = xmlDoc.GetOrCreateNode("Lama");
            // Every attribute on the node is removed, not only the version, before the version is
            // set again.
            node.Attributes.RemoveAll();

            var attr = xmlDoc.CreateAttribute("LamaFileVersion");
            attr.Value = version;
            node.Attributes.Append(attr);
        }

        public static XmlNode GetOrCreateNode(this XmlDocument xmlDoc, string nodePath, XmlNode parentNode) {
            XmlNode node = parentNode.SelectSingleNode(nodePath); // Try to get existing node
            if (node == null) {
                XmlElement elem = xmlDoc.CreateElement(nodePath);
                node = parentNode.AppendChild(elem);
            }
            return node;
        }

        public static void DeleteSingleNode(this XmlDocument xmlDoc, string nodePath) {
            XmlNode node = xmlDoc.SelectSingleNode(nodePath);
            if (node == null) return;

            // Removes only the first node that matches.
            node.ParentNode.RemoveChild(node);
        }

        public static bool TryLoadXmlDoc(string path, out XmlDocument xmlDoc) {
            xmlDoc = new XmlDocument();
            try {
                xmlDoc.Load(path);
            } catch {
                return false;
            }
            return true;
        }
    }
}
