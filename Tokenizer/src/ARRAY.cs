/*
 * Models an EDD array item. Initialize fills, once per item type, a static table that maps each
 * attribute position to the handler that encodes it. ProcessItem runs the base XML processing and
 * then reads the element count and the element type reference from the stored attribute nodes.
 * NumberOfElementSpecifier is one of the handlers: it asks the item extension for an attribute
 * record and encodes the count into that record.
 */
using System;
using System.Xml;

using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    public class ARRAY : ItemObject
    {

        /// <summary>
        /// Order matters: each member's integer value is used both as its slot in the handler array
        /// and as its key into m_htAttribNodes, so inserting or reordering members shifts every
        /// lookup.
        /// </summary>
        public enum ValueArrayAttrib { Response_Codes, Label, Help, Reserved, Type, Number_of_Elements, Reserved_Debug };   // enumerations of ARRAY atrributes as defined by the EDD Standard. 

        //*************
        // Constructor
        //*************
        public ARRAY()
        {
            m_nType = ItemType.Array;
            m_tAttribEnumType = typeof(ValueArrayAttrib);
        }

        /// <summary>
        /// Set from the 'ref' attribute of the Type node's first child, and stays null when there
        /// is no Type node.
        /// </summary>
        private string m_sTypeReference;

        /// <summary>
        /// Type reference as a string for a particular array.
        /// </summary>
        public string TypeReference
        {
            get { return m_sTypeReference; }
        }

        //**********
        // Functions
        //**********

        // override ProcessItem to set convenience attributes
        public override Error ProcessItem(XmlNode node)
        {
            Error err = Error.Ok;

            // Base processing must run first because it fills m_htAttribNodes, which
            // SetArraySizeAndTypeRef reads; if the base fails, its error is returned and size and
            // type are left unset.
            if ((err = base.ProcessItem(node)) != Error.Ok)
            {
                return err;
            }

            return SetArraySizeAndTypeRef();
        }

        // store specific attribute handlers is the "gatekeeper" to EncodeSpecific Attributes
        // returns errors by value because of the specific attribute handlers forced signature
        public override Error Initialize(Tokenizer tok)
        {
            Error err;

            if ((err = base.Initialize(tok)) != Error.Ok)
            {// initialize handlers
                return err;
            }

            // The table is static and indexed by item type, so only the first ARRAY to initialize
            // builds it. Its delegates stay bound to that instance, and each handler receives the
            // item being encoded as io.
            if (ItemObject.m_listSpecHandlers[(int)m_nType] == null)
            {
                // create an array of delegates
                int iListSize = Enum.GetValues(typeof(ValueArrayAttrib)).Length;
                SpecifierHandler[] listSpecHandlers = new SpecifierHandler[iListSize];

                for (int i = 0; i < iListSize; i++)
                {
                    // assign each enum to a delegate
                    switch (i)
                    {
                        case (int)ValueArrayAttrib.Type:
                            listSpecHandlers[i] = this.ReferenceSpecifier;
                            break;
                        case (int)ValueArrayAttrib.Label:
                        case (int)ValueArrayAttrib.Help:
                            listSpecHandlers[i] = this.StringSpecifier;
                            break;
                        case (int)ValueArrayAttrib.Number_of_Elements:
                            listSpecHandlers[i] = this.NumberOfElementSpecifier;
                            break;
                        case (int)ValueArrayAttrib.Reserved:
                            listSpecHandlers[i] = this.ReservedSpecifier;
                            break;
                        case (int)ValueArrayAttrib.Response_Codes:
                            listSpecHandlers[i] = this.ResponseCodes;
                            break;
                        case (int)ValueArrayAttrib.Reserved_Debug:
                            listSpecHandlers[i] = this.ReservedDebugSpecifier;
                            break;
                        default:
                            // not currently supported.
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + ((ValueArrayAttrib)i).ToString());
                            break;
                    }
                }

                // add to handlers list
                ItemObject.m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
            }

            return err;
        }

        // get's the array size and type reference from the XmlNodes
        private Error SetArraySizeAndTypeRef()
        {
            Error err = Error.Ok;
            try
            {
                // The as cast turns anything that is not an XmlNode into null, and both nodes are
                // null-checked before use.
                XmlNode numberOfElements = m_htAttribNodes[(uint)ValueArrayAttrib.Number_of_Elements] as XmlNode;
                XmlNode arrayTypeNode = m_htAttribNodes[(uint)ValueArrayAttrib.Type] as XmlNode;

                try
                {
                    if ((numberOfElements != null) && (numberOfElements.HasChildNodes))
                    {
                        // The count is the text of the first child; for example, "16" gives 16.
                        // Empty, non-numeric, negative or too-large text throws, and the catch
                        // below reports Fail.
                        m_ulTypeSize = Convert.ToUInt32(numberOfElements.FirstChild.InnerText);
                    }
                    if (arrayTypeNode != null)
                    {
                        // If the first child has no 'ref' attribute, the indexer returns null and
                        // .Value throws, which the inner catch turns into Fail.
                        m_sTypeReference = arrayTypeNode.FirstChild.Attributes["ref"].Value;
                    }
                }
                catch
                {
                    Base.Trace(TraceType.Debug, "Failed to set the size and type reference for value array.");
                    err = Error.Fail;
                }
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }

            return err;
        }

        // called by EncodeSpecificAttributes for special attributes
        private Error NumberOfElementSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            DDItemObject.ItemAttribute attrib;
            // The extension creates the attribute record for iTag, and its buffer and length are
            // then filled in place through ref.
            Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);

            if (err == Error.Ok)
            {
                uint ulNumElements = Convert.ToUInt32(node.FirstChild.InnerText);

                // Unlike SetArraySizeAndTypeRef, this method has no try block, so a count that
                // fails to parse leaves as an exception.
                err = UtilityBase.EncodeInteger(ulNumElements, ref attrib.m_Buffer, ref attrib.m_iLength);
            }

            return err;
        }
    }
}
