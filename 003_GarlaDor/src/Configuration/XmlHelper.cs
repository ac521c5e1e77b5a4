/*
 * Holds one parsed XML document plus a list of base nodes from it, and answers index-based queries
 * against that list. LoadXml or LoadXmlFile must run first: they parse the input and set the list
 * to the elements with a given tag name, or to the document's top-level children when the name is
 * empty. Until then the count is 0 and the other list queries return 0 or "". Each query picks a
 * base node by index, narrows it with get_node, and then walks the tree depth first with the
 * recursive counting and attribute helpers.
 */
using System;
using System.Xml;
using GarlaDor.Common;

namespace GarlaDor.Configuration
{
    public class XmlHelper
    {
        /// <summary>
        /// Set by the load methods only after parsing succeeds, so a failed parse leaves the
        /// previous document and list in place.
        /// </summary>
        private XmlDocument doc2D = null;
        /// <summary>
        /// GetElementsByTagName matches at any depth and in document order, so an index into this
        /// list counts nested elements of that name as well.
        /// </summary>
        private XmlNodeList nlDoc2DBase = null;

        public XmlHelper()
        {

        }

        /// <summary>
        /// On a parse error, the error context carries the whole XML text and the base node name.
        /// </summary>
        public ResultBase LoadXml(string xml, string aBaseNode)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                XmlDocument aDoc = new XmlDocument();
                aDoc.LoadXml(xml);
                this.doc2D = aDoc;

                if (aBaseNode != "")
                {
                    this.nlDoc2DBase = this.doc2D.GetElementsByTagName(aBaseNode);
                }
                else
                {
                    // The document's direct children can include the XML declaration and comments
                    // as well as the root element, so index 0 is not always the root.
                    this.nlDoc2DBase = this.doc2D.ChildNodes;
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("ClsLwXmlDocument.LoadXml",
                    e.Message + ";Error Context: Xml=" + xml + " Base Node=" + aBaseNode);
            }

            return returnValue;
        }

        /// <summary>
        /// Behaves like LoadXml but reads through XmlDocument.Load; a missing or malformed file
        /// leaves the current state unchanged.
        /// </summary>
        public ResultBase LoadXmlFile(string aFilename, string aBaseNode)
        {
            ResultBase returnValue = new SuccessResult();

            try
            {
                XmlDocument aDoc = new XmlDocument();
                aDoc.Load(aFilename);
                this.doc2D = aDoc;

                if (aBaseNode != "")
                {
                    this.nlDoc2DBase = this.doc2D.GetElementsByTagName(aBaseNode);
                }
                else
                {
                    this.nlDoc2DBase = this.doc2D.ChildNodes;
                }
            }
            catch (Exception e)
            {
                returnValue = ErrorCatalog.GetError("ClsLwXmlDocument.Load",
                    e.Message + ";Error Context: Xml Filename=" + aFilename + " Base Node=" + aBaseNode);
            }

            return returnValue;
        }

        /// <summary>
        /// Get count of items for a specific tag or all
        /// </summary>
        /// <returns>item count</returns>
        public int GetNodeCount()
        {
            int aValue = 0;

            if (this.nlDoc2DBase != null)
            {
                aValue = this.nlDoc2DBase.Count;
            }

            return aValue;
        }

        /// <summary>
        /// Count nodes with a certain name in nodes with a certain name
        /// </summary>
        /// <param name="nTarget">node index of item</param>
        /// <param name="aTargetNodeName">binding node of item</param>
        /// <param name="aChildNodeName">name of child in item</param>
        /// <returns>count</returns>
        public int CountChildNodes(int nTarget, string aTargetNodeName, string aChildNodeName)
        {
            int nReturn = 0;
            if (this.nlDoc2DBase != null)
            {
                // The search starts at the base node itself: if that node is named
                // aTargetNodeName, only its direct children are counted.
                nReturn = this.GetCountOfChildrenRec(this.nlDoc2DBase[nTarget], aTargetNodeName, aChildNodeName);
            }

            return nReturn;
        }

        /// <summary>
        /// Narrows the search in two steps: get_node finds the nBaseIndex-th aBaseNode inside base
        /// node nTarget, then the aChildNodeName children of aTargetNodeName nodes below it are
        /// counted. An out-of-range nTarget or a missing match reaches the helpers as null and
        /// throws out of this method, since it has no try.
        /// </summary>
        public int CountNestedNodes(int nTarget, int nBaseIndex, string aBaseNode, string aTargetNodeName, string aChildNodeName)
        {
            int nReturn = 0;
            if (this.nlDoc2DBase != null)
            {
                XmlNode oNode = get_node(this.nlDoc2DBase[nTarget], nBaseIndex, aBaseNode);
                nReturn = this.GetCountOfChildrenRec(oNode, aTargetNodeName, aChildNodeName);
            }

            return nReturn;
        }

        /// <summary>
        /// Returns "" when no matching node has the attribute, so an empty value and a missing one
        /// look the same.
        /// </summary>
        public string GetNodeAttribute(int nTarget, int nBaseIndex, string aBaseNode, string aTargetNodeName, string aAttributeName)
        {
            string aReturn = "";
            if (this.nlDoc2DBase != null)
            {
                XmlNode oNode = get_node(this.nlDoc2DBase[nTarget], nBaseIndex, aBaseNode);
                aReturn = this.FindAttribute(oNode, aTargetNodeName, aAttributeName);
            }

            return aReturn;
        }

