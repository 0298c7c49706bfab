using System;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Implementing childID dependancies witin MTBComponents.XML
    /// </summary>
    public class ChildIdDependant
    {
        /// <summary>
        /// Inserts the attributes and elements that depend on the child ID of the configuration node.
        /// </summary>
        /// <remarks>The inserted childIds are present in our specific node and act like the values of the main
        /// node (directly below the Parent!)</remarks>
        /// <param name="configurationXmlNode">Configuration node carrying the MyChildId attribute</param>
        /// <param name="componentsXmlNode">Components node holding the ChildIdDependant definitions</param>
        public static void InsertDependancies(XmlNode configurationXmlNode, XPathNavigator componentsXmlNode)
        {
            if (configurationXmlNode == null)
            {
                throw new ArgumentNullException("configurationXmlNode");
            }
            if (componentsXmlNode == null)
            {
                throw new ArgumentNullException("componentsXmlNode");
            }

            //find all relevant ChildIDs in components tree
            string ChildIdID = MTBConfigUtil.GetInnerText ( configurationXmlNode.Attributes["MyChildId"]);
            // Only direct ChildIdDependant children of componentsXmlNode are searched.
            XPathNodeIterator Dependencies = componentsXmlNode.Select("ChildIdDependant[@Id ='" + ChildIdID + "']");
            while (Dependencies.MoveNext())
            {
                XPathNavigator DependeciesInspector = Dependencies.Current;
                // The Parent attribute is an XPath evaluated relative to the configuration node.
                string ParentSelect = DependeciesInspector.GetAttribute("Parent", "");
                foreach (XmlNode Parent in configurationXmlNode.SelectNodes(ParentSelect))
                {
                    XPathNodeIterator Children = DependeciesInspector.SelectChildren(XPathNodeType.Element);
                    while (Children.MoveNext())
                    {
                        // Children marked Attribute="true" become attributes with their text
                        // value. All other children are copied as elements.
                        if ( Children.Current.GetAttribute("Attribute", "") == "true" )
                        {
                            MTBConfigUtil.SetAttribute(Parent, Children.Current.Name, Children.Current.Value); 
                        }
                        else
                        { 
                            // ReadNode creates the node in the parent's document so it can be
                            // inserted there.
                            XmlNode ChildInspector = Parent.OwnerDocument.ReadNode(Children.Current.ReadSubtree());
                            // The first existing child element with the same name is replaced.
                            // Otherwise the new element is placed first.
                            XmlNode PrevInstance = Parent[Children.Current.Name];
                            if (PrevInstance != null)
                            {
                                Parent.ReplaceChild(ChildInspector, PrevInstance);
                            }
                            else
                            {
                                Parent.PrependChild(ChildInspector);
                            }
                        }
                    }
                }
            }
        }    
    }
}
