using System;
using System.Xml;

namespace Tokenizer
{
    /// <summary>
    /// A FILE item, which also keeps its members by name for later lookup.
    /// </summary>
    class FILE : ItemObject
    {
        private THashtable<string, MEMBER> m_htMembers = new THashtable<string, MEMBER>();

        /// <summary>
        /// Member order gives the attribute tag: Members is tag 0 and ReservedDebug is tag 4, and
        /// the handler array below is indexed by these values.
        /// </summary>
        public enum FileAttrib { Members, Label, Help, Reserved, ReservedDebug  };   // enum of FILE atrributes as defined by the EDD Standard. 

        //*************
        // Constructor
        //*************
        public FILE()
        {
            m_nType = ItemType.File;
            m_tAttribEnumType = typeof(FileAttrib);
        }

        /// <summary>
        /// list of members
        /// </summary>
        public THashtable<string, MEMBER> Members
        {
            get { return m_htMembers; }
        }

        //**********
        // Functions
        //**********

        // store specific attribute handlers is the "gatekeeper" to EncodeSpecific Attributes
        // returns errors by value because of the specific attribute handlers forced signature
        public override Error Initialize(Tokenizer tok)
        {
            Error err;

            if ((err = base.Initialize(tok)) != Error.Ok)
            {// initialize handlers
                return err;
            }

            // Built once per item type and shared; the delegates stay bound to the first FILE that
            // initialized.
            if (ItemObject.m_listSpecHandlers[(int)m_nType] == null)
            {
                // create an array of delegates
                int iListSize = Enum.GetValues(typeof(FileAttrib)).Length;
                SpecifierHandler[] listSpecHandlers = new SpecifierHandler[iListSize];

                for (int i = 0; i < iListSize; i++)
                {
                    // assign each enum to a delegate
                    switch (i)
                    {

                        case (int)FileAttrib.Label:
                        case (int)FileAttrib.Help:
                            listSpecHandlers[i] = this.StringSpecifier;
                            break;
                        case (int)FileAttrib.Reserved:
                            listSpecHandlers[i] = this.ReservedSpecifier;
                            break;
                        case (int)FileAttrib.Members:
                            listSpecHandlers[i] = this.MemberSpecifier;
                            break;
                        case (int)FileAttrib.ReservedDebug:
                            listSpecHandlers[i] = this.ReservedDebugSpecifier;
                            break;
                        default:
                            // not currently supported.
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + ((FileAttrib)i).ToString());
                            break;
                    }
                }

                // add to handlers list
                ItemObject.m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
            }

            return Error.Ok;
        }

        // override ProcessItem to pick-up member information
        public override Error ProcessItem(XmlNode node)
        {
            Error err;

            if ((err = base.ProcessItem(node)) != Error.Ok)
            { // process the base DD item
                return err;
            }

            // The members are read only after the base item has been processed, and a FILE with no
            // MEMBERS element, or with one holding no member nodes, makes this fail.
            return CreateMemberList(node);
        }

        /// <summary>
        /// Creates a list of all members
        /// </summary>
        private Error CreateMemberList(XmlNode node)
        {
            XmlNode membersNode;
            XmlNodeList memberNodes;
            MEMBER member;
            int iIndex;
            Error err;

            try
            {
                if ((membersNode = node.SelectSingleNode("MEMBERS")) != null)
                {
                    // The ".//member" path also matches member nodes nested deeper under MEMBERS,
                    // not just its direct children.
                    memberNodes = membersNode.SelectNodes(".//member");

                    // make sure there are members and create them
                    if (memberNodes.Count > 0)
                    {
                        member = null;
                        iIndex = 0;
                        foreach (XmlNode memberNode in memberNodes)
                        {
                            member = new MEMBER();

                            // Here ItemType.File is passed as the member-kind argument, whereas
                            // SOURCE passes ItemType.Source; iIndex is the zero-based position in
                            // document order.
                            if (member.Initialize(this.Tokenizer, memberNode, (short)ItemType.File, iIndex) == Error.Ok)
                            {// done!
                                // Add on a name already present goes by THashtable's own rule for
                                // duplicate keys; the first member that fails to initialize stops
                                // the whole list.
                                m_htMembers.Add(member.Name, member);
                            }
                            else
                            {
                                Base.Trace(TraceType.Error, "failed to create member for: " + m_sName);
                                err = Error.Fail;
                                return err;
                            }

                            iIndex++;
                        }

                        err = Error.Ok;
                        return err;
                    }
                    else
                    {
                        Base.Trace(TraceType.Warning, "No members found for: " + node.Name);
                    }
                }
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
            }
            // Reached on an exception, on a missing MEMBERS node, or on an empty member list; all
            // three give Fail.
            return Error.Fail;
        }

    }
}
