/*
 * Builds the binary directory tables of a device description from the items held by the
 * tokenizer's item, symbol and string managers, and can also write a readable text dump of them.
 * Process runs a fixed order of steps. First the generated items are created. Then the item,
 * command map, characteristics member and image lists are filled. Then each non-generated variable
 * and record, and every array, becomes a parameter with its block item name, member, element,
 * relation, update and command entries. Only after those lists are complete are they encoded, each
 * with a leading count, into the ByteBuilder fields that GetDeviceDirectoryData and
 * GetBlockDirectoryData join; cross references between tables are plain list positions, and
 * 0xFFFFFFFF marks an offset that is not set.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;

namespace Tokenizer
{
    /// <summary>
    /// The Table Manager class is responsible for building all the tables within a device description. 
    /// Depending on the data structure, an additional member table may be created for a given record or 
    /// array table and hence the table building functionality is separated
    /// </summary>
    public partial class TableMgr : Base
    {
        #region Compile Data

        /// <summary>
        /// Counter for the parameter symbol names made by SetParameterID. SetBlockDirectoryData
        /// resets it to 0 and SetParameterID increments it before use, so the first parameter asks
        /// for PARAM1, the second for PARAM2, and so on.
        /// </summary>
        private int m_iNextParamIdx;

        /// <summary>
        /// Device directory buffers: block, item, string literal, dictionary, local variable,
        /// image, dictionary reference and symbol tables. SetDeviceDirectoryBuffers fills them,
        /// partly through the string and symbol managers. GetDeviceDirectoryData appends them to
        /// the caller's builder in its own fixed order.
        /// </summary>
        private ByteBuilder m_bbItem = new ByteBuilder();
        private ByteBuilder m_bbStrLit = new ByteBuilder();
        private ByteBuilder m_bbDict = new ByteBuilder();
        private ByteBuilder m_bbLocalVar = new ByteBuilder();
        private ByteBuilder m_bbImage = new ByteBuilder();
        private ByteBuilder m_bbBlockName = new ByteBuilder();
        private ByteBuilder m_bbDictRefTableBuffer = new ByteBuilder();
        private ByteBuilder m_bbSymbol = new ByteBuilder();
        /// <summary>
        /// Block directory buffers, from the block item table through the critical parameter table.
        /// SetBlockDirectoryBuffers encodes the staged lists into them, each table starting with
        /// its entry count, and GetBlockDirectoryData joins them. The Set methods append to these
        /// builders, so a second run adds a second copy of each table behind the first.
        /// </summary>
        private ByteBuilder m_bbBlockItem = new ByteBuilder();
        private ByteBuilder m_bbBlockItemName = new ByteBuilder();
        private ByteBuilder m_bbParameter = new ByteBuilder();
        private ByteBuilder m_bbParamMember = new ByteBuilder();
        private ByteBuilder m_bbParamMemberName = new ByteBuilder();        
        private ByteBuilder m_bbParamElement = new ByteBuilder();
        private ByteBuilder m_bbCharMember = new ByteBuilder();
        private ByteBuilder m_bbCharMemberName = new ByteBuilder();
        private ByteBuilder m_bbRelation = new ByteBuilder();
        private ByteBuilder m_bbUpdate = new ByteBuilder();
        private ByteBuilder m_bbParamCommand = new ByteBuilder();
        private ByteBuilder m_bbCriticalParam = new ByteBuilder();


        /// <summary>
        /// Every item that was given a parameter ID, in the order SetBlockDirectoryData met them.
        /// Its count right after each addition becomes that parameter's m_ulOffset.
        /// </summary>
        private List<ItemObject> m_listParams = new List<ItemObject>();
        /// <summary>
        /// Rows of the item table in output order. First come the items from ItemsBySymbolID whose
        /// type is not Unknown, then the generated block, the characteristics record and the
        /// generated variables. GetItemTable encodes one row per entry and WriteItemTable prints
        /// them.
        /// </summary>
        private List<ItemObject> m_listItem = new List<ItemObject>();
        /// <summary>
        /// Rows of the local variable table, one for each item table entry whose IsLocal flag is
        /// set, collected while InitItemTable walks the sorted items.
        /// </summary>
        private List<LocalVariable> m_listLocalVars = new List<LocalVariable>();
        /// <summary>
        /// Block item name entries. InitItemTable adds the characteristics record entry first, so
        /// each parameter's entry, added later, sits one position after that parameter's entry in
        /// m_listParameter.
        /// </summary>
        private List<BlockItemName> m_listBlockItemName = new List<BlockItemName>();
        /// <summary>
        /// Block item entries, appended alongside the block item names and then sorted by item ID
        /// in SetBlockItemBuffer. Each entry keeps the name table position it was given, so the
        /// link to its name survives the sort.
        /// </summary>
        private List<BlockItem> m_listBlockItem = new List<BlockItem>();
        /// <summary>
        /// Parameter table entries, one per parameter built in SetBlockDirectoryData. An entry's
        /// position equals the m_ulParamOffset of the block item name added with it.
        /// </summary>
        private List<Parameter> m_listParameter = new List<Parameter>();
        /// <summary>
        /// Update table entries. AddEntryToUpdateTable inserts rather than appends, which keeps
        /// each relation's updates in one run starting at its m_ulUpdateOffset. It then renumbers
        /// m_ulOffset to match each position.
        /// </summary>
        private List<Update> m_listUpdate = new List<Update>();
        /// <summary>
        /// Relation table entries, created on demand by GetRelationEntry at the offsets that
        /// ProcessRelationElement hands out.
        /// </summary>
        private List<Relation> m_listRelation = new List<Relation>();
        /// <summary>
        /// Parameter to command map entries. UpdateCommand appends a parameter's read commands and
        /// then its write commands, so each group is one run that the block item name points at
        /// with an offset and a count.
        /// </summary>
        private List<ParameterCommand> m_listParameterCommand = new List<ParameterCommand>();
        /// <summary>
        /// Parameter element entries, one per distinct array element named by a unit, refresh or
        /// write-as-one relation.
        /// </summary>
        private List<ParameterElement> m_listParameterElement = new List<ParameterElement>();
        /// <summary>
        /// Parameter member entries, added by the record pass in SetBlockDirectoryData and by
        /// ProcessRelationElement. Both register them in m_htRecNameToParamMembers, so
        /// ProcessRelationElement can find and reuse an entry made earlier.
        /// </summary>
        private List<ParameterMember> m_listParameterMember = new List<ParameterMember>();
        /// <summary>
        /// Parameter member name entries, one per member of each non-generated record, filled by
        /// SetParameterMemberNameTable.
        /// </summary>
        private List<ParameterMemberName> m_listParameterMemberName = new List<ParameterMemberName>();
        /// <summary>
        /// Members of the generated characteristics record. The same list feeds both the
        /// characteristics member table and the characteristics member name table, so the two have
        /// equal counts and row order.
        /// </summary>
        private List<CharacterMember> m_listCharacterMember = new List<CharacterMember>();
        private List<CriticalParameter> m_listCriticalParameter = new List<CriticalParameter>();
        /// <summary>
        /// Images decoded from the source XML by InitImageTable; GetImageTable encodes them in list
        /// order.
        /// </summary>
        private List<Image> m_listImageData = new List<Image>();
        /// <summary>
        /// Maps a string key made of a symbol ID, a colon and an element index to the
        /// List&lt;COMMAND&gt; that refers to it; a reference without brackets uses -1 as its
        /// index. Example: a command naming "flow[3]" is filed under flow's ID followed by ":3",
        /// and one naming "flow" under its ID followed by ":-1". InitParameterCommandTable fills it
        /// and UpdateCommand reads it, so both must build keys the same way.
        /// </summary>
        private Hashtable m_htParamToCommandList = new Hashtable();
        /// <summary>
        /// Maps a symbol name to its item object. InitItemTable fills it for every item table
        /// entry. Array type references, record member references and relation item names are all
        /// resolved through it, so it must be complete before SetBlockDirectoryData and
        /// InitCharacteristicsMemberTable run.
        /// </summary>
        private THashtable<string, ItemObject> m_htNameToObj = new THashtable<string, ItemObject>();
        /// <summary>
        /// Critical parameter symbol IDs, stored with the ID as both key and value so that a lookup
        /// result of 0 can stand for absent.
        /// </summary>
        private THashtable<uint, uint> m_htCriticalParameter = new THashtable<uint, uint>();
        /// <summary>
        /// Maps an array name to an element index to its parameter element, so repeated references
        /// to one element share a single element entry and a single relation.
        /// </summary>
        private THashtable<string, THashtable<int, ParameterElement>> m_htArrayNameToParamElem = new THashtable<string, THashtable<int, ParameterElement>>();
        /// <summary>
        /// Maps a record name to a member name to its parameter member; used like the array map,
        /// for record members.
        /// </summary>
        private THashtable<string, THashtable<string, ParameterMember>> m_htRecNameToParamMembers = new THashtable<string, THashtable<string, ParameterMember>>();


        /// <summary>
        /// Output stream of the diagnostic table file. GenerateTBLFile opens and closes it, and
        /// every Write helper writes through it, so those helpers need it open.
        /// </summary>
        private FileStream m_fs;

        // for Characteristics Record
        private BlockA m_blkA;
        /// <summary>
        /// Generated characteristics record. ProcessGeneratedItems creates it, InitItemTable gives
        /// it an item table index and the first block item name, and its members become the
        /// characteristics member list.
        /// </summary>
        private CharacteristicsRecord m_charRecord;

        /// <summary>
        /// Variables made by VARIABLE.CreateGeneratedVariables. InitItemTable places them in the
        /// item table right after the characteristics record and registers them with the item
        /// manager and the name lookup.
        /// </summary>
        private List<VARIABLE> m_listGeneratedVARs;
        #endregion Compile Data

        #region Compile Data Properties

        /// <summary>
        /// These properties hand out the builders themselves. Their content is meaningful only
        /// after Process has run the buffer steps; before that they hold whatever has been appended
        /// so far.
        /// </summary>
        public ByteBuilder ItemBuffer
        {
            get { return m_bbItem; }
        }
        public ByteBuilder StringLiteralBuffer
        {
            get { return m_bbStrLit; }
        }
        public ByteBuilder DictionaryStringBuffer
        {
            get { return m_bbDict; }
        }
        public ByteBuilder LocalVarBuffer
        {
            get { return m_bbLocalVar; }
        }
        public ByteBuilder ImageBuffer
        {
            get { return m_bbImage; }
        }
        public ByteBuilder BlockNameBuffer
        {
            get { return m_bbBlockName; }
        }
        public ByteBuilder DictionaryRefBuffer
        {
            get { return m_bbDictRefTableBuffer; }
        }
        public ByteBuilder SymbolBuffer
        {
            get { return m_bbSymbol; }
        }
        public ByteBuilder BlockItemBuffer
        {
            get { return m_bbBlockItem; }
        }
        public ByteBuilder BlockItemNameBuffer
        {
            get { return m_bbBlockItemName; }
        }
        /// <summary>
        /// Parameter table bytes: the count, then for each entry the tagged choices written by
        /// SetParameterBuffer.
        /// </summary>
        public ByteBuilder ParamBuffer
        {
            get { return m_bbParameter; }
        }
        public ByteBuilder ParamMemBuffer
        {
            get { return m_bbParamMember; }
        }
        public ByteBuilder ParamMemNameBuffer
        {
            get { return m_bbParamMemberName; }
        }
        public ByteBuilder ParamElementBuffer
        {
            get { return m_bbParamElement; }
        }
        public ByteBuilder CharMemBuffer
        {
            get { return m_bbCharMember; }
        }
        public ByteBuilder CharMemNameBuffer
        {
            get { return m_bbCharMemberName; }
        }
        /// <summary>
        /// Relation table bytes: the count, then five integers per relation as written by
        /// SetRelationBuffer.
        /// </summary>
        public ByteBuilder RelationBuffer
        {
            get { return m_bbRelation; }
        }
        public ByteBuilder UpdateBuffer
        {
            get { return m_bbUpdate; }
        }
        public ByteBuilder ParamCommandBuffer
        {
            get { return m_bbParamCommand; }
        }
        public ByteBuilder CriticalParmBuffer
        {
            get { return m_bbCriticalParam; }
        }


        /// <summary>
        /// represents a dd block in the block directory in the binary (table 4)
        /// </summary>
        public class BlockTable:BinaryBase
        {
            public ulong m_ulIdx;
            public ulong m_ulID; // symbol ID of name
            public ulong m_ulItemTblOffset;
            public ulong m_ulCharRecItemTblOffset; // characteristics item object index
            public ulong m_ulCharRecBlkItemOffset; // block item offset for _GEN_BLOCK_CHAR_REC
            public ulong m_ulObjIdx;
            public  string m_sName;
        }

        /// <summary>
        /// One item table row. Only the symbol ID, the object index and the item type are encoded;
        /// m_ulOffset and m_sName stay in memory.
        /// </summary>
        public class Item:BinaryBase
        {
            public ulong m_ulOffset;
            public ulong m_ulID;
            public ulong m_ulObjIdx;
            public ulong m_ulType;
            public  string m_sName;

            /// <summary>
            /// Takes the ID and name from the item's symbol data and the object index from its
            /// fixed part. m_ulOffset is left for the caller to set.
            /// </summary>
            public Item(ItemObject io)
            {
                m_ulID = io.Item.Ext.SymbolData.ID;
                m_ulObjIdx = io.Item.Fixed.Index;
                m_ulType = (ulong)io.Type;
                m_sName = io.Item.Ext.SymbolData.Name;
            }

            /// <summary>
            /// Each field is narrowed to uint, encoded with EncodeInteger into the scratch buffer
            /// and appended by length before the next call reuses that buffer. base.GetBytes then
            /// returns everything appended.
            /// </summary>
            override public byte[] GetBytes()
            {                
                byte[] byBuf = null;
                int iBufLen = 0;

                // symbol 
                UtilityBase.EncodeInteger((uint) m_ulID, ref byBuf, ref iBufLen);
                Append(byBuf, iBufLen);

                // offset
                UtilityBase.EncodeInteger((uint) m_ulObjIdx, ref byBuf, ref iBufLen);
                Append(byBuf, iBufLen);

                // object type
                UtilityBase.EncodeInteger((uint) m_ulType, ref byBuf, ref iBufLen);
                Append(byBuf, iBufLen);

                return base.GetBytes();
            }
        }
        /// <summary>
        /// One local variable table row: symbol ID, subtype, size and object index, encoded in that
        /// order by GetBytes.
        /// </summary>
        public class LocalVariable: BinaryBase
        {
            public ulong m_ulID;
            public ulong m_ulType;
            public ulong m_ulLen;
            public ulong m_ulObjIdx;

            /// <summary>
            /// The type field holds the item's subtype, not its item type, and the length is its
            /// TypeSize.
            /// </summary>
            public LocalVariable(ItemObject io)
            {
                m_ulID = io.Item.Ext.SymbolData.ID;
                m_ulType = (ulong)io.Item.Ext.SubType;
                m_ulLen = io.TypeSize;
                m_ulObjIdx = io.Item.Fixed.Index;
            }

            /// <summary>
            /// Same pattern as Item.GetBytes: four integers narrowed to uint, appended in field
            /// order.
            /// </summary>
            override public byte[] GetBytes()
            {                
                byte[] byBuf = null;
                int iBufLen = 0;

                UtilityBase.EncodeInteger((uint)m_ulID, ref byBuf, ref iBufLen);
                Append(byBuf, iBufLen);
                UtilityBase.EncodeInteger((uint)m_ulType, ref byBuf, ref iBufLen);
                Append(byBuf, iBufLen);
                UtilityBase.EncodeInteger((uint)m_ulLen, ref byBuf, ref iBufLen);
                Append(byBuf, iBufLen);
                UtilityBase.EncodeInteger((uint)m_ulObjIdx, ref byBuf, ref iBufLen);
                Append(byBuf, iBufLen);

                return base.GetBytes();
            }
        }
        
        /// <summary>
        /// Pairs an item's symbol ID with the position of its block item name entry.
        /// SetBlockItemBuffer writes only those two values, after sorting by ID.
        /// </summary>
        public class BlockItem
        {
            public ulong m_ulOffset;
            public ulong m_ulItemID;
            public ulong m_ulBlockItemNameOffset;
        }

        /// <summary>
        /// A block item name entry. Offsets left at 0xFFFFFFFF and counts left at 0 are left out of
        /// the encoded entry, because SetBlockItemNameBuffer writes a tagged choice only for fields
        /// that are set.
        /// </summary>
        public class BlockItemName
        {
            public ulong m_ulName;
            public ulong m_ulBlockItemNameTableOffset;
            public ulong m_ulItemOffset;
            public ulong m_ulReadCmdCount;
            public ulong m_ulWriteCmdCount;
            public ItemObject m_io;

            public uint m_ulParamOffset = 0xFFFFFFFF;                                 // offset in the parameter table
            public uint m_ulRelOffset = 0xFFFFFFFF;                                     // offset in the relation table
            public uint m_ulReadCmdOffset = 0xFFFFFFFF;                             // offset of the related read commands
            public uint m_ulWriteCmdOffset = 0xFFFFFFFF;                            // offset of the related write commands
        }

        /// <summary>
        /// An update table row. SetUpdateBuffer writes the variable offset, the operational
        /// reference offset and the sub index. AddEntryToUpdateTable keeps m_ulOffset equal to the
        /// row's position.
        /// </summary>
        public class Update
        {
            public ulong m_ulOffset;
            public ulong m_ulVarItemOffset;                     // if this entry is a variable then this offset points to the variable otherwise is the array of memeber/index
            public ulong m_ulOpRefItemOffset;                // used for DEPENDENCY INFO, which operational parameter is quering this variable
            public ulong m_ulSubIdx;                                // array index or member
        }

        /// <summary>
        /// A relation table row that links a parameter, element or member to the write-as-one item,
        /// the unit item and the run of updates that concern it. The updates of one relation occupy
        /// m_ulUpdateCount consecutive positions starting at m_ulUpdateOffset.
        /// </summary>
        public class Relation
        {
            public ulong m_ulOffset;
            public ulong m_ulUnitCount;
            public ulong m_ulUpdateCount;            
            
            public uint m_ulWAOItemOffset = 0xFFFFFFFF;           // item offset that is referencing this variable
            public uint m_ulUnitItemOffset = 0xFFFFFFFF;          // the unit item
            public uint m_ulUpdateOffset = 0xFFFFFFFF;              // links to update table
         }

        /// <summary>
        /// A parameter table entry. The 32 bit offsets and the 64 bit type use all-ones for not
        /// set, while the counts, size and class use 0. SetParameterBuffer skips each field that
        /// holds its not-set value, so a type of 0 is still written.
        /// </summary>
        public class Parameter
        {
            public ulong m_ulOffset;                                // the current offset within the table
            public ulong m_ulParamMemCount;                         // number of members in the parameter list
            public ulong m_ulElemCount;                                 // the number of elements in array
            public ulong m_ulElemMaxCount;                        // the maximum numbers of elements in the array
            public ulong m_ulParamSize;                                 // parameter size in bytes
            public ulong m_ulParamClass;                               // class related to this parameter

            public uint m_ulBlockItemNameOffset = 0xFFFFFFFF;       // offset in the block item name table
            public uint m_ulParamMemOffset = 0xFFFFFFFF;               // the offset to the parameter list members
            public uint m_ulElemOffset = 0xFFFFFFFF;                    // offset for each element
            public uint m_ulValArrayItemOffset = 0xFFFFFFFF;
            public ulong m_ulParamType = 0xFFFFFFFFFFFFFFFF;                       // the type
        }

        /// <summary>
        /// One parameter to command map row. m_ulSubIdx holds the array element index, with -1
        /// stored as 0xFFFFFFFFFFFFFFFF; the uint cast at encoding turns that into 0xFFFFFFFF. The
        /// nested list is written as a count followed by item and index pairs.
        /// </summary>
        public class ParameterCommand
        {
            public ulong m_ulOffset;                        // offset within the command to param map table
            public ulong m_ulSubIdx;                        // index into the parameter to this particular command
            public ulong m_ulCmdItemID;                 // the parameter that refers to this command item
            public ulong m_ulTransactionNum;        // the slave transaction number
            public ulong m_ulWeight;                        // the priority of the command, higher weight means higher priority
            public List<ParameterCommandItem> m_list = new List<ParameterCommandItem>();              // more commands with indices
        }

        public class ParameterCommandItem
        {            
            public ulong m_ulItemID;                    // command item id
            public ulong m_ulIdx;                           // command item index
        }

        /// <summary>
        /// One entry per referenced array element. The element index and the relation offset are
        /// the only fields encoded.
        /// </summary>
        public class ParameterElement
        {
            public ulong m_ulOffset;
            public ulong m_ulParamSubIdx;                   // element offset
            public uint m_ulRelOffset = 0xFFFFFFFF;          // relation offset
        }

        /// <summary>
        /// A parameter member entry. Its relation offset stays 0xFFFFFFFF until a relation refers
        /// to the member, and it is encoded as it stands, so a member with no relation carries
        /// 0xFFFFFFFF in the table.
        /// </summary>
        public class ParameterMember
        {
            public ulong m_ulOffset;
            public ulong m_ulItemOffset;                    // item table offset
            public ulong m_ulMemSize;                       // the size of this particular member
            public ulong m_ulMemType;                       // the type of this particular member
            public ulong m_ulMemClass;                     // the class attribute for this particular member
            public ItemObject m_io;
            public uint m_ulRelOffset = 0xFFFFFFFF;          // relation index
        }

        /// <summary>
        /// Links a member's symbol ID to its position within its record's member list.
        /// </summary>
        public class ParameterMemberName
        {
            public ulong m_ulOffset;
            public ulong m_ulDDMemID;                           // symbol id of member name
            public ulong m_ulParamMemSubIndex;             // subindex within the member list            
        }
        
        /// <summary>
        /// A characteristics record member. m_ulName is the member's own symbol ID, while
        /// m_ulItemIdx, size, type and class come from the item the member references.
        /// </summary>
        public class CharacterMember
        {
            public ulong m_ulIdx;
            public ulong m_ulName;                      // symbol id of the name that this record member references
            public ulong m_ulItemIdx;
            public ulong m_ulSize;
            public ulong m_ulType;
            public ulong m_ulClass;
            public ItemObject m_io;
            public uint m_ulRelationOffset = 0xFFFFFFFF;
        }

        /// <summary>
        /// stages critical parameters
        /// </summary>
        public class CriticalParameter
        {
            public ulong m_ulParamSymbolID;
            public ItemObject m_ioParent;
            public ItemObject m_ioParam;
        }

        /// <summary>
        /// An image read from the source XML: the file name with its length in characters, plus the
        /// decoded bytes and their count.
        /// </summary>
        public class Image
        {
            public ulong m_ulFileNameSize;
            public System.String m_fileName;
            public ulong m_ulImageSize;
            public byte[] m_imageData;
        }
        #endregion Compile Data

        public override Error Initialize(Tokenizer tok)
        {
            return base.Initialize(tok);
        }

        public override Error Uninitialize()
        {
            return base.Uninitialize();
        }

        /// <summary>
        /// Runs the table building steps in dependency order. A failing step sets the result to
        /// Error.Fail but does not stop later steps, so all problems are traced in one run.
        /// fPercent counts finished stages for the progress trace, which is written only when
        /// IsIntervalExceeded reports a new interval.
        /// </summary>
        public override Error Process()
        {
            Trace(TraceType.Debug, "enter");
            Error err = Error.Ok;
            float fPercent;

            fPercent = 0; // init percent;
            SetProgressParms(7, 5);

            // Must come first. It creates the generated block, the characteristics record and the
            // generated variables that InitItemTable adds to the item table.
            if (Error.Ok != ProcessGeneratedItems())
                err = Error.Fail;

            // build all the tables
            if (Error.Ok != InitTableData())
                err = Error.Fail;

            if (IsIntervalExceeded(++fPercent))
            {
                Trace(TraceType.Progress, GetProgressString(fPercent));
            }

            // Needs the item table indices and the name lookup from InitItemTable and the command
            // map from InitParameterCommandTable, all filled by InitTableData above.
            if (Error.Ok != SetBlockDirectoryData())
                err = Error.Fail;

            // Independent of the parameter pass, since it reads the record items straight from the
            // item manager.
            if (Error.Ok != SetParameterMemberNameTable())
                err = Error.Fail;

            if (IsIntervalExceeded(++fPercent))
            {
                Trace(TraceType.Progress, GetProgressString(fPercent));
            }

            // Encoding starts only here, once every list has its final content. The device buffers
            // come from the item, local variable and image lists plus the string and symbol
            // managers.
            if (Error.Ok != SetDeviceDirectoryBuffers())
                err = Error.Fail;

            if (IsIntervalExceeded(++fPercent))
            {
                Trace(TraceType.Progress, GetProgressString(fPercent));
            }

            // Encodes the block directory lists. SetBlockItemBuffer sorts the block item list
            // during this step, so the diagnostic dump below shows it sorted.
            if (Error.Ok != SetBlockDirectoryBuffers())
                err = Error.Fail;

            if (IsIntervalExceeded(++fPercent))
            {
                Trace(TraceType.Progress, GetProgressString(fPercent));
            }


            if (IsIntervalExceeded(++fPercent))
            {
                Trace(TraceType.Progress, GetProgressString(fPercent));
            }
            // The diagnostic text file is written only on request and last, because it reads the
            // finished lists.
            if (this.Tokenizer.CreateDiagnosticOutput)
                if (Error.Ok != GenerateTBLFile())
                    err = Error.Fail;

            if (IsIntervalExceeded(++fPercent))
            {
                Trace(TraceType.Progress, GetProgressString(fPercent));
            }
            Trace(TraceType.Debug, "exit");
            return err;
        }

        /// <summary>
        /// Add the parameter id to the cricitial parameter table
        /// </summary>
        /// <param name="ulSymbolID">Parameter id</param>
        /// <returns>Error.Ok if success, otherwise Error.Fail</returns>
        public Error AddCriticalParameter(uint ulSymbolID)
        {
            try
            {
                // Avoid having the same parameter id in the critical parameter list,
                // because we always process the same parameter twice when the
                // parameter is both measurement and loop.

                uint ulTmp = m_htCriticalParameter.Get(ulSymbolID);
                // Get yields 0 for an ID not yet stored. Since the stored value equals the key,
                // every nonzero ID is kept at most once however often it is added, which covers a
                // parameter that is both measurement and loop.
                if (ulTmp == 0)
                    m_htCriticalParameter.Add(ulSymbolID, ulSymbolID);

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }

        /// <summary>
        /// This method obtains the block directory data which is the concatenation of all 
        /// directory tables
        /// </summary>
        /// <param name="bb">the resulting data</param>
        /// <returns></returns>
        public Error GetBlockDirectoryData(ref ByteBuilder bb)
        {
            try
            {
                // Appends the twelve block directory buffers in a fixed order, each already
                // starting with its entry count, so a reader can walk them in sequence.
                // SetBlockDirectoryBuffers must have run first, or the buffers are appended as
                // they stand.
                bb.Append(m_bbBlockItem);
                bb.Append(m_bbBlockItemName);
                bb.Append(m_bbParameter);
                bb.Append(m_bbParamMember);
                bb.Append(m_bbParamMemberName);
                bb.Append(m_bbParamElement);
                bb.Append(m_bbCharMember);
                bb.Append(m_bbCharMemberName);
                bb.Append(m_bbRelation);
                bb.Append(m_bbUpdate);
                bb.Append(m_bbParamCommand);
                bb.Append(m_bbCriticalParam);

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            
            return Error.Fail;
        }

        /// <summary>
        /// this method grabs all the buffers of the directory tables
        /// </summary>
        /// <returns></returns>
        public Error SetBlockDirectoryBuffers()
        {
            // Every table encoder runs even after an earlier one failed, and any failure makes the
            // result Error.Fail. Only an exception escaping an encoder ends the sequence early.
            Error err = Error.Ok;
            try
            {
                if (Error.Ok != SetBlockItemBuffer())
                    err = Error.Fail;
                
                if(Error.Ok != SetBlockItemNameBuffer())
                    err = Error.Fail;

                if(Error.Ok != SetParameterBuffer())
                    err = Error.Fail;

                // parameter member table
                if(Error.Ok != SetParameterMemberBuffer())
                    err = Error.Fail;

                if(Error.Ok != SetParameterMemberNameBuffer())
                    err = Error.Fail;
                
                // parameter element table

                if(Error.Ok != SetParameterElementBuffer())
                    err = Error.Fail;
                
                // characteristics member table

                if(Error.Ok != SetCharacteristicsMemberBuffer())
                    err = Error.Fail;
                
                // characteristics member name table

                if(Error.Ok != SetCharacteristicsMemberNameBuffer())
                    err = Error.Fail;

                // relation table
                if(Error.Ok != SetRelationBuffer())
                    err = Error.Fail;
                
                // update table

                if(Error.Ok != SetUpdateBuffer())
                    err = Error.Fail;

            
                // parameter to command map
                
                if(Error.Ok != SetParamCommandBuffer())
                    err = Error.Fail;

                // critical parameter table
                if (Error.Ok != SetCriticalParameterBuffer())
                    err = Error.Fail;



            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, "Failed to create buffer: " + e.Message);
                return Error.Fail;
            }

            return err;
        }

        /// <summary>
        /// the block item table maps the item name offsets (in the block item name table) and the item id
        /// </summary>
        /// <returns></returns>
        private Error SetBlockItemBuffer()
        {
            byte[] byBuf = null;
            int iBufLen = 0; 
            Error err = Error.Ok;

            // Sorts by ascending symbol ID before encoding. Each entry keeps its
            // m_ulBlockItemNameOffset, so the name link survives, while m_ulOffset still holds the
            // position before the sort. Example: IDs added as 0x30, 0x10, 0x20 are written as
            // 0x10, 0x20, 0x30.
            m_listBlockItem.Sort(new Comparison<BlockItem>(CompareBlockItem));


            try
            {
                // Layout: the entry count, then an ID and name table offset pair per entry. The
                // first failing encode stops the loop and its error is returned, leaving a partial
                // table in the buffer.
                if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_listBlockItem.Count, ref byBuf, ref iBufLen)))
                {
                    m_bbBlockItem.Append(byBuf, iBufLen);
                    foreach (BlockItem bi in m_listBlockItem)
                    {
                        // item id
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)bi.m_ulItemID, ref byBuf, ref iBufLen)))
                            break;

                        m_bbBlockItem.Append(byBuf, iBufLen);

                        // block item name table offset
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)bi.m_ulBlockItemNameOffset, ref byBuf, ref iBufLen)))
                            break;
                        m_bbBlockItem.Append(byBuf, iBufLen);
                    }
                }
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                return Error.Fail;
            }
            
            return err;
        }

        /// <summary>
        /// Encodes the count, then per entry a series of tagged choices. Choices 0 (name) and 1
        /// (item offset) are always written. Choice 2 (parameter offset), 4 (relation offset), 5
        /// and 6 (read command offset and count) and 7 and 8 (write command offset and count) are
        /// written only when set. Example: an entry with parameter offset 3 and two read commands
        /// at 5 gives choices 0, 1, 2=3, 5=5 and 6=2. The characteristics record entry has no
        /// parameter offset and only carries choices 0 and 1.
        /// </summary>
        private Error SetBlockItemNameBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                // put the count
                if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)m_listBlockItemName.Count, ref byBuf, ref iBufLen)))
                {
                    Trace(TraceType.Error, "Failed to encode block item name len");
                    return err;
                }

                m_bbBlockItemName.Append(byBuf, iBufLen);
                foreach (BlockItemName bin in m_listBlockItemName)
                {
                    // name
                    err = EncodeChoice(0, bin.m_ulName, ref m_bbBlockItemName);                    
                    // If the name or the item offset fails, control skips this block and reaches
                    // the second trace. If a later choice fails, the first trace runs. Either way
                    // the loop stops and err carries the failure out.
                    if ((Error.Ok == err) && (Error.Ok == (err = EncodeChoice(1, bin.m_ulItemOffset, ref m_bbBlockItemName))))
                    {
                        if (bin.m_ulParamOffset != 0xFFFFFFFF)
                            err = EncodeChoice(2, bin.m_ulParamOffset, ref m_bbBlockItemName);


                        if ((Error.Ok == err) && (bin.m_ulRelOffset != 0xFFFFFFFF))
                            err = EncodeChoice(4, bin.m_ulRelOffset, ref m_bbBlockItemName);

                        // block item name table fields 5-8 are only used for commands
                        if ((Error.Ok == err) && (bin.m_ulReadCmdOffset != 0xFFFFFFFF))
                            err = EncodeChoice(5, bin.m_ulReadCmdOffset, ref m_bbBlockItemName);

                        if ((Error.Ok == err) && (bin.m_ulReadCmdCount != 0))
                            err = EncodeChoice(6, bin.m_ulReadCmdCount, ref m_bbBlockItemName);

                        if ((Error.Ok == err) && (bin.m_ulWriteCmdOffset != 0xFFFFFFFF))
                            err = EncodeChoice(7, bin.m_ulWriteCmdOffset, ref m_bbBlockItemName);

                        if ((Error.Ok == err) && (bin.m_ulWriteCmdCount != 0))
                            err = EncodeChoice(8, bin.m_ulWriteCmdCount, ref m_bbBlockItemName);

                        if (Error.Ok == err)
                            continue;

                        Trace(TraceType.Error, "Encode choice failure: " + bin.m_io.Name);
                        break;
                    }

                    Trace(TraceType.Error, "Failed to encode Block Item Name - name/item offset: " + bin.m_io.Name);
                    break;
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Encodes the parameter table like the block item name table: the count, then per entry
        /// choice 0 with the block item name offset, and choices 1 to 9 only for fields that hold
        /// something. Example: a plain variable usually gives choices 0, 7, 8 and 9; a record with
        /// members gives 0, 1 and 2. An array gives 0, 5 and, when its element type was found, 6 to
        /// 9, plus 3 and 4 once relations name its elements.
        /// </summary>
        private Error  SetParameterBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                // put the count
                if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)m_listParameter.Count, ref byBuf, ref iBufLen)))
                {
                    Trace(TraceType.Error, "Failed to encode block item name len");
                    return err;
                }

                m_bbParameter.Append(byBuf, iBufLen);
                foreach (Parameter p in m_listParameter)
                {
                    if (Error.Ok == (err = EncodeChoice(0, p.m_ulBlockItemNameOffset, ref m_bbParameter)))
                    {
                        if (p.m_ulParamMemOffset != 0xFFFFFFFF)
                            err = EncodeChoice(1, p.m_ulParamMemOffset, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulParamMemCount != 0))
                            err = EncodeChoice(2, p.m_ulParamMemCount, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulElemOffset != 0xFFFFFFFF))
                            err = EncodeChoice(3, p.m_ulElemOffset, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulElemCount != 0))
                            err = EncodeChoice(4, p.m_ulElemCount, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulElemMaxCount != 0))
                            err = EncodeChoice(5, p.m_ulElemMaxCount, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulValArrayItemOffset != 0xFFFFFFFF))
                            err = EncodeChoice(6, p.m_ulValArrayItemOffset, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulParamType != 0xFFFFFFFFFFFFFFFF))
                            err = EncodeChoice(7, p.m_ulParamType, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulParamSize != 0))
                            err = EncodeChoice(8, p.m_ulParamSize, ref m_bbParameter);

                        if ((Error.Ok == err) && (p.m_ulParamClass != 0))
                            err = EncodeChoice(9, p.m_ulParamClass, ref m_bbParameter);

                        if (Error.Ok == err)
                            continue;

                        Trace(TraceType.Error, "Failed to encode choice in parameter table.");
                        break;
                    }

                    Trace(TraceType.Error, "Failed to encode block item name offset in parameter table.");
                    break;
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Writes the count, then five plain integers per member in this order: item offset,
        /// relation offset, size, type and class. No field is optional, so an unset relation offset
        /// is written as 0xFFFFFFFF. The first failing encode stops the loop.
        /// </summary>
        private Error SetParameterMemberBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)m_listParameterMember.Count, ref byBuf, ref iBufLen)))
                {
                    Trace(TraceType.Error, "Failed to encode parameter member len");
                    return err;
                }
                m_bbParamMember.Append(byBuf, iBufLen);
                foreach (ParameterMember pm in m_listParameterMember)
                {
                    // item offset
                    if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pm.m_ulItemOffset, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode item offset: " + pm.m_io.Name);
                        break;
                    }
                    
                    m_bbParamMember.Append(byBuf, iBufLen);

                    // relation offset
                    if (Error.Ok != (err = UtilityBase.EncodeInteger(pm.m_ulRelOffset, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode relation offset: " + pm.m_io.Name);
                        break;
                    }
                    
                    m_bbParamMember.Append(byBuf, iBufLen);
                    
                    // size
                    if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pm.m_ulMemSize, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode size: " + pm.m_io.Name);
                        break;
                    }
                    
                    m_bbParamMember.Append(byBuf, iBufLen);

                    //type                                   
                    if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pm.m_ulMemType, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode type: " + pm.m_io.Name);
                        break;
                    }
                    
                    m_bbParamMember.Append(byBuf, iBufLen);

                    // class
                    if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pm.m_ulMemClass, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode class: " + pm.m_io.Name);
                        break;
                    }
                    
                    m_bbParamMember.Append(byBuf, iBufLen);                    
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Writes the count, then each member's symbol ID and its index within its record, in the
        /// order SetParameterMemberNameTable collected them.
        /// </summary>
        private Error SetParameterMemberNameBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)m_listParameterMemberName.Count, ref byBuf, ref iBufLen)))
                {
                    Trace(TraceType.Error, "Failed to encode parameter member name len");
                    return err;
                }
                m_bbParamMemberName.Append(byBuf, iBufLen);
                foreach (ParameterMemberName pmn in m_listParameterMemberName)
                {
                    // name
                    if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pmn.m_ulDDMemID, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode member id");
                        break;
                    }

                    m_bbParamMemberName.Append(byBuf, iBufLen);

                    // index
                    if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pmn.m_ulParamMemSubIndex, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode sub offset");
                        break;
                    }
                    
                    m_bbParamMemberName.Append(byBuf, iBufLen);                                                                        
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Writes the count, then each element's array index and relation offset. Elements appear
        /// in the order relations first named them, so the table is not sorted by index.
        /// </summary>
        private Error SetParameterElementBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                // put the count
                if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)m_listParameterElement.Count, ref byBuf, ref iBufLen)))
                {
                    Trace(TraceType.Error, "Failed to encode parameter element len");
                    return err;
                }
                m_bbParamElement.Append(byBuf, iBufLen);
                foreach (ParameterElement pe in m_listParameterElement)
                {
                    // sub index
                    if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pe.m_ulParamSubIdx, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode sub index");
                        break;
                    }
                    
                    m_bbParamElement.Append(byBuf, iBufLen);

                    // relation offset
                    if (Error.Ok != (err = UtilityBase.EncodeInteger(pe.m_ulRelOffset, ref byBuf, ref iBufLen)))
                    {
                        Trace(TraceType.Error, "Failed to encode relation offset");
                        break;
                    }
                    
                    m_bbParamElement.Append(byBuf, iBufLen);                    
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Writes the count, then per characteristics member its item index, type, size, class and
        /// relation offset. This field order differs from the parameter member table, where the
        /// relation offset comes second.
        /// </summary>
        private Error SetCharacteristicsMemberBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                // put the count
                if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_listCharacterMember.Count, ref byBuf, ref iBufLen)))
                {
                    m_bbCharMember.Append(byBuf, iBufLen);
                    foreach (CharacterMember cm in m_listCharacterMember)
                    {
                        // item index
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)cm.m_ulItemIdx, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode item index: " + cm.m_io.Name);
                            break;
                        }
                        
                        m_bbCharMember.Append(byBuf, iBufLen);

                        // type                                   
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)cm.m_ulType, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode item index: " + cm.m_io.Name);
                            break;
                        }
                        
                        m_bbCharMember.Append(byBuf, iBufLen);

                        // size
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)cm.m_ulSize, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode size: " + cm.m_io.Name);
                            break;
                        }
                        
                        m_bbCharMember.Append(byBuf, iBufLen); 

                        //class
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)cm.m_ulClass, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode class: " + cm.m_io.Name);
                            break;
                        }
                        
                        m_bbCharMember.Append(byBuf, iBufLen); 

                        // relation
                        if (Error.Ok != (err = UtilityBase.EncodeInteger(cm.m_ulRelationOffset, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode relation: " + cm.m_io.Name);
                            break;
                        }
                        
                        m_bbCharMember.Append(byBuf, iBufLen); 
                    }
                }
                else
                {
                    Trace(TraceType.Error, "Failed to encode count");
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Built from the same list as the member table, so both have the same count and row order.
        /// Per member it writes the member's own symbol ID and its index in the record.
        /// </summary>
        private Error SetCharacteristicsMemberNameBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                // put the count
                if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_listCharacterMember.Count, ref byBuf, ref iBufLen)))
                {
                    m_bbCharMemberName.Append(byBuf, iBufLen);
                    foreach (CharacterMember cm in m_listCharacterMember)
                    {
                        // name
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)cm.m_ulName, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode symbol id: " + cm.m_io.Name);
                            break;
                        }
                        
                        m_bbCharMemberName.Append(byBuf, iBufLen);

                        // item index
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)cm.m_ulIdx, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode item index: " + cm.m_io.Name);
                            break;
                        }
                        
                        m_bbCharMemberName.Append(byBuf, iBufLen);                        
                    }
                }
                else
                {
                    Trace(TraceType.Error, "Failed to encode count");
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Writes the count, then per relation the write-as-one item offset, unit item offset,
        /// update offset, update count and unit count. Unset offsets are written as 0xFFFFFFFF,
        /// while a count holding the 64 bit all-ones value is written as 0 instead.
        /// </summary>
        private Error SetRelationBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                // put the count
                if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_listRelation.Count, ref byBuf, ref iBufLen)))
                {
                    m_bbRelation.Append(byBuf, iBufLen);
                    foreach (Relation r in m_listRelation)
                    {
                        // waoidx
                        if (Error.Ok != (err = UtilityBase.EncodeInteger(r.m_ulWAOItemOffset, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode WAO index");
                            break;
                        }
                        
                        m_bbRelation.Append(byBuf, iBufLen);

                        // unitidx
                        if (Error.Ok != (err = UtilityBase.EncodeInteger(r.m_ulUnitItemOffset, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode unit item");
                            break;
                        }
                        
                        m_bbRelation.Append(byBuf, iBufLen);

                        // update index
                        if (Error.Ok != (err = UtilityBase.EncodeInteger(r.m_ulUpdateOffset, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode update index");
                            break;
                        }
                        
                        m_bbRelation.Append(byBuf, iBufLen);

                        // update count
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)(r.m_ulUpdateCount == 0xFFFFFFFFFFFFFFFF ? 0 : r.m_ulUpdateCount), ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode update count");
                            break;
                        }
                        
                        m_bbRelation.Append(byBuf, iBufLen);

                        // unit count
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)(r.m_ulUnitCount == 0xFFFFFFFFFFFFFFFF ? 0 : r.m_ulUnitCount), ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode unit count");
                            break;
                        }
                        
                        m_bbRelation.Append(byBuf, iBufLen);
                    }
                }
                else
                {
                    Trace(TraceType.Error, "Failed to encode count");
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Writes the count, then per update the variable item offset, the operational reference
        /// offset and the sub index. Rows follow list order, which AddEntryToUpdateTable has
        /// grouped by relation. A failing count encode returns its error without a trace.
        /// </summary>
        private Error SetUpdateBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_listUpdate.Count, ref byBuf, ref iBufLen)))
                {
                    m_bbUpdate.Append(byBuf, iBufLen);
                    foreach (Update u in m_listUpdate)
                    {
                        // var index
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)u.m_ulVarItemOffset, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode variable item offset");
                            break;
                        }
                        
                        m_bbUpdate.Append(byBuf, iBufLen);

                        // reference idx
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)u.m_ulOpRefItemOffset, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode op reference offset");
                            break;
                        }
                        
                        m_bbUpdate.Append(byBuf, iBufLen);

                        // sub index
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)u.m_ulSubIdx, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode sub index");
                            break;
                        }
                        
                        m_bbUpdate.Append(byBuf, iBufLen);
                    }
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Writes the count, then per row the sub index, command item ID, transaction number,
        /// weight and the size of its nested list, followed by an item ID and index pair for each
        /// nested entry. Example: a scalar's read command is written with sub index 0xFFFFFFFF,
        /// since -1 was stored in a ulong and the uint cast keeps its low 32 bits.
        /// </summary>
        private Error SetParamCommandBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_listParameterCommand.Count, ref byBuf, ref iBufLen)))
                {
                    m_bbParamCommand.Append(byBuf, iBufLen);
                    foreach (ParameterCommand pc in m_listParameterCommand)
                    {
                        // sub index
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pc.m_ulSubIdx, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode sub index");
                            break;
                        }
                        
                        m_bbParamCommand.Append(byBuf, iBufLen);

                        // item id
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pc.m_ulCmdItemID, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode command item id");
                            break;
                        }
                        
                        m_bbParamCommand.Append(byBuf, iBufLen);

                        // trans #
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pc.m_ulTransactionNum, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode transaction number");
                            break;
                        }
                        
                        m_bbParamCommand.Append(byBuf, iBufLen);

                        // weight
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pc.m_ulWeight, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode weight");
                            break;
                        }
                        
                        m_bbParamCommand.Append(byBuf, iBufLen);

                        // count
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pc.m_list.Count, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode number of index");
                            break;
                        }
                        
                        m_bbParamCommand.Append(byBuf, iBufLen);
                        // A failing nested encode only leaves this inner loop; the outer loop goes
                        // on with the next row.
                        foreach (ParameterCommandItem pci in pc.m_list)
                        {
                            // item id
                            if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pci.m_ulItemID, ref byBuf, ref iBufLen)))
                            {
                                Trace(TraceType.Error, "Failed to encode param command item id");
                                break;
                            }
                            
                            m_bbParamCommand.Append(byBuf, iBufLen);

                            // idx
                            if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)pci.m_ulIdx, ref byBuf, ref iBufLen)))
                            {
                                Trace(TraceType.Error, "Failed to encode param command item index");
                                break;
                            }
                            
                            m_bbParamCommand.Append(byBuf, iBufLen);
                        }
                    }
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        private Error SetCriticalParameterBuffer()
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;
                // Writes the count, then every stored symbol ID. The IDs come out in the
                // underlying table's enumeration order, which need not match the order of the
                // AddCriticalParameter calls.
                if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_htCriticalParameter.Count(), ref byBuf, ref iBufLen)))
                {
                    m_bbCriticalParam.Append(byBuf, iBufLen);
                    IDictionaryEnumerator dict = m_htCriticalParameter.GetHashtable().GetEnumerator();
                    while (dict.MoveNext())
                    {
                        // parameter symbol id
                        if (Error.Ok != (err = UtilityBase.EncodeInteger((uint)dict.Key, ref byBuf, ref iBufLen)))
                        {
                            Trace(TraceType.Error, "Failed to encode critical parameter symbol");
                            break;
                        }

                        m_bbCriticalParam.Append(byBuf, iBufLen);
                    }
                }
                else
                {
                    Trace(TraceType.Error, "Failed to encode critical parameter count");
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// This helper function is used during block directory table generation
        /// </summary>
        /// <param name="iIdx">the index to be encoded</param>
        /// <param name="ulValue"></param>
        /// <param name="bb"></param>
        /// <returns></returns>
        private Error EncodeChoice(int iIdx, UInt64 ulValue, ref ByteBuilder bb)
        {
            try
            {
                byte[] byBuf = null;
                int iBufLen = 0; 
                Error err = Error.Ok;

                // encode the index
                if (Error.Ok == (err = UtilityBase.EncodeTag(iIdx, TagEnums.TagType.Implicit, 0, ref byBuf, ref iBufLen)))
                {
                    bb.Append(byBuf, iBufLen);
                    if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)ulValue, ref byBuf, ref iBufLen)))
                    {
                        bb.Append(byBuf, iBufLen);
                    }
                    else
                    {
                        Trace(TraceType.Error, "Encode value failure");
                    }
                }
                else
                {
                    Trace(TraceType.Error, "Encode tag failure");
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// This method is responsible for initializing the directory tables
        /// </summary>
        /// <returns></returns>
        private Error InitTableData()
        {
            // Starts as Error.Fail so that a caught exception reports failure.
            Error err = Error.Fail;
            try
            {
                // The conditions short-circuit, so the first failing step skips the rest.
                // InitItemTable has to lead, because the characteristics member table resolves
                // references through the name lookup and the item indices it builds.
                if ((Error.Ok != (err = InitItemTable())) ||
                    (Error.Ok != (err = InitParameterCommandTable())) ||
                    (Error.Ok != (err = InitCharacteristicsMemberTable())) ||                    
                    (Error.Ok != (err = InitImageTable())))
                    err = Error.Fail;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return err;
        }
        /// <summary>
        /// method to build all block directory tables
        /// </summary>        
        private Error SetBlockDirectoryData()
        {
            try
            {
                // Restarts parameter numbering so names begin at PARAM1 again.
                m_iNextParamIdx = 0;

                ItemObject.ItemType ot;
                // build pass
                SortedList list = this.Tokenizer.ItemMgr.ItemsBySymbolID;                
                // Walks items in ascending symbol ID order, the same order InitItemTable used, so
                // parameters are numbered in symbol ID order.
                for (int i = 0; i < list.Count; i++)
                {
                    ItemObject io = (ItemObject)list.GetByIndex(i);

                    ot = io.Type;

                    // Only non-generated variables and records become parameters, while arrays
                    // always do. Generated items keep their item table rows but get no block item
                    // name or parameter entry here.
                    if ((ot == ItemObject.ItemType.Variable && ((VARIABLE)io).Generated == false) ||
                        (ot == ItemObject.ItemType.Record && ((RECORD)io).Generated == false) ||
                        (ot == ItemObject.ItemType.Array))
                    {
                        if (Error.Ok == SetParameterID(io))
                        {
                            // The new entries are appended only at the end of this pass, so the
                            // current list counts are the positions they will take. Example: with
                            // the characteristics entry and two parameters already present, this
                            // block item name gets position 3 and its parameter position 2.
                            BlockItemName bin = new BlockItemName();
                            BlockItem bi = new BlockItem();
                            
                            bin.m_ulName = io.ParameterID;
                            bin.m_ulBlockItemNameTableOffset = (ulong) m_listBlockItemName.Count;
                            bin.m_ulParamOffset = (uint) m_listParameter.Count;
                            bin.m_ulItemOffset = io.ItemTableIndex;
                            bin.m_io = io;

                            // The block item points at the same name position as bin.
                            bi.m_ulBlockItemNameOffset = (ulong) m_listBlockItemName.Count;
                            bi.m_ulItemID = io.Item.Ext.SymbolData.ID;
                            bi.m_ulOffset = (ulong)m_listBlockItem.Count;

                            // put only in the parameter table attributes that are only
                            // applicable, the rest of the fields will be set to -1

                            Parameter param = new Parameter();

                            // A variable describes itself: its own size, subtype and class.
                            if (ot == ItemObject.ItemType.Variable)
                            {
                                param.m_ulParamSize = io.TypeSize;
                                param.m_ulParamType = (ulong)io.Item.Ext.SubType;                                                                    
                                param.m_ulParamClass = io.Class;
                            }
                            else if (ot == ItemObject.ItemType.Array)
                            {
                                param.m_ulElemMaxCount = io.TypeSize;
                                ItemObject ioTemp;
                                if ((ioTemp = m_htNameToObj.Get(((ARRAY)io).TypeReference)) != null)
                                {
                                    param.m_ulParamSize = ioTemp.TypeSize;
                                    param.m_ulParamType = (ulong) ioTemp.Item.Ext.SubType;                                          
                                    param.m_ulParamClass = ioTemp.Class;
                                    param.m_ulValArrayItemOffset = (uint) ioTemp.ItemTableIndex;
                                }
                            }
                            else if (ot == ItemObject.ItemType.Record)
                            {
                                try
                                {
                                    THashtable<string, MEMBER> htMembers = ((RECORD)io).Members;
                                    if (htMembers.Count() > 0)
                                    {
                                        param.m_ulParamMemCount = (ulong)htMembers.Count();
                                        param.m_ulParamMemOffset = (uint)m_listParameterMember.Count;
                                        System.Collections.IEnumerator enumMembers = ((RECORD)io).MemberList.GetEnumerator();
                                        MEMBER m = null;
                                        while (enumMembers.MoveNext())
                                        {
                                            m = enumMembers.Current as MEMBER;
                                            ParameterMember pm = new ParameterMember();
                                            ItemObject ioTemp;
                                            // find the item object of the item object reference
                                            if ((ioTemp = m_htNameToObj.Get(m.Reference)) != null)
                                            {
                                                pm.m_ulItemOffset = ioTemp.ItemTableIndex;
                                                pm.m_ulMemClass = ioTemp.Class;
                                                pm.m_ulMemType = (ulong)ioTemp.Item.Ext.SubType;
                                                pm.m_ulMemSize = ioTemp.TypeSize;
                                                pm.m_io = m;
                                                pm.m_ulOffset = (ulong)m_listParameterMember.Count;

                                                m_listParameterMember.Add(pm);
                                                AddParameterMember(((RECORD)io).Name, m.Name, ref pm);

                                            }
                                        }
                                    }
                                    else
                                    {
                                        Trace(TraceType.Warning, "No members found for: " + io.Item.Ext.SymbolData.Name);                                        
                                    }
                                }
                                catch (System.SystemException e)
                                {
                                    Trace(TraceType.Error, e.Message);
                                    return Error.Fail;
                                }
                            }

                            // Commands and relations are handled before the entries are appended,
                            // because they fill fields of bin and param and may append element,
                            // member, relation and update entries of their own.
                            if (Error.Ok != UpdateCommand(io, ref bin) ||
                                Error.Ok != UpdateRelated(io, ref bin, ref param))
                            {
                                Trace(TraceType.Error, "UpdateCommand/UpdateRelated failure");
                                return Error.Fail;
                            }

                            // The position bin is about to take in the block item name list.
                            param.m_ulBlockItemNameOffset = (uint) m_listBlockItemName.Count;
                            // SetParameterID has already added io to m_listParams, so this value is
                            // the parameter's position plus one. Example: the first parameter gets
                            // 1.
                            param.m_ulOffset = (ulong) m_listParams.Count;
                            m_listParameter.Add(param);
                            m_listBlockItemName.Add(bin);
                            m_listBlockItem.Add(bi);
                        }
                        else
                        {
                            Trace(TraceType.Error, "Failed to set parameter id for: " + io.Item.Ext.SymbolData.Name);
                            return Error.Fail;
                        }
                    }
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        private Error SetParameterMemberNameTable()
        {
            try
            {
                // Lists every member of every non-generated record, in the order of the item
                // manager's record list and of each record's MemberList; positions are assigned as
                // entries are appended.
                List<ItemObject> objList = this.Tokenizer.ItemMgr.Items[(int)ItemObject.ItemType.Record];
                List<MEMBER> mems;
                ParameterMemberName pmn;
                foreach (ItemObject io in objList)
                {
                    if (io.Generated == true)
                        continue;

                    mems = ((RECORD)io).MemberList;
                    foreach (MEMBER m in mems)
                    {
                        pmn = new ParameterMemberName();
                        pmn.m_ulDDMemID = m.SymbolID;
                        pmn.m_ulParamMemSubIndex = (ulong)m.MemberIndex;
                        pmn.m_ulOffset = (ulong)m_listParameterMemberName.Count;
                        m_listParameterMemberName.Add(pmn);
                    }
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// responsible for building the command to param map table using the unique item idx within the table
        /// </summary>
        /// <param name="io"></param>
        /// <returns></returns>
        private Error UpdateCommand(ItemObject io, ref BlockItemName bin)
        {
            try
            {
                // Commands are looked up under keys made from this item's symbol ID and an element
                // index. Arrays try -1 and every index from 0 to TypeSize - 1, while variables and
                // records try only -1. Example: an array of TypeSize 3 checks the keys for -1, 0,
                // 1 and 2.
                uint iID = io.Item.Ext.SymbolData.ID;
                int iLoopLen = 0;
                switch (io.Type)
                {
                    case ItemObject.ItemType.Array:
                        ARRAY arr = io as ARRAY;
                        iLoopLen = (int) arr.TypeSize;
                        break;                
                    case ItemObject.ItemType.Variable:                    
                        break;
                    case ItemObject.ItemType.Record:
                        break;
                    default:
                        break;
                }

                string sKey;
                List<COMMAND> cmds;
                // build the read related commands
                ulong ulRdCnt = 0;
                // The read pass covers all keys before the write pass starts, so this parameter's
                // reads form one run and its writes another.
                for (int k=-1; k < iLoopLen; k++)
                {
                    // form the "key"
                    sKey = string.Format("{0}:{1}", iID, k);
                    // A key with no list, or with an empty one, adds nothing.
                    if ((cmds = m_htParamToCommandList[sKey] as List<COMMAND>) != null && (cmds.Count > 0))
                    {
                        foreach (COMMAND cmd in cmds)
                        {
                            if (cmd.OpType == COMMAND.Operation.READ)
                            {
                                ulRdCnt++;
                                ParameterCommand pc = new ParameterCommand();
                                pc.m_ulOffset = (ulong) m_listParameterCommand.Count;
                                pc.m_ulCmdItemID = cmd.SymbolID;
                                pc.m_ulSubIdx = (ulong)k; // -1
                                // Every entry made here gets transaction number 0 and weight 10.
                                pc.m_ulTransactionNum = 0;
                                pc.m_ulWeight = 10;
                                m_listParameterCommand.Add(pc);
                            }
                        }
                    }
                }

                if (ulRdCnt > 0)
                {
                    // The run just appended ends at the end of the list, so it starts at the count
                    // minus the run length. Example: 7 entries after adding 2 reads gives offset 5
                    // and count 2.
                    bin.m_ulReadCmdOffset = (uint)(m_listParameterCommand.Count - (int)ulRdCnt);
                    bin.m_ulReadCmdCount = ulRdCnt;
                }

                ulong ulWrCnt = 0;
                // build the write related commands
                for (int k = -1; k < iLoopLen; k++)
                {
                    // form the "key"
                    sKey = string.Format("{0}:{1}", iID, k);
                    if ((cmds = m_htParamToCommandList[sKey] as List<COMMAND>) != null && (cmds.Count > 0))
                    {
                        foreach (COMMAND cmd in cmds)
                        {
                            if (cmd.OpType == COMMAND.Operation.WRITE)
                            {
                                ulWrCnt++;
                                ParameterCommand pc = new ParameterCommand();
                                pc.m_ulOffset = (ulong) m_listParameterCommand.Count;
                                pc.m_ulCmdItemID = cmd.SymbolID;
                                pc.m_ulSubIdx = (ulong)k; // -1
                                pc.m_ulTransactionNum = 0;
                                pc.m_ulWeight = 10;
                                m_listParameterCommand.Add(pc);
                            }
                        }
                    }
                }

                if (ulWrCnt > 0)
                {
                    // Same calculation for the write run. With no commands the offsets stay
                    // 0xFFFFFFFF and the counts 0, so SetBlockItemNameBuffer leaves those choices
                    // out.
                    bin.m_ulWriteCmdOffset = (uint)(m_listParameterCommand.Count - (int)ulWrCnt);
                    bin.m_ulWriteCmdCount = ulWrCnt;
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// updates the WAO for variables and agregates, the unit relation tables and the refresh relation if the references
        /// pertaining to a given object
        /// </summary>
        /// <param name="io"></param>
        /// <returns></returns>
        private Error UpdateRelated(ItemObject io, ref BlockItemName bin, ref Parameter param)
        {
            try
            {
                // Runs the unit left side, unit right side, refresh and write-as-one passes in
                // that order and stops at the first failure. Each pass may give relation offsets
                // to bin, to param or to their element and member entries.
                if((Error.Ok != UpdateUnitRelated(io, ref bin, ref param)) ||
                    (Error.Ok != UpdateUnitRightRelated(io, ref bin, ref param)) ||
                    (Error.Ok != UpdateRefreshRelated(io, ref bin, ref param)) ||
                    (Error.Ok != UpdateWAORelated(io, ref bin, ref param)))
                    return Error.Fail;

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// This method parses the COMMAND ITEM OBJECTS in the item mgr and extracts all the referenced parameters (their item object) This method populates the command to
        /// parameter object hashtable
        /// </summary>
        /// <returns></returns>
        private Error InitParameterCommandTable()
        {
            // Any bad reference sets the result to Error.Fail, but the scan goes on, so every
            // unresolved name in every command is traced in one run.
            Error err = Error.Ok;
            try
            {
                List<ItemObject> listItemObj = this.Tokenizer.ItemMgr.Items[(int)ItemObject.ItemType.Command];

                string sKey;
                int iLen;
                string sItemName;
                int iElemIdx;
                SymbolMgr.SymbolData sd;
                foreach (ItemObject io in listItemObj)
                {
                    COMMAND cmd = io as COMMAND;
                    foreach (string sParamName in cmd.Parameters)
                    {
                        iElemIdx = -1;
                        sd = null;
                        iLen = sParamName.Length;
                        try
                        {

                            // A trailing ']' marks an indexed reference. Example: "flow[3]" gives
                            // item "flow" and iElemIdx 3. An empty name makes iLen - 1 equal -1,
                            // so the indexer throws. A non-numeric index makes Convert throw. Both
                            // are caught below and logged per reference.
                            if (sParamName[iLen - 1] == ']')
                            {
                                int iPos = sParamName.LastIndexOf('[');

                                sItemName = sParamName.Substring(0, iPos);
                                iElemIdx = Convert.ToInt32(sParamName.Substring(iPos + 1, iLen - iPos - 2));
                            }
                            else
                            {
                                sItemName = sParamName;
                                iElemIdx = -1;
                            }
                            // The symbol data is looked up by the item name without its index.
                            this.Tokenizer.SymbolMgr.GetDataByItemName(sItemName, out sd);
                        }
                        catch (System.SystemException e)
                        {
                            Trace(TraceType.Error, "Parameter lookup failure for \"" + sParamName + "\" in COMMAND \"" + cmd.Name + "\": " + e.Message);
                            err = Error.Fail;
                            continue;
                        }

                        // A null sd is treated as a name the symbol manager does not know.
                        if (sd == null)
                        {
                            Trace(TraceType.Error, "Can not find the referenced parameter: \"" + sParamName + "\" in COMMAND \"" + cmd.Name + "\"");
                            err = Error.Fail;
                            continue;
                        }

                        // form the "key"
                        sKey = string.Format("{0}:{1}", sd.ID, iElemIdx);
                        // have to add to the list
                        try
                        {
                            // The Hashtable indexer returns null for a missing key, so the first
                            // reference to a key makes Add throw and the catch creates the list.
                            // Example: "flow" used by two commands creates its list on the first
                            // and appends to it on the second.
                            List<COMMAND> cmdList = m_htParamToCommandList[sKey] as List<COMMAND>;
                            cmdList.Add(cmd);
                        }
                        catch
                        {
                            // create a new list
                            List<COMMAND> cmdList = new List<COMMAND>();
                            cmdList.Add(cmd);
                            m_htParamToCommandList.Add(sKey, cmdList);
                        }
                    }
                }

                return err;                
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        private Error ProcessGeneratedItems()
        {
            Error err = Error.Ok;
            try
            {
                // Creates the generated objects in a chain where each step runs only if the
                // previous one returned Error.Ok, and err keeps the first failure. The block is
                // initialized first, then the characteristics record, then the generated
                // variables; after that the block's XML is generated and processed. Any exception,
                // not only system ones, is caught and reported as a failure.
                m_blkA = new BlockA();
                if (Error.Ok == (err = m_blkA.Initialize(this.Tokenizer)))
                {
                    m_charRecord = new CharacteristicsRecord();
                    if (Error.Ok == (err = m_charRecord.Initialize(this.Tokenizer)))
                    {
                        if (Error.Ok == (err = VARIABLE.CreateGeneratedVariables(out m_listGeneratedVARs)))
                        {
                            if (Error.Ok == (err = m_blkA.GenerateBlockAXml()))
                            {
                                err = m_blkA.ProcessItem();
                            }
                        }
                    }
                }
              }
            catch (Exception e)
            {
                Trace(TraceType.Error, "Fail to generate items. " + e.Message);
                err = Error.Fail;
            }

            return err;
        }

        /// <summary>
        /// build the item table
        /// </summary>
        /// <returns></returns>
        private Error InitItemTable()
        {
            try
            {
                // build pass
                SortedList list = this.Tokenizer.ItemMgr.ItemsBySymbolID;
                int i;
                for (i = 0; i < list.Count; i++)
                {
                    ItemObject io = (ItemObject)list.GetByIndex(i);
                    if (io.Type != ItemObject.ItemType.Unknown)
                    {
                        if (io != null && io.Item != null)
                        {
                            // An Unknown item gets no row but still uses up its number, so the
                            // indices match positions in the sorted list, not in m_listItem.
                            io.ItemTableIndex = (ulong)i;
                            m_listItem.Add(io);
                            m_htNameToObj.Add(io.Item.Ext.SymbolData.Name, io);
                            if (io.IsLocal == true)
                            {                                
                                m_listLocalVars.Add(new LocalVariable(io));
                            }
                        }
                        else
                        {
                            Trace(TraceType.Error, io.Type.ToString() + " object is null");
                            return Error.Fail;
                        }
                    }
                }

                // build the block item name entry for _GEN_BLOCK object
                // add the _GEN_BLOCK object to the item table
                m_blkA.ItemTableIndex = (ulong)i++;
                // After the loop, i equals the sorted list's count, so the generated block, the
                // characteristics record and the generated variables take the next indices in that
                // order. Example: with 10 sorted items they get 10, 11 and then 12 onward.
                m_listItem.Add(m_blkA);
                // The block goes straight into the item manager's block list, while the record and
                // the variables below go through AddItem.
                this.Tokenizer.ItemMgr.Items[(int)ItemObject.ItemType.Block].Add(m_blkA);
                m_htNameToObj.Add(m_blkA.Item.Ext.SymbolData.Name, m_blkA);

                // add the _GEN_BLOCK_CHAR_REC member record 
                m_charRecord.ItemTableIndex = (ulong)i++;
                m_listItem.Add(m_charRecord);
                // The block records where the characteristics record sits in the item table;
                // WriteBlockTable prints this value.
                m_blkA.CharRecItemTblOffset = m_charRecord.ItemTableIndex;
                this.Tokenizer.ItemMgr.AddItem(m_charRecord);
                m_htNameToObj.Add(m_charRecord.Item.Ext.SymbolData.Name, m_charRecord);


                foreach (VARIABLE v in m_listGeneratedVARs)
                {
                    v.ItemTableIndex = (ulong)i++;
                    m_listItem.Add(v);
                    this.Tokenizer.ItemMgr.AddItem(v);
                    m_htNameToObj.Add(v.Item.Ext.SymbolData.Name, v);
                }

                // store off the block item name index for the CHAR_REC block item name
                BlockItemName bin = new BlockItemName();
                // The characteristics record gets the first block item name and block item
                // entries, both with name table position 0 and no parameter offset. Because this
                // runs before SetBlockDirectoryData, every parameter's block item name sits one
                // position after its parameter entry.
                BlockItem bi = new BlockItem();

                bin.m_ulName = 0; // index to block A name/string dictionary index
                bin.m_ulItemOffset = m_charRecord.ItemTableIndex;
                bin.m_ulParamOffset = 0xFFFFFFFF;
                bin.m_ulBlockItemNameTableOffset = 0;
                bin.m_io = m_charRecord;

                bi.m_ulBlockItemNameOffset = 0;
                bi.m_ulItemID = m_charRecord.Item.Ext.SymbolData.ID;
                bi.m_ulOffset = (ulong)m_listBlockItem.Count;
                m_listBlockItemName.Add(bin);
                m_listBlockItem.Add(bi);

                return Error.Ok;                    
                }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
                return Error.Fail;
            }

        private Error InitCharacteristicsMemberTable()
        {
            try
            {                
                // Resolves each member of the characteristics record by its Reference. An
                // unresolved reference leaves cm.m_io null, the next access throws, and the catch
                // reports the whole table as failed.
                foreach (MEMBER m in m_charRecord.MemberList)
                {
                    CharacterMember cm = new CharacterMember();
                    cm.m_io = m_htNameToObj.Get(m.Reference);
                    cm.m_ulIdx = (ulong)m.MemberIndex;
                    cm.m_ulRelationOffset = 0xFFFFFFFF; // no relation
                    cm.m_ulSize = cm.m_io.TypeSize;
                    cm.m_ulType = (ulong)cm.m_io.Item.Ext.SubType;
                    cm.m_ulName = m.Item.Ext.SymbolData.ID;
                    // The item index depends on InitItemTable having already numbered the
                    // referenced item.
                    cm.m_ulItemIdx = cm.m_io.ItemTableIndex;
                    cm.m_ulClass = cm.m_io.Class;

                    m_listCharacterMember.Add(cm);
                }                

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, "Failed to generate characteristics member table. " + e.Message);
                return Error.Fail;
            }            
        }
        
        private Error InitImageTable()
        {
            Error err = Error.Ok;

            XmlDocument doc = this.Tokenizer.SourceXmlDoc;
            try
            {
                // Takes every file element under any image_files element. The first attribute
                // holds the file name and the inner text holds base64 image data. Invalid base64
                // throws a FormatException, which ends the loop and reports failure, with the
                // images read so far left in the list.
                XmlNodeList list = doc.SelectNodes("//image_files//file");                

                if (list != null)
                {
                    foreach (XmlNode node in list)
                    {
                        string fileName = node.Attributes[0].Value;

                        Image image = new Image();
                        image.m_fileName = fileName;
                        // The size is the name's length in characters.
                        image.m_ulFileNameSize = (ulong) fileName.Length;
                        // convert inner text

                        image.m_imageData = Convert.FromBase64String(node.InnerText);

                        image.m_ulImageSize = (ulong) image.m_imageData.Length;

                        m_listImageData.Add(image);
                    }
                }
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, "Error while building image table." + e.Message);
                err =  Error.Fail;
            }
            return err;
        }

        /// <summary>
        /// Set parameter id to the Item object
        /// </summary>
        /// <param name="io"></param>
        /// <returns></returns>
        private Error SetParameterID(ItemObject io)
        {
            uint ulValue;
            Error err = Error.Ok;
            try
            {
                SymbolMgr sym = this.Tokenizer.SymbolMgr;
                // Asks the symbol manager for an ID for the next PARAM name, typed as a member,
                // and stores it on the item. Example: the third item processed asks for PARAM3. On
                // success the item joins m_listParams, whose count SetBlockDirectoryData then uses
                // as the parameter's m_ulOffset.
                if (Error.Ok == sym.GetID("PARAM" + (++m_iNextParamIdx).ToString(), ItemObject.ItemType.Member, out ulValue))
                {

                    // set the parameter id
                    io.ParameterID = ulValue;
                    // put the item in the list of params (for the param table)
                    m_listParams.Add(io);
                    err = Error.Ok;
                    return err;
                }
                else
                { 
                    Trace(TraceType.Error, "Failed to get param symbol");
                }
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        #region Device Directory Buffers
        /// <summary>
        /// This method obtains the device directory data which is the concatenation of all 
        /// directory tables
        /// </summary>
        /// <param name="bb">the resulting data</param>
        /// <returns></returns>
        public Error GetDeviceDirectoryData(ref ByteBuilder bb)
        {
            try
            {
                // Appends the eight device directory buffers in this order: block, item, string
                // literal, dictionary reference, local variable, image, dictionary string and
                // symbol tables. SetDeviceDirectoryBuffers fills them in another order, which does
                // not matter since each goes into its own buffer.
                bb.Append(m_bbBlockName);
                bb.Append(m_bbItem);
                bb.Append(m_bbStrLit);
                bb.Append(m_bbDictRefTableBuffer);
                bb.Append(m_bbLocalVar);
                bb.Append(m_bbImage);
                bb.Append(m_bbDict);
                bb.Append(m_bbSymbol);

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            
            return Error.Fail;
        }

        /// <summary>
        /// This method grabs all the buffers of the Device directory tables
        /// </summary>
        private Error SetDeviceDirectoryBuffers()
        {
            Error err = Error.Ok;
            try
            {
                // Fills each device directory buffer. A failing step marks the result, but the
                // rest still run; an exception of any type returns Error.Fail with a generic
                // trace.
                if (Error.Ok != GetBlockTable(ref m_bbBlockName))
                    err = Error.Fail;

                if (Error.Ok != GetItemTable(ref m_bbItem))
                    err = Error.Fail;

                if (Error.Ok != this.Tokenizer.StringMgr.GetStringTable(ref m_bbStrLit))
                    err = Error.Fail;

                if (Error.Ok != this.Tokenizer.StringMgr.GetDictionaryStringTable(ref m_bbDict))
                    err = Error.Fail;

                if (Error.Ok != GetLocalVariableTable(ref m_bbLocalVar))
                    err = Error.Fail;

                if (Error.Ok != GetImageTable(ref m_bbImage))
                    err = Error.Fail;

                if (Error.Ok != this.Tokenizer.StringMgr.GetDictionaryReferenceTable(ref m_bbDictRefTableBuffer))
                    err = Error.Fail;

                if (Error.Ok != this.Tokenizer.SymbolMgr.GetSymbolTable(ref m_bbSymbol))
                    err = Error.Fail;
            }
            catch
            {
                Trace(TraceType.Error, "Failed to obtain buffer");
                return Error.Fail;
            }

            return err;
        }

        private Error GetItemTable(ref ByteBuilder bb)
        {
            Item item;
            int iObjIdx = 0;

            byte[] byBuf = null;
            int iBufLen = 0;
            try
            {
                // append the item length first
                UtilityBase.EncodeInteger((uint)m_listItem.Count, ref byBuf, ref iBufLen);
                bb.Append(byBuf, iBufLen);
                
                // Rows follow m_listItem. The running m_ulOffset is set on each row, but
                // Item.GetBytes does not encode it.
                foreach (ItemObject io in m_listItem)
                {
                    item = new Item(io);
                    item.m_ulOffset = (ulong)iObjIdx++;                
                    bb.Append(item.GetBytes());
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }


        private Error GetLocalVariableTable(ref ByteBuilder bb)
        {
            byte[] byBuf = null;
            int iBufLen = 0;
            try
            {
                // append the item length first
                UtilityBase.EncodeInteger((uint)m_listLocalVars.Count, ref byBuf, ref iBufLen);
                bb.Append(byBuf, iBufLen);

                foreach (LocalVariable lv in m_listLocalVars)
                {
                    bb.Append(lv.GetBytes());
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }

        private Error GetBlockTable(ref ByteBuilder bb)
        {
            byte[] byBuf = null;
            int iBufLen = 0; 
            Error err = Error.Ok;

            try
            {
                //Note: count is fixed to 1 always            
                if (m_blkA != null)
                {
                    // Writes a one-entry block table. After the count of 1 come the generated
                    // block's symbol ID, its item table index, its Index, the characteristics
                    // record's block item offset and the block directory object index. Each encode
                    // runs only if the previous one succeeded, and the first failure is traced and
                    // returned. With no generated block nothing is written and Error.Ok is
                    // returned.
                    if (Error.Ok == (err = UtilityBase.EncodeInteger(1, ref byBuf, ref iBufLen)))
                    {
                        bb.Append(byBuf, iBufLen);
                        if (Error.Ok == (err = UtilityBase.EncodeInteger(m_blkA.Item.Ext.SymbolData.ID, ref byBuf, ref iBufLen)))
                        {
                            bb.Append(byBuf, iBufLen);
                            if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_blkA.ItemTableIndex, ref byBuf, ref iBufLen)))
                            {
                                bb.Append(byBuf, iBufLen);
                                if (Error.Ok == (err = UtilityBase.EncodeInteger(m_blkA.Index, ref byBuf, ref iBufLen)))
                                {
                                    bb.Append(byBuf, iBufLen);
                                    if (Error.Ok == (err = UtilityBase.EncodeInteger((uint)m_charRecord.CharRecBlkItemOffset, ref byBuf, ref iBufLen)))
                                    {
                                        bb.Append(byBuf, iBufLen);
                                        if (Error.Ok == (err = UtilityBase.EncodeInteger(GlobalDefines.BLOCK_DIR_OBJ_INDEX,
                                                                                                                            ref byBuf, ref iBufLen)))
                                        {
                                            bb.Append(byBuf, iBufLen);
                                        }
                                        else
                                        {
                                            Trace(TraceType.Error, "Failed to encode blcok directory object index.");
                                        }
                                    }
                                    else
                                    {
                                        Trace(TraceType.Error, "Failed to encode characteristics record item offset");
                                    }
                                }
                                else
                                {
                                    Trace(TraceType.Error, "Failed to encode block A block offset");
                                }
                            }
                            else
                            {
                                Trace(TraceType.Error, "Failed to encode block A index");
                            }
                        }
                        else
                        {
                            Trace(TraceType.Error, "Failed to encode block A ID");
                        }
                    }
                    else
                    {
                        Trace(TraceType.Error, "Failed to encode block A count");
                    }
                }

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }

        /// <summary>
        /// This method retrieves the image table
        /// </summary>
        /// <param name="bb"></param>
        /// <returns></returns>
        private Error GetImageTable(ref ByteBuilder bb)
        {
            byte[] byBuf = null;
            int iBufLen = 0;

            try
            {
                // put the count
                UtilityBase.EncodeInteger((uint)m_listImageData.Count, ref byBuf, ref iBufLen);
                bb.Append(byBuf, iBufLen);
                foreach (Image im in m_listImageData)
                {
                    // file name size
                    UtilityBase.EncodeInteger((uint)im.m_ulFileNameSize, ref byBuf, ref iBufLen);
                    bb.Append(byBuf, iBufLen);

                    // file name
                    UtilityBase.EncodeByteString(im.m_fileName, ref byBuf, ref iBufLen);
                    bb.Append(byBuf, iBufLen);
               
                    // byte size
                    UtilityBase.EncodeInteger((uint)im.m_ulImageSize, ref byBuf, ref iBufLen);
                    bb.Append(byBuf, iBufLen);
               
                    // buffer
                    bb.Append(im.m_imageData, im.m_imageData.Length);
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }        
        #endregion Device Directory Buffers

        #region Diagnostic File Methods
        /// <summary>
        /// This method generates the table file which displays the directory information
        /// </summary>
        /// <returns></returns>
        private Error GenerateTBLFile()
        {
            Trace(TraceType.Debug, "Generating Table File...");
            try
            {
                Error err = Error.Ok;
                StringBuilder sb = new StringBuilder();

                // The path is OutputDir and TableFile joined as plain strings, so OutputDir needs
                // its own trailing separator. FileMode.Create replaces an existing file.
                m_fs = new FileStream(this.Tokenizer.OutputDir + this.Tokenizer.TableFile, FileMode.Create);                                     
                sb.AppendLine("DEVICE DIRECTORY INFORMATION");
                sb.AppendLine("----------------------------");
                sb.AppendLine("----------------------------");

                // The byte count passed is the character count, which equals the UTF-8 length for
                // ASCII text such as these headings.
                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);

                sb.Length = 0; // clear buffer
                // Device tables are written first and stop at the first failing writer; the block
                // tables below are written only if all of them succeeded.
                if ((Error.Ok != (err = WriteBlockTable())) ||
                    (Error.Ok != (err = WriteItemTable())) ||
                    (Error.Ok != (err = WriteLocalVariableTable())) ||
                    (Error.Ok != (err = WriteCommandTable()))
                    )
                {
                   err = Error.Fail;
                }
                
                if (Error.Ok == err)
                {
                    sb.AppendLine("----------------------");
                    sb.AppendLine("----------------------");
                    sb.AppendLine("_GEN_BLOCK TABLES");
                    sb.AppendLine("----------------------");
                    sb.AppendLine("----------------------");
                    sb.AppendLine();


                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                    // The block directory tables are printed in this order, which differs from
                    // their encoded order. The first failure stops the rest.
                    if ((Error.Ok != (err = WriteParameterTable())) ||
                        (Error.Ok != (err = WriteParameterListTable())) ||
                        (Error.Ok != (err = WriteCharacteristicsMemberTable())) ||
                        (Error.Ok != (err = WriteCharacteristicsMemberNameTable())) ||
                        (Error.Ok != (err = WriteBlockItemNameTable())) ||
                        (Error.Ok != (err = WriteRelationTable())) ||
                        (Error.Ok != (err = WriteParameterToCommandTable())) ||
                        (Error.Ok != (err = WriteUpdateTable())) ||
                        (Error.Ok != (err = WriteParameterMemberTable())) ||
                        (Error.Ok != (err = WriteParameterElementTable())) ||
                        (Error.Ok != (err = WriteParameterMemberNameTable())) ||
                        (Error.Ok != (err = WriteBlockItemTable())) ||
                        (Error.Ok != (err = WriteParameterListMemberTable())) ||
                        (Error.Ok != (err = WriteParameterListMemberNameTable())) ||
                        (Error.Ok != (err = WriteCriticalParameterTable()))
                        )

                        err = Error.Fail;
                    else
                        err = Error.Ok;
                }

                // The stream is flushed and closed on both the success and the error result, and
                // the catch below does the same after an exception.
                m_fs.Flush();
                m_fs.Close();
                if (err == Error.Ok)
                    Trace(TraceType.Debug, "Table file generated successfully");
                else
                    Trace(TraceType.Debug, "Table file generated with error(s)");

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                if (m_fs != null)
                {
                    m_fs.Flush();
                    m_fs.Close();
                }
            }
            Trace(TraceType.Debug, "Table file generated with error(s)");
            return Error.Fail;
        }

        private string Center(string sStr, int iPad)
        {
            // Pads a string to iPad characters and puts the extra space on the right when the
            // split is uneven. Example: "ab" with iPad 7 gives iLeft 2 and iRight 3, so two
            // spaces, ab, three spaces. A null string returns null, and a string already iPad long
            // or longer comes back unchanged.
            if (sStr == null)
            {
                return null;
            }

            if (sStr.Length >= iPad)
            {
                return sStr;
            }

            int iLeft = (iPad - sStr.Length) / 2;
            int iRight = iPad - (sStr.Length + iLeft);

            sStr = sStr.PadLeft(iLeft + sStr.Length);
            sStr = sStr.PadRight(iRight + sStr.Length);

            return sStr;
        }
        private Error WriteHeader(int[] iCol, string[] sCol)
        {
            // Prints column headings that may span several lines. Each label is split on '^', and
            // the number of rows is the largest number of pieces. Each row prints every column's
            // piece centered to its width plus a space, or width + 1 spaces when that column has
            // no piece for the row. Example: "Item Tbl^Offset" prints Item Tbl on the first row
            // and Offset on the second. An empty label makes Detokenize fail and ends the header
            // early.
            try 
            { 
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();
            string sSpace = " ";                        
            List<string>[] sArr = new List<string>[iCol.GetLength(0)];            
            int iCount = 0;            

            // Parse the sys_str and put then in arrays            
            for (int i = 0; i < iCol.Length; i++)
            {
                sArr[i] = new List<string>();
                if (Error.Ok != (err = Detokenize(sCol[i], out sArr[i], '^', false)))
                    return err;

                iCount = Math.Max(iCount, sArr[i].Count);
            }
            
            for (int iRow = 0; iRow < iCount; iRow++)
            {
                for (int iCell = 0; iCell < iCol.GetLength(0); iCell++)
                {
                    if (sArr[iCell].Count >= iRow + 1)
                    {
                        sb.Append(Center(sArr[iCell][iRow], iCol[iCell] ));
                        sb.Append(" ");
                    }
                    else
                    {
                        sb.Append(sSpace.PadLeft(iCol[iCell] + 1));
                    }
                }

                sb.AppendLine();
                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer
            }

                return err;
        }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
    }
        private Error WriteBlockTable()
        {
            try
            {
                Error err = Error.Ok;

                StringBuilder sb = new StringBuilder();
                // Column widths and labels line up by position; '^' splits a label over several
                // header lines.
                int[] iArr = { 10, 10, 10, 15, 15, 10, 20};
                string[] sArr = { "Index", "ID", "Item Tbl^Offset", "Char Record^ItemTbl^Offset", "Char Record^Blk Item^Name Offset", "Object^Index", "Name"};

                sb.AppendLine("BLOCK TABLE (table 4)");
                sb.AppendLine("---------------------");
                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                // block directory
                BlockA blkA = m_blkA;
                // The single block row is printed only when the generated block's name is
                // _GEN_BLOCK. Its index column is always 0, since the encoded block table holds
                // one entry.
                if (blkA.Item.Ext.SymbolData.Name == "_GEN_BLOCK")
                {
                    // index
                    sb.Append("0".PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(("0x" + blkA.Item.Ext.SymbolData.ID.ToString("X")).PadLeft(iArr[1]));
                    sb.Append(" ");
                    sb.Append(blkA.ItemTableIndex.ToString().PadLeft(iArr[2]));
                    sb.Append(" ");
                    sb.Append(Center(blkA.CharRecItemTblOffset.ToString(), iArr[3]));
                    sb.Append(" ");
                    sb.Append(Center(m_charRecord.CharRecBlkItemOffset.ToString(), iArr[4]));
                    sb.Append(" ");
                    sb.Append(Center(blkA.Index.ToString(), iArr[5]));
                    sb.Append(" ");
                    sb.Append(blkA.Item.Ext.SymbolData.Name);
                    sb.Append(" ");

                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer

                }
                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// writes the item table
        /// </summary>
        private Error WriteItemTable()
        {
            Error err = Error.Fail;
            StringBuilder sb = new StringBuilder();            
            try
            {
                err = Error.Ok;                

                // One line per item table row: index, hex symbol ID, item type name, object index
                // and name.
                int[] iArr = { 7, 15, 10, 10, 15};
                string[] sArr = { "Index", "ID", "Type", "Object-Index", "Name"};   
             
                sb.AppendLine("ITEM TABLE (table 5)");
                sb.AppendLine("--------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);
                
                foreach (ItemObject io in m_listItem)
                {
                    sb.Append(io.ItemTableIndex.ToString().PadLeft(iArr[0]));
                    sb.Append("   ");
                    sb.Append(("0x" + io.Item.Ext.SymbolData.ID.ToString("X")).PadRight(iArr[1]));
                    sb.Append(" ");
                    sb.Append(io.Type.ToString().PadLeft(iArr[2]));
                    sb.Append(" ");
                    sb.Append(io.Index.ToString().PadLeft(iArr[3]));
                    sb.Append("    ");
                    sb.Append(io.Item.Ext.SymbolData.Name);
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);

            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }


        private Error WriteLocalVariableTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                int[] iArr = { 10, 15, 10, 10, 15 };
                string[] sArr = { "Index", "ID", "Object^Index", "Size", "Type" };
                // Row numbers come from this local counter, because local variables keep no
                // position of their own.
                int iCount = 0;

                sb.AppendLine("LOCAL VARIABLE TABLE (table 21)");
                sb.AppendLine("-------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                foreach (LocalVariable lv in m_listLocalVars)
                {
                    sb.Append(iCount.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(("0x" + lv.m_ulID.ToString("X")).PadRight(iArr[1]));
                    sb.Append(lv.m_ulObjIdx.ToString().PadRight(iArr[2]));
                    sb.Append(" ");
                    sb.Append(lv.m_ulLen.ToString().PadLeft(iArr[3]));
                    sb.Append(" ");
                    // The stored subtype is shown through the VARIABLE.VariableType enum name, in lower case.
                    sb.Append(((VARIABLE.VariableType)(int)lv.m_ulType).ToString().ToLower().PadLeft(iArr[4]));
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                    iCount++;
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);

                return err;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            err = Error.Fail;
            return err;
        }

        /// <summary>
        /// writes the command table
        /// </summary>
        /// <returns></returns>
        private Error WriteCommandTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Only the heading and column header of this table are printed; no rows follow.
                int[] iArr = { 10, 15, 20 };
                string[] sArr = { "Index", "Number", "ID"};

                sb.AppendLine("COMMAND NUMBER-TO-ITEM ID TABLE (table 22)");
                sb.AppendLine("------------------------");
                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);

                WriteHeader(iArr, sArr);
                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        /// <summary>
        /// writes the parameter table
        /// </summary>
        private Error WriteParameterTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // One line per parameter. Unset 32 bit offsets print as -1 and an unset type as
                // unused; the type name comes from casting the stored subtype to
                // VARIABLE.VariableType. Example: a record parameter with member offset 4 shows 4
                // there and -1 in the element offset and array item columns.
                int[] iArr = { 8, 8, 8, 8, 8, 8, 8, 8, 18, 15, 10};
                string[] sArr = { "Index", "Blk Item^Name Tbl^Offset", "Param^Mem Tbl^Offset", "Param^Mem^Count", "Param^Elem Tbl^Offset", 
                                                "Param^Elem^Count", "Param^Elem Max^Count", "Size", "Type", "Class", "Array Elem^Item Tbl^Offset"};
                int iCnt = 0;
                
                sb.AppendLine("PARAMETER TABLE (table 7)");
                sb.AppendLine("-------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);
                
                foreach (Parameter p in m_listParameter)
                {
                    sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                    sb.Append(""); iCnt++;
                    sb.Append(p.m_ulBlockItemNameOffset.ToString().PadLeft(iArr[1]));
                    sb.Append("");
                    sb.Append(Center((p.m_ulParamMemOffset == 0xFFFFFFFF ? -1 : (int) p.m_ulParamMemOffset).ToString(), iArr[2]));
                    sb.Append(" ");
                    sb.Append(Center(p.m_ulParamMemCount.ToString(), iArr[3]));
                    sb.Append(" ");
                    sb.Append(Center((p.m_ulElemOffset == 0xFFFFFFFF ? -1 : (int) p.m_ulElemOffset).ToString(), iArr[4]));
                    sb.Append(" ");
                    sb.Append(Center(p.m_ulElemCount.ToString(), iArr[5]));
                    sb.Append(" ");
                    sb.Append(Center(p.m_ulElemMaxCount.ToString(), iArr[6]));
                    sb.Append(" ");
                    sb.Append(p.m_ulParamSize.ToString().PadLeft(iArr[7]));
                    sb.Append(" ");
                    if (p.m_ulParamType != 0xFFFFFFFFFFFFFFFF)
                        sb.Append(((VARIABLE.VariableType)(int)p.m_ulParamType).ToString().ToLower().PadRight(iArr[8]));
                    else
                        sb.Append("unused".PadRight(iArr[8]));

                    sb.Append(" ");

                    sb.Append(Center("0x" + p.m_ulParamClass.ToString("X"), iArr[9]));
                    sb.Append(" ");
                    sb.Append(Center((p.m_ulValArrayItemOffset == 0xFFFFFFFF ? -1 : (int) p.m_ulValArrayItemOffset).ToString(), iArr[10]));
                    sb.Append(" ");
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2 );
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteParameterListTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Only the heading and column header of this table are printed.
                int[] iArr = { 10, 15, 15, 15 };
                string[] sArr = { "Index", "Blk Item^Name Tbl Offset", "Param List Mem^Tbl Offset", "Param List^Mem Count" };

                sb.AppendLine("PARAMETER LIST TABLE (table 8)");
                sb.AppendLine("------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2 );
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteCharacteristicsMemberTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Each characteristics member is printed with its list position as index. The
                // relation column is printed as -1 on every row, matching the unset offset that
                // InitCharacteristicsMemberTable stores. An empty list only raises a warning.
                int[] iArr = { 10, 10, 10, 15, 18, 10 };
                string[] sArr = { "Index", "Item Tbl^Offset", "Relation^Tbl Offset", "Size", "Type", "Class" };

                sb.AppendLine("CHARACTERISTIC MEMBER TABLE (table 9)");
                sb.AppendLine("-------------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                List<ItemObject> list = this.Tokenizer.ItemMgr.Items[(int)ItemObject.ItemType.Record];

                if (m_listCharacterMember.Count > 0)
                {
                    int iCnt = 0;

                    foreach (CharacterMember cm in m_listCharacterMember)
                    {
                        sb.Length = 0; // clear buffer
                        sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                        sb.Append(" ");
                        sb.Append(cm.m_ulItemIdx.ToString().PadLeft(iArr[1]));
                        sb.Append(" ");
                        sb.Append(Center("-1", iArr[2]));
                        sb.Append(" ");
                        sb.Append(Center(cm.m_ulSize.ToString(), iArr[3]));
                        sb.Append(" ");
                        sb.Append(((VARIABLE.VariableType)(int)cm.m_ulType).ToString().ToLower().PadRight(iArr[4]));
                        sb.Append(" ");
                        sb.Append(Center("0x" + cm.m_ulClass.ToString("X"), iArr[5]));
                        sb.Append(" ");
                        sb.AppendLine();
                        m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                        iCnt++;
                    }
                }
                else
                    Trace(TraceType.Warning, "No record(s) found");

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteCharacteristicsMemberNameTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Same list as the member table, printed as each member's hex symbol ID and its
                // index in the record.
                int[] iArr = { 10, 15, 10 };
                string[] sArr = { "Index", "Name", "Sub-Index" };

                sb.AppendLine("CHARACTERISTIC MEMBER NAME TABLE (table 10)");
                sb.AppendLine("-------------------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                List<ItemObject> list = this.Tokenizer.ItemMgr.Items[(int)ItemObject.ItemType.Record];

                if (m_listCharacterMember.Count > 0)
                {
                    int iCnt = 0;

                    foreach (CharacterMember cm in m_listCharacterMember)
                    {
                        sb.Length = 0; // clear buffer
                        sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                        sb.Append(" ");
                        sb.Append(Center("0x" + cm.m_ulName.ToString("X"), iArr[1]));
                        sb.Append(" ");
                        sb.Append(cm.m_ulIdx.ToString().PadLeft(iArr[2]));
                        sb.Append(" ");
                        sb.AppendLine();
                        m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                        iCnt++;
                    }
                }
                else
                    Trace(TraceType.Warning, "No record(s) found");

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            } 
            return err;
        }

        private Error WriteBlockItemNameTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            

            try
            {
                // One line per block item name. Unset 32 bit offsets become -1 through the int
                // cast, and the parameter list column is always -1.
                int[] iArr = { 8, 10, 8, 10, 10, 10, 10, 10, 10, 10  };
                string[] sArr = { "Index", "Name", "Item Tbl^Offset", "Relation^Tbl Offset", "Param Tbl^Offset", "Param List^Offset", "Read Command^Offset", 
                                                "Read Command^Count", "Write Command^Offset", "Write Command^Count" };
                int iCnt = 0;

                sb.AppendLine("BLOCK ITEM NAME TABLE (table 11)");
                sb.AppendLine("--------------------------------");
                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                // This inner catch stops the rows on an error, but the table still ends with a
                // blank line.
                try
                {
                    foreach (BlockItemName bin in m_listBlockItemName)
                    {
                        // all br entries are items so will have name tbl indices
                        sb.Append(Center(iCnt.ToString(), iArr[0]));
                        sb.Append(" ");
                        // Only the hex digits are padded; the 0x prefix is added in front of them
                        // afterwards.
                        sb.Append("0x" + bin.m_ulName.ToString("X").PadRight(iArr[1]));
                        sb.Append(" ");
                        sb.Append(bin.m_ulItemOffset.ToString().PadRight(iArr[2]));
                        sb.Append(" ");
                        sb.Append(((int)(bin.m_ulRelOffset == 0xFFFFFFFF ? 0xFFFFFFFF : bin.m_ulRelOffset)).ToString().PadRight(iArr[3]));
                        sb.Append(" ");
                        sb.Append(Center(((int)(bin.m_ulParamOffset == 0xFFFFFFFF ? 0xFFFFFFFF : bin.m_ulParamOffset)).ToString(), iArr[4]));
                        sb.Append(" ");
                        sb.Append(Center("-1", iArr[5]));
                        sb.Append(" ");
                        sb.Append(Center(((int)(bin.m_ulReadCmdOffset == 0xFFFFFFFF ? 0xFFFFFFFF : bin.m_ulReadCmdOffset)).ToString(), iArr[6]));
                        sb.Append(" ");
                        sb.Append(Center(bin.m_ulReadCmdCount.ToString(), iArr[7]));
                        sb.Append(" ");
                        sb.Append(Center(((int)(bin.m_ulWriteCmdOffset == 0xFFFFFFFF ? 0xFFFFFFFF : bin.m_ulWriteCmdOffset)).ToString(), iArr[8]));
                        sb.Append(" ");
                        sb.Append(Center(bin.m_ulWriteCmdCount.ToString(), iArr[9]));
                        sb.Append(" ");
                        sb.AppendLine();
                        m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                        sb.Length = 0; // clear buffer
                        iCnt++;
                    }
                }
                catch (System.SystemException e)
                {
                    Trace(TraceType.Error, e.Message);
                    err = Error.Fail;
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
           }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteRelationTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Each relation is printed with its position as index. Unset offsets print as -1
                // through the int cast, and counts holding the 64 bit all-ones value also print as
                // -1.
                int[] iArr = { 10, 12, 12, 12, 12, 12 };
                string[] sArr = { "Index", "WAO Item^Tbl Offset", "Unit Item^Tbl Offset", "Update^Tbl Offset", "Update^Count", "Unit^Count" };                

                sb.AppendLine("RELATION TABLE (table 19)");
                sb.AppendLine("-------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                int iCnt = 0;

                foreach (Relation r in m_listRelation)
                {
                    // has its own item offset
                    sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(((int)(r.m_ulWAOItemOffset == 0xFFFFFFFF ? 0xFFFFFFFF : r.m_ulWAOItemOffset)).ToString().PadLeft(iArr[1]));
                    sb.Append(" ");
                    sb.Append(((int)(r.m_ulUnitItemOffset == 0xFFFFFFFF ? 0xFFFFFFFF : r.m_ulUnitItemOffset)).ToString().PadLeft(iArr[2]));
                    sb.Append(" ");
                    sb.Append(((int)(r.m_ulUpdateOffset == 0xFFFFFFFF ? 0xFFFFFFFF : r.m_ulUpdateOffset)).ToString().PadLeft(iArr[3]));
                    sb.Append(" ");
                    sb.Append((r.m_ulUpdateCount == 0xFFFFFFFFFFFFFFFF ? -1 : (int)r.m_ulUpdateCount).ToString().PadLeft(iArr[4]));
                    sb.Append(" ");
                    sb.Append((r.m_ulUnitCount == 0xFFFFFFFFFFFFFFFF ? -1 : (int)r.m_ulUnitCount).ToString().PadLeft(iArr[5]));
                    sb.Append(" ");
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                    iCnt++;
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteParameterToCommandTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Each parameter to command row is printed, and under it one dotted line per
                // nested command entry, with its index followed directly by its item ID. An error
                // in one row is traced as a warning and the next row is still printed.
                int[] iArr = { 10, 10, 10, 12, 10, 10, 10, 10 };
                string[] sArr = { "Index", "Parameter^Subindex", "Command^ID", "Transaction^Number", "Weight", "Local Index^Count", "Local Index^ID", "Local Index^Value" };                
                int iCnt = 0;

                sb.AppendLine("COMMAND TABLE (table 20)");
                sb.AppendLine("----------------------------");
                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                foreach (ParameterCommand pc in m_listParameterCommand)
                {
                    try
                    {
                        sb.Append(pc.m_ulOffset.ToString().PadLeft(iArr[0]));
                        sb.Append(" ");
                        iCnt++;
                        // has its own item offset
                        sb.Append(Center(((int)pc.m_ulSubIdx).ToString(), iArr[1]));
                        sb.Append(" ");
                        sb.Append("0x" + pc.m_ulCmdItemID.ToString("X").PadRight(iArr[2]));
                        sb.Append(" ");
                        sb.Append(Center(pc.m_ulTransactionNum.ToString(), iArr[3]));
                        sb.Append(" ");
                        sb.Append(Center(pc.m_ulWeight.ToString(), iArr[1]));
                        sb.Append(" ");
                        sb.Append(Center(pc.m_list.Count.ToString(), iArr[1]));
                        sb.Append(" ");
                        sb.AppendLine();
                        m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                        sb.Length = 0; // clear buffer

                        foreach (ParameterCommandItem pci in pc.m_list)
                        {
                            sb.Append(("........"));
                            sb.Append(pci.m_ulIdx.ToString());
                            sb.Append(pci.m_ulItemID.ToString());
                            sb.AppendLine();
                            m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                            sb.Length = 0; // clear buffer
                        }
                    }
                    catch (System.SystemException e)
                    {
                        Trace(TraceType.Warning, e.Message);
                    }
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);

            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteUpdateTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Each update is printed with its stored m_ulOffset, which AddEntryToUpdateTable
                // keeps equal to its position.
                int[] iArr = { 10, 10, 12, 10 };
                string[] sArr = { "Index", "Item Tbl^Offset", "Op Ref^Item Offset", "Sub-Index"};                

                sb.AppendLine("UPDATE TABLE (table 12)");
                sb.AppendLine("-----------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                foreach (Update u in m_listUpdate)
                {
                    // has its own index
                    sb.Append(u.m_ulOffset.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(u.m_ulVarItemOffset.ToString().PadLeft(iArr[1]));
                    sb.Append(" ");
                    sb.Append(u.m_ulOpRefItemOffset.ToString().PadLeft(iArr[2]));
                    sb.Append(" ");
                    sb.Append(u.m_ulSubIdx.ToString().PadLeft(iArr[3]));
                    sb.Append(" ");
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteParameterMemberTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Each parameter member is printed; the type name is looked up through
                // Tokenizer.ValueToEnumName, and an unset relation offset prints as -1.
                int[] iArr = { 10, 10, 12, 15, 15, 10 };
                string[] sArr = { "Index", "Item Tbl^Offset", "Relation^Tbl Offset", "Size", "Type", "Class" };                

                sb.AppendLine("PARAMETER MEMBER TABLE (table 13)");
                sb.AppendLine("---------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                int iCnt = 0;

                foreach (ParameterMember pm in m_listParameterMember)
                {
                    // has its own index
                    sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(pm.m_ulItemOffset.ToString().PadLeft(iArr[1]));
                    sb.Append(" ");
                    sb.Append(((int)(pm.m_ulRelOffset == 0xFFFFFFFF ? 0xFFFFFFFF : pm.m_ulRelOffset)).ToString().PadLeft(iArr[2]));
                    sb.Append(" ");
                    sb.Append(pm.m_ulMemSize.ToString().PadLeft(iArr[3]));
                    sb.Append(" ");
                    string sz;
                    global::Tokenizer.Tokenizer.ValueToEnumName(typeof(VARIABLE.VariableType), (int)pm.m_ulMemType, out sz);
                    sb.Append(sz.ToLower().PadRight(iArr[4]));
                    sb.Append(" ");
                    sb.Append(("0x" + pm.m_ulMemClass.ToString("X")).PadLeft(iArr[5]));
                    sb.Append(" ");
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                    iCnt++;
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteParameterElementTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Each element's array index and relation offset are printed. The offset is
                // printed as an unsigned value, so an unset one shows as 4294967295 rather than
                // -1.
                int[] iArr = { 10, 15, 15 };
                string[] sArr = { "Index", "Sub-Index", "Relation^Tbl Offset" };
                
                sb.AppendLine("PARAMETER ELEMENT TABLE (table 14)");
                sb.AppendLine("----------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                int iCnt = 0;

                foreach (ParameterElement pe in m_listParameterElement)
                {
                    // has its own index
                    sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(pe.m_ulParamSubIdx.ToString().PadLeft(iArr[1]));
                    sb.Append(" ");
                    sb.Append(pe.m_ulRelOffset.ToString().PadLeft(iArr[2]));
                    sb.Append(" ");
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                    iCnt++;
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteParameterMemberNameTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();            
            try
            {
                // Each member name entry's hex symbol ID and its index within its record are
                // printed.
                int[] iArr = { 10, 15, 10 };
                string[] sArr = { "Index", "Name", "Sub-Index" };
                
                sb.AppendLine("PARAMETER MEMBER NAME TABLE (table 15)");
                sb.AppendLine("--------------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                int iCnt = 0;

                foreach (ParameterMemberName pmn in m_listParameterMemberName)
                {
                    // has its own index
                    sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(("0x" + pmn.m_ulDDMemID.ToString("X")).PadLeft(iArr[1]));
                    sb.Append(" ");
                    sb.Append(pmn.m_ulParamMemSubIndex.ToString().PadLeft(iArr[2]));
                    sb.Append(" ");
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                    iCnt++;
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        /// <summary>
	    /// helper function for sorting the block item table
	    /// </summary>
	    /// <param name="x"></param>
	    /// <param name="y"></param>
	    /// <returns></returns>
	    private int CompareBlockItem(BlockItem x, BlockItem y)
	    {
		    // Orders block items by ascending symbol ID, and equal IDs compare as 0;
		    // SetBlockItemBuffer's sort uses it.
		    if(x.m_ulItemID > y.m_ulItemID) return 1;
		    if(x.m_ulItemID == y.m_ulItemID) return 0;
		    return -1;
	    }
        /// <summary>
        /// writes the block item table
        /// </summary>
        private Error WriteBlockItemTable()
        {
            Error err = Error.Ok;
            try
            {
                // Prints the block item list as it stands. After SetBlockDirectoryBuffers it is
                // sorted by item ID, so the index column is the sorted position.
                int[] iArr = { 10, 15, 15 };
                string[] sArr = { "Index", "Blk Item ID", "Blk Item Name Tbl Offset" };
                
                int iCnt = 0;

                StringBuilder sb = new StringBuilder();

                sb.AppendLine("BLOCK ITEM TABLE (table 16)");
                sb.AppendLine("---------------------------");
                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer
                WriteHeader(iArr, sArr);

                foreach (BlockItem bi in m_listBlockItem)
                {                    
                    sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append("0x" + bi.m_ulItemID.ToString("X").PadRight(iArr[1]));
                    sb.Append(" ");
                    sb.Append(bi.m_ulBlockItemNameOffset.ToString().PadRight(iArr[2]));
                    sb.Append(" ");
                    sb.AppendLine();
                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer
                    iCnt++;                    
                }

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteParameterListMemberTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Only the heading and column header of this table are printed.
                int[] iArr = { 10, 15 };
                string[] sArr = { "Index", "Blk Item Name Tbl Offset" };

                sb.AppendLine("PARAMETER LIST MEMBER TABLE (table 17)");
                sb.AppendLine("--------------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        private Error WriteParameterListMemberNameTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Only the heading and column header of this table are printed.
                int[] iArr = { 10, 15, 15 };
                string[] sArr = { "Index", "Param List^Mem Name", "Param List^Mem Tbl Offset" };

                sb.AppendLine("PARAMETER LIST MEMBER NAME TABLE (table 18)");
                sb.AppendLine("-------------------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }

        /// <summary>
        /// writes the critical parameter table
        /// </summary>
        private Error WriteCriticalParameterTable()
        {
            Error err = Error.Ok;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Prints the heading and column header, then a blank line, then one row per stored
                // ID in the table's enumeration order.
                int[] iArr = { 10, 10 };
                string[] sArr = { "Index", "ID" };
                IDictionaryEnumerator de;
                int iCnt;

                sb.AppendLine("CRITICAL PARAMETER TABLE (table 23)");
                sb.AppendLine("-----------------------------------");

                m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                sb.Length = 0; // clear buffer

                WriteHeader(iArr, sArr);

                m_fs.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);

                de = m_htCriticalParameter.GetHashtable().GetEnumerator();
                iCnt = 0;
                while (de.MoveNext())
                {
                    // has its own index
                    sb.Append(iCnt.ToString().PadLeft(iArr[0]));
                    sb.Append(" ");
                    sb.Append(("0x" + ((uint)de.Key).ToString("X")).PadRight(iArr[1]));
                    sb.Append(" ");
                    sb.AppendLine();

                    m_fs.Write(Encoding.UTF8.GetBytes(sb.ToString()), 0, sb.Length);
                    sb.Length = 0; // clear buffer

                    iCnt++;
                }
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }
            return err;
        }
        #endregion Diagnostic File Methods

        #region Non Table Properties and Methods
        protected Error Detokenize(string sVar, out List<string> sComp, char cDelim, bool bRemoveWhiteSpace)
        {
            // Splits sVar on cDelim into sComp. Empty pieces between delimiters are dropped,
            // except when the delimiter is a space and whitespace is kept. Example: "a^^b" with
            // '^' gives a and b, while "a  b" with ' ' and bRemoveWhiteSpace false gives a, an
            // empty string and b. Returns Error.Fail when no piece was found, as with an empty
            // input.
            sComp = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach (char ch in sVar)
            {
                if (ch == cDelim)
                {
                    // we need to have characters to "tokenize"
                    if (sb.Length != 0 || 
                        (cDelim == ' ' && bRemoveWhiteSpace == false))
                    {
                        sComp.Add(sb.ToString());
                        sb.Remove(0, sb.Length);
                    }
                }
                else
                {
                    // accummulate the characters
                    sb.Append(ch.ToString());
                }
            }

            // add the last value if there is one
            if (sVar.Length > 0 && sb.Length > 0)
            {
                sComp.Add(sb.ToString());
            }

            return sComp.Count > 0 ? Error.Ok : Error.Fail;
        }

        /// <summary>
        /// REC_MEM_NAME_LUT is used for accessing Parameter Member information
        /// from an external items members, Parameter Member, and Parameter Element Offsets 
        /// etc.
        /// </summary>
        /// <param name="recName"></param>
        /// <param name="memberName"></param>
        /// <returns></returns>
        private ParameterMember GetParameterMember(string recName, string memberName)
        {         
            THashtable<string, ParameterMember> htTmp;
            // Two-level lookup by record name and member name; returns null when either level has
            // no entry.
            if ((htTmp = m_htRecNameToParamMembers.Get(recName)) != null)
            {
                ParameterMember parmMem;
                if ((parmMem = htTmp.Get(memberName)) != null)
                {
                    return parmMem;
                }
            }

            return null;
        }
        /// <summary>
        /// Adds a Member/Parameter Member pair to the HT so they can be looked up
        /// </summary>
        /// <param name="recName"></param>
        /// <param name="memName"></param>
        /// <param name="paramMember"></param>
        /// <returns></returns>
        private Error AddParameterMember(string recName, string memName, ref ParameterMember paramMember)
        {
            THashtable<string, ParameterMember> htTmp;
            // Creates the record's inner table on first use, then adds the member under its name.
            // It always reports Error.Ok.
            if ((htTmp = m_htRecNameToParamMembers.Get(recName)) == null)
            {
                htTmp = new THashtable<string, ParameterMember>();
                m_htRecNameToParamMembers.Add(recName, htTmp);
            }

            htTmp.Add(memName, paramMember);
            return Error.Ok;
        }
        /// <summary>
        /// retrieves a parameter element hashtable object
        /// </summary>
        /// <param name="arrayName"></param>
        /// <param name="arrayIdx"></param>
        /// <returns></returns>
        private ParameterElement GetParameterElement(string arrayName, int arrayIdx)
        {
            THashtable<int, ParameterElement> htTmp;
            // Two-level lookup by array name and element index; returns null when either level has
            // no entry.
            if ((htTmp = m_htArrayNameToParamElem.Get(arrayName)) != null)
            {
                ParameterElement parmElem;
                if ((parmElem = htTmp.Get(arrayIdx)) != null)
                {
                    return parmElem;
                }
            }

            return null;
        }

        /// <summary>
        /// adds a parameter element object to the hashtable
        /// </summary>
        /// <param name="arrayName"></param>
        /// <param name="arrayIdx"></param>
        /// <param name="parmElem"></param>
        /// <returns></returns>
        private Error AddParameterElement(string arrayName, int arrayIdx, ref ParameterElement parmElem)
        {
            try
            {
                THashtable<int, ParameterElement> htTmp;
                // Same as AddParameterMember but for array elements. A failure from the tables is
                // traced at debug level and returned as Error.Fail.
                if ((htTmp = m_htArrayNameToParamElem.Get(arrayName)) == null)
                {
                    htTmp = new THashtable<int, ParameterElement>();
                    m_htArrayNameToParamElem.Add(arrayName, htTmp);
                }

                htTmp.Add(arrayIdx, parmElem);
                return Error.Ok;
            }
            catch(System.SystemException e)
            {
                Trace(TraceType.Debug, "Fail to add the parameter element." + e.Message);
            }

            return Error.Fail;
        }
        private Error ProcessRelationElement(RelationElement relElem, ref BlockItemName bin, 
            ref Parameter param, out int iRelOffset)
        {
            // Finds or creates the table entry that a relation element refers to, and returns
            // through iRelOffset the relation position that entry owns. A new owner is given the
            // current relation count, and the callers pass it straight to GetRelationEntry, which
            // appends the relation at exactly that position. iRelOffset stays -1 if the element
            // cannot be handled.
            iRelOffset = -1;
            try
            {
                switch (relElem.ItemType)
                {
                    case ItemObject.ItemType.Variable:
                        // A plain variable owns a single relation, stored on its block item name.
                        // Example: with 4 relations present, the first touch sets 4 and later
                        // touches reuse it.
                        if (bin.m_ulRelOffset == 0xFFFFFFFF)
                            bin.m_ulRelOffset = (uint) m_listRelation.Count;

                        // there is only one relation entry rec for this item
                        iRelOffset = (int) bin.m_ulRelOffset;
                        break;
                    case ItemObject.ItemType.Array:
                        ParameterElement parElem;
                        // Each distinct array element gets one element entry and one relation. The
                        // parameter's element offset comes from the first element created for it,
                        // and its element count rises for each new one. Since the callers only
                        // pass elements that name the parameter being built, its elements are
                        // appended together. Example: relations naming arr[2] twice and arr[5]
                        // once create two elements and two relations.
                        if ((parElem = GetParameterElement(relElem.ItemName, relElem.Index)) == null)
                        {                            
                            parElem = new ParameterElement();
                            AddParameterElement(relElem.ItemName, relElem.Index, ref parElem);

                            if (param.m_ulElemOffset == 0xFFFFFFFF)
                                param.m_ulElemOffset = (uint) m_listParameterElement.Count;

                            // A new element has no relation yet, so here it always takes the
                            // current relation count.
                            if (parElem.m_ulRelOffset == 0xFFFFFFFF)
                                parElem.m_ulRelOffset = (uint) m_listRelation.Count;

                            parElem.m_ulParamSubIdx = (ulong) relElem.Index;
                            m_listParameterElement.Add(parElem);                          
                            // Only a new element entry raises the element count.
                            param.m_ulElemCount++;
                        }

                        iRelOffset = (int) parElem.m_ulRelOffset;
                        break;
                    case ItemObject.ItemType.Member:
                        // get the parameter table member entry
                        ParameterMember parMem;
                        // A member already entered, by the record pass or by an earlier relation,
                        // is reused; otherwise a new entry is appended and registered.
                        if ((parMem = GetParameterMember(relElem.ItemName, relElem.Member.Name)) == null)
                        {
                            parMem = new ParameterMember();
                            AddParameterMember(relElem.ItemName, relElem.Member.Name, ref parMem);
                            m_listParameterMember.Add(parMem);
                        }

                        if (parMem.m_ulRelOffset == 0xFFFFFFFF)
                            parMem.m_ulRelOffset = (uint) m_listRelation.Count;

                        if (param.m_ulParamMemOffset == 0xFFFFFFFF)
                            param.m_ulParamMemOffset = (uint) m_listParameterMember.Count;

                        // populate the member table entry
                        // need to look this up
                        ItemObject iObj;
                        // The member's item fields are filled from its reference, and an unknown
                        // reference fails the element.
                        if ((iObj = m_htNameToObj.Get(relElem.Member.Reference)) != null)
                        {
                            parMem.m_ulItemOffset = iObj.ItemTableIndex;
                            parMem.m_ulMemClass = iObj.Class;
                            parMem.m_ulMemType = (ulong)iObj.Item.Ext.SubType;
                            parMem.m_ulMemSize = iObj.TypeSize;
                            parMem.m_io = relElem.Member;
                        }
                        else
                        {
                            Trace(TraceType.Error, "Can not find referenced item: " + relElem.Member.Reference);
                            return Error.Fail;
                        }

                        iRelOffset = (int) parMem.m_ulRelOffset;
                        break;
                    // Only variable, array and member elements are handled.
                    default:
                        Trace(TraceType.Error, "Incorrect relElem.ItemType: " + relElem.ItemType.ToString());
                        return Error.InvalidState;
                }

                return Error.Ok;
            }
            catch (System.Exception e)
            {
                Trace(TraceType.Debug, "Failed to process relation element. " + e.Message);
            }
            
            return Error.Fail;
        }

        private Relation GetRelationEntry(int iRelationOffset)
        {
            // Returns the relation at iRelationOffset or, when the offset is at or past the end,
            // appends a new one numbered with the current count. ProcessRelationElement hands out
            // offsets equal to that count, so the append lands at the requested offset. A negative
            // offset makes the list indexer throw, and the caller's catch reports failure.
            Relation r;
            if (m_listRelation.Count > iRelationOffset)
            {
                r = m_listRelation[iRelationOffset];
            }
            else
            {
                r = new Relation();
                r.m_ulOffset = (ulong) m_listRelation.Count;
                m_listRelation.Add(r);
            }
            return r;
        }
        private Error UpdateUnitRelated(ItemObject io, ref BlockItemName bin, ref Parameter param)
        {
            // Runs the shared pass over all UNIT items.
            return UpdateTablesForUnitOrRefresh(io, ref bin, ref param, ItemObject.ItemType.Unit);
        }
        private Error UpdateRefreshRelated(ItemObject io, ref BlockItemName bin, ref Parameter param)
        {
            // Runs the shared pass over all REFRESH items.
            return UpdateTablesForUnitOrRefresh(io, ref bin, ref param, ItemObject.ItemType.Refresh);
        }
        private Error UpdateTablesForUnitOrRefresh(ItemObject io, ref BlockItemName bin, ref Parameter param, 
            ItemObject.ItemType iType)
        {
            try
            {
                // Every unit or refresh item has its left and right relation lists read. Each left
                // element that names io gets its relation through ProcessRelationElement and one
                // update entry per right element. Example: a unit with left side [x] and right
                // side [a, b], met while building x, gives x one relation with two updates. An
                // item whose lists cannot be read is skipped.
                List<ItemObject> list = this.Tokenizer.ItemMgr.Items[(int)iType];                

                Error err = Error.Ok;
                
                int index = -1;
                List<RelationElement> relationsL = null;
                List<RelationElement> relationsR = null;
                foreach (ItemObject ioRel in list)
                {
                    switch (iType)
                    {
                        case  ItemObject.ItemType.Refresh:
                            {
                                if (Error.Ok == (err = ((REFRESH)ioRel).GetLeftRelation(out relationsL)))
                                {
                                    err = ((REFRESH)ioRel).GetRightRelation(out relationsR);
                                }
                            }
                            break;
                        case ItemObject.ItemType.Unit:
                            {
                                if (Error.Ok == (err = ((UNIT)ioRel).GetLeftRelation(out relationsL)))
                                {
                                    err = ((UNIT)ioRel).GetRightRelation(out relationsR);
                                }
                            }
                            break;
                        default:
                            return Error.Fail;
                    }

                    Relation r;

                    if (err == Error.Ok)
                    {
                        foreach (RelationElement relElemL in relationsL)
                        {                            
                            if (io.Name == relElemL.ItemName)
                            {

                                // if there is a name match, add to the proper
                                // BR/PR tables

                                ProcessRelationElement(relElemL, ref bin, ref param, out index);

                                r = GetRelationEntry(index);

                                // The first unit or refresh to touch this relation sets its
                                // update offset. Later ones add more updates behind its earlier
                                // ones and raise the count from there.
                                if (r.m_ulUpdateOffset == 0xFFFFFFFF)
                                {
                                    r.m_ulUpdateOffset = (uint) m_listUpdate.Count;
                                }

                                foreach (RelationElement relElemR in relationsR)
                                {
                                    // add all the update entries for each relation to the table
                                    AddEntryToUpdateTable(relElemR, r);
                                    // The count is raised after each insert, so
                                    // AddEntryToUpdateTable places the next update right behind
                                    // the previous one.
                                    r.m_ulUpdateCount++;
                                }
                            }
                        }
                    }
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }

        private Error UpdateWAORelated(ItemObject io, ref BlockItemName bin, ref Parameter param)
        {
            Error err = Error.Ok;
            List<ItemObject> list;

            int index = -1;
            WRITE_AS_ONE waoItem;
            List<RelationElement> relations;
            try
            {
                // For each write-as-one item, every reference naming io gets its relation, and
                // that relation records the write-as-one item's table index. When several
                // write-as-one items name the same entry, the last one processed is kept. A
                // reference list that cannot be read fails the whole pass.
                list = this.Tokenizer.ItemMgr.Items[(int)ItemObject.ItemType.Write_As_One];
                Relation r;
                foreach (ItemObject ioRel in list)
                {
                    waoItem = ioRel as WRITE_AS_ONE;
                    // get the WAO object
                    err = waoItem.GetReferenceList(out relations);
                    if (err == Error.Ok)
                    {
                        foreach (RelationElement relElem in relations)
                        {
                            if (relElem.ItemName == io.Name)
                            {
                                ProcessRelationElement(relElem, ref bin, ref param, out index);
                                r = GetRelationEntry(index);
                                r.m_ulWAOItemOffset = (uint) waoItem.ItemTableIndex;
                            }
                        }
                    }
                    else
                        return Error.Fail;

                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }


            return Error.Fail;
        }

        private Error UpdateUnitRightRelated(ItemObject io, ref BlockItemName bin, ref Parameter param)
        {
            List<ItemObject> list;

            UNIT unit;
            Relation relation;
            int index = -1;
            List<RelationElement> relationsRt;
            try
            {
                // Handles units whose right side names io: the relation gets that unit's item
                // table index and a unit count of 1. When several units name the same entry, the
                // last one processed is kept. Units whose right side cannot be read are skipped.
                list = this.Tokenizer.ItemMgr.Items[(int)ItemObject.ItemType.Unit];
                foreach (ItemObject ioRel in list)
                {
                    unit = ioRel as UNIT;
                    if (Error.Ok == unit.GetRightRelation(out relationsRt))
                    {
                        foreach (RelationElement relElem in relationsRt)
                        {
                            // if there is a name match, add to the proper
                            // BR/PR tables
                            if (io.Name == relElem.ItemName)
                            {
                                ProcessRelationElement(relElem, ref bin, ref param, out index);
                                relation = GetRelationEntry(index);
                                relation.m_ulUnitItemOffset = (uint)unit.ItemTableIndex;
                                relation.m_ulUnitCount = 1;
                            }
                        }
                    }
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }
            

            return Error.Fail;
        }
        private Error AddEntryToUpdateTable(RelationElement elemR, Relation r)
        {
            // Builds one update from a right side element and inserts it into r's run. A variable
            // points both offsets at itself with sub index 0. An array element points the
            // reference at the array and the variable offset at its element type, with the element
            // index as sub index. A record member points the reference at the record and the
            // variable offset at the member's referenced item. Names missing from the lookup leave
            // those offsets at 0.
            Update u = new Update();
            ItemObject iObj;
            switch (elemR.ItemType)
            {
                case ItemObject.ItemType.Variable:
                    u.m_ulSubIdx = 0;
                    // need to look up the VAR object
                    if ((iObj = m_htNameToObj.Get(elemR.ItemName)) != null)
                    {
                        u.m_ulVarItemOffset = iObj.ItemTableIndex;
                        u.m_ulOpRefItemOffset = iObj.ItemTableIndex;
                    }
                    break;
                case ItemObject.ItemType.Array:
                    u.m_ulSubIdx = (ulong) elemR.Index;
                    // need to look up the ARRAY object
                    if ((iObj = m_htNameToObj.Get(elemR.ItemName)) != null)
                    {
                        u.m_ulOpRefItemOffset = iObj.ItemTableIndex;
                        // need to look up the VAR object
                        ARRAY ar = iObj as ARRAY;
                        if ((iObj = m_htNameToObj.Get(ar.TypeReference)) != null)
                        {
                            u.m_ulVarItemOffset = iObj.ItemTableIndex;
                        }
                    }
                    break;
                case ItemObject.ItemType.Member:
                    // Example: a member with Index 2 is stored with sub index 3.
                    u.m_ulSubIdx = (ulong) elemR.Index + 1;
                    // need to look up the RECORD object
                    if ((iObj = m_htNameToObj.Get(elemR.ItemName)) != null)
                    {
                        u.m_ulOpRefItemOffset = iObj.ItemTableIndex;
                        // need to look up the VAR object
                        if ((iObj = m_htNameToObj.Get(elemR.Member.Reference)) != null)
                        {
                            u.m_ulVarItemOffset = iObj.ItemTableIndex;
                        }
                    }
                    break;
            }
            // The update goes right after the relation's earlier ones, so they stay contiguous
            // even when another relation added updates in between; those move up by one.
            int at = (int) (r.m_ulUpdateOffset + r.m_ulUpdateCount);
            // The caller raises m_ulUpdateCount only after this returns, so the insert point is
            // one past r's current last update. Example: relation A at 0 with 2 updates and
            // relation B at 2 with 1; adding to A inserts at 2, B moves to 3, and rows 2 and 3 are
            // renumbered.
            m_listUpdate.Insert(at, u);
            foreach (Relation o in m_listRelation)
                if (o != r && o.m_ulUpdateOffset != 0xFFFFFFFF && o.m_ulUpdateOffset >= at)
                    o.m_ulUpdateOffset++;
            // Renumbers from the insert point so that every m_ulOffset matches its position again.
            for (int i = at; i < m_listUpdate.Count; i++)
                m_listUpdate[i].m_ulOffset = (ulong) i;

            return Error.Ok;
        }
        #endregion Non Table Properties And Methods
    }
}
