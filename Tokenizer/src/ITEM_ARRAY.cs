/*
 * Builds an item array from XML in three ordered steps, each running only if the one before
 * returned Ok. First, its ELEMENTS list is read into ELEMENT objects holding an index and a
 * reference name. Second, the base attribute pass handles the remaining attributes. Third, the
 * of_type child is mapped to an ItemType value that becomes the subtype. The overridden
 * SetAttribNodes leaves of_type out of the attribute table and mask, and Initialize gives it no
 * specifier, so the subtype is set only through SetSubType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Tokenizer
{
    public class ITEM_ARRAY : ItemObject
    {
        /// <summary>
        /// Ordinals double as specifier slots in Initialize; Of_Type keeps a null slot.
        /// </summary>
        public enum ReferenceArrayAttrib
        {
            Elements,
            Label,
            Help,
            Validity,
            ReservedDebug,
            Of_Type,
        };

        /// <summary>
        /// Holds one ELEMENT per element node in document order, filled by CreateElementList and
        /// not sorted by ElementIndex.
        /// </summary>
        public List<ELEMENT> Elements { get { return m_listElements; } }

        private List<ELEMENT> m_listElements = new List<ELEMENT>();

        public ITEM_ARRAY()
		{
            m_nType = ItemType.Item_Array;
            m_tAttribEnumType = typeof(ReferenceArrayAttrib);
        }

        /// <summary>
        /// Process Item Array, elements processed differently than others, process and put in list.
        /// </summary>
		public override Error ProcessItem(XmlNode node)
        {
            Error error = Error.Ok;

            if ((error = CreateElementList(node)) == Error.Ok)
            {
                if ((error = base.ProcessItem(node)) == Error.Ok)
                {
                    error = SetSubType();
                }
            }

            return error;
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error error = base.Initialize(tok);

            if (error != Error.Ok)
            {
                return error;
            }

            // Built once per item type, while the shared slot for Item_Array is still null.
            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int nNumAttribs = Enum.GetValues(typeof(ReferenceArrayAttrib)).Length;
                SpecifierHandler[] spec = new SpecifierHandler[nNumAttribs];

                for (int index = 0; index < nNumAttribs; index++)
                {
                    switch ((ReferenceArrayAttrib)index)
                    {
                        case ReferenceArrayAttrib.Of_Type:
                            break; // subtype is handled differently
                        case ReferenceArrayAttrib.Elements:
                            spec[index] = ElementsSpecifier;
                            break;
                        case ReferenceArrayAttrib.Label:
                        case ReferenceArrayAttrib.Help:
                            spec[index] = StringSpecifier;
                            break;
                        case ReferenceArrayAttrib.Validity:
                            spec[index] = BooleanSpecifier;
                            break;
                        case ReferenceArrayAttrib.ReservedDebug:
                            spec[index] = ReservedDebugSpecifier;
                            break;
                        default:
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + ((ReferenceArrayAttrib)index).ToString());
                            break;
                    }
                }

                m_listSpecHandlers[(int)m_nType] = spec;
            }

            return error;
        }

        /// <summary>
        /// Get the by index value from the Type enumerator for the subtype.  Put it in the item subtype.
        /// </summary>
        private Error SetSubType()
        {
            try
            {
                // Looks for a direct child named of_type, the lowercase enum name, and takes the
                // name of its first child, uppercased, as an ItemType name. For example, a first
                // child named variable is looked up as VARIABLE. A missing of_type node, or one
                // with no children, raises an exception that is traced and returns Fail.
                XmlNode ofTypeNode = m_xNode.SelectSingleNode(((ReferenceArrayAttrib.Of_Type).ToString().ToLower()));
                string[] aNames = Enum.GetNames(typeof(ItemType));
                uint val = 0xffffffff;

                if (TagEnums.EnumNameToValue(typeof(ItemType), ofTypeNode.ChildNodes[0].Name.ToUpper(), out val) == Error.Ok)
                {
                    m_Item.Ext.SubType = (short)val;
                }

                // A subtype of 0 after the lookup is reported as InvalidData, so an ItemType whose
                // value is zero is never accepted as the array's type.
                return m_Item.Ext.SubType == 0 ? Error.InvalidData : Error.Ok;
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Error, "failed to set the subtype of reference array: " + e.Message);
            }

            return Error.Fail;
        }

        protected override Error SetAttribNodes()
        {
            XmlNodeList nodes;
            uint tagIndex;
            Error error;

            try
            {
                nodes = m_xNode.ChildNodes;
                tagIndex = 0xffffffff;

                foreach (XmlNode node in nodes)
                {
                    // Of_Type children are skipped here so they get no tag or mask bit; SetSubType
                    // reads them separately.
                    if (node.Name.ToUpper() != ReferenceArrayAttrib.Of_Type.ToString().ToUpper())
                    {
                        // A child whose name maps to tag n is stored under key n and ORs BITS[n]
                        // into the attribute mask. Names that map to no tag are warned about and
                        // ignored.
                        if (TagEnums.EnumNameToValue(m_tAttribEnumType, node.Name, out tagIndex) == Error.Ok)
                        {
                            // A tag of 32 or more stops the pass with InvalidData before BITS is
                            // indexed; nodes added earlier stay in the table.
                            if (tagIndex < 32)
                            {
                                m_htAttribNodes.Add(tagIndex, node);
                                m_Item.Ext.AttribMask |= this.Tokenizer.BITS[tagIndex];
                            }
                            else
                            {
                                Base.Trace(TraceType.Error, GetItemDesc() + " - Attribute is out of bounds");
                                error = Error.InvalidData;
                                return error;
                            }
                        }
                        else
                        {
                            Base.Trace(TraceType.Warning, GetItemDesc() + " - Failed to match: " + node.Name);
                        }
                    }
                }

                error = Error.Ok;
                return error;
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Debug, e.Message);
            }

            return Error.Fail;
        }

        /// <summary>
        /// Go through the list of elements and add them to a list for encoding.
        /// </summary>
        private Error CreateElementList(XmlNode node)
        {
            Error err = Error.Ok;
            try
            {
                // With no ELEMENTS child, or one with no children, the method returns Ok and the
                // list stays empty.
                XmlNode elementsRoot = node.SelectSingleNode("ELEMENTS");
                if (elementsRoot != null && elementsRoot.HasChildNodes)
                {
                    // element nodes are matched at any depth below ELEMENTS, in document order.
                    XmlNodeList elements = elementsRoot.SelectNodes(".//element");
                    ELEMENT ie;

                    foreach (XmlNode element in elements)
                    {
                        ie = new ELEMENT();
                        // An element that fails to read ends the list with its error.
                        if ((err = ie.InitializeElement(element)) != Error.Ok)
                        {
                            return err;
                        }
                        m_listElements.Add(ie);
                    }
                }
            }
            catch (Exception e)
            {
                Base.Trace(TraceType.Error, "Failed to initialize array elements." + e.Message);
                err = Error.Fail;
            }

            return err;
        }

        /// <summary>
        /// const values and/or references that represent an array element and it's index
        /// </summary>
        public class ELEMENT : ItemObject
        {
            private string m_sRef;
            public string Reference { get { return m_sRef; } }

            private int m_iElemIndex;

            public ELEMENT() : base()
            {
                // An ELEMENT is tagged with the Member item type.
                m_nType = ItemType.Member;
            }

            public int ElementIndex { get { return m_iElemIndex; } }

            /// <summary>
            /// write element_index as uint and the element_reference.
            /// </summary>
            public Error InitializeElement(XmlNode node)
            {
                try
                {
                    // Both reads throw if their path is missing, and the index read throws if its
                    // text is not a whole number in Int32 range. Any of these is traced and
                    // returns Fail, which CreateElementList passes on. The reference is the value
                    // text of the ref attribute.
                    m_iElemIndex = Convert.ToInt32(node.SelectSingleNode("element_index/integer").InnerText);
                    m_sRef = node.SelectSingleNode("element_reference/reference/@ref").InnerXml;
                    return Error.Ok;
                }
                catch (SystemException e)
                {
                    Base.Trace(TraceType.Error, e.Message);
                }

                return Error.Fail;
            }
        }
    }
}