        /// <summary>
        /// Reads the attribute from the aChildNodeNum-th (zero-based) aChildNodeName child of the
        /// first aTargetNodeName node, in depth-first order, that yields a non-empty value.
        /// </summary>
        public string GetIndexedNodeAttribute(int nTarget, int nBaseIndex, string aBaseNode, string aTargetNodeName, string aChildNodeName, Int32 aChildNodeNum, string aAttributeName)
        {
            string aReturn = "";
            if (this.nlDoc2DBase != null)
            {
                XmlNode oNode = get_node(this.nlDoc2DBase[nTarget], nBaseIndex, aBaseNode);
                aReturn = this.FindIndexedAttribute(oNode, aTargetNodeName, aChildNodeName, aChildNodeNum, aAttributeName);
            }

            return aReturn;
        }

        /// <summary>
        /// Finds the nBaseIndex-th child named aBaseNode among objNode's direct children. nCount
        /// starts at -1, rises at each name match, and is checked on every child: for children a,
        /// b, a with "a" and index 1, the count goes 0, 0, 1 and the third child is returned. With
        /// too few direct matches, each child subtree is searched in turn with the count restarted,
        /// and the first non-null result wins. An index of -1 returns the first child whatever its
        /// name.
        /// </summary>
        private XmlNode get_node(XmlNode objNode, int nBaseIndex, string aBaseNode)
        {
            XmlNode aReturn = null;
            int nCount = -1;
            bool nIsFound = false;

            for (int i = 0; i < objNode.ChildNodes.Count && !nIsFound; i++)
            {
                if (objNode.ChildNodes[i].Name == aBaseNode)
                {
                    nCount++;
                }

                if (nCount == nBaseIndex)
                {
                    aReturn = objNode.ChildNodes[i];
                    nIsFound = true;
                }
            }

            if (!nIsFound)
            {
                //Item not found
                for (int i = 0; i < objNode.ChildNodes.Count && !nIsFound; i++)
                {
                    aReturn = get_node(objNode.ChildNodes[i], nBaseIndex, aBaseNode);
                    nIsFound = aReturn != null;
                }
            }

            return aReturn;
        }

        /// <summary>
        /// At a node named aTargetNodeName, counts its direct children named aChildNodeName and
        /// goes no deeper, so targets nested inside it are not added. Elsewhere it sums the counts
        /// of all child subtrees, so two sibling targets with 2 and 3 matching children give 5.
        /// </summary>
        private int GetCountOfChildrenRec(XmlNode oNode, string aTargetNodeName, string aChildNodeName)
        {
            int nReturn = 0;
            if (oNode.Name == aTargetNodeName)
            {
                // component node - count 
                for (int i = 0; i < oNode.ChildNodes.Count; i++)
                {
                    if (oNode.ChildNodes[i].Name == aChildNodeName)
                    {
                        nReturn++;
                    }
                }
            }
            else
            {
                for (int i = 0; i < oNode.ChildNodes.Count; i++)
                {
                    //not found, make recursive call
                    nReturn += this.GetCountOfChildrenRec(oNode.ChildNodes[i], aTargetNodeName, aChildNodeName);
                }
            }

            return nReturn;
        }

        /// <summary>
        /// At the target node, returns the named attribute's value without looking further down.
        /// Elsewhere it tries the children depth first and stops at the first non-empty result, so
        /// a target whose attribute is missing or empty lets the search move on to later targets.
        /// </summary>
        public string FindAttribute(XmlNode oNode, string aTargetNodeName, string aAttributeName)
        {
            string aReturn = "";
            if (oNode.Name == aTargetNodeName)
            {
                for (int i = 0; i < oNode.Attributes.Count; i++)
                {
                    if (oNode.Attributes[i].Name == aAttributeName)
                    {
                        aReturn = oNode.Attributes[i].Value;
                    }
                }
            }
            else
            {
                for (int i = 0; i < oNode.ChildNodes.Count && aReturn == ""; i++)
                {
                    //not found, make recursive call
                    aReturn = this.FindAttribute(oNode.ChildNodes[i], aTargetNodeName, aAttributeName);
                }
            }

            return aReturn;
        }

        /// <summary>
        /// At the target node, counts aChildNodeName children from -1 as get_node does; on reaching
        /// aChildNodeNum, it reads the attribute from that child and stops, even if the attribute
        /// is absent. Elsewhere the children are searched depth first until a non-empty value turns
        /// up.
        /// </summary>
        public string FindIndexedAttribute(XmlNode oNode, string aTargetNodeName, string aChildNodeName, Int32 aChildNodeNum, string aAttributeName)
        {
            string aReturn = "";
            if (oNode.Name == aTargetNodeName)
            {
                bool isFound = false;
                int nCount = -1;

                for (int i = 0; i < oNode.ChildNodes.Count && !isFound; i++)
                {
                    if (oNode.ChildNodes[i].Name == aChildNodeName)
                    {
                        nCount++;
                    }

                    if (nCount == aChildNodeNum)
                    {
                        for (int x = 0; x < oNode.ChildNodes[i].Attributes.Count; x++)
                        {
                            if (oNode.ChildNodes[i].Attributes[x].Name == aAttributeName)
                            {
                                aReturn = oNode.ChildNodes[i].Attributes[x].Value;
                            }
                        }

                        isFound = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < oNode.ChildNodes.Count && aReturn == ""; i++)
                {
                    //not found, make recursive call
                    aReturn = this.FindIndexedAttribute(oNode.ChildNodes[i], aTargetNodeName, aChildNodeName, aChildNodeNum, aAttributeName);
                }
            }

            return aReturn;
        }

    }
}
