/*
 * Builds a generated block whose XML is written as text from the items already registered, then
 * parsed by the same handler machinery as a hand-written block. Initialize sets the tokenizer,
 * adds the item to the static output items and fills the handler table for ItemType.BlockA.
 * GenerateBlockAXml writes a label, a characteristics reference, one PARAMn member per
 * non-generated variable, array or record, and a reference list section for each listed item type,
 * then loads the text into m_doc. ProcessItem reads m_doc, so it must run after GenerateBlockAXml
 * has succeeded.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Tokenizer
{
    class BlockA : ItemObject
    {
        /// <summary>
        /// Positions index the handler array; a member added here without a case in Initialize only
        /// logs a warning and keeps a null handler.
        /// </summary>
        public enum BlockAAttrib
        {
            characteristics = 0,
            label,
            help,
            parameters,
            menu_items,
            edit_display_items,
            method_items,
            refresh_relation_items,
            unit_relation_items,
            wao_relation_items,
            collection_items,
            item_array_items,
            parameter_list_items,
            axis_items,
            chart_items,
            file_items,
            graph_items,
            grid_items,
            image_items,
            list_items,
            source_items,
            waveform_items,
            local_parameter_items
        };

        /// <summary>
        /// Stays null until GenerateBlockAXml runs; that method replaces it before building the
        /// text, so after a failure it holds an empty document.
        /// </summary>
        private XmlDocument m_doc;

        /// <summary>
        /// This class only stores and returns this offset; nothing in it reads the value.
        /// </summary>
        private UInt64 m_ulCharRecItemTblOffset;
        public UInt64 CharRecItemTblOffset
        {
            get { return m_ulCharRecItemTblOffset; }
            set { m_ulCharRecItemTblOffset = value; }
        }

        /// <summary>
        /// The generated flag matters because GenerateBlockAXml skips generated objects when it
        /// collects parameters.
        /// </summary>
        public BlockA()
        {
            m_bGenerated = true;
            m_tAttribEnumType = typeof(BlockAAttrib);
            m_nType = ItemType.BlockA;
            m_Item = new Binary.StaticObjects.DDItemObject();
            m_Item.Fixed.Index = this.Tokenizer.ItemMgr.GetNextIndex();
        }

        /// <summary>
        /// Unlike BLOCK.Initialize, this does not call base.Initialize; it sets Tokenizer itself
        /// and adds m_Item to the static output item list.
        /// </summary>
        public override Error Initialize(Tokenizer tok)
        {
            Tokenizer = tok;

            tok.OutputMgr.Binary.Static.Item.Add(m_Item);

            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int iCount = Enum.GetValues(typeof(BlockAAttrib)).Length;
                SpecifierHandler[] spec = new SpecifierHandler[iCount];

                for (int i = 0; i < iCount; i++)
                {
                    switch ((BlockAAttrib)i)
                    {
                        case BlockAAttrib.characteristics:
                            spec[i] = ReferenceSpecifier;
                            break;

                        case BlockAAttrib.help:
                        case BlockAAttrib.label:
                            spec[i] = StringSpecifier;
                            break;

                        case BlockAAttrib.parameters:
                            spec[i] = ParameterSpecifier;
                            break;

                        // These two attributes take ReservedSpecifier, and GenerateBlockAXml
                        // writes no elements for either of them.
                        case BlockAAttrib.parameter_list_items:
                        case BlockAAttrib.local_parameter_items:
                            spec[i] = ReservedSpecifier;
                            break;

                        case BlockAAttrib.menu_items:
                        case BlockAAttrib.edit_display_items:
                        case BlockAAttrib.method_items:
                        case BlockAAttrib.refresh_relation_items:
                        case BlockAAttrib.unit_relation_items:
                        case BlockAAttrib.wao_relation_items:
                        case BlockAAttrib.collection_items:
                        case BlockAAttrib.item_array_items:
                        case BlockAAttrib.axis_items:
                        case BlockAAttrib.chart_items:
                        case BlockAAttrib.file_items:
                        case BlockAAttrib.graph_items:
                        case BlockAAttrib.grid_items:
                        case BlockAAttrib.image_items:
                        case BlockAAttrib.list_items:
                        case BlockAAttrib.source_items:
                        case BlockAAttrib.waveform_items:
                            spec[i] = ReferenceListSpecifier;
                            break;

                        default:
                            Base.Trace(TraceType.Warning, 
                                "Attribute not specified: " + ((BlockAAttrib)i).ToString());
                            break;
                    }
                }
                m_listSpecHandlers[(int)m_nType] = spec;
            }

            return Error.Ok;
        }

        /// <summary>
        /// The generated text starts directly with the BLOCK element and has no declaration, so the
        /// first child is the BLOCK root.
        /// </summary>
        public Error ProcessItem()
        {
            return (ProcessItem(m_doc.ChildNodes[0]));
        }

        /// <summary>
        /// Returns Fail when a symbol cannot be added or when building or parsing throws a
        /// SystemException, which includes XmlException from malformed text.
        /// </summary>
        public Error GenerateBlockAXml()
        {
            try
            {
                // Hashtable enumeration order is not the order of these Add calls, so sections
                // come out in hash order; the same enumerator is reset and reused in each pass, so
                // sbEntities[i] always matches the same key.
                Hashtable hash = new Hashtable();

                hash.Add(ItemType.Menu, "MENU_ITEMS");
                hash.Add(ItemType.Edit_Display, "EDIT_DISPLAY_ITEMS");
                hash.Add(ItemType.Method, "METHOD_ITEMS");
                hash.Add(ItemType.Refresh, "REFRESH_RELATION_ITEMS");
                hash.Add(ItemType.Unit, "UNIT_RELATION_ITEMS");
                hash.Add(ItemType.Write_As_One, "WAO_RELATION_ITEMS");
                hash.Add(ItemType.Collection, "COLLECTION_ITEMS");
                hash.Add(ItemType.Item_Array, "ITEM_ARRAY_ITEMS");
                hash.Add(ItemType.Axis, "AXIS_ITEMS");
                hash.Add(ItemType.Chart, "CHART_ITEMS");
                hash.Add(ItemType.File, "FILE_ITEMS");
                hash.Add(ItemType.Graph, "GRAPH_ITEMS");
                hash.Add(ItemType.Grid, "GRID_ITEMS");
                hash.Add(ItemType.Image, "IMAGE_ITEMS");
                hash.Add(ItemType.List, "LIST_ITEMS");
                hash.Add(ItemType.Source, "SOURCE_ITEMS");
                hash.Add(ItemType.Waveform, "WAVEFORM_ITEMS");

                IDictionaryEnumerator iter = hash.GetEnumerator();

                // One builder per section: opened in this loop, filled with references in the
                // second pass, closed and appended in the third.
                StringBuilder[] sbEntities = new StringBuilder[hash.Count];

                int iCount = 0;
                while (iter.MoveNext())
                {
                    sbEntities[iCount] = new StringBuilder(); 
                    sbEntities[iCount].Append("<"); 
                    sbEntities[iCount].Append(iter.Value.ToString()); 
                    sbEntities[iCount].Append(">");
                    iCount++;
                }

                m_doc = new XmlDocument();
                StringBuilder sbBlockARecord = new StringBuilder();

                sbBlockARecord.Append("<BLOCK id=\""+GlobalDefines.GEN_BLOCK_A_NAME+"\">");

                    sbBlockARecord.Append("<LABEL>");
                    sbBlockARecord.Append("<string>Generated Block</string>");
                    sbBlockARecord.Append("</LABEL>");

                    sbBlockARecord.Append("<CHARACTERISTICS>");
                    sbBlockARecord.Append("<reference ref=\""+ GlobalDefines.CHARACTERISTICS_RECORD_NAME +"\"/>");
                    sbBlockARecord.Append("</CHARACTERISTICS>");

                    sbBlockARecord.Append("<PARAMETERS>");

                    // Members are numbered in the order ItemMgr.Items yields them, for example a
                    // variable A, a menu M and a record R give A as PARAM1 and R as PARAM2, with M
                    // skipped.
                    int iParamCount = 0;
                    UInt32 ulID = UInt32.MaxValue;
                    sbBlockARecord.Append("<MEMBERS>");
                        // Items is a list of lists; later it is indexed by an ItemType value to
                        // get all items of that type.
                        foreach (List<ItemObject> listItems in Tokenizer.ItemMgr.Items)
                        {
                            foreach (ItemObject obj in listItems)
                            {
                                if (!obj.Generated)
                                {   
                                    if (obj.Type == ItemType.Variable ||
                                        obj.Type == ItemType.Array ||
                                        obj.Type == ItemType.Record)
                                    {
                                        iParamCount++;
                                        string sMember="PARAM"+iParamCount.ToString();
                                        sbBlockARecord.Append("<member>");
                                        sbBlockARecord.Append("<member_identifier>");
                                        sbBlockARecord.Append("<reference ref='");
                                        sbBlockARecord.Append(sMember);
                                        sbBlockARecord.Append("'/></member_identifier>");

                                        sbBlockARecord.Append("<member_reference>");
                                        sbBlockARecord.Append("<reference ref='");
                                        sbBlockARecord.Append(obj.Item.Ext.SymbolData.Name);
                                        sbBlockARecord.Append("'/></member_reference>");
                                        // Reset before each call because the ID is passed by
                                        // ref and may be written.
                                        ulID = UInt32.MaxValue;
                                        // Registers PARAMn as a member of parameter kind;
                                        // AlreadyExists counts as success, so a symbol already in
                                        // the table does not abort generation.
                                        switch (Tokenizer.SymbolMgr.AddSymbolForGenerated(sMember, ItemType.Member, (short)ItemType.Parameter, ref ulID))
                                        {
                                            case Error.Ok:
                                            case Error.AlreadyExists:
                                                break;
                                            default:
                                                Base.Trace(TraceType.Error, "Fail to add BlockA members to Symbol table.");
                                                // Returning here leaves m_doc as the empty document
                                                // created above.
                                                return (Error.Fail);
                                        }

                                        sbBlockARecord.Append("</member>");
                                    }
                                }
                            }
                        }
                    sbBlockARecord.Append("</MEMBERS>");
                    sbBlockARecord.Append("</PARAMETERS>");

                    // i_count starts at -1 and is incremented before use, so the first key fills
                    // sbEntities[0].
                    int i_count = -1;
                    iter.Reset();
                    while (iter.MoveNext())
                    {
                        i_count++;
                        // The Hashtable key is the ItemType, cast to int to pick that type's item
                        // list; each item is referenced by its Name.
                        List<ItemObject> list = Tokenizer.ItemMgr.Items[(int)iter.Key];
                        foreach (ItemObject item in list)
                        {
                            sbEntities[i_count].Append("<reference ");
                            sbEntities[i_count].Append(" ref=\"");
                            sbEntities[i_count].Append(item.Name);
                            sbEntities[i_count].Append("\"/>");
                        }
                    }

                    // A section with no items still becomes an empty element, such as an opening
                    // and closing MENU_ITEMS with nothing between.
                    iter.Reset(); 
                    int i_Index = 0;
                    while (iter.MoveNext())
                    {
                        sbEntities[i_Index].Append("</");
                        sbEntities[i_Index].Append(iter.Value.ToString());
                        sbEntities[i_Index].Append(">");

                        sbBlockARecord.Append(sbEntities[i_Index].ToString());
                        i_Index++;
                    }
                sbBlockARecord.Append("</BLOCK>");

                // A name carrying a quote or other markup character makes LoadXml throw, which the
                // catch below turns into Fail.
                m_doc.LoadXml(sbBlockARecord.ToString());
                return Error.Ok;
            }
            catch (SystemException SE)
            {
                Base.Trace(TraceType.Error, SE.Message);
            }
            return (Error.Fail);
        }

        /// <summary>
        /// Only the first child of the PARAMETERS node is encoded, which in the generated text is
        /// the MEMBERS element; the attribute error is returned unchanged if creation fails.
        /// </summary>
        public Error ParameterSpecifier(ItemObject io, Int16 iTag, XmlNode node)
        {
            Binary.StaticObjects.DDItemObject.ItemAttribute attr;
            
            Error err = io.Item.Ext.AttributeFactory(iTag, out attr);
            if (err == Error.Ok)
            {
                err = Tokenizer.Utility.EncodeMemberSpecifier(node.ChildNodes[0],
                    ref attr.m_Buffer, ref attr.m_iLength);
            }
            return(err);
        }
    }
}
