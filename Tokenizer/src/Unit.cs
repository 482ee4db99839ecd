/*
 * Handles a UNIT item. Initialize registers handlers in the shared per-type table for the List and
 * ReservedDebug attributes, and SetAttribNodes binds the List attribute to the whole item node and
 * sets its bit in the attribute mask. UnitSpecifier encodes that node into an attribute buffer.
 * GetLeftRelation and GetRightRelation read the cause_parameter and effected_parameter children of
 * the stored item node on their first call and cache the relation lists in two fields, so m_xNode
 * must be set before either is called.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Binary;
using static Tokenizer.Binary.StaticObjects;


namespace Tokenizer
{
	public class UNIT : ItemObject
	{
		// **************** Enums ***************
		public enum UnitAttrib
		{
			List,
			ReservedDebug,
			cause_parameter,
			effected_parameter,
		};

		// **************** DataMembers ***************
		private System.Collections.Generic.List<RelationElement> m_LeftElements = null;
        /// <summary>
        /// The two fields hold the cached relation lists; null means the list is not built yet or
        /// was dropped after a failure, and either way the next call rebuilds it.
        /// </summary>
        private List<RelationElement> m_RightElements = null;
		
		// *************** Methods **************
		public UNIT()
		{
			m_nType = ItemObject.ItemType.Unit;
			m_tAttribEnumType = typeof(UNIT.UnitAttrib);
		}


		public override Error	Initialize(Tokenizer tok)
		{
			Error	nRetVal = Error.Ok;

			nRetVal = base.Initialize(tok);
			if (nRetVal != Error.Ok)
			{
				return nRetVal;
			}
			// The table is static and indexed by item type, so only the first UNIT to initialize
			// fills it.
			if (ItemObject.m_listSpecHandlers[(int)m_nType] == null)
			{
				int			maxAttribs = Enum.GetValues(typeof(UnitAttrib)).Length;   // maxAttribs = 4
				SpecifierHandler[]	listSpecHandlers = new SpecifierHandler[maxAttribs];

				for (int i = 0; i < maxAttribs; i++)
				{
					switch ((UnitAttrib)i)
					{
					// The relation attributes get no handler, so their slots stay null; they are
					// read through GetLeftRelation and GetRightRelation instead.
					case UnitAttrib.cause_parameter:
						continue;
					case UnitAttrib.effected_parameter:
						continue;

					case UnitAttrib.List:
						listSpecHandlers[i] = new SpecifierHandler(this.UnitSpecifier);

						break;

					case UnitAttrib.ReservedDebug:
						listSpecHandlers[i] = new SpecifierHandler(this.ReservedDebugSpecifier);

						break;
					default:

						Base.Trace(TraceType.Warning, "Attribute not specified: " + ((UnitAttrib)i).ToString());
						break;
					}
				}

				ItemObject.m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
			}
			return (Error.Ok);
		}

		/// <summary>
		/// Builds the left hand relation elements from the references below the cause_parameter node.
		/// </summary>
		/// <param name="listOut"></param>
		public Error GetLeftRelation(out List<RelationElement> listOut)
		{
			XmlNode nCauseParams = null;
			XmlNodeList allRefNodes = null;
			HashSet<string> refObjects = null;
            Error nRetVal = Error.Ok;
			listOut = null;

			//Init Left hand side
			try
			{
				if(m_LeftElements == null)
				{
					m_LeftElements = new List<RelationElement>();
					
					// If the cause_parameter child is missing, SelectSingleNode returns null and
					// the next line throws, which the catch turns into Fail.
					nCauseParams = m_xNode.SelectSingleNode(UnitAttrib.cause_parameter.ToString());
					allRefNodes = nCauseParams.SelectNodes("descendant::reference/@ref");
					// Reference names are collected in a set, so a name used twice contributes its
					// relation elements only once. The set's enumeration order, not document
					// order, decides the order of the list.
					refObjects = new HashSet<string>();

					foreach(XmlNode refName in allRefNodes)
					{
						refObjects.Add(refName.Value);
					}

					foreach(string refName in refObjects)
					{
                        List<RelationElement> relations = null;
                        if (RelationElement.CreateRelationElementList(refName, out relations) == Error.Ok)
						{
                            m_LeftElements.AddRange(relations);
						}
						else
						{
							// The partly filled list is dropped, so the next call builds it again.
							m_LeftElements = null;
							return Error.Fail;
						}
					}

                    listOut = m_LeftElements;
				}
				else
				{
                    listOut = m_LeftElements;
				}

				nRetVal = Error.Ok;
			}
			catch (SystemException ex)
			{
				Base.Trace(TraceType.Error, ex.Message);
				m_LeftElements = null;
				return Error.Fail;
			}

			return nRetVal;
		}

       


        /// <summary>
        /// Builds the right hand relation elements from the children of the effected_parameter node.
        /// </summary>
        /// <param name="listOut"></param>
        public Error GetRightRelation(out List<RelationElement> listOut)
        {
            XmlNode nEffectParams = null;
            Error nRetVal = Error.Ok;

            listOut = null;
            try
            {
                //Init Right hand side
                if(m_RightElements == null)
                {
                    nEffectParams = m_xNode.SelectSingleNode(UnitAttrib.effected_parameter.ToString());
                    // With no children, the field stays null and listOut is null with Ok, so each
                    // later call searches the node again. Unlike the left side, duplicate refs
                    // here are not merged.
                    if (nEffectParams.HasChildNodes)
                    {
                        m_RightElements = new List<RelationElement>();
                        foreach(XmlNode item in nEffectParams.ChildNodes)
                        {
                            List<RelationElement> relations;
                           // Each child must have a ref attribute; a child without one, or a text
                           // node, throws and the call returns Fail.
                           if(RelationElement.CreateRelationElementList(item.Attributes["ref"].InnerText, out relations) == Error.Ok)
                           {
                               m_RightElements.AddRange(relations);
                           }
                           else
                           {
                               m_RightElements = null;
                               return Error.Fail;
                           }
                        }

                    }
                }

                listOut = m_RightElements;

                nRetVal = Error.Ok;
            }
            catch (Exception ex)
            {
                Base.Trace(TraceType.Error, ex.Message);
                m_RightElements = null;
                return Error.Fail;
            }

            return nRetVal;
        }
	
		
		public	Error UnitSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			Error				nRetVal;
			DDItemObject.ItemAttribute attr;

			//Create an Attribute
			nRetVal = io.Item.Ext.AttributeFactory(iTag,  out attr);
			if (nRetVal == Error.Ok)
			{
				// The attribute tag is set to 0, and the encoder then fills the buffer and length
				// in place through the ref arguments.
				attr.AttribTag = 0;

				nRetVal = this.Tokenizer.Utility.EncodeUnitSpecifier(node, ref attr.m_Buffer, ref attr.m_iLength);
			}
			return (nRetVal);
		}

		protected	override Error	SetAttribNodes()
		{
			uint		iBit = uint.MaxValue;

			try
			{
				//Initialize the supported attribNodes
				iBit = (uint)UnitAttrib.List;
				m_htAttribNodes.Add(iBit, m_xNode);

				//Set Attrib Mask
				m_Item.Ext.AttribMask |= this.Tokenizer.BITS[iBit];
			}
			catch(SystemException ex)
			{
				Base.Trace(TraceType.Error, ex.Message);
				return (Error.Fail);
			}
			return (Error.Ok);
		}

	}
}
