using System;
using System.Xml;
using System.Xml.XPath;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Static helper that fills the predecessor and successor fields of every configuration in
    /// mtbconfig.xml from the light path trees in mtbcomponents.xml. In those trees an element's
    /// name is a component MTBId and its parent is the component that precedes it on the path.
    /// </summary>
    public sealed class MTBConfigLightPath
    {
        private MTBConfigLightPath()
        {
        }

        /// <param name="xmlConfiguration">mtbconfig.xml</param>
        /// <param name="xmlMTBComponents">mtbcomponents.xml</param>
        /// <remarks>
        /// Preview Light:
        /// If MTB version in mtbconfig.xml is &lt; 2.3.3.0 there are no specific preview predecessor fields.
        /// While loading these fields would be initialized with 0 and written to config when saving.
        /// In that case the behavior doesn't change compared to MTB 1.0: Changer adapts predecessor fields according to new setting.
        /// If MTB version in mtbconfig.xml is &gt; 2.3.2.0 these fields are initialized and remain static while changer is running.
        /// If Preview Path shall serve for 
        /// panorama stitching of online cameras then preview predecessor fields must be compiled before triggering changer using MCL.
        /// To compile the values one can call MTBConfig with argument "/preview" and referring mtbconfig.xml.
        /// Before compiling values in mtbconfig.xml a sanity check is strongly recommended, including also PreviewLight fields.
        /// Use "Read MTB config from file and check" configuation page for that. Additional a visual check can be done afterwards.
        /// </remarks>
        public static void UpdateConfiguration(XmlDocument xmlConfiguration, XPathNavigator xmlMTBComponents)
        {
            // Each MTBConfiguration is processed on its own. A configuration with no matching
            // light path is left untouched.
            XmlNodeList mtbConfigurations = xmlConfiguration.SelectNodes("MTBConfigurations/MTBConfiguration");
            foreach (XmlNode configuration in mtbConfigurations)
            {
                // get lightpath-element from mtbcomponents
                XPathNavigator lightPath = GetLightPath(configuration, xmlMTBComponents);

                // get origin light path from components.xml
                XPathNavigator obsLightPath = null;
                // Each of these stays null when the light path has no such branch. The Obs, TL and
                // RL lookups below then dereference it, so every light path must define all three
                // branches.
                XPathNavigator tlLightPath = null;
                XPathNavigator rlLightPath = null;
                XPathNavigator pvLightPath = null;

                // GetLightPath returns null when no device names a light path that exists in
                // mtbcomponents.xml. In that case nothing in this configuration is updated.
                if (lightPath != null)
                {
                    obsLightPath = lightPath.SelectSingleNode("Observation");
                    tlLightPath = lightPath.SelectSingleNode("TransmittedLight");
                    rlLightPath = lightPath.SelectSingleNode("ReflectedLight");
                    // PreviewObservation is optional. Without it, no PVPredec element is written
                    // or changed.
                    pvLightPath = lightPath.SelectSingleNode("PreviewObservation");

                    // Both inactive devices and inactive components are skipped. A component with
                    // no Active attribute counts as active.
                    foreach (XmlNode comp in configuration.SelectNodes("Devices/Device[not(@Active='false')]/Components/Component[not(@Active='false')]"))
                    {
                        // A component without an MTBId attribute throws here.
                        string compID = comp.Attributes["MTBId"].InnerText;
                        // Null means "no location", which is distinct from an empty string.
                        // GetPredecessorId only adds a location filter when this is non-null.
                        string LightPathLocation = null;
                        if (comp["LightPathLocation"] != null)
                        {
                            LightPathLocation = comp["LightPathLocation"].InnerText;
                        }
                        else
                        {
                            // The component's own LightPathLocation takes precedence. The device's
                            // location serves as the fallback.
                            XmlNode parentNode = comp.SelectSingleNode("ancestor::Device/LightPathLocation");
                            if (parentNode != null)
                            {
                                LightPathLocation = parentNode.InnerText;
                            }
                        }

                        // update predecessors
                        UpdateElement(comp, "ObsPredec", GetPredecessorId(compID, obsLightPath, LightPathLocation, configuration));

                        // An empty predecessor id is written as an empty element (IsEmpty), so the
                        // field exists even when nothing precedes the component.
                        UpdateElement(comp, "TLPredec", GetPredecessorId(compID, tlLightPath, LightPathLocation, configuration));

                        UpdateElement(comp, "RLPredec", GetPredecessorId(compID, rlLightPath, LightPathLocation, configuration));

                        // The preview predecessor is only recomputed when the light path defines a
                        // preview branch. Otherwise any stored PVPredec value is kept.
                        if (pvLightPath != null)
                        {
                            UpdateElement(comp, "PVPredec", GetPredecessorId(compID, pvLightPath, LightPathLocation, configuration));
                        }
                    }
                    // successor
                    UpdateChangerElements("Successor", configuration, xmlMTBComponents, obsLightPath, tlLightPath, rlLightPath);
                    // Run once per successor field name. A changer element can carry Successor,
                    // Successor1 and Successor2, and each is resolved independently.
                    UpdateChangerElements("Successor1", configuration, xmlMTBComponents, obsLightPath, tlLightPath, rlLightPath);
                    UpdateChangerElements("Successor2", configuration, xmlMTBComponents, obsLightPath, tlLightPath, rlLightPath);
                }
            }
        }

        private static void UpdateChangerElements(string elementName, XmlNode configuration, XPathNavigator xmlMTBComponents, XPathNavigator obsLightPath, XPathNavigator tlLightPath, XPathNavigator rlLightPath)
        {
            // Unlike the predecessor pass, this query does not filter on Active. Changer elements
            // of inactive devices and components are updated as well.
            XmlNodeList Successors = configuration.SelectNodes("Devices/Device/Components/Component/ChangerElements/Element/" + elementName);
            foreach (XmlNode successor in Successors)
            {
                // Get node/component name to determine origin static successor
                string NodeParentName = successor.ParentNode.ParentNode.ParentNode.Attributes["Name"].InnerText;
                XPathNavigator comp = null;
                // The owning component name is looked up first as a Node and then as a Component
                // in mtbcomponents.xml. If neither exists, comp stays null and the
                // SelectSingleNode call below throws.
                comp = xmlMTBComponents.SelectSingleNode(".//Node [@Name='" + NodeParentName + "']");
                if (comp == null)
                {
                    comp = xmlMTBComponents.SelectSingleNode(".//Component [@Name='" + NodeParentName + "']");
                }
                // Get orign static successor
                string ElName = successor.ParentNode.Attributes["Name"].InnerText;
                string ElClass = successor.ParentNode.Attributes["Class"].InnerText;
                // An element matching by Class and Name under the owning definition takes
                // precedence. Only when none is found is the whole components file searched.
                XPathNavigator orgElement = comp.SelectSingleNode(".//Element [ @Class='"+ElClass+"' and @Name='"+ElName+"']");
                if (orgElement == null)
                {
                    orgElement = xmlMTBComponents.SelectSingleNode(".//Element [ @Class='" + ElClass + "' and @Name='" + ElName + "']");
                }
                string MTBId = successor.ParentNode.ParentNode.ParentNode.Attributes["MTBId"].InnerText;
                // Only the component's own LightPathLocation is read here, not the device's, so an
                // empty string means the component has no location of its own.
                string ParentLightPathLocation = MTBConfigUtil.GetInnerText((System.Xml.XmlNode)successor.ParentNode.ParentNode.ParentNode["LightPathLocation"]);
                string orgSuccessor = MTBConfigUtil.GetInnerText(orgElement, elementName);


                // Get from static lightPath to actual lightpath
                orgSuccessor = GetOrgSuccessor(orgSuccessor, MTBId, ParentLightPathLocation, obsLightPath);
                // Each call may replace the static successor with a closer branch ancestor found
                // in that path. The order Obs, TL, RL matters because each call starts from the
                // previous result.
                orgSuccessor = GetOrgSuccessor(orgSuccessor, MTBId, ParentLightPathLocation, tlLightPath);
                orgSuccessor = GetOrgSuccessor(orgSuccessor, MTBId, ParentLightPathLocation, rlLightPath);

                // The first path in which an installed child of this changer lies below the
                // successor wins. Obs is checked before TL, and TL before RL.
                bool set = CheckChildren(orgSuccessor, MTBId, ParentLightPathLocation, obsLightPath, "ObsPredec", successor, configuration, MTBId);

                if (!set)
                {
                    set = CheckChildren(orgSuccessor, MTBId, ParentLightPathLocation, tlLightPath, "TLPredec", successor, configuration, MTBId);
                }

                if (!set)
                {
                    set = CheckChildren(orgSuccessor, MTBId, ParentLightPathLocation, rlLightPath, "RLPredec", successor, configuration, MTBId);
                }

                if (!set)
                {
                    // Let original successor as is
                    successor.InnerText = orgSuccessor;
                }
               
            }

        }

        /// <summary>
        /// Walks up from actSuccessor toward parentID and returns the highest node below parentID
        /// that has a sibling, meaning the point where the path branches. Example: parent P &gt; A
        /// &gt; B (sibling of C) &gt; S returns B. If S is not below the parent, actSuccessor is
        /// returned unchanged.
        /// </summary>
        private static string GetOrgSuccessor(string actSuccessor, string parentID, string ParentLightPathLocation, XPathNavigator lightPath)
        {

            XPathNavigator parentNode;
            // An empty location means any occurrence of the parent id. The first one found in
            // document order is used.
            if (ParentLightPathLocation.Length > 0)
            {
                parentNode = lightPath.SelectSingleNode(".//" + parentID + "[@LightPathLocation='" + ParentLightPathLocation + "']");
            }
            else
            {
                parentNode = lightPath.SelectSingleNode(".//" + parentID);
            }

            if (parentNode == null)
            {
                return actSuccessor;
            }

            XPathNavigator orgSuccessor = parentNode.SelectSingleNode(".//" + actSuccessor);

            if (orgSuccessor == null)
            {
                return actSuccessor;
            }

            string ret = orgSuccessor.Name;
            while (orgSuccessor.MoveToParent())
            {
                if (orgSuccessor.Name == parentID)
                {
                    return ret;
                }

                if (orgSuccessor.Select("../*").Count > 1)
                {
                    ret = orgSuccessor.Name;
                }
            }
            // well, this shouldn't happen
            return actSuccessor;
        }

        /// <summary>
        /// Depth-first search below parentId for an installed component whose predecessor field
        /// equals orgParentId and whose light path node lies under orgSuccessor. On the first hit,
        /// that component's id is written into element and true is returned.
        /// </summary>
        private static bool CheckChildren(string orgSuccessor, string parentId, string lightPathLocation, XPathNavigator lightPath, string predecElement, XmlNode element, XmlNode configuration, string orgParentId)
        {
            XPathNavigator parentNode = null;

            if (lightPathLocation.Length > 0)
            {
                parentNode = lightPath.SelectSingleNode(".//" + parentId + "[@LightPathLocation = '" + lightPathLocation + "']");
            }
            else
            {
                parentNode = lightPath.SelectSingleNode(".//" + parentId);
            }

            if (parentNode == null)
            {
                return false;
            }
            XPathNodeIterator iter = parentNode.SelectChildren(XPathNodeType.Element);
            while (iter.MoveNext())
            {
                // The child's location attribute in the light path. An empty value accepts the
                // first configured component with this MTBId, whatever its location.
                string curLightPathLocation = iter.Current.GetAttribute("LightPathLocation", "");
                //Check only components in order to avoid mixing up nodes and components
                XmlNodeList confNodes = configuration.SelectNodes("Devices/Device/Components/Component[@MTBId='" + iter.Current.Name + "']");
                // After the loop this holds the matching configured component, or null when none
                // has the same location. With duplicate MTBIds, only the first match of the same
                // location is kept.
                XmlNode confNodeTemp = null;
                foreach (XmlNode confNode in confNodes)
                {
                    confNodeTemp = confNode;
                    if (curLightPathLocation.Length > 0)
                    {
                        string lpl = MTBConfigUtil.GetInnerText((System.Xml.XmlNode)confNode["LightPathLocation"]);
                        if (lpl.Length == 0)
                        {
                            lpl = MTBConfigUtil.GetInnerText(confNode.SelectSingleNode("ancestor::Device/LightPathLocation"));
                        }
                        if (curLightPathLocation == lpl)
                        {
                            break;
                        }
                        else
                        {
                            confNodeTemp = null;
                        }
                    }
                }
                // When this child is not itself the answer, the search recurses into it. This
                // allows intermediate nodes that are not installed components to be passed
                // through.
                if ((confNodeTemp != null) && CheckChild(confNodeTemp, predecElement, orgParentId, lightPath, orgSuccessor, element))
                {
                    return true;
                }
                else if (CheckChildren(orgSuccessor, iter.Current.Name, curLightPathLocation, lightPath, predecElement, element, configuration, orgParentId))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CheckChild(XmlNode comp, string predecElement, string parentId, XPathNavigator lightPath, string orgSuccessor, XmlNode element)
        {
            string LightPathLocation = null;
            if (comp["LightPathLocation"] != null)
            {
                LightPathLocation = comp["LightPathLocation"].InnerText;
            }
            else
            {
                XmlNode parentNode = comp.SelectSingleNode("ancestor::Device/LightPathLocation");
                if (parentNode != null)
                {
                    LightPathLocation = parentNode.InnerText;
                }
            }

            // The child only qualifies if it was recorded as following this changer. Predecessors
            // must therefore be updated before successors.
            if (MTBConfigUtil.GetInnerText((System.Xml.XmlNode)comp[predecElement]) == parentId)
            {
                string childId = comp.Attributes["MTBId"].InnerText;
                if (IsSuccessor(orgSuccessor, childId, LightPathLocation, lightPath))
                {
                    element.InnerText = childId;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when potentialSuccessor is found somewhere below a node named root. This is a name
        /// comparison only, so root's own location is not checked.
        /// </summary>
        private static bool IsSuccessor(string root, string potentialSuccessor, string LightPathLocation, XPathNavigator lightPath)
        {
            XPathNavigator node = null;
            if (LightPathLocation == null)
            {
                // Null means no location filter. An empty string would instead look for an
                // attribute equal to "".
                node = lightPath.SelectSingleNode(".//" + potentialSuccessor);
            }
            else
            {
                node = lightPath.SelectSingleNode(".//" + potentialSuccessor + "[@LightPathLocation='" + LightPathLocation + "']");
            }

            if (node == null)
                return false;

            while (node.MoveToParent())
            {
                if (node.Name == root)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Can be NULL in case there's a space left on the microscope light path. To be verified if this is 
        /// a valid configuration!
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="LightPath"></param>
        /// <param name="LightPathLocation"></param>
        /// <returns></returns>
        private static string GetPredecessorId(string componentId, XPathNavigator LightPath, string LightPathLocation, XmlNode configuration)
        {
            //if we're a source, return the special source predecessor
            if (componentId == "MTBObject") return "MTBObject";

            // Collects every occurrence of the component in this path branch. More than one
            // occurrence is resolved below through the configured slave that contains it.
            XPathNodeIterator stdLightPath = null;
            if (LightPathLocation == null)
            {
                stdLightPath = LightPath.Select(".//" + componentId);
            }
            else
            {
                stdLightPath = LightPath.Select(".//" + componentId + "[@LightPathLocation='" + LightPathLocation + "']");
            }
            XPathNavigator lightPathNode = null;

            //usually we find it exactly once, but there could be a slave in the way
            if (stdLightPath.Count > 1)
            {
                // A component whose MTBId is absent from the configuration throws here.
                XmlNode myConfig = configuration.SelectSingleNode(".//Component[@MTBId='" + componentId + "']");
                string myName = MTBConfigUtil.GetInnerText(myConfig.Attributes["Name"]);
                string myChildId = MTBConfigUtil.GetInnerText(myConfig.Attributes["MyChildId"]);
                // Looks for the component that lists this component or its device as a Slave with
                // the same ChildId. The occurrence below that owner is then the one used.
                XmlNode newMTBId = configuration.SelectSingleNode(".//Slave[@ChildId='" + myChildId + "' and node()='" + myName + "']/../@MTBId");
                XmlNode newLightPathLocation = configuration.SelectSingleNode(".//Slave[@ChildId='" + myChildId + "' and node()='" + myName + "']/../LightPathLocation");

                // In case of "Optovar" or similar the slave is (a) defined in device 
                if (newMTBId == null)
                {
                    // Falls back to the device's Name and MyChildId when no component declares
                    // this component itself as a slave.
                    myConfig = myConfig.SelectSingleNode("ancestor::Device");
                    myName = MTBConfigUtil.GetInnerText(myConfig.Attributes["Name"]);
                    myChildId = MTBConfigUtil.GetInnerText(myConfig.Attributes["MyChildId"]);
                    newMTBId = configuration.SelectSingleNode(".//Slave[@ChildId='" + myChildId + "' and node()='" + myName + "']/../@MTBId");
                    newLightPathLocation = configuration.SelectSingleNode(".//Slave[@ChildId='" + myChildId + "' and node()='" + myName + "']/../LightPathLocation");
                }

                if (newMTBId != null)
                {
                    if (LightPathLocation == null)
                    {
                        lightPathNode = LightPath.SelectSingleNode(".//" + newMTBId.InnerText + "//" + componentId);
                    }
                    else
                    {
                        if (newLightPathLocation == null)
                        {
                            lightPathNode = LightPath.SelectSingleNode(".//" + newMTBId.InnerText + "//" + componentId + "[@LightPathLocation='" + LightPathLocation + "']");
                        }
                        else
                        {
                            lightPathNode = LightPath.SelectSingleNode(".//" + newMTBId.InnerText + "[@LightPathLocation='" + newLightPathLocation.InnerText +"']//" + componentId + "[@LightPathLocation='" + LightPathLocation + "']");
                        }
                    }
                }


            }
            else
            {
                // With zero matches, Current is the context node and not a match. The predecessor
                // is then taken from that node's ancestors.
                stdLightPath.MoveNext();
                lightPathNode = stdLightPath.Current;
            }

            XmlNode confNode = null;
            if (lightPathNode != null)
            {
                return GetPredecessorId(lightPathNode, configuration, out confNode);
            }
            else
            {
                // can't find the component even if it is in mtbconfig. This should typically not happen.
                // Let the user handle it (!)
                if (stdLightPath.Count < 2)
                {
                    // it IS a really bad condition.
                    return "";
                }
                else
                {
                    // there are several: check the case if all share the same immediate
                    // predecessor?
                    string pred = "";
                    // The iterator was already advanced past the first match by the Count check.
                    // This loop evaluates all occurrences and accepts a predecessor only when
                    // every one of them resolves to the same configured node.
                    while (stdLightPath.MoveNext())
                    {
                        lightPathNode = stdLightPath.Current;

                        if (lightPathNode == null)
                        {
                            //  we really shouldn't have gotten here: there should be at least one, or we're not in this
                            // specific place
                            return "";
                        }

                        System.Xml.XmlNode nNode = null;
                        pred = GetPredecessorId(lightPathNode, configuration, out nNode);

                        if (pred.Length == 0)
                        {
                            // early bailout... we know there's a space and we could not fill it.
                            break;
                        }

                        if (confNode == null)
                        {
                            confNode = nNode;
                        }
                        else
                        {
                            // The comparison is by object identity. Two different configuration
                            // nodes mean the occurrences disagree, so no predecessor is set.
                            if (confNode != nNode)
                            {
                                // also early bailout, this just means there are mutliple 'spaces' where we
                                // need *different* components in the future. Sorry, no can do!
                                pred = "";
                                break;
                            }
                        }

                    }

                    return pred;

                }
            }

        }


        /// <summary>
        /// Get first parent node and check if it's actually equal to a component of the microscope
        /// configuration
        /// </summary>
        /// <param name="lightPathNode"></param>
        /// <param name="configuration"></param>
        /// <returns>the first node that's a valid predecessor component, or a default non-valid one</returns>
        private static string GetPredecessorId(XPathNavigator lightPathNode, XmlNode configuration, out XmlNode configNode)
        {
            configNode = null;
            // Walks up through the ancestors until one is an active installed component at the
            // same location as that ancestor's light path node. Reaching the root returns "".
            do
            {
                if (!lightPathNode.MoveToParent())
                {
                    return "";
                }

                string pathLocation = lightPathNode.GetAttribute("LightPathLocation", "");
                // Matches by the ancestor's element name. Only the first active component with
                // that MTBId is compared, so duplicate MTBIds at different locations can be
                // missed.
                configNode = configuration.SelectSingleNode("Devices/Device[not(@Active='false')]/Components/Component[@MTBId='" + lightPathNode.Name + "' and not(@Active='false')]");

                if (configNode != null)
                {
                    // is the component on the same lightpathlocation?
                    // little bit more spiritual: we could have used the same in the first place, but then we
                    // hit any-optovar-config in every case.
                    string pl = MTBConfigUtil.GetInnerText((System.Xml.XmlNode)configNode["LightPathLocation"]);
                    if (String.IsNullOrEmpty(pl))
                    {
                        //try if device is assigned to a lightpath location...
                        XmlNode deviceNode = configNode.SelectSingleNode("ancestor::Device/LightPathLocation");
                        if (deviceNode != null)
                            pl = deviceNode.InnerText;
                    }

                    // An ancestor without a LightPathLocation attribute gives "". It therefore
                    // only matches components that have no location, either their own or their
                    // device's.
                    if (pathLocation != pl)
                    {
                        // pretend we haven't found anything, since we look for another location
                        configNode = null;
                    }
                }
            } while (configNode == null);

            if (configNode == null)
            {
                // should not happen!
                return "";
            }

            return lightPathNode.Name;
        }

        /// <summary>
        /// Overwrites the element when it exists, otherwise appends it at the end. An empty text is
        /// stored as a self-closing element.
        /// </summary>
        private static void UpdateElement(XmlNode parent, string elementname, string innerText)
        {
            if (parent[elementname] != null)
            {
                parent[elementname].InnerText = innerText;
                parent[elementname].IsEmpty = innerText.Length == 0;
            }
            else
            {
                XmlElement newElement = parent.OwnerDocument.CreateElement(elementname);
                newElement.InnerText = innerText;
                newElement.IsEmpty = innerText.Length == 0;
                parent.AppendChild(newElement);
            }
        }

        /// <summary>
        /// Find lightpath to be used with given configuration
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="xmlMTBComponents"></param>
        /// <returns></returns>
        private static XPathNavigator GetLightPath(XmlNode configuration, XPathNavigator xmlMTBComponents)
        {
            // The first device that names an existing light path decides which path is used.
            // Devices after it are not considered.
            XmlNodeList devices =  configuration.SelectNodes("Devices/Device");
            foreach (XmlNode device in devices)
            {
                if (device["LightPath"] != null)
                {
                    string name = device["LightPath"].InnerText;
                    XPathNavigator lightPath = xmlMTBComponents.SelectSingleNode("/MTBComponents/LightPaths/LightPath[@Name='" + name + "']");
                    if (lightPath != null)
                        return lightPath;
                }
            }
            return null;
        }

    }
}
