/*
 * Describes a write-as-one item. The constructor tags it as ItemType.Write_As_One with WAOAttrib
 * as its attribute enum. Initialize adds a handler table for its two attributes once the base
 * initialization succeeds. GetReferenceList turns the ref attribute of every nested reference
 * element in m_xNode into RelationElement objects.
 */
using System.Collections.Generic;
using System.Xml;

namespace Tokenizer
{
    public class WRITE_AS_ONE : ItemObject
    {
        /// <summary>
        /// Table slots follow the members' integer values, so members must stay 0-based and
        /// consecutive, and a new one needs its own case in Initialize.
        /// </summary>
        public enum WAOAttrib
        {
            References,
            ReservedDebug
        }

        public WRITE_AS_ONE()
        {
            m_nType = ItemType.Write_As_One;
            m_tAttribEnumType = typeof(WAOAttrib);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error eError = base.Initialize(tok);
            if (eError != Error.Ok)
            {
                return eError;
            }

            // Filled only when the slot for this item type is empty, so repeated Initialize calls
            // keep the first table.
            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int numAttrib = System.Enum.GetValues(typeof(WAOAttrib)).Length;
                SpecifierHandler[] listSpecHandlers = new SpecifierHandler[numAttrib];
                for (int nAttrib = 0; nAttrib < numAttrib; ++nAttrib)
                {
                    switch ((WAOAttrib)nAttrib)
                    {
                        case WAOAttrib.References:
                            listSpecHandlers[nAttrib] = ReferenceListSpecifier;
                            break;

                        case WAOAttrib.ReservedDebug:
                            listSpecHandlers[nAttrib] = ReservedDebugSpecifier;
                            break;

                        default:
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + (WAOAttrib)nAttrib);
                            break;
                    }
                }
                m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
            }
            return Error.Ok;
        }

        List<RelationElement> m_listElements;
        /// <summary>
        /// Parses every nested reference node once and caches the result. If any node fails to
        /// parse, Fail is returned and the partly filled cache is dropped, so later calls parse
        /// again.
        /// </summary>
        public Error GetReferenceList(out List<RelationElement> listOut)
        {
            // listOut stays null when Fail is returned.
            listOut = null;
            if (m_listElements == null)
            {
                m_listElements = new List<RelationElement>();
                // The .//reference path matches reference elements at any depth below m_xNode, in
                // document order.
                foreach (XmlNode refNode in m_xNode.SelectNodes(".//reference"))
                {
                    List<RelationElement> elements;
                    if (RelationElement.CreateRelationElementList(refNode.Attributes["ref"].InnerText, out elements) == Error.Ok)
                    {
                        m_listElements.AddRange(elements);
                    }
                    else
                    {
                        m_listElements = null;
                        return Error.Fail;
                    }
                }
            }
            // The cached list itself is returned, not a copy, so a caller that changes it changes
            // what later calls return.
            listOut = m_listElements;
            return Error.Ok;
        }
    }
}
