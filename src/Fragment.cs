/*
 * Loads a fragment XML file and builds, from its chain of first children, the XPath of the element
 * whose children are the entries to merge. findChildren walks down from the root, recording each
 * element name and the path so far in parallel lists. getXPath must run before getFragmentNodes,
 * because path is empty until then.
 */
using System.Collections;
using System.Xml;

namespace UpdateDotNetConfig
{
    class Fragment
    {
        XmlDocument fragmentXML = new XmlDocument();
        string path = "";
        ArrayList elements = new ArrayList();
        ArrayList paths = new ArrayList();

        public string getElement(int index) { return (string)elements[index]; }
        public string getPath(int index) { return (string)paths[index]; }
        public int getPathCount() { return paths.Count; }

        public Fragment(string filepath)
        {
            fragmentXML.Load(filepath);
        }

        public string getXPath()
        {
            findXPath();

            return path;
        }

        public void findXPath()
        {
            path = "";
            XmlElement root = fragmentXML.DocumentElement;
            findChildren(root);
        }

        public XmlNodeList getFragmentNodes()
        {
            XmlNodeList parentNodes = fragmentXML.SelectNodes(path);
            // Returns every child of the first match, including comments.
            return parentNodes.Item(0).ChildNodes;
        }

        private void findChildren(XmlElement element)
        {
            path += element.Name;
            elements.Add(element.Name);
            paths.Add(path);
            XmlNodeList children = element.ChildNodes;
            XmlNode child = children.Item(0);
            // For configuration/system.data/DbProviderFactories/add, the walk stops at
            // DbProviderFactories, giving three paths that end in
            // "configuration/system.data/DbProviderFactories".
            if (child == null || child.Name == "add")
                return;
            path += "/";
            // The first child must be an element, or this cast throws.
            findChildren((XmlElement)children.Item(0));
        }
    } // Fragment
}
