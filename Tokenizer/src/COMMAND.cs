/*
 * Represents a command item. Initialize builds, once for all commands, a table that maps each
 * CommandAttrib to the handler that encodes it. After the base processing, ProcessItem reads the
 * operation node's first child to set OpType and then collects parameter references from the
 * transaction. Read commands take their parameters from the REPLY message, write commands from the
 * REQUEST message, and other operations get none. OperationSpecifier and TransactionSpecifier get
 * an attribute for a tag from the item's factory and have the tokenizer's Utility encode the node
 * into it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tokenizer
{
    public class COMMAND : ItemObject
    {
        /// <summary>
        /// The values must run from 0 without gaps, because Initialize casts each array index to
        /// this enum and stores that attribute's handler at the same index.
        /// </summary>
        public enum CommandAttrib
        {
            Number = 0,
            Operation,
            Transaction,
            Response_Codes,
            ReservedDebug, // for debug only
            Index,
            Block,
            Slot,
            Connection,
            Header,
            Module
        };

        /// <summary>
        /// Only READ and WRITE are ever assigned in this class; every other operation name becomes
        /// UNKNOWN.
        /// </summary>
        public enum Operation
        {
            READ = 1,
            WRITE,
            COMMAND,
            DATA_EXCHANGE,
            STRING,
            UNKNOWN
        }

        /// <summary>
        /// Holds reference names in document order. Duplicates are kept, and the list is never
        /// cleared, so processing the same object twice adds the names again.
        /// </summary>
        private List<string> m_listParameters = new List<string>();
        private Operation m_nOpType = Operation.UNKNOWN;
        
        public List<string> Parameters
        {  get {return m_listParameters;} }

        public Operation OpType
        { get { return m_nOpType; } }

        public COMMAND()
        {
            this.m_nType = ItemType.Command;
            this.m_tAttribEnumType = typeof(CommandAttrib);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error err = base.Initialize(tok);

            if (err != Error.Ok)
                return err;

            // The handler table is static and indexed by item type, so only the first COMMAND to
            // initialize builds it; later instances reuse it.
            if (ItemObject.m_listSpecHandlers[(int)this.m_nType] == null)
            {
                int iMaxCount = Enum.GetValues(typeof(CommandAttrib)).Length;
                SpecifierHandler[] sh = new SpecifierHandler[iMaxCount];
                for (int i = 0; i < iMaxCount; i++)
                {
                    // Every CommandAttrib value has a case, so the default branch runs only if a
                    // value is added to the enum without a handler, which leaves a null entry.
                    switch ((CommandAttrib)i)
                    {
                        case CommandAttrib.Number:
                        case CommandAttrib.Header:
                        case CommandAttrib.Module:
                            sh[i] = new SpecifierHandler(ReservedSpecifier);
                            break;

                        case CommandAttrib.Index:
                        case CommandAttrib.Slot:
                            sh[i] = new SpecifierHandler(ExpressionSpecifier);
                            break;

                        case CommandAttrib.Operation:
                            sh[i] = new SpecifierHandler(OperationSpecifier);
                            break;

                        case CommandAttrib.Transaction:
                            sh[i] = new SpecifierHandler(TransactionSpecifier);
                            break;

                        case CommandAttrib.Response_Codes:
                            sh[i] = new SpecifierHandler(ResponseCodes);
                            break;

                        case CommandAttrib.Block:
                        case CommandAttrib.Connection:
                            sh[i] = new SpecifierHandler(ReferenceSpecifier);
                            break;

                        case CommandAttrib.ReservedDebug:
                            sh[i] = new SpecifierHandler(ReservedDebugSpecifier);
                            break;

                        default:
                            Base.Trace(TraceType.Warning,
                                "Attribute not specified: " +
                                ((CommandAttrib)i).ToString());
                            break;
                    }
                }
                ItemObject.m_listSpecHandlers[(int)this.m_nType] = sh;
            }

            return err;
        }

        public override Error ProcessItem(XmlNode node)
        {
            Error err = Error.Ok;

            // SetOperationTypeAndParameters reads m_htAttribNodes, so it runs only after the base
            // step succeeds.
            if ((err = base.ProcessItem(node)) == Error.Ok)
            {
                err = this.SetOperationTypeAndParameters(node);
            }

            return err;
        }

        private Error SetOperationTypeAndParameters(XmlNode node)
        {
            XmlNode nOperation = m_htAttribNodes[(uint)CommandAttrib.Operation] as XmlNode;

            // Only the element name of the operation node's first child counts: a READ element
            // sets READ, while COMMAND, DATA_EXCHANGE and STRING fall through to UNKNOWN.
            switch (nOperation.FirstChild.Name)
            {
                case "READ":
                    m_nOpType = Operation.READ; break;

                case "WRITE":
                    m_nOpType = Operation.WRITE; break;

                default:
                    m_nOpType = Operation.UNKNOWN; break;
            }

            // InitParameters relies on the m_nOpType just set to choose between the REPLY and
            // REQUEST message.
            if (this.InitParameters(node) != Error.Ok)
            {
                Base.Trace(TraceType.Error, "failed to load parms for: " + node.Attributes["id"].InnerText);
                return Error.Fail;
            }

            return Error.Ok;
        }

        private Error InitParameters(XmlNode node)
        {
            try
            {
                //parameters for write command are within request element
                //it is within reply element for read commands
                if (node.HasChildNodes)
                {
                    // A missing TRANSACTION child gives null, and the exception that follows is
                    // caught below, so the method returns Fail.
                    XmlNode transactionNode = node.SelectSingleNode("TRANSACTION");
                    foreach (XmlNode messageNode in transactionNode.ChildNodes)
                    {
                        if ((this.m_nOpType == Operation.READ && messageNode.Name == "REPLY") ||
                            (this.m_nOpType == Operation.WRITE && messageNode.Name == "REQUEST"))
                        {
                            if (messageNode.HasChildNodes)
                            {
                                foreach (XmlNode dataItemNode in messageNode.ChildNodes)
                                {
                                    if (dataItemNode.Name == "data_item")
                                    {
                                        foreach (XmlNode refNode in dataItemNode.ChildNodes)
                                        {
                                            // LocalName ignores any namespace prefix on the
                                            // reference element; the text of its ref attribute
                                            // becomes the parameter name.
                                            if (refNode.LocalName  == "reference")
                                            {
                                                this.m_listParameters.Add(
                                                    refNode.Attributes["ref"].InnerText);
                                            }
                                        }
                                    }
                                } //end foreach dataItemNode
                            }
                        }
                    }
                }

                return Error.Ok;
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        private Error OperationSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            Binary.StaticObjects.DDItemObject.ItemAttribute oAttr;
            // The attribute comes from the item's Ext factory, keyed by tag. Encoding fills its
            // buffer and length only if creation succeeded, and the first failing code is
            // returned.
            Error err = io.Item.Ext.AttributeFactory(iTag, out oAttr);

            if (err == Error.Ok)
            {
                err = this.Tokenizer.Utility.EncodeOperationSpecifier(node,
                    ref oAttr.m_Buffer, ref oAttr.m_iLength);
            }

            return err;
        }

        private Error TransactionSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            Binary.StaticObjects.DDItemObject.ItemAttribute oAttr;
            // Follows the same pattern as OperationSpecifier, but encodes the node as a
            // transaction specifier list.
            Error err = io.Item.Ext.AttributeFactory(iTag, out oAttr);

            if (err == Error.Ok)
            {
                err = this.Tokenizer.Utility.EncodeTransactionSpecifierList(node,
                    ref oAttr.m_Buffer, ref oAttr.m_iLength);
            }

            return err;
        }
    }
}
