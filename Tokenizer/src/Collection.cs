/*
 * Handles a collection item from XML. ProcessItem runs the base processing first, then sets the
 * subtype from an of_type child, then builds a table of members keyed by name. Initialize creates
 * the specifier handlers for the collection attributes once per item type and stores them in the
 * shared m_listSpecHandlers. SetAttribNodes maps child element names to attribute numbers, stores
 * the nodes and sets the matching bits in the item's attribute mask.
 */
using System;
using System.Xml;

namespace Tokenizer
{
    // Collection definition object
    class COLLECTION : ItemObject
    {
        /// <summary>
        /// The numeric values are attribute numbers, which SetAttribNodes uses as keys and mask bit
        /// indexes. Of_Type is skipped there and has no handler.
        /// </summary>
        public enum CollectionAttrib : int
        {
            Members = 0,
            Label,
            Help,
            Reserved,
            ReservedDebug,
            Of_Type,
        }

        #region member data
        /// <summary>
        /// Keyed by MEMBER.Name and filled by CreateMemberList in XML order.
        /// </summary>
        THashtable<string, MEMBER> m_htMembers = new THashtable<string, MEMBER>();
        #endregion

        #region Constructor
        public COLLECTION()
        {
            m_nType = ItemType.Collection;
            m_tAttribEnumType = typeof(CollectionAttrib);
        }
        #endregion

        public THashtable<string, MEMBER> Members
        {
            get { return m_htMembers; }
        }

        /// <summary>
        /// Each step runs only if the previous one returned Ok, and the first failing code is
        /// returned.
        /// </summary>
        public override Error ProcessItem(XmlNode node)
        {
            Error err = Error.Ok;

            if ((err = base.ProcessItem(node)) == Error.Ok)
            {
                if ((err = SetSubType()) == Error.Ok)
                    err = CreateMemberList(node);

            }

            return err;
        }


        /// <summary>
        /// The handler array is built only when the Collection slot is still empty, so later
        /// instances reuse the first one's array.
        /// </summary>
        public override Error Initialize(Tokenizer tok)
        {
            Error err = base.Initialize(tok);
            if (err != Error.Ok) return err;

            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int n = Enum.GetValues(typeof(CollectionAttrib)).Length;
                SpecifierHandler[] spec = new SpecifierHandler[n];

                for (int i = 0; i < n; i++)
                {
                    switch ((CollectionAttrib)i)
                    {
                        // Leaves the slot null, because of_type is read by SetSubType rather than
                        // treated as an attribute.
                        case CollectionAttrib.Of_Type:
                            continue;

                        case CollectionAttrib.Label:
                        case CollectionAttrib.Help:
                            spec[i] = StringSpecifier;
                            break;

                        case CollectionAttrib.Reserved:
                            spec[i] = ReservedSpecifier;
                            break;

                        case CollectionAttrib.Members:
                            spec[i] = MemberSpecifier;
                            break;

                        case CollectionAttrib.ReservedDebug:
                            spec[i] = ReservedDebugSpecifier;
                            break;

                        default:
                            Trace(TraceType.Warning, "Attribute not specified: " + ((CollectionAttrib)i).ToString());
                            break;
                    }
                }

                m_listSpecHandlers[(int)m_nType] = spec;
            }

            return Error.Ok;
        }


