/*
 * Models an EDD method item. After base initialization succeeds, Initialize builds, once per item
 * type, the table that maps each attribute position to its encoding handler. Three handlers are
 * defined in this class, and each works in two steps. It asks the item extension for an attribute
 * record by tag, then has the tokenizer's utility encode the definition, type or parameters XML
 * into that record's buffer and length.
 */
using System;
using System.Xml;

namespace Tokenizer
{
    public class METHOD : ItemObject
    {

        /// <summary>
        /// The handler array is sized from this enum's ten members and indexed by each member's
        /// integer value; for example, CLASS is 0, TYPE is 6 and ACCESS is 9.
        /// </summary>
        public enum MethodAttrib { CLASS, LABEL, HELP, DEFINITION, VALIDITY, Reserved, TYPE, METHOD_PARAMETERS, ReservedDebug, ACCESS };   // enumerations of METHOD atrributes as defined by the EDD Standard. 

        //*************
        // Constructor
        //*************
        public METHOD():base()
        {
            m_nType = ItemType.Method;
            m_tAttribEnumType = typeof(MethodAttrib);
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

            // The table is static and indexed by item type, so only the first METHOD to initialize
            // creates it, and its delegates stay bound to that instance.
            if (ItemObject.m_listSpecHandlers[(int)m_nType] == null)
            {
                // create an array of delegates
                int iListSize = Enum.GetValues(typeof(MethodAttrib)).Length;
                SpecifierHandler[] listSpecHandlers = new SpecifierHandler[iListSize];

                for (int i = 0; i < iListSize; i++)
                {
                    // assign each enum to a delegate
                    switch (i)
                    {
                        case (int)MethodAttrib.CLASS:
                            listSpecHandlers[i] = this.ClassSpecifier;
                            break;
                        case (int)MethodAttrib.HELP:
                        case (int)MethodAttrib.LABEL:
                            listSpecHandlers[i] = this.StringSpecifier;
                            break;
                        case (int)MethodAttrib.DEFINITION:
                            listSpecHandlers[i] = this.DefinitionSpecifier;
                            break;
                        case (int)MethodAttrib.VALIDITY:
                            listSpecHandlers[i] = this.BooleanSpecifier;
                            break;
                        case (int)MethodAttrib.TYPE:
                            listSpecHandlers[i] = this.MethodTypeSpecifier;
                            break;
                        case (int)MethodAttrib.METHOD_PARAMETERS:
                            listSpecHandlers[i] = this.MethodParametersSpecifier;
                            break;
                        case (int)MethodAttrib.ACCESS:
                            listSpecHandlers[i] = this.AccessSpecifier;
                            break;
                        case (int)MethodAttrib.Reserved:
                            listSpecHandlers[i] = this.ReservedSpecifier;
                            break;
                        case (int)MethodAttrib.ReservedDebug:
                            listSpecHandlers[i] = this.ReservedDebugSpecifier;
                            break;
                        default:
                            // not currently supported.
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + ((MethodAttrib)i).ToString());
                            break;
                    }
                }

                // add to handlers list
                ItemObject.m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
            }

            // err is Ok at this point, because a base failure has already returned.
            return err;
        }

        // called by EncodeSpecificAttributes for special attributes
        private Error DefinitionSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            Binary.StaticObjects.DDItemObject.ItemAttribute attrib;
            // If the attribute record cannot be created, that error is returned and nothing is
            // encoded.
            Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);

            if (err == Error.Ok)
            {
                // The whole node is passed; the utility writes the encoding into attrib's buffer
                // and sets its length through the ref parameters.
                err = this.Tokenizer.Utility.EncodeMethodDefinition(node, ref attrib.m_Buffer, ref attrib.m_iLength);//Utility is a reference to the tokenizer's utility functions
            }

            return err;
        }
        /// <summary>
        /// Same two-step pattern as DefinitionSpecifier, applied to the TYPE attribute.
        /// </summary>
        private Error MethodTypeSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            Binary.StaticObjects.DDItemObject.ItemAttribute attrib;
            Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);

            if (err == Error.Ok)
            {
                err = this.Tokenizer.Utility.EncodeMethodTypeSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
            }

            return err;
        }
        /// <summary>
        /// Same pattern for METHOD_PARAMETERS; an encoding error from the utility is passed back
        /// unchanged.
        /// </summary>
        private Error MethodParametersSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            Binary.StaticObjects.DDItemObject.ItemAttribute attrib;
            Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);

            if (err == Error.Ok)
            {
                err = this.Tokenizer.Utility.EncodeMethodParametersSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
            }

            return err;
        }
    }
}
