using System;
using System.Collections.Generic;
using Binary;
using static Tokenizer.Binary.StaticObjects;


namespace Tokenizer
{
    // Class to store relation list elements in a manner that is easier to handle than simple strings
    // The EDDL Spec may define a reference word as potientially several words 
    // e.g. reference a[2].Member evaluates to 3 seperate words, a, 2, and Member.
    //      reference word refers to the first word (a), subsequent words refer to the member or array index of the aggregate data item
    public class RelationElement
    {
        private ItemObject.ItemType m_nItemType;  // the item type 
        private string m_sName;    // name of the Aggregate/Variable/GridVariable/Axis/etc.
        private MEMBER m_objMember;  // reference to the member of the Aggregate
        /// <summary>
        /// -1 means no index; the member constructor copies the member's own MemberIndex into this
        /// field.
        /// </summary>
        private int m_iIndex = -1;

        /// <summary>
        /// The item type of the relation element
        /// </summary>
        public ItemObject.ItemType ItemType
        {
            get { return m_nItemType; }
        }

        /// <summary>
        /// Name of the item
        /// </summary>
        public string ItemName
        {
            get { return m_sName; }
        }

        /// <summary>
        /// The aggregate member that this expression references
        /// </summary>
        public MEMBER Member
        {
            get { return m_objMember; }
        }

        /// <summary>
        /// Object within an array that is referenced by this relation element, equal to -1 if not set
        /// </summary>
        public int Index
        {
            get { return m_iIndex; }
        }
        

        // Default constructor
        private RelationElement()
        {
        }

        // consturctor for an item object (array or variable)
        private RelationElement(string sName, ItemObject.ItemType nItemType)
        {
            m_sName = sName;
            m_nItemType = nItemType;
        }

        // consturctor for an item object (array or variable)
        private RelationElement(string sName, ItemObject.ItemType nItemType, int iIndex)
        {
            m_sName = sName;
            m_nItemType = nItemType;
            m_iIndex = iIndex;
        }

        // consturctor for a member object
        private RelationElement(string sName, ItemObject.ItemType nItemType, MEMBER objMember)
        {
            m_sName = sName;
            m_nItemType = nItemType;
            m_objMember = objMember;
            m_iIndex = objMember.MemberIndex;
        }

        // This function creates a RelationElement object (variable, array, record member, etc.)
        // Member  means the data item consists of the a dot '.' (i.e. struct.member)
        // Array  means an indexed array indicated by square brackets '[]' (i.e. array[2])
        // everything else is treated as a plain variable
        private static Error CreateRelationElement(string sRefStr, out RelationElement newRelationElement)
        {
            Error err = Error.Ok;
            int iLen = sRefStr.Length;
            string sName;
            string sIndex;
            string[] sMemberRelationElements;
            newRelationElement = null;

            try
            {
                // A trailing ']' is tested first, so "rec.m[2]" is taken as an array element named
                // "rec.m" rather than as a record member.
                if (sRefStr[iLen - 1] == ']')
                {   // array type
                    int i = sRefStr.LastIndexOf('[');

                    // For "arr[12]": i is 3, the name is "arr", and the index text covers length 5
                    // - 3 - 2 = 2 characters, giving "12".
                    sName = sRefStr.Substring(0, i);

                    sIndex = sRefStr.Substring(i + 1, iLen - i - 2);

                    int iIndex = Convert.ToInt32(sIndex);

                    newRelationElement = new RelationElement(sName, ItemObject.ItemType.Array, iIndex);
                }
                else if (sRefStr.Contains("."))
                {
                    sMemberRelationElements = sRefStr.Split(new char[] { '.' });
                    ItemObject objContainingItem;
                    RECORD record;
                    MEMBER objMember;

                    // Only the first two dot-separated words are used; a containing item that is
                    // not a RECORD gives a null record, and the exception this raises is caught
                    // below as Fail.
                    objContainingItem = Base.m_Tokenizer.ItemMgr.GetItemByName(sMemberRelationElements[0]);
                    record = objContainingItem as RECORD;
                    objMember = record.Members.Get(sMemberRelationElements[1]);
                    sName = record.Name;
                    newRelationElement = new RelationElement(sName, ItemObject.ItemType.Member, objMember);
                }
                else
                {   // variable type
                    sName = sRefStr;

                    newRelationElement = new RelationElement(sName, ItemObject.ItemType.Variable);
                }

            }
            catch (System.Exception e)
            {
                Base.Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }

            return err;
        }
        
