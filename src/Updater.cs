using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Configuration;

namespace UpdateDotNetConfig
{
    /// <summary>
    /// Merges every fragment file in a folder into each machine.config found for framework version
    /// 2 or later, creating missing parent elements first.
    /// </summary>
    public class Updater
    {
        public void ProcessFragments(string fragmentsPath, string action)
        {
            Configurations configurations = new Configurations();

            // Find the machine.config files.
            // arrList will be an ArrayList of machine.config path names.
            ArrayList arrList = configurations.FindMachineConfig();

            // Get an array of file/directory names for each fragment file in the fragments directory.
            string[] fragmentNames = Directory.GetFiles(fragmentsPath);

            // Fragments and targets are both iterated, so each target file is reloaded and saved
            // once per fragment node.
            foreach (string fragmentName in fragmentNames)
            {
                // Directory.GetFiles does not return null entries, so this check never stops the
                // loop in practice.
                if (fragmentName == null)
                    return;

                // Open the fragment.
                // Use its xpath expression to select the parent element in a
                // machine.config configuration file for update.
                // Check for the existence of this parent element.

                Fragment fragment = new Fragment(fragmentName);
                // getXPath must run before getFragmentNodes and getPathCount, because it fills the
                // path and the element lists they read.
                string xpath = fragment.getXPath();

                // Store its outer node.
                // Look at its attribute values.
                // Do a compare with the value of the child node of the parent
                // element in machine.config for a node with the same attribute
                // values.
                // If found, update with new configuration information.
                // If not found, create a new node.

                XmlNodeList fragmentNodes = fragment.getFragmentNodes();
                
                foreach (XmlNode fragmentNode in fragmentNodes)
                {
                    XmlAttributeCollection attributes = fragmentNode.Attributes;
                    // A comment or a child without a name attribute matches no entry, so it is
                    // skipped.
                    if (attributes == null)
                        continue;
                    XmlAttribute nameAttr = (XmlAttribute)attributes.GetNamedItem("name");
                    if (nameAttr == null)
                        continue;

                    // The target is reopened from disk on every pass, so earlier saves are seen by
                    // later fragment nodes.
                    foreach (string targetPath in arrList)
                    {
                        // Open the next machine.config configuration to update.
                        Configuration configuration = new Configuration(targetPath);

                        string path = null;
                        // Index 0 is the root element, which every target already has, so creation
                        // starts at 1; each parent exists by the time its child is made because
                        // the levels are handled in order.
                        for (int i = 1; i < fragment.getPathCount(); i++)
                        {
                            path = fragment.getPath(i);
                            if (configuration.DoesPathExist(path) == false)
                            {
                                configuration.CreateElement(fragment.getElement(i),
                                   fragment.getElement(i - 1),
                                   fragment.getPath(i - 1));
                            }
                        }

                        // findEntry records the matched node, which ReplaceNode needs as the child
                        // to swap, so the two calls must stay in this order.
                        // With the action remove, a matched entry is removed and an unmatched
                        // one is left alone.
                        if (configuration.findEntry(xpath, nameAttr.Value) == false)
                        {
                            if (action != "remove")
                                configuration.AddNode(xpath, fragmentNode);
                        }
                        else if (action == "remove")
                        {
                            configuration.RemoveNode(xpath, fragmentNode);
                        }
                        else
                        {
                            configuration.ReplaceNode(xpath, fragmentNode);
                        }

                        try
                        {
                            configuration.Save();
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }
    }
}
