/*
 * Turns each item element from the tokenizer's XML into an item object and keeps a registry of the
 * results. Process walks Tokenizer.ItemNodes and hands each node to ProcessNode, which picks a
 * Tokenizer class by element name, creates it by reflection, makes it the tokenizer's ActiveItem,
 * and runs Initialize and then ProcessItem. Non-profile items that succeed are filed by AddItem
 * into a per-type list, a name table and a symbol-ID list, and receive the next object index.
 * GetItemByName and GetItemBySymbolID read those tables back and return null for unknown keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml;

using Binary;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    public class ItemMgr : Base
    {
        /// <summary>
        /// One list per ItemType value, indexed by the value cast to int, so every ItemType must
        /// map to a number below the enum's value count.
        /// </summary>
        List<ItemObject>[] m_listItems = new List<ItemObject>[Enum.GetValues(typeof(ItemObject.ItemType)).Length];
        public List<ItemObject>[] Items
        {
            get { return m_listItems; }
        }

        Hashtable m_htItemsByName = new Hashtable();

        SortedList m_htItemsBySymbolID = new SortedList();

        ushort m_usNextObjectIndex = GlobalDefines.BEGIN_ITEM_OBJ_INDEX;

        public ItemMgr()
        {
            int iTotalTypes = Enum.GetValues(typeof(ItemObject.ItemType)).Length;
            for (int i = 0; i < iTotalTypes; i++)
                m_listItems[i] = new List<ItemObject>();
        }

        /// <summary>
        /// Post-increment: returns the current value, then advances, so the first call yields
        /// BEGIN_ITEM_OBJ_INDEX and the second that value plus one.
        /// </summary>
        public ushort GetNextIndex()
        {
            return m_usNextObjectIndex++;
        }

        public SortedList ItemsBySymbolID
        {
            get { return m_htItemsBySymbolID; }
        }

        public override Error Initialize(Tokenizer tok)
        {
            return base.Initialize(tok);
        }

        public override Error Uninitialize()
        {
            return Error.Ok;
        }

        public override Error Process()
        {
            Trace(TraceType.Debug, "enter");
            Error eRetVal = Error.Ok;

            try
            {
                
                Error eTmp = Error.Ok;

                // do all of the blocks
                XmlNodeList itemNodes = Tokenizer.ItemNodes;
                if (itemNodes.Count > 0)
                {
                    SetProgressParms(itemNodes.Count, 5);
                    float fNext = 0;
                    foreach (XmlNode node in itemNodes)
                    {
                        // A failed node does not stop the loop; the return value is the error of
                        // the last node that failed, or Ok if none did.
                        if (Error.Ok != (eTmp = ProcessNode(node)))
                        {
                            eRetVal = eTmp;
                        }

                        // fNext counts processed nodes for the progress interval set by
                        // SetProgressParms.
                        if (IsIntervalExceeded(++fNext))
                        {
                            Trace(TraceType.Progress, GetProgressString(fNext));
                        }
                    }
                }
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, "Failure: " + e.Message);
                eRetVal = Error.Fail;
            }


            Trace(TraceType.Debug, "exit");
            return eRetVal;
        }

        private Error ProcessNode(XmlNode node)
        {
            Error eRetVal = Error.Fail;
            string szTypeName = "";

            try
            {
                // The element name becomes the class name: EDD_REVISION maps to DD_REVISION, ARRAY
                // is resolved by its children, and any other name is used as is, e.g. MENU gives
                // Tokenizer.MENU.
                switch(node.Name)
                {
                    case "EDD_REVISION": 
                        szTypeName = "DD_REVISION"; 
                        break;
                    case "ARRAY": 
                        if (Error.Ok != (eRetVal = GetClassNameForArray(node, out szTypeName)))
                        {
                            return eRetVal;
                        }
                        break;
                    default: 
                        szTypeName = node.Name;
                        break;
                }

                szTypeName = "Tokenizer." + szTypeName;

                // An unknown name makes Type.GetType return null and CreateInstance throw; that
                // lands in the catch below as an unsupported item type.
                ItemObject io = Activator.CreateInstance(Type.GetType(szTypeName)) as ItemObject;

                Tokenizer.ActiveItem = io;

                if (Error.Ok == (eRetVal = io.Initialize(Tokenizer)))
                {
                    if (Error.Ok == (eRetVal = io.ProcessItem(node)))
                    {
                        // Items whose Profile is true, such as DD_REVISION, are not filed and take
                        // no object index.
                        if (!io.Profile)
                        {
                            // Attempt to add the item to our lists.
                            if (Error.Ok == (eRetVal = AddItem(io)))
                            {
                                // If we added OK, give it the next object index.
                                io.Index = GetNextIndex();
                            }
                            else
                            {
                                Trace(TraceType.Error, "Failed to add item to reference list: " + szTypeName);
                            }
                        }
                    }
                    else
                    {
                        Trace(TraceType.Error, "Failure:  For ItemType:" + io.Type.ToString().ToUpper() + "  ItemName:" + io.Name);
                    }
                }
                else
                {
                    Trace(TraceType.Error, "Failed to initialize");
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Warning, "Item type not supported: " + szTypeName + " - " + ex.Message);
                eRetVal = Error.Fail;
            }


            // Cleared on every path that set it, including after a caught exception, so ActiveItem
            // does not stay set after this node.
            Tokenizer.ActiveItem = null;
            return eRetVal;
        }

        public Error AddItem(ItemObject io)
        {
            try
            {
                // The type list is appended first; a duplicate name or symbol ID makes
                // Hashtable.Add or SortedList.Add throw, which returns Error.Fail with the item
                // already in its type list.
                m_listItems[(int)io.Type].Add(io);
                if (io.Name != null)
                {
                    m_htItemsByName.Add(io.Name, io);
                }
                else
                {
                    Trace(TraceType.Warning, "Item: " + io.Name + "not placed in item name-object hashtable");
                }
              
                // ulong.MaxValue is treated as no symbol ID; such items are reachable only through
                // their type list or name.
                if (io.SymbolID != ulong.MaxValue)
                {
                    m_htItemsBySymbolID.Add(io.SymbolID, io);
                }
                else
                {
                    Trace(TraceType.Warning, "Item: " + io.Name + " not placed in item symbol id-object hashtable");
                }
                
                return Error.Ok;
                    
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Error, ex.Message);
            }

            return Error.Fail;
        }

        public ItemObject GetItemBySymbolID(ulong ulID)
        {
            try
            {
                // A missing ID yields null from the indexer; the catch turns a thrown lookup into
                // null as well.
                return m_htItemsBySymbolID[ulID] as ItemObject;
            }
            catch
            { }

            return null;
        }

        public ItemObject GetItemByName(string sName)
        {
            try
            {
                // Hashtable returns null for an unknown name and throws for a null one; both end
                // as null.
                return m_htItemsByName[sName] as ItemObject;
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Check the XML node to determine if this is a simple or item array; then return
        /// the correct class name for the array.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="className"></param>
        /// <returns></returns>
        private Error GetClassNameForArray(XmlNode node, out string className)
        {
            className = "";

            // Check the type of array.
            ItemObject.ItemType type = GetArrayType(node);
            // Any other type, i.e. Unknown, leaves className empty and returns Error.Fail, which
            // ProcessNode passes back.
            if (ItemObject.ItemType.Array == type)
            {
                className = "ARRAY";
                return Error.Ok;
            }
            else if (ItemObject.ItemType.Item_Array == type)
            {
                className = "ITEM_ARRAY";
                return Error.Ok;
            }

            return Error.Fail;
        }

        /// <summary>
        /// Return the type of an xmlnode for an array tag.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public ItemObject.ItemType GetArrayType(XmlNode node)
        {
            if (node.HasChildNodes)
            {
                XmlNode typeNode = node.SelectSingleNode("TYPE");
                XmlNode elementsNode = node.SelectSingleNode("ELEMENTS");
                // Exactly one of TYPE and ELEMENTS must be a child: TYPE alone means a simple
                // array, ELEMENTS alone an item array; both or neither gives Unknown.
                if (null != typeNode 
                    && null == elementsNode)
                {
                    return ItemObject.ItemType.Array;
                }
                else if (null != elementsNode
                    && null == typeNode)
                {
                    return ItemObject.ItemType.Item_Array;
                }
            }

            return ItemObject.ItemType.Unknown;
        }
    }
}
