/*
 * Keeps the symbol table that gives every item and member name a numeric ID. Initialize builds it
 * in order: IDs read from a whitespace-separated symbol file in the output directory, then the
 * tokenizer's XML item nodes, then their members, then a fixed set of symbols for items the
 * tokenizer generates. Item names and member names live in separate name tables, and both point
 * into one table keyed by ID. Lookups work only after Initialize. Process appends symbols added
 * during the run to the symbol file, and GetSymbolTable encodes every symbol into a byte stream.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;


namespace Tokenizer
{
	public class SymbolMgr : Base
	{

		#region Symbol Data

		/// <summary>
		/// One symbol entry: its item type, a subtype whose meaning depends on the type, its name
		/// and ID, and flags that decide whether the entry is written back to the symbol file.
		/// </summary>
		public class SymbolData
		{

			#region Variables

			/// <summary>
			/// For Variable the subtype holds a VARIABLE.VariableType value. For Member, Item_Array
			/// and Collection it holds an ItemObject.ItemType value.
			/// </summary>
			private ItemObject.ItemType m_nType;
			private short m_nSubType;
			private string m_sName;
			private uint m_ulID;
			/// <summary>
			/// Set for symbols the tokenizer creates itself. WriteSymbolFile never writes these,
			/// but GetSymbolTable still includes them.
			/// </summary>
			private bool m_bGeneratedByTokenizer;
			/// <summary>
			/// Set only for symbols added through AddNewSymbol during this run. Entries read from
			/// the file keep false, so appending the file does not repeat them.
			/// </summary>
			private bool m_bSymbolToAdd;
			/// <summary>
			/// Filled from the type and subtype by GetSubTypeName in the constructors, or set
			/// directly when a line is parsed from the file.
			/// </summary>
			private string m_sSubTypeName = "";

			#endregion Variables

			#region Initialization Methods

			public SymbolData ()
			{
			}

			public SymbolData ( ItemObject.ItemType nType, short nSub, string sName, uint ulID, bool bGenerated )
			{
				InitSymbolData ( nType, nSub, sName, ulID, bGenerated );
			}

			public SymbolData ( ItemObject.ItemType nType, short nSub, string sName, uint ulID )
			{
				InitSymbolData ( nType, nSub, sName, ulID, false );
			}

			private void InitSymbolData ( ItemObject.ItemType nType, short nSub, string sName, uint ulID, bool bGenerated )
			{

				m_nType = nType;
				m_nSubType = nSub;
				m_sName = sName;
				m_ulID = ulID;
				m_bGeneratedByTokenizer = bGenerated;
				m_bSymbolToAdd = false;

				// Any failure from GetSubTypeName is ignored here and leaves the name it returned,
				// which is empty for types without a named subtype.
				GetSubTypeName ( nType, nSub, out m_sSubTypeName );
			}

			/// <summary>
			/// Classifies one tokenized line of the symbol file. The caller treats InvalidData as a
			/// line to skip and Fail as a parse error.
			/// </summary>
			public static Error IsValidSymbol ( List<string> list )
			{
				if ( list == null )
				{
					return Error.Fail;
				}

				// A line that is empty after splitting (blank or whitespace only) or whose first
				// token starts with '#' counts as a comment.
				if ( list.Count == 0 || list [ 0 ] [ 0 ] == '#' )
				{
					return Error.InvalidData;
				}

				// A symbol needs at least a type, a name and an ID. The subtype column is
				// optional.
				if ( list.Count < 3 )
				{
					return Error.Fail;
				}


				return Error.Ok;
			}

			#endregion Initialization Methods

			#region Properties

			public ItemObject.ItemType Type
			{
				get
				{

					return m_nType;
				}
				set
				{
					m_nType = value;
				}
			}

			public short SubType
			{
				get
				{
					return m_nSubType;
				}

				set
				{
					m_nSubType = value;
				}
			}


			public string Name
			{
				get
				{
					return m_sName;
				}
				set
				{
					m_sName = value;
				}
			}

			public uint ID
			{
				get
				{
					return m_ulID;
				}
				set
				{
					m_ulID = value;
				}
			}

			public string SubTypeName
			{
				get
				{
					return m_sSubTypeName;
				}
				set
				{
					m_sSubTypeName = value;
				}
			}
			public bool GenerateByTokenizer
			{
				get
				{
					return m_bGeneratedByTokenizer;
				}
				set
				{
					m_bGeneratedByTokenizer = value;
				}
			}
			public bool SymbolToAdd
			{
				get
				{
					return m_bSymbolToAdd;
				}
				set
				{
					m_bSymbolToAdd = value;
				}
			}
			#endregion Properties
		}

		#endregion Symbol Data

		#region Variables

		/// <summary>
		/// Item names and member names are kept in separate tables, so an item and a member may
		/// share a name and still get distinct IDs. Every ID in either name table also keys an
		/// entry in m_htSymbolsByID.
		/// </summary>
		private Hashtable m_htSymbolsByID;          //m_htSymbolsByID ( ID, SymbolData )
		private Hashtable m_htSymbolsByName;        //m_htSymbolsByName ( Name/FullName, ID )
		private Hashtable m_htSymbolsByMemberName;  //m_htSymbolsByMemberName ( Name/FullName, ID )

		/// <summary>
		/// Highest ID seen in the file or handed out by AddNewSymbol. The next new symbol gets one
		/// more than this.
		/// </summary>
		private uint m_ulLastSymbolID;

		/// <summary>
		/// Counter for IDs of tokenizer-generated symbols. It starts at zero, and the high bits set
		/// in Add keep these IDs apart from file IDs.
		/// </summary>
		private uint m_ulLastGenSymbolID;

		/// <summary>
		/// Lazily built lookup tables between item types and their symbol-file text, in both
		/// directions.
		/// </summary>
		private Hashtable m_htSymbolsTextXRef;
		private Hashtable m_htItemTypeXRef;

		#endregion Variables

		#region Interface Methods

		#region Initialization Methods

		/// <summary>
		/// The steps run in order and stop at the first failure. File IDs have to be loaded before
		/// InitItems so that existing names keep their IDs and new IDs continue above the highest
		/// one in the file.
		/// </summary>
		public override Error Initialize ( Tokenizer tok )
		{
			// The tables are recreated on each call, so a second Initialize starts from an empty
			// table.
			m_htSymbolsByID = new Hashtable ();
			m_htSymbolsByName = new Hashtable ();
			m_htSymbolsByMemberName = new Hashtable ();

			Error nError = Error.Ok;

			if ( ( nError = base.Initialize ( tok ) ) == Error.Ok )
			{

				// With no symbol file configured, or no file at that path, the table starts empty
				// and is not an error.
				if ( this.Tokenizer.SymbolFile != null )
				{
					StringBuilder sbFile = new StringBuilder ();

					// The directory and file name are joined by plain concatenation, so OutputDir
					// must already end with a path separator.
					sbFile.Append ( this.Tokenizer.OutputDir );
					sbFile.Append ( this.Tokenizer.SymbolFile );

					if ( File.Exists ( sbFile.ToString () ) )
					{
						nError = ParseFile ( sbFile.ToString () );
					}
				}

				if ( nError == Error.Ok )
				{
					nError = InitItems ();
				}

				if ( nError == Error.Ok )
				{
					nError = InitMembers ();
				}

				if ( nError == Error.Ok )
				{
					// Handle symbols for items that the tokenizer creates in run time.
					nError = InitSymbolsForGeneratedItems ();
				}
			}
			return nError;
		}

		/// <summary>
		/// Reads the whole file into memory, decodes it and hands the text to ProcessFileSymbols.
		/// Any I/O or decoding exception is traced and turned into Fail.
		/// </summary>
		private Error ParseFile ( string sFile )
		{
			Error nError = Error.Ok;

			try
			{
				FileStream fsSourceFile = new FileStream ( sFile, FileMode.Open, FileAccess.Read );
				byte [] baFileBuffer = new byte [ fsSourceFile.Length ];

				fsSourceFile.Read ( baFileBuffer, 0, ( int ) fsSourceFile.Length );

				// The file is decoded as UTF-8, as WriteSymbolFile writes it.
				string sBuffer = Encoding.UTF8.GetString ( baFileBuffer, 0, ( int ) fsSourceFile.Length );

				nError = ProcessFileSymbols ( sBuffer );

				fsSourceFile.Close ();
			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, ex.Message );
				nError = Error.Fail;
			}
			return nError;
		}

		/// <summary>
		/// Parses each line as tab- or space-separated tokens and adds one symbol per valid line.
		/// Comment and malformed lines are skipped. The first line that cannot be added stops
		/// parsing and returns that error.
		/// </summary>
		private Error ProcessFileSymbols ( string sBuffer )
		{
			Error nErr = Error.Ok;

			char [] achDelimiter = { ' ', '\t' };
			string [] sLineEnds = { "\r\n", "\n" };

			try
			{
				// Lines are split on CRLF or LF, so a file written with either line end reads back.
				string [] sLines = sBuffer.Split ( sLineEnds, StringSplitOptions.RemoveEmptyEntries );

				if ( sLines.Length > 0 )
				{
					foreach ( string sLine in sLines )
					{
						// Splitting on both tabs and spaces drops empty columns, so a line with an
						// empty subtype column arrives as three tokens.
						List<string> list = new List<string> ( sLine.Split ( achDelimiter, StringSplitOptions.RemoveEmptyEntries ) );

						if ( list != null )
						{
							if ( ( nErr = SymbolData.IsValidSymbol ( list ) ) == Error.Ok )
							{
								// InitializeSymbolFromFile returns InvalidData or Fail for a
								// duplicate name or ID, an unknown type word or a non-numeric ID,
								// and this ends the whole file.
								if ( ( nErr = InitializeSymbolFromFile ( list ) ) == Error.Ok )
								{
									continue;
								}
								else
								{
									Trace ( TraceType.Error, "Failed to add symbol for " + list [ 0 ] + "." );
									goto exit;
								}
							}
							else
							{
								if ( nErr == Error.InvalidData )
								{
									// Skipped lines reset the status to Ok, so a comment on the
									// last line does not fail the whole file. A parse error is
									// traced and skipped on any line.
									nErr = Error.Ok; // This exception is made for lines that contain comment for example.

								}
								else
								{
									// A line with fewer than three tokens is reported and skipped
									// but does not fail the load.
									Trace ( TraceType.Error, "Parse error: " + sLine );
									nErr = Error.Ok;
								}
							}
						}
						else
						{
							Trace ( TraceType.Warning, "Failed to detokenize symbol" );

						}
					}
				}
			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, ex.Message );
				nErr = Error.Fail;
			}

		exit:
			return nErr;
		}

		/// <summary>
		/// Derives a symbol's subtype from its XML definition. Items of other types get 0.
		/// </summary>
		private short GetSubType ( ItemObject.ItemType nType, XmlNode xItem )
		{
			uint ulSubType = 0;
			XmlNode node;

			try
			{

				switch ( nType )
				{
					case ItemObject.ItemType.Variable:
						// The subtype is the element name of the first child under TYPE, mapped to
						// a VariableType value. If TYPE is missing, the null access throws and the
						// catch below reports it.
						if ( TagEnums.EnumNameToValue ( typeof ( VARIABLE.VariableType ), xItem.SelectSingleNode ( "TYPE" ).FirstChild.Name, out ulSubType ) != Error.Ok )
						{
							// UInt32.MaxValue marks a name that did not map. Under the default
							// unchecked context the short cast at the end turns it into -1.
							ulSubType = UInt32.MaxValue;
						}
						break;
					case ItemObject.ItemType.Collection:
						// A collection's subtype is the item type named by the first child of
						// of_type.
						node = xItem.SelectSingleNode ( "of_type" );
						if ( node != null )
						{
							if ( TagEnums.EnumNameToValue ( typeof ( ItemObject.ItemType ), node.FirstChild.Name, out ulSubType ) != Error.Ok )
							{
								ulSubType = UInt32.MaxValue;
							}
						}
						else
						{
							// A collection without of_type gets subtype 0.
							ulSubType = 0;
						}
						break;
					case ItemObject.ItemType.Array:
					case ItemObject.ItemType.Item_Array:
						// Only arrays that GetArrayType classifies as Item_Array get a subtype,
						// taken from of_type as an item type. Any other array keeps 0.
						ItemObject.ItemType nArrayType = this.Tokenizer.ItemMgr.GetArrayType ( xItem );
						if ( nArrayType == ItemObject.ItemType.Item_Array && TagEnums.EnumNameToValue ( ItemObject.ItemType.Variable.GetType (), xItem.SelectSingleNode ( "of_type" ).FirstChild.Name, out ulSubType ) != Error.Ok )
						{
							ulSubType = UInt32.MaxValue;
						}
						break;
				}

			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, "Failure: " + ex.Message );
			}

			// After an exception, the value set before the failure is returned, which is usually
			// 0.
			return ( short ) ulSubType;
		}

		/// <summary>
		/// Walks every XML item of a known type. When RequiredAllSymbols is false it registers each
		/// name through AddNewSymbol and keeps existing IDs. When it is true nothing is added, and
		/// the first name missing from the loaded file returns NotFound.
		/// </summary>
		private Error InitItems ()
		{
			XmlNodeList xnl;          // List of the tokenizer's xml nodes
			string sName;
			ItemObject.ItemType nType;
			UInt32 ulID;
			Error nError;                // Last operation status


			try
			{
				xnl = this.Tokenizer.ItemNodes;

				ulID = UInt32.MaxValue;

				nError = Error.Ok;

				foreach ( XmlNode xItem in xnl )
				{
					if ( ( nType = ItemObject.GetItemType ( xItem ) ) != ItemObject.ItemType.Unknown )
					{
						// The item's "id" attribute is the symbol name. An item without it throws
						// and ends in Fail through the catch.
						sName = xItem.Attributes [ "id" ].InnerText;
						ulID = UInt32.MaxValue;

						// AlreadyExists means the name came from the symbol file or an earlier
						// item, and it keeps that ID.
						if ( this.Tokenizer.RequiredAllSymbols == false )
						{
							switch ( AddNewSymbol ( sName, nType, GetSubType ( nType, xItem ), ref ulID ) )
							{
								case Error.Ok:
									continue;
								case Error.AlreadyExists:
									continue;
								default:
									Trace ( TraceType.Error, "Failed to init item: " + sName );
									nError = Error.Fail;
									goto exit;
							}
						}
						else
						{
							// Only the name is checked in this mode, not the stored type or
							// subtype.
							if ( m_htSymbolsByName [ sName ] == null )
							{
								Trace ( TraceType.Error, sName + " - symbol not found" );
								nError = Error.NotFound;
								goto exit;
							}
						}
					}

				}

				if ( this.Tokenizer.RequiredAllSymbols && nError == Error.Ok )
				{
					Trace ( TraceType.Debug, "All symbols found" );
				}
			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, ex.Message );
				nError = Error.Fail;
			}

		exit:
			return nError;
		}

		/// <summary>
		/// Registers the members of item types that can have them. A member symbol's subtype is the
		/// owning item's type, so a member name used under a Record and again under a Collection is
		/// rejected by IsSymbolExist as the same member with different types.
		/// </summary>
		private Error InitMembers ()
		{

			Error nError = Error.Ok;
			XmlNodeList xnl;          // List of the tokenizer's xml nodes

			ItemObject.ItemType nItemType;
			XmlNode node;
			XmlNodeList xmlMembersList;
			UInt32 ulId;
			string sName;

			try
			{

				xnl = this.Tokenizer.ItemNodes;

				foreach ( XmlNode xItem in xnl )
				{
					if ( ( nItemType = ItemObject.GetItemType ( xItem ) ) != ItemObject.ItemType.Unknown )
					{
						// Only the six types listed in IsItemTypeHasMembers are searched for
						// members.
						if ( IsItemTypeHasMembers ( nItemType ) == true )
						{
							node = xItem.SelectSingleNode ( "MEMBERS" );
							if ( node != null && node.HasChildNodes )
							{
								// Members are found at any depth below MEMBERS, not only as direct
								// children.
								xmlMembersList = node.SelectNodes ( ".//member_identifier" );
								foreach ( XmlNode xmlMember in xmlMembersList )
								{
									if ( xmlMember != null )
									{
										ulId = UInt32.MaxValue;

										// The member name is the "ref" attribute of the
										// identifier's first child. If the child or attribute is
										// missing, the null access throws and is caught.
										sName = xmlMember.FirstChild.Attributes [ "ref" ].InnerText;


										if ( this.Tokenizer.RequiredAllSymbols )
										{

											try
											{
												// A member missing from the file, or present with the
												// wrong type or item type, fails.
												if ( m_htSymbolsByMemberName [ sName ] != null )
												{
													SymbolData sd;
													if ( ( nError = GetDataByMemberName(sName,out sd) ) == Error.Ok )
													{
														if ( sd.Type == ItemObject.ItemType.Member && sd.SubType == ( short ) nItemType )
														{
															continue;
														}
														else
														{
															Trace ( TraceType.Error, sName + " - symbol not found" );
															nError = Error.NotFound;
															goto exit;
														}
													}
													else
													{
														Trace ( TraceType.Error, sName + " - symbol not found" );
														nError = Error.NotFound;
														goto exit;

													}
												}
												else
												{
													Trace ( TraceType.Error, sName + " - symbol not found" );
													nError = Error.NotFound;
													goto exit;
												}
												continue;
											}
											catch
											{
												Trace ( TraceType.Error, sName + " - symbol not found" );
												nError = Error.NotFound;
												goto exit;
											}
										}
										else
										{

											// When the member is first seen, its ID comes from the
											// normal counter it shares with items, since
											// AddNewSymbol does not set the generated bits.
											nError = AddNewSymbol ( sName, ItemObject.ItemType.Member,( short ) nItemType, ref ulId );

											if ( nError == Error.Ok || nError == Error.AlreadyExists )
											{
												nError = Error.Ok;
											}
											else
											{
												Trace ( TraceType.Error, "Failed to add member for: " + sName );
												nError = Error.Fail;
												goto exit;
											}
										}
									}
								}
							}
						}
					}
				}


			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, "Failed to initialize members. " + ex.Message );
				nError = Error.Fail;
			}

			// The normal path returns here. The label below is reached only through the goto
			// statements.
			return nError;

			exit:
			return nError;
		}

		public override Error Uninitialize ()
		{
			return base.Uninitialize ();
		}

		#endregion Initialization Methods

		/// <summary>
		/// Appends new symbols to the symbol file only when AddSymbols is set. The base processing
		/// runs only if that write succeeds.
		/// </summary>
		public override Error Process ()
		{
			Trace ( TraceType.Debug, "enter" );

			Error nError = Error.Ok;

			if ( this.Tokenizer.AddSymbols )
			{
				nError = WriteSymbolFile ();
			}

			Trace ( TraceType.Debug, "exit" );

			return nError == Error.Ok ? base.Process () : nError;
		}

		/// <summary>
		/// Casting a missing Hashtable entry (null) to uint throws, so an undefined name ends in
		/// the catch and returns NotFound with ulID left at UInt32.MaxValue.
		/// </summary>
		public Error GetMemberID ( string sName, out uint ulID )
		{
			ulID = UInt32.MaxValue;

			try
			{
				ulID = ( uint ) m_htSymbolsByMemberName [ sName ];
				return Error.Ok;
			}
			catch
			{
				Trace ( TraceType.Error, "Symbol: " + sName + " referenced but not defined." );
			}
			return Error.NotFound;
		}

		public Error GetItemID ( string sName, out uint ulID )
		{
			ulID = UInt32.MaxValue;

			try
			{
				ulID = ( uint ) m_htSymbolsByName [ sName ];
				return Error.Ok;
			}
			catch
			{
				Trace ( TraceType.Error, "Symbol: " + sName + " referenced but not defined." );
			}
			return Error.NotFound;
		}

		/// <summary>
		/// Members and items are looked up in their own name tables, so the type decides which
		/// namespace the name is resolved in.
		/// </summary>
		public Error GetID ( string sName, ItemObject.ItemType nType, out uint ulID )
		{
			ulID = UInt32.MaxValue;

			if ( nType == ItemObject.ItemType.Member )
			{
				return GetMemberID ( sName, out ulID );
			}
			else
			{
				return GetItemID ( sName, out ulID );
			}
		}
		/// <summary>
		/// The key has to be a uint to match the boxed uint keys that Add stores. A boxed key of
		/// another integer type would not be found.
		/// </summary>
		public Error GetDataByID ( UInt32 ulID, out SymbolData sd )
		{
			sd = null;

			try
			{
				sd = m_htSymbolsByID [ ulID ] as SymbolData;
				return Error.Ok;
			}
			catch
			{
			}

			return Error.NotFound;
		}
		/// <summary>
		/// Resolves an item name to its ID, then fetches the entry by ID.
		/// </summary>
		public Error GetDataByItemName ( string sName, out SymbolData sd )
		{
			sd = null;
			uint ulSymbol;

			if ( GetItemID ( sName, out ulSymbol ) != Error.Ok )
			{
				return Error.NotFound;
			}

			return GetDataByID ( ulSymbol, out sd );
		}


		public Error GetDataByMemberName ( string sName, out SymbolData sd )
		{
			sd = null;

			uint ulSymbol;

			if ( GetMemberID ( sName, out ulSymbol ) != Error.Ok )
			{
				return Error.NotFound;
			}

			return GetDataByID ( ulSymbol, out sd );
		}


		/// <summary>
		/// Indexes one entry in its name table and in the ID table. Hashtable.Add throws on a
		/// duplicate key, so a name or ID that is already present returns Fail.
		/// </summary>
		private Error Add ( SymbolData sd )
		{
			try
			{
				if ( sd.Type == ItemObject.ItemType.Member )
				{
					m_htSymbolsByMemberName.Add ( sd.Name, sd.ID );
				}
				else
				{
					m_htSymbolsByName.Add ( sd.Name, sd.ID );
				}

				m_htSymbolsByID.Add ( sd.ID, sd );

				return Error.Ok;
			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, "Fail to add symbol for " + sd.Name + ". " + ex.Message );
			}

			return Error.Fail;

		}

		/// <summary>
		/// Returns AlreadyExists with the stored ID when the name is known, and NotFound when it is
		/// not. For members it also requires the stored subtype to match, and a mismatch returns
		/// Fail.
		/// </summary>
		private Error IsSymbolExist ( string sName, ItemObject.ItemType nType, short nSubType, out uint ulID )
		{

			ulID = UInt32.MaxValue;

			if ( nType == ItemObject.ItemType.Member )
			{
				try
				{
					// An unknown member name unboxes null, throws, and is reported as NotFound by
					// the catch.
					uint ulMemberID = ( uint ) m_htSymbolsByMemberName [ sName ];

					SymbolData sd = m_htSymbolsByID [ ulMemberID ] as SymbolData;

					if ( sd.SubType == nSubType )
					{
						ulID = sd.ID;

						return Error.AlreadyExists;
					}
					else
					{
						Trace ( TraceType.Error, "Same member " + sName + " found in items with different types." );

						return Error.Fail;
					}
				}
				catch
				{
					return Error.NotFound;
				}
			}
			else
			{
				try
				{
					ulID = ( uint ) m_htSymbolsByName [ sName ];

					return Error.AlreadyExists;
				}
				catch
				{
					return Error.NotFound;
				}
			}
		}

		/// <summary>
		/// Registers a symbol for an item the tokenizer creates. It gets a flagged ID and is never
		/// written to the symbol file.
		/// </summary>
		public Error AddSymbolForGenerated ( string sName, ItemObject.ItemType nType, short nSub, ref uint ulID )
		{
			return Add ( sName, nType, nSub, ref ulID, true, false );
		}

		/// <summary>
		/// Adds a new symbol to the symbol file.
		/// </summary>
		/// <param name="sName">Symbol Name</param>
		/// <param name="nType">Item Type</param>
		/// <param name="nSub">SubType</param>
		/// <param name="ulID">The Item ID</param>
		public Error AddNewSymbol ( string sName, ItemObject.ItemType nType, short nSub, ref uint ulID )
		{

			// File-bound symbols draw plain IDs from m_ulLastSymbolID and are marked for the next
			// WriteSymbolFile.
			return Add ( sName, nType, nSub, ref ulID, false, true );

		}


		/// <summary>
		/// Adds a new symbol to the symbol file.
		/// </summary>
		/// <param name="sName">Symbol Name</param>
		/// <param name="nType">Item Type</param>
		/// <param name="nSub">SubType</param>
		/// <param name="ulID">The Item ID</param>
		public Error Add ( string sName, ItemObject.ItemType nType, short nSub, ref uint ulID, bool bGeneratedByTokenizer, bool bAddToSymbolFile )
		{
			// An existing name returns AlreadyExists and its current ID, and is not added again.
			// Only NotFound leads to a new entry.
			Error nError = Error.Ok;

			if ( ( nError = IsSymbolExist ( sName, nType, nSub, out ulID ) ) == Error.NotFound )
			{
				try
				{

					if ( bGeneratedByTokenizer == true )
					{
						// Example: the first generated item gets 1 with bit 31 set. The first
						// generated member gets 1 with bits 31 and 30 set, so it differs from that
						// item.
						ulID = ++m_ulLastGenSymbolID;
						ulID |= BITS [ 31 ]; // The most significant bit should be ON to indicate that this symbol is not in the imported file

						if ( nType == ItemObject.ItemType.Member )
						{
							ulID |= BITS [ 30 ]; // To avoid ID duplication between member and items (member symbols starts from 0 )
						}

					}
					else
					{
						// Example: if the file's highest ID was 12, the next new symbol gets 13.
						ulID = ++m_ulLastSymbolID;
					}

					SymbolData sd = new SymbolData ( nType, nSub, sName, ulID );
					sd.GenerateByTokenizer = bGeneratedByTokenizer;
					sd.SymbolToAdd = bAddToSymbolFile;

					nError = Add ( sd );
				}
				catch ( SystemException ex )
				{
					ulID = UInt32.MaxValue;
					Trace ( TraceType.Error, ex.Message );
				}
			}
			return nError;

		}
		/// <summary>
		/// Write the symbols to the end of the symbol file.If the file doesn't exist - creating it.   
		/// </summary>
		/// <returns>ErrorCodes</returns>
		public Error WriteSymbolFile ()
		{

			// Appends one line per symbol added this run in the form type, tab, name, tab, subtype
			// text, tab, ID, for example "variable", "speed", "unsigned", "13". Lines come out in
			// Hashtable enumeration order, not in ID order.
			Hashtable htTextXRef;
			bool bCreateFile;
			StringBuilder sbBuffer;
			FileStream fsSymbolFile = null;
			IDictionaryEnumerator enumItems;
			SymbolData sdSymbol;
			float fProgress;
			string sTypeRefText;
			Error nError;

			try
			{
				SymbolsTextTypeRef ( out htTextXRef );

				bCreateFile = false;

				sbBuffer = new StringBuilder ();

				// The existence check runs before opening, because opening in Append mode creates
				// the file. Only a new file gets the header lines.
				if ( !( File.Exists ( this.Tokenizer.OutputDir + GlobalDefines.SYMBOLS_FILE ) ) )
				{
					bCreateFile = true;
				}

				fsSymbolFile = new FileStream ( this.Tokenizer.OutputDir + GlobalDefines.SYMBOLS_FILE, FileMode.Append );

				if ( bCreateFile == true )
				{
					sbBuffer.AppendLine ( "# Generated by Profibus Tokenizer - TORVORA." );
					sbBuffer.AppendLine ();
					fsSymbolFile.Write ( Encoding.UTF8.GetBytes ( sbBuffer.ToString () ), 0, sbBuffer.Length );

				}
				enumItems = m_htSymbolsByID.GetEnumerator ();

				sbBuffer.Remove ( 0, sbBuffer.Length );

				this.SetProgressParms ( m_htSymbolsByID.Count, 5 );
				fProgress = 0;
				while ( enumItems.MoveNext () )
				{

					sdSymbol = enumItems.Value as SymbolData;

					// Symbols loaded from the file and generated symbols are skipped, so repeated
					// runs do not duplicate lines.
					if ( sdSymbol.GenerateByTokenizer == false && sdSymbol.SymbolToAdd == true )
					{
						// The type word comes from the same table that TypeSymbolsTextRef inverts,
						// so the line parses back to the same type.
						sTypeRefText = ( string ) htTextXRef [ sdSymbol.Type ];

						sbBuffer.Append ( sTypeRefText );
						sbBuffer.Append ( "\t" );
						sbBuffer.Append ( sdSymbol.Name );
						sbBuffer.Append ( "\t" );
						sbBuffer.Append ( GetSymbolTextForSubType ( sdSymbol.Type, sdSymbol.SubType, htTextXRef ) );
						sbBuffer.Append ( "\t" );
						sbBuffer.Append ( sdSymbol.ID.ToString () );
						sbBuffer.AppendLine ();


						byte [] baLine = Encoding.UTF8.GetBytes ( sbBuffer.ToString () );
						fsSymbolFile.Write ( baLine, 0, baLine.Length );

						sbBuffer.Remove ( 0, sbBuffer.Length );

						if ( IsIntervalExceeded ( fProgress += 1 ) )
						{
							Trace ( TraceType.Progress, GetProgressString ( fProgress ) );
						}
					}
				}

				fsSymbolFile.Flush ();

				fsSymbolFile.Close ();

				nError = Error.Ok;
			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, "Error in writing symbol file. " + ex.Message );
				if ( fsSymbolFile != null )
				{
					fsSymbolFile.Close ();
				}
				goto cleanup;
			}

			return nError;

		cleanup:
			return Error.Fail;
		}

		/// <summary>
		/// Serializes every symbol, including file and generated ones. It writes the symbol count,
		/// then for each symbol its type, the encoded name's length followed by the name, its
		/// subtype and its ID, all through the UtilityBase encoders.
		/// </summary>
		public Error GetSymbolTable ( ref ByteBuilder bb )
		{

			try
			{
				IDictionaryEnumerator enumItems = m_htSymbolsByID.GetEnumerator ();
				SymbolData sd;

				byte [] baSymbol = null;
				int nSymbolLen = 0;

				byte [] baSize = null;
				int nSizeLen = 0;


				// The count covers all entries, which matches the number of records the loop below
				// writes.
				UtilityBase.EncodeInteger ( ( uint ) m_htSymbolsByID.Count, ref baSymbol, ref nSymbolLen );


				bb.Append ( baSymbol, nSymbolLen );


				while ( enumItems.MoveNext () )
				{

					sd = enumItems.Value as SymbolData;

					UtilityBase.EncodeInteger ( ( uint ) sd.Type, ref baSymbol, ref nSymbolLen );



					bb.Append ( baSymbol, nSymbolLen );

					UtilityBase.EncodeByteString ( sd.Name, ref baSymbol, ref nSymbolLen );


					// nSymbolLen holds the length of the encoded name bytes, which is written in front
					// of them so a reader can skip the name.
					UtilityBase.EncodeInteger ( ( uint ) nSymbolLen, ref baSize, ref nSizeLen );

					bb.Append ( baSize, nSizeLen );

					bb.Append ( baSymbol, nSymbolLen );




					// A subtype of short.MaxValue is written as 0.
					UtilityBase.EncodeInteger ( sd.SubType != short.MaxValue ? ( uint ) sd.SubType : 0, ref baSymbol, ref nSymbolLen );

					bb.Append ( baSymbol, nSymbolLen );

					UtilityBase.EncodeInteger ( sd.ID, ref baSymbol, ref nSymbolLen );

					bb.Append ( baSymbol, nSymbolLen );

				}
				return Error.Ok;

			}
			catch ( SystemException ex )
			{
				Trace ( TraceType.Error, ex.Message );
			}
			return Error.Fail;
		}


		#endregion Interface Methods


		#region Opertional Methods
		#region Writing Symbols Methods

		/// <summary>
		/// Builds one entry from a tokenized line: token 0 is the type word, token 1 the name, then
		/// an optional subtype word and the decimal ID. It also raises m_ulLastSymbolID so later
		/// new symbols number above every file ID.
		/// </summary>
		private Error InitializeSymbolFromFile ( List<string> list )
		{


			Error nError = Error.Ok;

			SymbolData sd = new SymbolData ();

			UInt32 ulSubType = 0;

			try
			{
				Hashtable htItemTypeXRef;

				TypeSymbolsTextRef ( out htItemTypeXRef );

				// A type word missing from the table yields null. Unboxing it throws, and the
				// catch turns that into Fail.
				short nItemType = ( short ) ( ItemObject.ItemType ) htItemTypeXRef [ list [ 0 ] ];

				sd.Type = ( ItemObject.ItemType ) nItemType;
				sd.Name = list [ 1 ];

				// If we have subtype and by this we know the type.
				switch ( ( ItemObject.ItemType ) nItemType )
				{
					case ItemObject.ItemType.Variable:
					case ItemObject.ItemType.Item_Array:
					case ItemObject.ItemType.Collection:
					case ItemObject.ItemType.Member:

						// A line written with an empty subtype column has three tokens and reads back
						// with subtype 0.
						sd.SubTypeName = list.Count > 3 ? GetSubTypeNameForSymbolText ( list [ 2 ], ( ItemObject.ItemType ) nItemType, htItemTypeXRef ) : "";
						GetSubTypeValue ( sd.Type, sd.SubTypeName, out ulSubType );
						sd.SubType = ( short ) ulSubType;
						// With four or more tokens the ID is token 3, otherwise token 2. A
						// non-numeric ID throws a FormatException, which ends in Fail.
						sd.ID = Convert.ToUInt32 ( list [ list.Count > 3 ? 3 : 2 ] );

						break;
					default:

						sd.SubTypeName = "";
						sd.SubType = 0;
						sd.ID = Convert.ToUInt32 ( list [ 2 ] );
						break;
				}

				// A name or ID already in the table fails here and returns InvalidData.
				// ProcessFileSymbols then stops loading.
				if ( Add ( sd ) != Error.Ok )
				{
					Trace ( TraceType.Error, "failed to add symbol " + list [ 1 ] );
					nError = Error.InvalidData;
				}

				m_ulLastSymbolID = Math.Max ( m_ulLastSymbolID, sd.ID );

			}
			catch ( System.SystemException ex )
			{
				Trace ( TraceType.Debug, ex.Message );
				nError = Error.Fail;
			}

			return nError;
		}



		/// <summary>
		/// Item type to symbol-file word, built once and cached. Every entry here must have its
		/// inverse in TypeSymbolsTextRef, or written lines will not read back.
		/// </summary>
		private void SymbolsTextTypeRef ( out Hashtable htSymbolsTextXRef )
		{

			if ( m_htSymbolsTextXRef == null )
			{
				m_htSymbolsTextXRef = new Hashtable ();

				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Unknown, "unknown" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Axis, "axis" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.BlockA, "block_a" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Block, "block" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Chart, "chart" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Collection, "collection" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Command, "command" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Connection, "connection" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Domain, "domain" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Edit_Display, "edit-display" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.File, "file" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Graph, "graph" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Grid, "grid" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Image, "image" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.List, "list" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Member, "member" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Menu, "menu" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Method, "method" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Program, "program" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Record, "record" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Item_Array, "item-array" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Refresh, "refresh" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Reserved, "reserved" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Response_Codes, "response-codes" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Source, "source" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Unit, "unit" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Array, "array" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Variable, "variable" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.VariableList, "variable-list" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Waveform, "waveform" );
				m_htSymbolsTextXRef.Add ( ItemObject.ItemType.Write_As_One, "write-as-one" );

			}

			htSymbolsTextXRef = m_htSymbolsTextXRef;
		}

		/// <summary>
		/// Symbol-file word to item type, the inverse of SymbolsTextTypeRef, built once and cached.
		/// </summary>
		private void TypeSymbolsTextRef ( out Hashtable htItemTypeXRef )
		{
			if ( m_htItemTypeXRef == null )
			{
				m_htItemTypeXRef = new Hashtable ();

				m_htItemTypeXRef.Add ( "unknown", ItemObject.ItemType.Unknown );
				m_htItemTypeXRef.Add ( "axis", ItemObject.ItemType.Axis );
				m_htItemTypeXRef.Add ( "block_a", ItemObject.ItemType.BlockA );
				m_htItemTypeXRef.Add ( "block", ItemObject.ItemType.Block );
				m_htItemTypeXRef.Add ( "chart", ItemObject.ItemType.Chart );
				m_htItemTypeXRef.Add ( "collection", ItemObject.ItemType.Collection );
				m_htItemTypeXRef.Add ( "command", ItemObject.ItemType.Command );
				m_htItemTypeXRef.Add ( "connection", ItemObject.ItemType.Connection );
				m_htItemTypeXRef.Add ( "domain", ItemObject.ItemType.Domain );
				m_htItemTypeXRef.Add ( "edit-display", ItemObject.ItemType.Edit_Display );
				m_htItemTypeXRef.Add ( "file", ItemObject.ItemType.File );
				m_htItemTypeXRef.Add ( "graph", ItemObject.ItemType.Graph );
				m_htItemTypeXRef.Add ( "grid", ItemObject.ItemType.Grid );
				m_htItemTypeXRef.Add ( "image", ItemObject.ItemType.Image );
				m_htItemTypeXRef.Add ( "list", ItemObject.ItemType.List );
				m_htItemTypeXRef.Add ( "member", ItemObject.ItemType.Member );
				m_htItemTypeXRef.Add ( "menu", ItemObject.ItemType.Menu );
				m_htItemTypeXRef.Add ( "method", ItemObject.ItemType.Method );
				m_htItemTypeXRef.Add ( "program", ItemObject.ItemType.Program );
				m_htItemTypeXRef.Add ( "record", ItemObject.ItemType.Record );
				m_htItemTypeXRef.Add ( "item-array", ItemObject.ItemType.Item_Array );
				m_htItemTypeXRef.Add ( "refresh", ItemObject.ItemType.Refresh );
				m_htItemTypeXRef.Add ( "reserved", ItemObject.ItemType.Reserved );
				m_htItemTypeXRef.Add ( "response-codes", ItemObject.ItemType.Response_Codes );
				m_htItemTypeXRef.Add ( "source", ItemObject.ItemType.Source );
				m_htItemTypeXRef.Add ( "unit", ItemObject.ItemType.Unit );
				m_htItemTypeXRef.Add ( "array", ItemObject.ItemType.Array );
				m_htItemTypeXRef.Add ( "variable", ItemObject.ItemType.Variable );
				m_htItemTypeXRef.Add ( "variable-list", ItemObject.ItemType.VariableList );
				m_htItemTypeXRef.Add ( "waveform", ItemObject.ItemType.Waveform );
				m_htItemTypeXRef.Add ( "write-as-one", ItemObject.ItemType.Write_As_One );
			}

			htItemTypeXRef = m_htItemTypeXRef;
		}

		/// <summary>
		/// Turns a subtype word from the file into the enum member name that GetSubTypeValue
		/// parses. Variable words either map to a VariableType name or pass through unchanged. The
		/// other types look the word up as an item type.
		/// </summary>
		private string GetSubTypeNameForSymbolText ( string subTypeText, ItemObject.ItemType nItemType, Hashtable htItemTypeXRef )
		{

			string sSubTypeName = subTypeText;

			if ( nItemType == ItemObject.ItemType.Variable )
			{
				// Multi-word forms map to their enum names, for example "packed-ascii" to
				// PACKED_ASCII. Single words such as "integer" and any word not listed are
				// returned as they are.
				switch ( subTypeText )
				{
					case "unsigned":
						sSubTypeName = VARIABLE.VariableType.UNSIGNED_INTEGER.ToString ();
						break;
					case "integer":
					case "float":
					case "double":
					case "enumerated":
						sSubTypeName = subTypeText;
						break;
					case "bit-enumerated":
						sSubTypeName = VARIABLE.VariableType.BIT_ENUMERATED.ToString ();
						break;
					case "index":
					case "acsii":
						sSubTypeName = subTypeText;
						break;
					case "packed-ascii":
						sSubTypeName = VARIABLE.VariableType.PACKED_ASCII.ToString ();
						break;
					case "password":
					case "bitstring":
						sSubTypeName = subTypeText;
						break;
					case "date/time":
						sSubTypeName = VARIABLE.VariableType.DATE_AND_TIME.ToString ();
						break;
					case "date":
					case "time":
						sSubTypeName = subTypeText;
						break;
					case "time-value":
						sSubTypeName = VARIABLE.VariableType.TIME_VALUE.ToString ();
						break;
					case "duration":
						sSubTypeName = subTypeText;
						break;
					case "euc":
						sSubTypeName = subTypeText;
						break;
					case "octet":
						sSubTypeName = subTypeText;
						break;
					case "visible":
						sSubTypeName = subTypeText;
						break;
					case "boolean":
						sSubTypeName = subTypeText;
						break;
					case "object-reference":
						sSubTypeName = VARIABLE.VariableType.OBJECT_REFERENCE.ToString ();
						break;

				}
				goto exit;
			}

			// The placeholder that GetSymbolTextForSubType writes for subtype 0 reads back as the
			// Unknown item type.
			if ( nItemType == ItemObject.ItemType.Collection )
			{
				if ( ( subTypeText == GlobalDefines.SUBTYPE_UNDEFINED ) )
				{
					sSubTypeName = ItemObject.ItemType.Unknown.ToString ();
				}
				else
				{
					int nSubType = ( int ) htItemTypeXRef [ subTypeText ];
					Tokenizer.ValueToEnumName ( typeof ( ItemObject.ItemType ), nSubType, out sSubTypeName );
				}

				goto exit;
			}


			{
				// Item_Array and Member land here. An unknown word unboxes null and throws, and
				// the caller catches it.
				int nSubType = ( int ) htItemTypeXRef [ subTypeText ];
				Tokenizer.ValueToEnumName ( typeof ( ItemObject.ItemType ), nSubType, out sSubTypeName );
			}

		exit:
			return sSubTypeName;
		}

		/// <summary>
		/// The inverse of GetSubTypeNameForSymbolText, giving the subtype column for
		/// WriteSymbolFile. Variable subtypes become lowercase words, and item-type subtypes become
		/// their type word.
		/// </summary>
		private string GetSymbolTextForSubType ( ItemObject.ItemType itemType, short subType, Hashtable htSymbolsTextXRef )
		{
			string sSymbolText = "";


			if ( itemType == ItemObject.ItemType.Variable )
			{
				switch ( ( VARIABLE.VariableType ) subType )
				{
					case VARIABLE.VariableType.UNSIGNED_INTEGER:
						sSymbolText = "unsigned";
						break;
					case VARIABLE.VariableType.BIT_ENUMERATED:
						sSymbolText = "bit-enumerated";
						break;
					case VARIABLE.VariableType.PACKED_ASCII:
						sSymbolText = "packed-ascii";
						break;
					case VARIABLE.VariableType.DATE_AND_TIME:
						sSymbolText = "date/time";
						break;
					case VARIABLE.VariableType.TIME_VALUE:
						sSymbolText = "time-value";
						break;
					case VARIABLE.VariableType.OBJECT_REFERENCE:
						sSymbolText = "object-reference";
						break;
					case VARIABLE.VariableType.unknown:
						sSymbolText = "";
						break;
					default:
						// Other variable types use their lowercase enum name, for example INTEGER
						// becomes "integer". It matches the pass-through words on the read side.
						Tokenizer.ValueToEnumName ( typeof ( VARIABLE.VariableType ), subType, out sSymbolText );
						sSymbolText = sSymbolText.ToLower ();
						break;
				}
				goto exit;
			}

			if ( itemType == ItemObject.ItemType.Collection )
			{
				if ( subType != 0 )
				{
					sSymbolText = ( string ) htSymbolsTextXRef [ ( ItemObject.ItemType ) subType ];
				}
				else
				{
					sSymbolText = GlobalDefines.SUBTYPE_UNDEFINED;
				}
			}
			else
			{
				// Only collections get the placeholder. Item-array and member lines with subtype 0
				// get an empty third column, so they read back with three columns and subtype 0.
				if ( subType != 0 )
				{
					sSymbolText = ( string ) htSymbolsTextXRef [ ( ItemObject.ItemType ) subType ];
				}
			}

		exit:
			return sSymbolText;
		}


		/// <summary>
		/// Parses a subtype name back to its numeric value, using VariableType for variables and
		/// ItemObject.ItemType for Item_Array, Collection and Member. An empty name gives
		/// InvalidData with value 0.
		/// </summary>
		public static Error GetSubTypeValue ( ItemObject.ItemType nType, string sSubType, out uint nValue )
		{
			nValue = 0;

			Error nError = Error.Ok;

			// The file reader depends on this: an empty subtype column leaves the value at 0 even
			// though the error is ignored there.
			if ( sSubType.Length > 0 )
			{

				try
				{
					switch ( nType )
					{
						case ItemObject.ItemType.Variable:
							nError = TagEnums.EnumNameToValue ( typeof ( VARIABLE.VariableType ), sSubType, out nValue );
							break;

						case ItemObject.ItemType.Item_Array:
						case ItemObject.ItemType.Collection:
						case ItemObject.ItemType.Member:
							nError = TagEnums.EnumNameToValue ( typeof ( ItemObject.ItemType ), sSubType, out nValue );
							break;

						default:
							Trace ( TraceType.Error, "Incorrect ItemType: " + nType.ToString () );
							nError = Error.InvalidData;
							break;
					}
				}
				catch
				{
					nError = Error.NotFound;
				}
			}
			else
			{
				nError = Error.InvalidData;
			}

			return nError;
		}

		/// <summary>
		/// Record, Collection, File, Chart, Graph and Source are the only types whose MEMBERS are
		/// registered by InitMembers.
		/// </summary>
		private bool IsItemTypeHasMembers ( ItemObject.ItemType iType )
		{
			if ( iType == ItemObject.ItemType.Record || iType == ItemObject.ItemType.Collection ||
				 iType == ItemObject.ItemType.File || iType == ItemObject.ItemType.Chart ||
				 iType == ItemObject.ItemType.Graph || iType == ItemObject.ItemType.Source )
			{
				return true;
			}

			return false;
		}

		#endregion Writing Symbols

		#region Adding Symbols for Tokenizer Generated Items

		/// <summary>
		/// Adds fixed symbols for the block_a, characteristics record and variables the tokenizer
		/// produces itself, using the names and IDs from GlobalDefines. It runs after the file and
		/// XML symbols, so a collision with any of them makes Add fail and stops the remaining
		/// additions.
		/// </summary>
		private Error InitSymbolsForGeneratedItems ()
		{
			Error nError = Error.Ok;

			// Create a block_a symbol.
			SymbolData sdGenBlockA = new SymbolData ( ItemObject.ItemType.BlockA, 0, GlobalDefines.GEN_BLOCK_A_NAME, GlobalDefines.GEN_BLOCK_A_SYMBOL_NUM, true );

			// Create a record symbol. 
			SymbolData sdCharacteristicsRecord = new SymbolData ( ItemObject.ItemType.Record, 0, GlobalDefines.CHARACTERISTICS_RECORD_NAME, GlobalDefines.CHARACTERISTICS_RECORD_SYMBOL_NUM, true );

			// Create a variable symbol ( INTEGER ). 
			SymbolData sdVarInt8 = new SymbolData ( ItemObject.ItemType.Variable, ( short ) VARIABLE.VariableType.INTEGER, GlobalDefines.GEN_VAR_INT8_VAR_BLK_CHAR, GlobalDefines.GEN_VAR_INT8_VAR_BLK_CHAR_SYMBOL_NUM, true );

			// Create a variable symbol ( UNSIGNED INTEGER ). 
			SymbolData sdVarUint8 = new SymbolData ( ItemObject.ItemType.Variable, ( short ) VARIABLE.VariableType.UNSIGNED_INTEGER, GlobalDefines.GEN_VAR_UINT8_VAR_BLK_CHAR, GlobalDefines.GEN_VAR_UINT8_VAR_BLK_CHAR_SYMBOL_NUM, true );

			// Create a variable symbol ( UNSIGNED INTEGER ).
			SymbolData sdVarUint16 = new SymbolData ( ItemObject.ItemType.Variable, ( short ) VARIABLE.VariableType.UNSIGNED_INTEGER, GlobalDefines.GEN_VAR_UINT16_VAR_BLK_CHAR, GlobalDefines.GEN_VAR_UINT16_VAR_BLK_CHAR_SYMBOL_NUM, true );

			// Create a variable symbol ( 32BIT UNSIGNED INTEGER ). 
			SymbolData sdVarUint32 = new SymbolData ( ItemObject.ItemType.Variable, ( short ) VARIABLE.VariableType.UNSIGNED_INTEGER, GlobalDefines.GEN_VAR_UINT32_VAR_BLK_CHAR, GlobalDefines.GEN_VAR_UINT32_VAR_BLK_CHAR_SYMBOL_NUM, true );

			// The symbols are added in order and stop at the first failure, and that error is what
			// Initialize returns.
			if ( ( nError = Add ( sdGenBlockA ) ) == Error.Ok )
			{
				if ( ( nError = Add ( sdCharacteristicsRecord ) ) == Error.Ok )
				{
					if ( ( nError = Add ( sdVarInt8 ) ) == Error.Ok )
					{
						if ( ( nError = Add ( sdVarUint8 ) ) == Error.Ok )
						{
							if ( ( nError = Add ( sdVarUint16 ) ) == Error.Ok )
							{
								nError = Add ( sdVarUint32 );
							}
						}
					}
				}
			}

			return nError;
		}

		#endregion

		/// <summary>
		/// Knows to convert SubType Value to its name
		/// </summary>
		/// <param name="nType">Item Type</param>
		/// <param name="nSubType">SubType Value</param>
		/// <param name="sName">returns SubType Name</param>
		/// <returns>Error Code</returns>
		public static Error GetSubTypeName ( ItemObject.ItemType nType, short nSubType, out string sName )
		{
			// Converts a subtype value to its enum member name: VariableType names for variables,
			// ItemObject.ItemType names for Member, Item_Array and Collection, and an empty string
			// for every other type.
			sName = "";
			Error nError = Error.Ok;
			try
			{

				if ( nType == ItemObject.ItemType.Variable )
				{
					nError = Tokenizer.ValueToEnumName ( typeof ( VARIABLE.VariableType ), nSubType, out sName );
				}
				else
				{
					if ( nType == ItemObject.ItemType.Member || nType == ItemObject.ItemType.Item_Array || nType == ItemObject.ItemType.Collection )
					{
						nError = Tokenizer.ValueToEnumName ( typeof ( ItemObject.ItemType ), nSubType, out sName );
					}
					else
					{
						sName = "";
					}
				}
			}
			catch
			{
				nError = Error.NotFound;
			}
			return nError;
		}
		#endregion Opertional Methods
	}


}
