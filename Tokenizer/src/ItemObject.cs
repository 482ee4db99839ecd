/*
 * Base for item definitions that turn one XML item element into a binary DDItemObject. Initialize
 * gets the item object from the output manager's factory. ProcessItem then stores the node and
 * name, attaches symbol data, maps each child element to an attribute tag and mask bit, and calls
 * the handler delegate stored for that item type and tag. Handlers share one static table whose
 * rows subclasses fill in Initialize; each handler asks the item's extension for an attribute slot
 * and lets a Utility encoder write its buffer and length. Subclass constructors must set m_nType
 * and m_tAttribEnumType.
 */
using System;
using System.Xml;
using System.Collections;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
	public class ItemObject : Base
	{
		/// <summary>
		/// Values index the rows of m_listSpecHandlers, whose length is the count of values.
		/// GetItemType maps element names to them by name, so names must match element names and
		/// values must stay contiguous from 0.
		/// </summary>
		public enum ItemType
		{
			Unknown			= 0,
			Variable		= 1,
			Command			= 2,
			Menu			= 3,
			Edit_Display	= 4,
			Method			= 5,
			Refresh			= 6,
			Unit			= 7,
			Write_As_One	= 8,
			Item_Array		= 9,
			Collection		= 10,
			Reserved		= 11,
			BlockA			= 12,
			Program			= 13,
			Record			= 14,
			Array			= 15,
			VariableList	= 16,
			Response_Codes	= 17,
			Domain			= 18,
			Member			= 19,
			File			= 20,
			Chart			= 21,
			Graph			= 22,
			Axis			= 23,
			Waveform		= 24,
			Source			= 25,
			List			= 26,
			Grid			= 27,
			Image			= 28,
			Block			= 29,
			Connection		= 30,
			Parameter		= 31
		}

		/// <summary>
		/// Starts at ulong.MaxValue until a caller sets ParameterID.
		/// </summary>
		protected ulong					m_iParameterID = ulong.MaxValue;
		protected bool					m_bProfile;
		protected Binary.StaticObjects.DDItemObject	m_Item;

		protected ItemType				m_nType;
		/// <summary>
		/// Returns ulong.MaxValue when Initialize has not run or no symbol data is attached;
		/// SetSymbolData tests for this to skip a second lookup.
		/// </summary>
		public ulong SymbolID { get { return (null == m_Item || null == m_Item.Ext.SymbolData)?ulong.MaxValue:m_Item.Ext.SymbolData.ID;	} }
		public ItemType Type { get { return m_nType;		} }
		public string	Name { get { return m_sName;		} }
		public bool		Profile { get { return m_bProfile;		} }

		public ulong ParameterID	
		{ 
			get { return m_iParameterID;		} 
			set { m_iParameterID = value;		}
		}

		/// <summary>
		/// m_Item is null until Initialize runs, so reading or setting Index before then throws
		/// NullReferenceException.
		/// </summary>
		public ushort Index
		{ 
			get { return m_Item.Fixed.Index;			} 
			set { m_Item.Fixed.Index = value;			}
		}

		public DDItemObject Item { get { return m_Item;		} }

		public ulong ItemTableIndex
		{
			get { return m_iItemTableIndex;	}
			set { m_iItemTableIndex = value;	}
		}



		public bool IsLocal
		{
			get { return m_bIsLocal;		}
			set { m_bIsLocal = value;		}
		}

		protected string m_sName;
		protected XmlNode m_xNode;
		/// <summary>
		/// Holds one row per ItemType, shared by every instance. A row is null until a subclass's
		/// Initialize fills it, and each row is indexed by attribute tag.
		/// </summary>
		protected static SpecifierHandler[][] m_listSpecHandlers = new SpecifierHandler[Enum.GetValues(typeof(ItemType)).Length][];
		protected bool m_bIsLocal;
		protected ulong m_iItemTableIndex;
		/// <summary>
		/// Maps each tag to its XmlNode. Hashtable enumeration order is unspecified, so handlers do
		/// not run in document order.
		/// </summary>
		protected Hashtable m_htAttribNodes = new Hashtable();
		protected ulong m_ulClass;
        public ulong Class { get { return m_ulClass; } set { m_ulClass = value; } }

        protected ulong m_ulTypeSize;
        public ulong TypeSize { get { return m_ulTypeSize; } }


		/// <summary>
		/// Enum whose member names match this item's attribute element names. SetAttribNodes and
		/// ProcessSpecifiers use it to turn names into tags and back.
		/// </summary>
		protected Type m_tAttribEnumType;

        protected bool m_bGenerated;
        public bool  Generated { get { return m_bGenerated; } }

        ////////////////////////////////////////////////////////////////////////////
        public override Error Initialize(Tokenizer tok)
        {
            // Created here so that SetSymbolData, SetAttribNodes and the handlers, which all write
            // into m_Item.Ext, have an object to fill.
            m_Item = tok.OutputMgr.Binary.Static.ItemObjectFactory();
            return base.Initialize(tok);
        }

        public override Error Process()
        {
            // Items are driven through ProcessItem, and calling this generic Process is reported
            // as an error.
            Base.Trace(TraceType.Error, "Tokenizer.ItemObject.Process() should never be called.");
            return Error.Fail;
        }

		public virtual Error SetSymbolData()
		{
			Error err = Error.Fail;

			try
			{
				// The symbol is already resolved, so the lookup is not repeated.
				if (SymbolID != ulong.MaxValue)
				{
					return Error.Ok;
				}

				SymbolMgr.SymbolData symbolData;
				// Looked up by m_sName, which ProcessItem sets just before calling this; an
				// exception from the lookup is logged and turned into Error.Fail.
				if (Error.Ok == (err = Tokenizer.SymbolMgr.GetDataByItemName(m_sName, out symbolData)))
				{
					m_Item.Ext.SymbolData = symbolData;
				}
				else
				{
					Base.Trace(TraceType.Error, GetItemDesc()+" - was not initialized in Symbol Manager");
					err = Error.Fail;
				}			
			}
			catch
			{
				Base.Trace(TraceType.Error, GetItemDesc()+" - failed to get symbol");
				err = Error.Fail;
			}

			return err;
		}
		
		public virtual Error ProcessItem(XmlNode node)
		{
			Error err = Error.Ok;
			
			try
			{
				m_xNode = node;

				// Profile items skip name, symbol and attribute processing and return Ok; only
				// m_xNode is kept.
				if (!m_bProfile)
				{
					// A missing id attribute makes the indexer return null, so InnerText throws
					// NullReferenceException, which the catch below reports as no id.
					m_sName = node.Attributes["id"].InnerText;

					// Each step runs only if the one before it returned Ok, and err keeps the
					// first failure.
					if (Error.Ok == (err = SetSymbolData()))
					{
						if (Error.Ok == (err = SetAttribNodes()))
						{
							err = ProcessSpecifiers();
						}
					}
				}
			}
			catch(SystemException e)
			{
				Base.Trace(TraceType.Error, GetItemDesc()+" - No id attribute for: " + node.Name+ " : "+e.Message);
				err = Error.Fail;
			}

			return err;
		}
		
		protected virtual Error SetAttribNodes()
		{
			XmlNodeList nodes;
			uint ulTag = uint.MaxValue;

			try
			{
			    nodes = m_xNode.ChildNodes;

				foreach(XmlNode node in nodes)
				{
					// Any child whose name is not a member of m_tAttribEnumType fails the whole
					// item with InvalidData; nodes before it have already been recorded.
					if(Error.Ok == TagEnums.EnumNameToValue(m_tAttribEnumType, node.Name, out ulTag))
					{
						// Only tags 0 to 31 are accepted; a higher tag fails the item with
						// InvalidData.
						if (ulTag < 32)
						{
							// Hashtable.Add throws ArgumentException on a duplicate key, so two
							// children with the same element name end in the catch with
							// Error.Fail. The entry of m_Tokenizer.BITS for this tag is then ORed
							// into AttribMask.
							m_htAttribNodes.Add(ulTag, node);
							m_Item.Ext.AttribMask |= m_Tokenizer.BITS[(int)ulTag];
						}
						else
						{
							Base.Trace(TraceType.Error, GetItemDesc()+" - Attribute is out of bounds");
							return Error.InvalidData;
						}
					}
					else
					{
						Base.Trace(TraceType.Warning, GetItemDesc()+" - Failed to match: " + node.Name);
						return Error.InvalidData;
					}
				}
			}
			catch(SystemException e)
			{
				Base.Trace(TraceType.Error, "SetAttribNodes failed." + e.Message);
				return Error.Fail;
			}

			return Error.Ok;
		}
		
		protected virtual Error ProcessSpecifiers()
		{
			Error err = Error.Ok;
			string szTag;
		
			try
			{
				IEnumerator keys = m_htAttribNodes.Keys.GetEnumerator();

				// Stops at the first handler that fails, which leaves later tags unencoded and
				// SetOffset uncalled.
				while(keys.MoveNext() && err == Error.Ok)
				{
					uint uiTag = (uint)keys.Current;

					// If the subclass never filled its row, this indexing throws
					// NullReferenceException, and a tag past the row's length throws
					// IndexOutOfRangeException; both are caught below as Error.Fail.
					if (m_listSpecHandlers[(int)m_nType][uiTag] != null)
					{
						// The delegates are bound to the instance that built the table, so each
						// handler must work on its io argument, here the current item, and not on
						// its own fields.
						if(Error.Ok != (err = m_listSpecHandlers[(int)m_nType][uiTag](this, (short)uiTag, m_htAttribNodes[uiTag] as XmlNode)))
						{
							Base.Trace(TraceType.Error, "Method \"" + m_listSpecHandlers[(int)m_nType][uiTag].Method.ToString() + "\" failed.");
						}
					}
					else if(Error.Ok == Tokenizer.ValueToEnumName(m_tAttribEnumType, (short)uiTag, out szTag))
					{
						// A tag with no handler only draws a warning and the item still succeeds;
						// the bit set for it in SetAttribNodes stays in AttribMask.
						Base.Trace(TraceType.Warning, GetType().ToString()+":"+szTag+" not encoded for: " + m_sName);
					}
					else
					{
						Base.Trace(TraceType.Warning, GetType().ToString()+": N/A not encoded for: " + m_sName);
					}
				}

				if(Error.Ok == err)
				{
					// Called once, after every recorded attribute was handled without error.
					m_Item.Ext.SetOffset();
				}
			}
			catch(SystemException e)
			{
				Base.Trace(TraceType.Error, e.Message);
				return Error.Fail;
			}

            return err;
        }

		protected string GetItemDesc()
		{
			// For a GRAPH named g1 this gives "Tokenizer.GRAPH:g1"; before the name is read it
			// gives the type name alone.
			return (m_sName == null)?GetType().ToString():GetType().ToString()+":"+m_sName;
		}
		
		public static ItemType GetItemType(XmlNode node)
		{
			uint ulType = 0;

			// ARRAY elements have their type chosen by the item manager from the node. Every other
			// element is matched by name, and an unmatched name gives ItemType.Unknown (0).
			if(node.Name == "ARRAY")
			{
				ulType = (uint)Base.m_Tokenizer.ItemMgr.GetArrayType(node);
			}
			else
			{
				if (Error.Ok != TagEnums.EnumNameToValue(typeof(ItemType), node.Name, out ulType))
				{
					ulType = 0;
				}
			}

			return (ItemType)ulType;
		}
		#region arguments
        /// <summary>
        /// Class and local flag are copied into io even when encoding fails, so they then hold
        /// whatever the encoder left, starting from 0 and false.
        /// </summary>
        public Error ClassSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            bool bIsLocal = false;
            uint ulClass = 0;

            DDItemObject.ItemAttribute attrib;

            Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);

            if (Error.Ok == err)
            {
                err = Tokenizer.Utility.EncodeClassSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength, ref bIsLocal, ref ulClass);
				io.Class = ulClass;
                io.IsLocal = bIsLocal;
            }

            return err;
        }

		
		/// <summary>
		/// Same shape as the other specifier handlers: AttributeFactory gives the attribute slot
		/// for this tag, and only if that succeeds does the encoder fill its m_Buffer and m_iLength
		/// by reference. The first error is returned.
		/// </summary>
		public Error HandlingSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeHandlingSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error ElementsSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeElementsSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		/// <summary>
		/// Used for text attributes, such as a graph's Label and Help; the encoder reads the node
		/// and writes into the slot for iTag.
		/// </summary>
		public Error StringSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeStringSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		/// <summary>
		/// GRAPH uses this for Cycle_Time; the encoded expression lands in the slot for iTag.
		/// </summary>
		public Error ExpressionSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeExpressionSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		/// <summary>
		/// GRAPH maps Validity here, so that attribute is encoded as a boolean specifier.
		/// </summary>
		public Error BooleanSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeBooleanSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error ActionListSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeActionListSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error ResponseCodes(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeResponseCodes(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error ResponseCodeSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeResponseCodeSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error DisplayFormatSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeDisplayFormatSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error EditFormatSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeEditFormatSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error MinValueSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeMinValueSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error MaxValueSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeMaxValueSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error EnumerationsSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeEnumerationSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error ArrayNameSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeArrayNameSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error LineTypeSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeLineTypeSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error ScalingSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeVariableScalingSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error StyleSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeStyleSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error RoleSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeRoleSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error PurposeSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodePurposeSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		/// <summary>
		/// GRAPH maps its X_Axis tag to this handler.
		/// </summary>
		public Error ReferenceSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeReferenceSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		/// <summary>
		/// GRAPH maps its Members tag to this handler.
		/// </summary>
		public Error MemberSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeMemberSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error ReferenceListSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeReferenceListSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		/// <summary>
		/// GRAPH maps both Height and Width here.
		/// </summary>
		public Error DisplaySizeSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeDisplaySizeSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error OrientationSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeOrientationSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error VectorsSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);
			
			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeVectorSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		public Error AccessSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			DDItemObject.ItemAttribute attrib;
			
			Error err = io.Item.Ext.AttributeFactory(iTag, out attrib);

			if(Error.Ok == err)
			{
				err = Tokenizer.Utility.EncodeAccessSpecifier(node, ref attrib.m_Buffer, ref attrib.m_iLength);
			}
			
			return err;
		}


		/// <summary>
		/// Accepts the tag without creating an attribute slot, so nothing is encoded, though
		/// SetAttribNodes has already set its mask bit.
		/// </summary>
		public Error ReservedDebugSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			return Error.Ok;
		}


		/// <summary>
		/// Like ReservedDebugSpecifier, succeeds without encoding anything.
		/// </summary>
		public Error ReservedSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			return Error.Ok;
		}
		#endregion
	}
}
