/*
 * Handles refresh items, which list cause parameters and effected parameters and encode the
 * relation as their List attribute. Initialize binds List and Reserved_Debug to encoders.
 * SetAttribNodes files the item's whole XML node under List rather than mapping child elements.
 * GetLeftRelation and GetRightRelation read the cause_parameter and effected_parameter children of
 * that same node into RelationElement lists, on demand and cached.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    public class REFRESH : ItemObject
    {
        public REFRESH()
        {
            m_nType = ItemType.Refresh;
            m_tAttribEnumType = typeof(RefreshAttrib);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error eRetVal = base.Initialize(tok);
            if (Error.Ok != eRetVal)
            {
                return eRetVal;
            }

            // Set up delegates.
            if (null == m_listSpecHandlers[(int)m_nType])
            {
                int iAttribTypes = Enum.GetValues(typeof(RefreshAttrib)).Length;
                // Allocate a spec handler for each element in the attribute enumeration type.
                SpecifierHandler[] listHandlers = new SpecifierHandler[iAttribTypes];

                for (int i = 0; i < iAttribTypes; i++)
                {
                    // Note:  This enum label should be the only place we need to use the text
                    // representation of the attributes as defined in the .ddl file. 
                    switch ((RefreshAttrib)i)
                    {
                        // cause_parameter and effected_parameter get no handler and no warning:
                        // continue skips the warning and leaves their slots null; these elements
                        // are read by GetLeftRelation and GetRightRelation instead.
                        case RefreshAttrib.cause_parameter:
                            continue;
                        case RefreshAttrib.effected_parameter:
                            continue;
                        case RefreshAttrib.List:
                            listHandlers[i] = new SpecifierHandler(RefreshSpecifier);
                            break;
                        case RefreshAttrib.Reserved_Debug:
                            listHandlers[i] = new SpecifierHandler(ReservedDebugSpecifier);
                            break;
                        default:
                            Trace(TraceType.Warning, "Attribute not specified: " + ((RefreshAttrib)i).ToString());
                            break;
                    }
                }

                // Save the specifier array for this item type.
                m_listSpecHandlers[(int)m_nType] = listHandlers;
            }

            return eRetVal;
        }

        /// <summary>
        /// null means not built yet or the last build failed; GetLeftRelation sets it back to null
        /// on any failure.
        /// </summary>
        List<RelationElement> m_LeftElements;

        /// <summary>
        /// Builds the list only on the first call and caches it. Later calls return the same list
        /// instance; a build that failed partway through is dropped and runs again.
        /// </summary>
        public Error GetLeftRelation(out List<RelationElement> listOut)
        {
            listOut = null;
            XmlNode node;
            List<RelationElement> relations;
            Error eRetVal = Error.Fail;

            try
            {
                if (m_LeftElements == null)
                {
                    m_LeftElements = new List<RelationElement>();

                    // The child element is found by the enum value's name, cause_parameter; if it
                    // is missing, node is null, the HasChildNodes call throws and the catch
                    // returns Error.Fail.
                    node = m_xNode.SelectSingleNode(RefreshAttrib.cause_parameter.ToString());
                    // A cause_parameter with no children leaves an empty list that is cached and
                    // returned with Ok.
                    if (node.HasChildNodes)
                    {
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            // Each child's ref attribute is expanded into a list of
                            // RelationElements, appended in order; a child without ref throws and
                            // fails like a missing node.
                            if (Error.Ok == RelationElement.CreateRelationElementList(child.Attributes["ref"].InnerText, out relations))
                            {
                                m_LeftElements.AddRange(relations);
                            }
                            else
                            {
                                m_LeftElements = null;
                                return Error.Fail;
                            }
                        }
                    }
                }

                listOut = m_LeftElements;
                eRetVal = Error.Ok;
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to set left relations for REFRESH: " + m_sName + " : " + ex.Message);
                m_LeftElements = null;
                return Error.Fail;
            }

            return eRetVal;
        }

        List<RelationElement> m_RightElements;
        /// <summary>
        /// Mirror of GetLeftRelation, using the effected_parameter element, with the same caching.
        /// </summary>
        public Error GetRightRelation(out List<RelationElement> listOut)
        {
            Error eRetVal;
            XmlNode node;
            List<RelationElement> relations;
            listOut = null;
            
            try
            {
                if (m_RightElements == null)
                {
                    m_RightElements = new List<RelationElement>();

                    // Get the right...
                    node = m_xNode.SelectSingleNode(RefreshAttrib.effected_parameter.ToString());
                    if (node.HasChildNodes)
                    {
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            if (Error.Ok == RelationElement.CreateRelationElementList(child.Attributes["ref"].InnerText, out relations))
                            {
                                m_RightElements.AddRange(relations);
                            }
                            else
                            {
                                m_RightElements = null;
                                return Error.Fail;
                            }
                        }
                    }
                }
                listOut = m_RightElements;
                eRetVal = Error.Ok;
            }
            catch
            {
                Trace(TraceType.Debug, "Failed to set right relations for REFRESH: " + m_sName);
                m_RightElements = null;
                return Error.Fail;
            }
            return eRetVal;
        }

        #region XML Specifier Handlers

        /// <summary>
        /// Creates the List attribute for iTag and lets Utility encode the refresh node into its
        /// buffer and length; a failed factory call returns its error without encoding.
        /// </summary>
        public Error RefreshSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            DDItemObject.ItemAttribute attr;
            Error eRetVal = io.Item.Ext.AttributeFactory(iTag, out attr);

            if (Error.Ok == eRetVal)
            {
                eRetVal = Tokenizer.Utility.EncodeRefreshSpecifier(node, ref attr.m_Buffer, ref attr.m_iLength);
            }

            return eRetVal;
        }
        #endregion

        /// <summary>
        /// Stores the item's own node as the node for the List attribute and ORs List's entry from
        /// Tokenizer.BITS into the attribute mask; List is 0, so BITS[0] is used. Any exception
        /// from either step returns Error.Fail.
        /// </summary>
        protected override Error SetAttribNodes()
        {
            uint ulKey = uint.MaxValue;

            try
            {
                ulKey = (uint)RefreshAttrib.List;
                m_htAttribNodes.Add((uint)RefreshAttrib.List, m_xNode);
                m_Item.Ext.AttribMask |= Tokenizer.BITS[ulKey];
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Error, ex.Message);
                return Error.Fail;
            }
            return Error.Ok;
        }

        /// <summary>
        /// List is 0 and Reserved_Debug 1; the two parameter values only name XML elements and get
        /// no handler.
        /// </summary>
        public enum RefreshAttrib
        {
            List,
            Reserved_Debug,
            cause_parameter,
            effected_parameter,
        }
    }
}
