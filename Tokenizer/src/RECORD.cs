/*
 * Holds a record item and its members. Initialize binds the Members, Label, Help and
 * Response_Codes attributes to their encoders. ProcessItem runs the inherited processing and then
 * builds MEMBER objects from the record's MEMBERS element, keeping them both by name and in
 * document order. CharacteristicsRecord reuses this class with the generated flag set.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tokenizer
{
    public class RECORD : ItemObject
    {
        /// <summary>
        /// Keyed by member name for lookup; MemberList below keeps the same objects in order, so
        /// MemberIndex matches the list position.
        /// </summary>
        THashtable<string, MEMBER> m_htMembers = new THashtable<string, MEMBER>();
        public THashtable<string, MEMBER> Members
        {
            get { return m_htMembers; }
        }

        List<MEMBER> m_listMembers = new List<MEMBER>();
        public List<MEMBER> MemberList
        {
            get { return m_listMembers; }
        }

        public RECORD()
        {
            SetInitValues(false);
        }

        /// <summary>
        /// Shared by this constructor and CharacteristicsRecord's, which passes true; both get the
        /// Record type and the RecordAttrib attribute enum.
        /// </summary>
        protected void SetInitValues(bool bGenerated)
        {
            m_bGenerated = bGenerated;
            m_nType = ItemObject.ItemType.Record;
            m_tAttribEnumType = typeof(RecordAttrib);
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
                int iAttribTypes = Enum.GetValues(typeof(RecordAttrib)).Length;
                // Allocate a spec handler for each element in the attribute enumeration type.
                SpecifierHandler[] listHandlers = new SpecifierHandler[iAttribTypes];

                // Each RecordAttrib value has a case, so no slot stays null unless a value is
                // added without one.
                for (int i = 0; i < iAttribTypes; i++)
                {
                    // Note: This enum label should be the only place we need to use the text
                    // representation of the attributes as defined in the .ddl file. 
                    switch ((RecordAttrib)i)
                    {
                        case RecordAttrib.Members:
                            listHandlers[i] = new SpecifierHandler(MemberSpecifier);
                            break;
                        case RecordAttrib.Label:
                        case RecordAttrib.Help:
                            listHandlers[i] = new SpecifierHandler(StringSpecifier);
                            break;
                        case RecordAttrib.Response_Codes:
                            listHandlers[i] = new SpecifierHandler(ResponseCodes);
                            break;
                        default:
                            Trace(TraceType.Warning, "Attribute not specified: " + ((RecordAttrib)i).ToString());
                            break;
                    }
                }

                // Save the specifier array for this item type.
                m_listSpecHandlers[(int)m_nType] = listHandlers;
            }

            return eRetVal;
        }
         
        /// <summary>
        /// Members are built only after the base processing succeeds; a record whose member list
        /// cannot be built fails as a whole.
        /// </summary>
        public override Error ProcessItem(XmlNode node)
        {
            Error eRetVal = base.ProcessItem(node);
            if (Error.Ok != eRetVal)
            {
                return eRetVal;
            }
            return CreateMemberList(node);
        }

        protected Error CreateMemberList(XmlNode node)
        {
            XmlNode members;
            XmlNodeList memList;
            int iPos;

            try
            {
                //
                // Create the member list...
                //
                members = node.SelectSingleNode("MEMBERS");
                // Fails when MEMBERS is absent or contains no member elements, so every record
                // needs at least one member.
                if (null != members)
                {
                    // The .// path finds member elements at any depth under MEMBERS, in document
                    // order.
                    memList = members.SelectNodes(".//member");
                    if (memList.Count > 0)
                    {
                        MEMBER m = null;
                        iPos = 0;
                        foreach (XmlNode memberNode in memList)
                        {
                            m = new MEMBER();

                            // iPos is the zero-based order, e.g. the third member gets 2; the
                            // first member that fails aborts with Error.Fail, keeping the ones
                            // added before it.
                            if (Error.Ok == m.Initialize(Tokenizer, memberNode, (short)ItemObject.ItemType.Member, iPos))
                            {
                                m_htMembers.Add(m.Name, m);
                                m_listMembers.Add(m);
                            }
                            else
                            {
                                Trace(TraceType.Error, "failed to create member for: " + m_sName);
                                return Error.Fail;
                            }
                            iPos++;
                        }
                        return Error.Ok;
                    }
                    Trace(TraceType.Warning, "No members found for: " + node.Name);
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Error, ex.Message);
            }

            return Error.Fail;
        }

        /// <summary>
        /// Values index the handler table, so their order fixes each handler's position.
        /// </summary>
        public enum RecordAttrib
        {
            Members,
            Label,
            Help,
            Response_Codes
        }
    }
}