        /// <summary>
        /// Creates a list of all the relation elements based on a relation string
        /// </summary>
        /// <param name="sRefStr">String that contains info to create relation element</param>
        /// <param name="relElemList">List of all the relation elements</param>        
        /// <returns>Ok if parsing was successful otherwise Fail</returns>
        public static Error CreateRelationElementList(string sRefStr, out List<RelationElement> relElemList)
        {
            relElemList = null;            
            Error err = Error.Ok;

            try
            {
                string[] split;
                // cut string into words with separators
                split = sRefStr.Split( new char[]{'.', '[', ']', ' ', '\t'}, StringSplitOptions.RemoveEmptyEntries );

                SymbolMgr.SymbolData symbol;
                err = Base.m_Tokenizer.SymbolMgr.GetDataByItemName(split[0], out symbol);
                if(err != Error.Ok)
                {
                    return err;
                }                

                // the symbol of the DataItem is returned and now it's possible to distinguish what datatype it is.
                HashSet<string> relationElementSet = new HashSet<string>();
                switch (symbol.Type)
                {
                    case ItemObject.ItemType.Variable:        // sRefStr is a variable
                        {                            
                            relationElementSet.Add(split[0]);
                        }
                        break;
                    
                    case ItemObject.ItemType.Record:        // sRefStr is a RECORD
                        {
                            if (split.Length == 1)	// add all aggregate elements
                            {                                
                                List<MEMBER> members = ( Base.m_Tokenizer.ItemMgr.GetItemBySymbolID(symbol.ID) as RECORD ).MemberList;                                
                                foreach (MEMBER member in members)
                                {
                                    relationElementSet.Add(split[0] + '.' + member.Reference);
                                }
                            }
                            else					// only add the referenced member
                            {
                                relationElementSet.Add(split[0] + '.' + split[1]);
                            }
                        }
                        break;

                    case ItemObject.ItemType.Array:
                        {                            
                            // Any second word not starting with a digit, such as a member name,
                            // makes this expand to every element of the array.
                            if (split.Length == 1 || !Char.IsDigit(split[1], 0))	// add the whole array if sRefStr is just the array name or no index is given [e.g. myArray]
                            {
                                // get array size
                                ARRAY array = (Base.m_Tokenizer.ItemMgr.GetItemBySymbolID(symbol.ID) as ARRAY);
                                //get all elements and add them
                                for (int i = 0; (ulong)i < array.TypeSize; i++)
                                {
                                    relationElementSet.Add(split[0] + '[' + i.ToString() + ']');
                                }                                
                            }
                            else									// add one element of the array [e.g. myArray[12]]
                            {
                                relationElementSet.Add(split[0] + '[' + split[1] + ']');
                            }                           
                        }
                        break;

                    case ItemObject.ItemType.Item_Array:
                        {
                            if (split.Length < 2)
                            {
                                return Error.InvalidData;
                            }
                            ITEM_ARRAY itemArray = (Base.m_Tokenizer.ItemMgr.GetItemBySymbolID(symbol.ID) as ITEM_ARRAY);
                            // Only item arrays with SubType 1 are accepted; any other subtype
                            // gives InvalidData.
                            if (symbol.SubType != 1)
                            {
                                return Error.InvalidData;
                            }
                            if (!Char.IsDigit(split[1], 0))	// add the whole array if sRefStr is just the array name or no index is given [e.g. myArray]
                            {
                                foreach (ITEM_ARRAY.ELEMENT element in itemArray.Elements)
                                {
                                    relationElementSet.Add(element.Reference);
                                }
                            }
                            else									// add one element of the array [e.g. myArray[12]]
                            {
                                
                                // An index that matches no element adds nothing, and the result is
                                // an empty list with Ok.
                                int iIndex = Convert.ToInt32(split[1]);
                                foreach (ITEM_ARRAY.ELEMENT element in itemArray.Elements)
                                {
                                    if (element.ElementIndex == iIndex)
                                    {
                                        relationElementSet.Add(element.Reference);
                                        break;
                                    }
                                }
                            }
                        }
                        break;

                    case ItemObject.ItemType.Axis:
                        // An Axis adds no elements, so the result is an empty list with Ok.
                        break;

                    default:
                        return Error.InvalidData;
                }
                // at this point the HashSet contains strings of all aggregate elements which are next split up into their words to fill them into the final list
                relElemList = new List<RelationElement>();
                RelationElement relElem;
                foreach (string relElemStr in relationElementSet)
                {
                    // The first element that fails stops the loop, and the elements already built
                    // remain in the returned list.
                    err = CreateRelationElement(relElemStr, out relElem);
                    if (err != Error.Ok)
                    {
                        break;
                    }   
                    relElemList.Add(relElem);
                }
                
            }
            catch (System.Exception e)
            {
                Base.Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }

            return err;            
        }
    }
}
