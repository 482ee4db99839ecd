/*
 * Turns a variable's XML node into an item and fixes its data type and size. ProcessItem first
 * reshapes the node in place: nested scaling, default, format and initial-value nodes become
 * direct children, MIN_VALUE and MAX_VALUE children of TYPE are gathered into single new elements,
 * an array reference after INDEX becomes INDEX_ITEM_ARRAY, and enumerators become an ENUMS
 * element. The base pass then runs over the reshaped node, and SetVariableTypeAndSize reads the
 * TYPE attribute node to pick the VariableType subtype and a size, falling back to a static
 * default table. Initialize must run first, since it fills the shared specifier slot for
 * variables; CreateGeneratedVariables follows this order for four built-in variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    /// <summary>
    /// ITEM_TYPE,VARIABLE (0x02) Defines a simple value which may be a physical variable or a more abstract or internal parameter.
    /// </summary>
    public class VARIABLE : ItemObject
    {
        /// <summary>
        /// Ordinals are the specifier slots built in Initialize. SetVariableTypeAndSize reads the
        /// attribute node table at (uint)Type, which is 15, so the tag stored for TYPE must equal
        /// that ordinal. The 29 values all sit below the limit of 32 that SetAttribNodes enforces.
        /// </summary>
        public enum VariableAttrib
        {
            Class,
            Handling,
            Constant_Unit,
            Label,
            Help,
            Read_TimeOut,
            Write_TimeOut,
            Validity,
            Pre_Read_Actions,
            Post_Read_Actions,
            Pre_Write_Actions,
            Post_Write_Actions,
            Pre_Edit_Actions,
            Post_Edit_Actions,
            Response_Codes,
            Type,
            Display_Format,
            Edit_Format,
            Min_Value,
            Max_Value,
            Scaling_Factor,
            Enums,
            Index_Item_Array,
            Default_Value,
            Refresh_Actions,
            Reserve_Debug,
            Initial_Value,     
            Style,
            Purpose,
        };

        /// <summary>
        /// Types of the VariablesNew HCF_TOKCODE_VAR_INT8
        /// </summary>
        public enum VariableType
        {
            /// <summary>
            /// SetVariableTypeAndSize walks Enum.GetNames in declaration order counting from 0, so
            /// the stored subtype is the ordinal: INTEGER is 2, FLOAT 4, ASCII 9. GetDefaultSize
            /// casts that number back, so reordering values changes both encoded subtypes and
            /// default sizes.
            /// </summary>
            BLANK0,                 // Don't start at zero so we can detect things
            BLANK1,
            INTEGER,
            UNSIGNED_INTEGER,
            FLOAT,
            DOUBLE,
            ENUMERATED,
            BIT_ENUMERATED,
            INDEX,
            ASCII,
            PACKED_ASCII,
            PASSWORD,
            BITSTRING,
            DATE,
            TIME,
            DATE_AND_TIME,
            DURATION,
            EUC,
            OCTET,
            VISIBLE,
            TIME_VALUE,
            BOOLEAN,
            OBJECT_REFERENCE,       // possibly not used or needed
            unknown,
            COUNT,                 // These should equal HCF_VAR_SIMPLE_TYPE in dict.e , so the values don't change
        };

        /// <summary>
        /// Default sizes of enumerated variable types based on spec
        /// </summary>
        public static Hashtable m_htDefaultTypeSize;

        /// <summary>
        /// bGenerated is kept in m_bGenerated; CreateGeneratedVariables passes true for the
        /// built-in variables it builds.
        /// </summary>
        public VARIABLE(bool bGenerated) : base()
        {
            m_bGenerated = bGenerated;
            SetDataToParent();
        }

        public VARIABLE() : base()
        {
            SetDataToParent();
        }

        /// <summary>
        /// Set the type to the parent.
        /// </summary>
        private void SetDataToParent()
        {
            // Both constructors set these here, so m_nType is Variable before Initialize uses it
            // to index the specifier table.
            m_nType = ItemType.Variable;
            m_tAttribEnumType = typeof(VariableAttrib);
        }

        /// <summary>
        /// Set static attribute handlers.
        /// </summary>
        public override Error Initialize(Tokenizer tok)
        {
            Error err = base.Initialize(tok);
            if (err != Error.Ok)
            {
                return err;
            }

            // The Variable specifier table is built only while its slot is null; later calls keep
            // the first array.
            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int nNumAttribs = Enum.GetValues(typeof(VariableAttrib)).Length;
                SpecifierHandler[] spec = new SpecifierHandler[nNumAttribs];

                for (int index = 0; index < nNumAttribs; index++)
                {
                    switch ((VariableAttrib)index)
                    {
                        // Purpose gets no handler and keeps a null slot. SetAttribNodes also skips
                        // Purpose nodes, so they never enter the attribute table.
                        case VariableAttrib.Purpose:
                            break;

                        #region * String Specifiers -- These specifiers process data as strings
                        case VariableAttrib.Handling:
                            spec[index] = HandlingSpecifier; // derived and overridden
                            break;
                        case VariableAttrib.Class:
                            spec[index] = ClassSpecifier; // derived and overridden
                            break;
                        case VariableAttrib.Constant_Unit:
                        case VariableAttrib.Label:
                        case VariableAttrib.Help:
                        case VariableAttrib.Style:
                            spec[index] = StringSpecifier;
                            break;
                        #endregion

                        #region * Reference Specifiers -- These specifiers process data as DD references
                        case VariableAttrib.Index_Item_Array:
                            spec[index] = ArrayNameSpecifier;
                            break;
                        #endregion

                        #region * Expression Specifiers -- Thes specifiers process data as Arithmetic Expressions
                        case VariableAttrib.Read_TimeOut:
                        case VariableAttrib.Write_TimeOut:
                        case VariableAttrib.Default_Value:
                            spec[index] = ExpressionSpecifier;
                            break;
                        #endregion

                        #region * Action Specifiers -- These specifiers process data as DD actions
                        case VariableAttrib.Pre_Read_Actions:
                        case VariableAttrib.Post_Read_Actions:
                        case VariableAttrib.Pre_Write_Actions:
                        case VariableAttrib.Post_Write_Actions:
                        case VariableAttrib.Pre_Edit_Actions:
                        case VariableAttrib.Post_Edit_Actions:
                        case VariableAttrib.Refresh_Actions:
                            spec[index] = ActionListSpecifier;
                            break;
                        #endregion

                        #region * Conditional Expression Specifiers -- These specifiers use conditional expressions
                        case VariableAttrib.Response_Codes:
                            spec[index] = ResponseCodes;
                            break;

                        case VariableAttrib.Scaling_Factor:
                            spec[index] = ScalingSpecifier;
                            break;
                        case VariableAttrib.Type:
                            spec[index] = VariableTypeSpecifier;
                            break;
                        case VariableAttrib.Validity:
                            spec[index] = BooleanSpecifier;
                            break;
                        case VariableAttrib.Display_Format:
                            spec[index] = DisplayFormatSpecifier;
                            break;
                        case VariableAttrib.Edit_Format:
                            spec[index] = EditFormatSpecifier;
                            break;
                        case VariableAttrib.Enums:
                            spec[index] = EnumerationsSpecifier;
                            break;
                        case VariableAttrib.Max_Value:
                            spec[index] = MaxValueSpecifier;
                            break;
                        case VariableAttrib.Min_Value:
                            spec[index] = MinValueSpecifier;
                            break;
                        #endregion

                        #region * Variable Initial Value
                        case VariableAttrib.Initial_Value:
                            spec[index] = ExpressionSpecifier;
                            break;
                        #endregion

                        #region * Reserve Debug
                        case VariableAttrib.Reserve_Debug:
                            spec[index] = ReservedDebugSpecifier;
                            break;
                        #endregion

                        default:
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + ((VariableAttrib)index).ToString());
                            break;
                    }                
                } // looping of attributes for input variables

                m_listSpecHandlers[(int)m_nType] = spec;
            } // if specifier was null

            return err;
        }

        public override Error ProcessItem(XmlNode node)
        {
            // The in-place rewrite must come before base.ProcessItem, which receives the same node
            // after its children have been moved.
            Error err = ModifyXMLNodes(node);

            if ((err = base.ProcessItem(node)) != Error.Ok)
            {
                return err;
            }

            // Type and size are set only after the base pass succeeds, since they read the TYPE
            // entry of the attribute node table.
            return SetVariableTypeAndSize();
        }

        /// <summary>
        /// Some of the attributes may be simplified for this item type. You can also apply custom
        /// formatting rules at this point to ensure the specifiers properly encode the attributes
        /// </summary>
        private Error ModifyXMLNodes(XmlNode node)
        {
            // The three rewrites run in a fixed order, and the first failure stops the rest with
            // Fail. Each rewrite leaves the node unchanged where its pattern is absent.
            if (ModifyNode(node) != Error.Ok)
            {
                return Error.Fail;
            }

            if (ModifyItemArrayNode(node) != Error.Ok)
            {
                return Error.Fail;
            }

            if (ModifyEnumerationNodes(node) != Error.Ok)
            {
                return Error.Fail;
            }

            return Error.Ok;
        }

        private Error ModifyNode(XmlNode node)
        {
            string[] nodesToModify = new string[] { VariableAttrib.Scaling_Factor.ToString().ToUpper(),
                                                    VariableAttrib.Default_Value.ToString().ToUpper(),
                                                    VariableAttrib.Display_Format.ToString().ToUpper(),
                                                    VariableAttrib.Edit_Format.ToString().ToUpper(),
                                                    VariableAttrib.Initial_Value.ToString().ToUpper()};
            try
            {
                // apply formatting rules, if the new node is not in the attributes children, search for a new one with the parent "NODE" name

                foreach (string s in nodesToModify)
                {
                    // Only when a name is not already a direct child is the first descendant with
                    // that name, at any depth, moved up; AppendChild on a node already in the tree
                    // detaches it from its old parent. For example, a DISPLAY_FORMAT nested in
                    // TYPE becomes the last child of the variable node.
                    if (node.SelectSingleNode(s) == null)
                    {
                        XmlNode nodeToApply = node.SelectSingleNode(".//" + s);
                        if (nodeToApply != null)
                        {
                            node.AppendChild(nodeToApply);
                        }
                    }
                }

                // create a unique and artificial MIN_VALUE tag, search each TYPE tag and extract the contents of MIN_VALUE(s) multiple tags
                // will have the same name.  Remove it from the tree after the contents have been copied.

                XmlNode newMinValueNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, VariableAttrib.Min_Value.ToString().ToUpper(), "");
                // i counts the matching children, so the removal loop below knows how many passes
                // to make.
                int i = 0;
                StringBuilder minSB = new StringBuilder();
                XmlNode typeNode = node.SelectSingleNode("TYPE");

                if (newMinValueNode != null && typeNode != null && typeNode.HasChildNodes)
                {
                    // get the text to put into the node
                    foreach (XmlNode n in typeNode.ChildNodes)
                    {
                        // A child matches when its name begins with MIN_VALUE, so MIN_VALUE,
                        // MIN_VALUE1 and MIN_VALUE2 all match; only direct children of TYPE are
                        // checked. Each match's full markup is appended in order.
                        if (n.Name.Length >= 9 && n.Name.Substring(0, Math.Min(9, n.Name.Length)) == "MIN_VALUE")
                        {
                            minSB.Append(n.OuterXml);
                            i++;
                        }
                    }

                    // now remove it from the tree
                    while (--i >= 0)
                    {
                        // Each pass removes the first remaining match and breaks out, so the live
                        // child list is never changed while its enumeration continues. With two
                        // matches, i goes from 2 to 1 to 0 and two passes run.
                        foreach (XmlNode n in typeNode.ChildNodes)
                        {
                            if (n.Name.Length >= 9 && n.Name.Substring(0, Math.Min(9, n.Name.Length)) == "MIN_VALUE")
                            {
                                n.ParentNode.RemoveChild(n);
                                break;
                            }
                        }
                    }

                    if (minSB.Length > 0)
                    {
                        // The new MIN_VALUE element wraps the gathered markup, so two matches
                        // yield one MIN_VALUE element holding both original elements. Nothing is
                        // appended when there were no matches.
                        newMinValueNode.InnerXml = minSB.ToString();
                        node.AppendChild(newMinValueNode);
                    }
                }

                // create a unique and artificial MAX_VALUE tag, search each TYPE tag and extract the contents of MAX_VALUE(s) multiple tags
                // will have the same name.  Remove it from the tree after the contents have been copied.

                XmlNode newMaxValueNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, VariableAttrib.Max_Value.ToString().ToUpper(), "");
                StringBuilder maxSB = new StringBuilder();
                i = 0;

                // The same gather, remove and wrap steps run for names starting with MAX_VALUE,
                // reusing the TYPE node found above after i is reset to 0.
                if (newMaxValueNode != null && typeNode != null && typeNode.HasChildNodes)
                {
                    foreach (XmlNode n in typeNode.ChildNodes)
                    {
                        if (n.Name.Length >= 9 && n.Name.Substring(0, Math.Min(9, n.Name.Length)) == "MAX_VALUE")
                        {
                            maxSB.Append(n.OuterXml);
                            i++;
                        }
                    }

                    while (--i >= 0)
                    {
                        foreach (XmlNode n in typeNode.ChildNodes)
                        {
                            if (n.Name.Length >= 9 && n.Name.Substring(0, Math.Min(9, n.Name.Length)) == "MAX_VALUE")
                            {
                                n.ParentNode.RemoveChild(n);
                                break;
                            }
                        }
                    }

                    if (maxSB.Length > 0)
                    {
                        newMaxValueNode.InnerXml = maxSB.ToString();
                        node.AppendChild(newMaxValueNode);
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

        private Error ModifyItemArrayNode(XmlNode node)
        {
            Error error = Error.Ok;

            try
            {
                XmlNode nTypeNode = node.SelectSingleNode("TYPE");
                if (nTypeNode != null)
                {
                    XmlNode nIndex = nTypeNode.SelectSingleNode("INDEX");
                    // Only the sibling directly after INDEX is taken, and only if it is named
                    // reference. That node is moved into a new INDEX_ITEM_ARRAY element appended
                    // to the variable, which Initialize maps to ArrayNameSpecifier.
                    if (nIndex != null && nIndex.NextSibling != null && nIndex.NextSibling.Name == "reference")
                    {
                        XmlNode nIndexItemArray = node.OwnerDocument.CreateNode(XmlNodeType.Element, VariableAttrib.Index_Item_Array.ToString().ToUpper(), "");
                        if (nIndexItemArray != null)
                        {
                            nIndexItemArray.AppendChild(nIndex.NextSibling);
                            node.AppendChild(nIndexItemArray);
                        }
                    }                   
                }
            }
            catch (Exception e)
            {
                Base.Trace(TraceType.Error, e.Message);
                error = Error.Fail;
            }

            return error;
        }

        private Error ModifyEnumerationNodes(XmlNode node)
        {
            Error error = Error.Ok;

            try
            {
                XmlNode nTypeNode = node.SelectSingleNode("TYPE");

                if (nTypeNode != null)
                {
                    // Each pass moves matching children out of TYPE while enumerating its live
                    // child list, which the move disturbs, so passes repeat until one moves
                    // nothing. Children named enumerator, IF or SELECT are all gathered, so IF and
                    // SELECT branches move together with plain enumerator nodes.
                    bool bChildMoved = true;
                    XmlNode newEnumsNode;

                    // Gather all the the branched enums into a new tree and tie to this attrib -- implies this is more logical
                    newEnumsNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, VariableAttrib.Enums.ToString().ToUpper(), "");

                    while (bChildMoved)
                    {
                        bChildMoved = false;

                        foreach (XmlNode child in nTypeNode.ChildNodes)
                        {
                            if (child.Name == "enumerator" || child.Name == "IF" || child.Name == "SELECT")
                            {
                                newEnumsNode.AppendChild(child);
                                bChildMoved = true;
                            }
                        }
                    }

                    // ENUMS is appended only when something was moved, so a variable with no
                    // enumerators gets no empty ENUMS element.
                    if (newEnumsNode.HasChildNodes)
                    {
                        node.AppendChild(newEnumsNode);
                    }
                }

            }
            catch (Exception e)
            {
                Base.Trace(TraceType.Error, e.Message);
                error = Error.Fail;
            }

            return error;
        }

        private Error SetVariableTypeAndSize()
        {
            try
            {
                // The TYPE node is read from the attribute node table under the Type ordinal, 15.
                XmlNode typeNode = m_htAttribNodes[(uint)VariableAttrib.Type] as XmlNode;
                string[] aNames = Enum.GetNames(typeof(VariableType));
                short i = 0;                               
                // 0x7fff marks that no type name has matched yet.
                m_Item.Ext.SubType = 0x7fff;
                
                // get the size and modify the text string, don't destroy the fragment, it should be encoded as used in the specs

                try
                {
                    // A size attribute on the first child of TYPE sets the size, so ASCII with
                    // size 32 gives 32. If the attribute is absent or not a number, the exception
                    // is swallowed and the current m_ulTypeSize is kept.
                    if (typeNode.FirstChild.Attributes.Count > 0)
                    {
                        m_ulTypeSize = Convert.ToUInt32(typeNode.FirstChild.Attributes["size"].InnerText);
                    }
                }
                catch { }

                // search for the type by name in the list of types

                foreach (string s in aNames)
                {
                    // Every VariableType name is tested against every child of TYPE by exact,
                    // case-sensitive name. A later match overwrites an earlier one, so if several
                    // names appear, the one latest in enum order wins. A lone FLOAT child yields
                    // subtype 4.
                    for (int j = 0; j < typeNode.ChildNodes.Count; j++) // can't use foreach on doc node
                    {
                        if (typeNode.ChildNodes.Item(j).Name == s)
                        {                        
                            m_Item.Ext.SubType = i;
                            break;
                        }
                    }

                    i++;
                }

                // set the subtype and expand the size

                if (m_Item.Ext.SubType != 0x7fff && m_ulTypeSize == 0)
                {
                    // Without a nonzero size already set, the default table fills it in: FLOAT
                    // gives 4, DATE 3, DATE_AND_TIME 7.
                    m_ulTypeSize = GetDefaultSize((VariableType)m_Item.Ext.SubType);
                }

                // Success needs both a matched name and a nonzero size, so BLANK0, BLANK1 and
                // unknown, whose defaults are 0, fail with InvalidData unless a size attribute was
                // given. An exception reaching the outer catch, as with a null TYPE node, returns
                // NotFound instead.
                return m_Item.Ext.SubType != 0x7fff && m_ulTypeSize != 0 ? Error.Ok : Error.InvalidData;
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
            }

            Base.Trace(TraceType.Error, "failed to find variable subtype: " + m_sName);

            return Error.NotFound;
        }

        private Error VariableTypeSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            DDItemObject.ItemAttribute attr;
            // The attribute for this tag is created on the item being encoded, then Utility
            // encodes the TYPE node into its buffer and length. A factory failure skips the
            // encoding and is returned.
            Error err = (io.Item.Ext.AttributeFactory(iTag, out attr));

            if (err == Error.Ok)
            {
                err = this.Tokenizer.Utility.EncodeVariableTypeSpecifier(node, ref attr.m_Buffer, ref attr.m_iLength);
            }

            return err;
        }

        public static uint GetDefaultSize(VariableType varType)
        {
            if (m_htDefaultTypeSize == null)
            {
                // The table is created on the first call and reused afterwards. It holds boxed int
                // sizes keyed by VariableType, which the return unboxes as int before converting
                // to uint.
                m_htDefaultTypeSize = new Hashtable();

                if (m_htDefaultTypeSize != null)
                {
                    m_htDefaultTypeSize.Add(VariableType.BLANK0, 0);
                    m_htDefaultTypeSize.Add(VariableType.BLANK1, 0);
                    m_htDefaultTypeSize.Add(VariableType.INTEGER, 1);
                    m_htDefaultTypeSize.Add(VariableType.UNSIGNED_INTEGER, 1);
                    m_htDefaultTypeSize.Add(VariableType.FLOAT, 4);
                    m_htDefaultTypeSize.Add(VariableType.DOUBLE, 8);
                    m_htDefaultTypeSize.Add(VariableType.ENUMERATED, 1);
                    m_htDefaultTypeSize.Add(VariableType.BIT_ENUMERATED, 1);
                    m_htDefaultTypeSize.Add(VariableType.INDEX, 1);
                    m_htDefaultTypeSize.Add(VariableType.ASCII, 1);
                    m_htDefaultTypeSize.Add(VariableType.PACKED_ASCII, 1);
                    m_htDefaultTypeSize.Add(VariableType.PASSWORD, 1);
                    m_htDefaultTypeSize.Add(VariableType.BITSTRING, 1);
                    m_htDefaultTypeSize.Add(VariableType.DATE, 3);
                    m_htDefaultTypeSize.Add(VariableType.TIME, 6);
                    m_htDefaultTypeSize.Add(VariableType.DATE_AND_TIME, 7);
                    m_htDefaultTypeSize.Add(VariableType.DURATION, 6);
                    m_htDefaultTypeSize.Add(VariableType.EUC, 1);
                    m_htDefaultTypeSize.Add(VariableType.OCTET, 1);
                    m_htDefaultTypeSize.Add(VariableType.VISIBLE, 1);
                    m_htDefaultTypeSize.Add(VariableType.TIME_VALUE, 8); // tvalue, not date and time
                    m_htDefaultTypeSize.Add(VariableType.BOOLEAN, 1);
                    m_htDefaultTypeSize.Add(VariableType.OBJECT_REFERENCE, 1);
                    m_htDefaultTypeSize.Add(VariableType.unknown, 0);
                }
            }

            return (uint)((int)m_htDefaultTypeSize[varType]);
        }

        protected override Error SetAttribNodes()
        {
            XmlNodeList nodes;
            uint tagIndex;

            try
            {
                nodes = m_xNode.ChildNodes;
                tagIndex = 0xffffffff;

                foreach (XmlNode node in nodes)
                {
                    // Purpose children are skipped, so they get no tag, mask bit or table entry.
                    if (node.Name.ToUpper() != VariableAttrib.Purpose.ToString().ToUpper())
                    {
                        // A name mapped through the attribute enum to tag n stores the node under
                        // key n and sets BITS[n] in the mask; unknown names are only warned about.
                        if (TagEnums.EnumNameToValue(m_tAttribEnumType, node.Name, out tagIndex) == Error.Ok)
                        {
                            // A tag of 32 or more ends the pass with InvalidData before BITS is
                            // indexed; entries added before it remain.
                            if (tagIndex < 32)
                            {
                                m_htAttribNodes.Add(tagIndex, node);
                                m_Item.Ext.AttribMask |= this.Tokenizer.BITS[tagIndex];
                            }
                            else
                            {
                                Base.Trace(TraceType.Error, GetItemDesc() + " - Attribute is out of bounds");
                                return Error.InvalidData;
                            }
                        }
                        else
                        {
                            Base.Trace(TraceType.Warning, GetItemDesc() + " - Failed to match: " + node.Name);
                        }
                    }
                }

                return Error.Ok;
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Debug, e.Message);
            }

            return Error.Fail;
        }

        /// <summary>
        /// Create INT8TEST, UINT8TEST, UINT16TEST, UINT32TEST variables.
        /// </summary>
        public static Error CreateGeneratedVariables(out List<VARIABLE> listGeneratedVARs)
        {
            // The list is created before anything can fail, so on Fail the caller still gets a
            // list holding the variables built so far.
            listGeneratedVARs = new List<VARIABLE>();

            try
            {
                StringBuilder sbBuff = new StringBuilder();
                string[] aGenVarXml = {GlobalDefines.XML_GEN_VAR_INT8_VAR_BLK_CHAR ,
                                        GlobalDefines.XML_GEN_VAR_UINT8_VAR_BLK_CHAR ,
                                        GlobalDefines.XML_GEN_VAR_UINT16_VAR_BLK_CHAR ,
                                        GlobalDefines.XML_GEN_VAR_UINT32_VAR_BLK_CHAR};
                // aGenVarXml and aNames are paired by position: entry i's XML is processed under
                // the symbol found for name i, so both arrays must keep the same order and length.
                string[] aNames = {  GlobalDefines.GEN_VAR_INT8_VAR_BLK_CHAR, GlobalDefines.GEN_VAR_UINT8_VAR_BLK_CHAR ,
                                        GlobalDefines.GEN_VAR_UINT16_VAR_BLK_CHAR ,  GlobalDefines.GEN_VAR_UINT32_VAR_BLK_CHAR};

                // since the entire DD is built using xml tags, to make these special variables, a text element with xml is loaded.
                // in order to encoded the varaibles, a symbol table entry is required as well.  These vars replace lookups that can't
                // be performed during the resolution of certain expressionl fields.

                for (uint i = 0; i < aGenVarXml.Length; i++)
                {
                    string sXml = aGenVarXml[i];
                    VARIABLE var = new VARIABLE(true);

                    sbBuff.Length = 0;
                    sbBuff.Append(sXml);
                    SymbolMgr.SymbolData sd = null;

                    // A name missing from the symbol table stops the whole batch with Fail.
                    if (Base.m_Tokenizer.SymbolMgr.GetDataByItemName(aNames[i], out sd) == Error.Ok)
                    {
                        // Initialize runs before ProcessItem, filling the Variable specifier slot
                        // if it is still empty. The symbol data is attached only after Initialize
                        // succeeds.
                        if (var.Initialize(Base.m_Tokenizer) == Error.Ok)
                        {
                            var.Item.Ext.SymbolData = sd;

                            System.Xml.XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(sbBuff.ToString());

                            // The parsed document's first child is handed to ProcessItem as the
                            // variable node, so it goes through the same rewrite, attribute and
                            // type steps as any other variable.
                            if (var.ProcessItem(xmlDoc.FirstChild) == Error.Ok)
                            {
                                // Each successfully processed variable takes the next index from
                                // the item manager, so indices follow array order, and a failing
                                // variable ends the batch before taking one.
                                var.Index = Base.m_Tokenizer.ItemMgr.GetNextIndex();
                                listGeneratedVARs.Add(var);
                            }
                            else
                            {
                                Base.Trace(TraceType.Error, "Failed to process characteristic block member");
                                return Error.Fail;
                            }
                        }
                        else
                        {
                            Base.Trace(TraceType.Error, "Failed to initialize characteristic block member");
                            return Error.Fail;
                        }
                    }
                    else
                    {
                        Base.Trace(TraceType.Error, "Failed to get the symbol data for generated variable: " + aNames[i]);
                        return Error.Fail;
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
    }
}
