/*
 * Models an EDD source item that, besides its encoded attributes, keeps its members in a table
 * keyed by name. Initialize fills, once per item type, the shared table of encoding handlers for
 * the twelve attribute positions. ProcessItem first runs the base XML processing, then builds the
 * member table from the MEMBERS child, creating and initializing one MEMBER per member node in
 * document order. Building the members succeeds only when at least one member is found and every
 * member initializes.
 */
using System;
using System.Xml;

namespace Tokenizer
{
    public class SOURCE : ItemObject
    {
        private THashtable<string, MEMBER> m_htMembers = new THashtable<string, MEMBER>();

        /// <summary>
        /// Handler slots follow these integer values; for example, Members is 7 and Exit_Actions is
        /// 11, and the handler array is sized for all twelve.
        /// </summary>
        public enum SourceAttrib { Label, Help, Validity, Emphasis, Line_Type, Line_Color, Y_Axis, Members, ReservedDebug,
                                   Init_Actions, Refresh_Actions, Exit_Actions};   // enum of SOURCE atrributes as defined by the EDD Standard. 

        //*************
        // Constructor
        //*************
        public SOURCE()
            : base()
        {
            m_nType = ItemType.Source;
            m_tAttribEnumType = typeof(SourceAttrib);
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

            // The table is built only if no SOURCE has initialized yet; its delegates stay bound
            // to that first instance.
            if (ItemObject.m_listSpecHandlers[(int)m_nType] == null)
            {
                // create an array of delegates
                int iListSize = Enum.GetValues(typeof(SourceAttrib)).Length;
                SpecifierHandler[] listSpecHandlers = new SpecifierHandler[iListSize];

                for (int i = 0; i < iListSize; i++)
                {
                    // assign each enum to a delegate
                    switch (i)
                    {

                        case (int)SourceAttrib.Label:
                        case (int)SourceAttrib.Help:
                            listSpecHandlers[i] = this.StringSpecifier;
                            break;
                        case (int)SourceAttrib.Emphasis:
                        case (int)SourceAttrib.Validity:
                            listSpecHandlers[i] = this.BooleanSpecifier;
                            break;
                        case (int)SourceAttrib.Y_Axis:
                            listSpecHandlers[i] = this.ReferenceSpecifier;
                            break;
                        // All three action lists share one handler, while Line_Color is encoded as
                        // an expression and Line_Type has its own encoder.
                        case (int)SourceAttrib.Init_Actions:
                        case (int)SourceAttrib.Refresh_Actions:
                        case (int)SourceAttrib.Exit_Actions:
                            listSpecHandlers[i] = this.ActionListSpecifier;
                            break;
                        case (int)SourceAttrib.Members:
                            listSpecHandlers[i] = this.MemberSpecifier;
                            break;
                        case (int)SourceAttrib.Line_Color:
                            listSpecHandlers[i] = this.ExpressionSpecifier;
                            break;
                         case (int)SourceAttrib.Line_Type:
                            listSpecHandlers[i] = this.LineTypeSpecifier;
                            break;
                        case (int)SourceAttrib.ReservedDebug:
                            listSpecHandlers[i] = this.ReservedDebugSpecifier;
                            break;
                        default:
                            // not currently supported.
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + ((SourceAttrib)i).ToString());
                            break;
                    }
                }

                // add to handlers list
                ItemObject.m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
            }

            // err is Ok here, since a failed base initialization has already returned.
            return err;
        }

        // override ProcessItem to pick-up member information
        public override Error ProcessItem(XmlNode node)
        {
            Error err;

            // Base processing comes first; if it fails, the method returns before any member is
            // built.
            if ((err = base.ProcessItem(node)) != Error.Ok)
            { // process the base DD item
                return err;
            }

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
                // Only a direct MEMBERS child is searched, and a source without one falls through
                // to Fail.
                if ((membersNode = node.SelectSingleNode("MEMBERS")) != null)
                {
                    // './/member' matches member elements at any depth under MEMBERS, in document
                    // order.
                    memberNodes = membersNode.SelectNodes(".//member");

                    // make sure there are members and create them
                    if (memberNodes.Count > 0)
                    {
                        member = null;
                        iIndex = 0;
                        foreach (XmlNode memberNode in memberNodes)
                        {
                            member = new MEMBER();

                                // Here ItemType.Source is passed as the member-kind argument,
                                // whereas FILE passes ItemType.File; iIndex counts members in
                                // document order from 0.
                                if (member.Initialize(this.Tokenizer, memberNode, (short)ItemType.Source, iIndex) == Error.Ok)
                            {// done!
                                // A member is added under its Name only after its Initialize has
                                // succeeded.
                                m_htMembers.Add(member.Name, member);
                            }
                            else
                            {
                                // Building stops at the first member that fails. For example, with
                                // three member nodes where the second fails, the first stays in
                                // m_htMembers, the third is never created, and Fail is returned.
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
                        // An empty MEMBERS element only produces a warning and then falls through
                        // to the Fail below.
                        Base.Trace(TraceType.Warning, "No members found for: " + node.Name);
                    }
                }
            }
            catch (SystemException e)
            {
                // Exceptions raised while building members are logged, and the method then returns
                // Fail.
                Base.Trace(TraceType.Error, e.Message);
            }
            // Reached for a missing MEMBERS child, an empty member list or a caught exception;
            // only a complete member list returns Ok above.
            return Error.Fail;
        }
    }
}
