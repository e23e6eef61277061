/*
 * Loads one XML configuration file into an XmlDocument, lets callers add, replace or remove child
 * elements under the first node matched by an XPath, and writes the result back to the same path.
 * findEntry searches the children of that node for an element whose "name" attribute equals a
 * given value and stores it in existingNode. ReplaceNode and RemoveNode act on that stored node,
 * so a successful findEntry must come first. Save prints a message and rethrows if the write
 * fails.
 */
using System;
using System.Xml;

namespace UpdateDotNetConfig
{
    class Configuration
    {
        XmlDocument xmlDoc;
        string machineConfig;
        XmlNode existingNode;

        /// <summary>
        /// This constructor leaves xmlDoc null, so every other method needs the path constructor.
        /// </summary>
        public Configuration() { }

        public Configuration(string machineConfig)
        {
            xmlDoc = new XmlDocument();
            this.machineConfig = machineConfig;
            // Parsing happens here, so a missing or malformed file throws from the constructor.
            xmlDoc.Load(machineConfig);
        }

        public bool findEntry(string xpath, string name)
        {
            XmlNodeList parentNodes = xmlDoc.SelectNodes(xpath);

            XmlNodeList machineNodes;

            if (parentNodes.Count > 0)
            {
                // Only the first match is searched; later matches are ignored.
                machineNodes = parentNodes.Item(0).ChildNodes;
            }
            else
            {
                return false;
            }

            foreach (XmlNode node in machineNodes)
            {
                XmlAttributeCollection attributes = node.Attributes;
                // Text, whitespace and comment children have no attribute collection and are
                // skipped.
                if (attributes == null)
                    continue;
                for (int i = 0; i < attributes.Count; i++)
                {
                    if (attributes[i].Name == "name")
                    {
                        // The comparison is exact and case-sensitive, and the first match wins:
                        // for children name="a", name="b" and a lookup of "b", the second child is
                        // stored.
                        if (attributes[i].Value == name)
                        {
                            existingNode = node;
                            return true;
                        }
                    }
                }
            }

            // Cleared so that a match from an earlier call is not reused after a miss.
            existingNode = null;
            return false;
        }

        public void CreateElement(string elementToCreate, string parentElement,
            string parentXPath)
        {
            XmlNodeList nodes = xmlDoc.SelectNodes(parentXPath);

            XmlNode nodeParent = nodes.Item(0);
            // The new element has no attributes and no namespace and becomes the last child of the
            // first node matching parentXPath.
            XmlNode domEl = xmlDoc.CreateNode(XmlNodeType.Element, elementToCreate, "");
            nodeParent.AppendChild(domEl);
        }

        public bool DoesPathExist(string xpath)
        {
            XmlNodeList nodes = xmlDoc.SelectNodes(xpath);

            if (nodes.Count > 0) 
                return true;
            else 
                return false;
        }

        public void AddNode(string xpath, XmlNode insertNode)
        {
            XmlNodeList nodes = xmlDoc.SelectNodes(xpath);

            // Nodes from another XmlDocument cannot be appended directly, so the fragment node is
            // imported into this document first.
            XmlNode parentNode = nodes.Item(0);
            // ImportNode with deep set to true copies the element with its attributes and child
            // nodes.
            parentNode.AppendChild(xmlDoc.ImportNode(insertNode, true));
        }

        public void RemoveNode(string xpath, XmlNode node)
        {
            XmlNodeList nodes = xmlDoc.SelectNodes(xpath);

            XmlNode parentNode = nodes.Item(0);
            // existingNode must be a child of this parent, as in ReplaceNode.
            parentNode.RemoveChild(existingNode);
        }

        public void ReplaceNode(string xpath, XmlNode replaceNode)
        {
            XmlNodeList nodes = xmlDoc.SelectNodes(xpath);

            XmlNode parentNode = nodes.Item(0);
            // The imported copy takes existingNode's position among the parent's children.
            parentNode.ReplaceChild(xmlDoc.ImportNode(replaceNode, true), existingNode);
        }

        public void Save()
        {
            try
            {
                xmlDoc.Save(machineConfig);
            }
            catch (Exception e)
            {
                Console.WriteLine("The file " + machineConfig +
                    " is currently in use by another process" + 
                    " and was not updated." + "\n\nPlease run " +
                    "UpdateMachineConfig.bat " + "from the install folder.");
                // The exception still reaches the caller after the message.
                throw e;
            }
        }
    }
}