        // change a list item to a single enum value.
        // The of_type contains the subtype of an item.
        //	This does not support null type subtypes (i.e a Collection of Collections of something)
        private Error SetSubType()
        {
            // The name of the first child of of_type is upper-cased and looked up in ItemType. An
            // of_type with no children makes ChildNodes[0] null, and the resulting exception gives
            // Fail.
            Error err = Error.Ok;

            try
            {
                XmlNode node = m_xNode.SelectSingleNode("of_type");
                if (node != null)
                {
                    string[] names = Enum.GetNames(typeof(ItemType));

                    // 0x7fff marks "not found". It stays in place unless the lookup succeeds, in
                    // which case NotFound is avoided.
                    m_Item.Ext.SubType = 0x7fff;

                    uint val = 0xffffffff;
                    if (TagEnums.EnumNameToValue(typeof(ItemType), node.ChildNodes[0].Name.ToUpper(), out val) == Error.Ok)
                        m_Item.Ext.SubType = (short)val;

                    if (m_Item.Ext.SubType == 0x7fff)	// nope, never found the subtype
                        err = Error.NotFound;
                }
                else
                    m_Item.Ext.SubType = 0;
            }
            catch (System.SystemException se)
            {
                Trace(TraceType.Error, "failed to set the subtype of collection: " + se.Message);
                err = Error.Fail;
            }

            return err;
        }


        // Members of collection defintion (Self-sufficient)
        private Error CreateMemberList(XmlNode node)
        {
            // Returns Ok only when a MEMBERS child holds at least one member element at any depth
            // and every one of them initializes. A missing MEMBERS node or an empty one returns
            // Fail, and only the empty case logs a warning.
            try
            {
                XmlNode memNode = node.SelectSingleNode("MEMBERS");

                if (memNode != null)
                {
                    XmlNodeList memlist = memNode.SelectNodes(".//member");

                    if (memlist.Count > 0)
                    {
                        MEMBER mi = null;
                        int n = 0;

                        foreach (XmlNode memberNode in memlist)
                        {
                            mi = new MEMBER();

                            // n is the member's position in document order. The first failure
                            // aborts, leaving any earlier members in the table.
                            if (mi.Initialize(this.Tokenizer, memberNode, (int)ItemType.Collection, n) == Error.Ok)
                                m_htMembers.Add(mi.Name, mi);
                            else
                            {
                                Trace(TraceType.Error, "failed to create member for: " + m_sName);
                                return Error.Fail;
                            }

                            n++;
                        }

                        return Error.Ok;
                    }
                    else
                        Trace(TraceType.Warning, "No members found for: " + node.Name);
                }
            }
            catch (System.SystemException se)
            {
                Trace(TraceType.Error, se.Message);
            }

            return Error.Fail;
        }


        ///////////////////////////  Virtual methods  /////////////////////////////////
        protected override Error SetAttribNodes()
        {
            // Unknown child names only log a warning and are skipped. A number of 32 or more fails
            // the whole call, because it cannot fit the 32-bit AttribMask.
            try
            {
                // what we're doing here is eliminating nodes of ChildNodes that we do not intereset us, the placing it into a specific index
                XmlNodeList children = m_xNode.ChildNodes;
                uint n = uint.MaxValue;

                foreach (XmlNode child in children)
                {
                    // Of_Type is matched case-insensitively and skipped, since SetSubType handles
                    // it.
                    if (child.Name.ToUpper() == CollectionAttrib.Of_Type.ToString().ToUpper())   // Of_Type not an attribute node
                        continue;

                    if (TagEnums.EnumNameToValue(m_tAttribEnumType, child.Name, out n) == Error.Ok)    // found the attribute
                    {
                        if (n < 32)
                        {
                            // Stores the node under its attribute number, and the next line sets
                            // bit n of the item's mask through Tokenizer.BITS.
                            m_htAttribNodes.Add(n, child);
                            m_Item.Ext.AttribMask |= Tokenizer.BITS[n];
                            continue;
                        }
                        else
                        {
                            Trace(TraceType.Error, GetItemDesc() + " - Attribute is out of bounds");
                            return Error.InvalidData;
                        }
                    }
                    else
                        Trace(TraceType.Warning, GetItemDesc() + " - Failed to match: " + child.Name);
                }
            }
            catch (System.SystemException se)
            {
                Trace(TraceType.Debug, se.Message);
                goto out_err;
            }

            return Error.Ok;
        out_err:
            return Error.Fail;
        }

    }
}
