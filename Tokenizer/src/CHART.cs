/*
 * Turns a chart's XML node into an item. The standard attribute pass runs first, using the shared
 * specifier table. Then the chart's MEMBERS child is expanded into MEMBER objects keyed by name.
 * Initialize must run before ProcessItem, because it fills the specifier slot for the chart item
 * type, mapping each ChartAttrib ordinal to the handler that encodes that attribute.
 */
using System;
using System.Xml;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    /// <summary>
    /// ITEM_TYPE,CHART (0x09)  Defines a simple chart.
    /// </summary>
    public class CHART : ItemObject
    {
        /// <summary>
        /// Each value's ordinal is also its slot in the specifier array built by Initialize, so
        /// adding or reordering values changes which handler an attribute gets.
        /// </summary>
        public enum ChartAttrib
        {
            Label,
            Help,
            Validity,
            Height,
            Width,
            Type,
            Length,
            Cycle_Time,
            Members,
            ReservedDebug,
        };

        /// <summary>
        /// Filled by CreateMemberList during ProcessItem and empty until then.
        /// </summary>
        public THashtable<string, MEMBER> Members { get { return m_htMembers; } }

        private THashtable<string, MEMBER> m_htMembers = new THashtable<string, MEMBER>();

        public CHART()
        {
            m_nType = ItemType.Chart;
            m_tAttribEnumType = typeof(ChartAttrib);
        }

        /// <summary>
        /// Override the default item attribute process so the members can be correctly processed.
        /// </summary>
        public override Error ProcessItem(XmlNode node)
        {
            Error err = base.ProcessItem(node);

            // A failed base pass stops here, so members are never read for an item whose
            // attributes failed.
            if (err != Error.Ok)
            {
                return err;
            }

            // CreateMemberList returns Fail when there is no MEMBERS child or it holds no member
            // elements, so a chart without members fails as a whole.
            return CreateMemberList(node);
        }

        /// <summary>
        /// Set the attribute processes/specifiers.
        /// </summary>
        public override Error Initialize(Tokenizer tok)
        {
            Error err = base.Initialize(tok);
            if (err != Error.Ok)
            {
                return err;
            }

            // The table is built only while the slot for the chart type is still null, so later
            // Initialize calls keep the first array. Every ChartAttrib value has a case below.
            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int nNumAttribs = Enum.GetValues(typeof(ChartAttrib)).Length;
                SpecifierHandler[] spec = new SpecifierHandler[nNumAttribs];

                for (int index = 0; index < nNumAttribs; index++)
                {
                    switch ((ChartAttrib)index)
                    {
                        case ChartAttrib.Label:
                        case ChartAttrib.Help:
                            spec[index] = StringSpecifier;
                            break;
                        case ChartAttrib.Validity:
                            spec[index] = BooleanSpecifier;
                            break;
                        case ChartAttrib.Length:
                        case ChartAttrib.Cycle_Time:
                            spec[index] = ExpressionSpecifier;
                            break;
                        case ChartAttrib.Type:
                            spec[index] = ChartTypeSpecifier; 
                            break;
                        case ChartAttrib.Height:
                        case ChartAttrib.Width:
                            spec[index] = DisplaySizeSpecifier;
                            break;
                        case ChartAttrib.Members:
                            spec[index] = MemberSpecifier;
                            break;
                        case ChartAttrib.ReservedDebug:
                            spec[index] = ReservedDebugSpecifier;
                            break;
                        default:
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + ((ChartAttrib)index).ToString());
                            break;
                    }
                }

                m_listSpecHandlers[(int)m_nType] = spec;
            }

            return Error.Ok;
        }

        private Error ChartTypeSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            DDItemObject.ItemAttribute attr;
            // The factory creates an attribute for this tag on the item being encoded. Only on
            // success is the node's chart type encoded into that attribute's buffer and length.
            Error err = (io.Item.Ext.AttributeFactory(iTag, out attr));

            if (err == Error.Ok)
            {
                err = this.Tokenizer.Utility.EncodeChartTypeSpecifier(node, ref attr.m_Buffer, ref attr.m_iLength);
            }

            return err;
        }

        private Error CreateMemberList(XmlNode node)
        {
            try
            {
                // The container is matched by the uppercased enum name MEMBERS, while the members
                // inside it are matched by the lowercase name member at any depth below it.
                XmlNode nodeMembers = node.SelectSingleNode(((ChartAttrib.Members).ToString().ToUpper()));

                if (nodeMembers != null)
                {
                    XmlNodeList membList = nodeMembers.SelectNodes(".//member");

                    if (membList.Count > 0)
                    {
                        MEMBER memb = null;
                        // iIndex counts only members that have been reached, so the first one is
                        // 0. Any failure returns at once, so indices stay dense.
                        int iIndex = 0;
                        foreach (XmlNode n in membList)
                        {
                            memb = new MEMBER();

                            if (memb.Initialize(this.Tokenizer, n, (short)ItemType.Member, iIndex) == Error.Ok)
                            {
                                // A member is added under its Name only after its Initialize
                                // succeeds.
                                m_htMembers.Add(memb.Name, memb);
                            }
                            else
                            {
                                Base.Trace(TraceType.Error, "failed to create member for: " + this.m_sName);
                                return Error.Fail;
                            }

                            iIndex++;
                        }

                        return Error.Ok;
                    }
                    else
                    {
                        Base.Trace(TraceType.Warning, "No members found for: " + node.Name);
                    }
                }
            }
            catch (SystemException e)
            {
                // Exceptions from the XPath calls or member setup are traced and end in Fail, the
                // same result as a missing member list.
                Base.Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }
    }
}
