/*
 * Handles graph items. Initialize fills, once for all GRAPH instances, the shared handler-table
 * row that maps each GraphAttrib tag to the specifier method that encodes it. ProcessItem first
 * runs the base flow, which reads the id, symbol data and attribute elements and calls those
 * handlers. It then reads the MEMBERS element into a table of MEMBER objects keyed by name.
 */
using System;
using System.Xml;

namespace Tokenizer
{
	public class GRAPH : ItemObject
	{
		/// <summary>
		/// Values are attribute tags: child element names are matched to these names, and each
		/// value indexes the handler row and the attribute mask, so values must stay contiguous
		/// from 0.
		/// </summary>
		public enum GraphAttrib
		{
			Label		= 0,
			Help		= 1,

			Validity	= 2,
			Height		= 3,
			Width		= 4,

			X_Axis			= 5,
			Members			= 6,
			ReservedDebug	= 7,
            Cycle_Time      = 8
		}
		
		public THashtable<string, MEMBER> Members { get { return m_htMembers; } }

		private THashtable<string, MEMBER> m_htMembers = new THashtable<string,MEMBER>();
		
		public GRAPH()
		{
			m_nType = ItemType.Graph;
			m_tAttribEnumType = typeof(GraphAttrib);
		}

		public override Error Initialize(Tokenizer tok)
		{
			Error err = base.Initialize(tok);

			if(Error.Ok != err)
			{
				return err;
			}

			// The table is static, so only the first GRAPH to initialize builds this row; later
			// instances reuse its delegates.
			if (null == m_listSpecHandlers[(int)m_nType])
			{
				int iNumOfGraphAttribs = Enum.GetValues(typeof(GRAPH.GraphAttrib)).Length;
				SpecifierHandler[] listSpecHandlers = new SpecifierHandler[iNumOfGraphAttribs];

				for (int i = 0; i < iNumOfGraphAttribs; i++)
				{
					switch((GRAPH.GraphAttrib)i)
					{
						case GRAPH.GraphAttrib.Label									: 
						case GRAPH.GraphAttrib.Help									:
							listSpecHandlers[i] = new SpecifierHandler(StringSpecifier);
							break;

						case GRAPH.GraphAttrib.Validity      : listSpecHandlers[i] = new SpecifierHandler(BooleanSpecifier);		break;
						case GRAPH.GraphAttrib.Height			:
						case GRAPH.GraphAttrib.Width			: 	listSpecHandlers[i] = new SpecifierHandler(DisplaySizeSpecifier);	break;
						case GRAPH.GraphAttrib.X_Axis			: 	listSpecHandlers[i] = new SpecifierHandler(ReferenceSpecifier);		break;
						case GRAPH.GraphAttrib.Cycle_Time		: 	listSpecHandlers[i] = new SpecifierHandler(ExpressionSpecifier);		break; 
						case GRAPH.GraphAttrib.Members			: 	listSpecHandlers[i] = new SpecifierHandler(MemberSpecifier);			break; 
						case GRAPH.GraphAttrib.ReservedDebug	: 	listSpecHandlers[i] = new SpecifierHandler(ReservedDebugSpecifier);	break; 
						
						// Reached only for a value with no case above; its slot stays null, and
						// ProcessSpecifiers then only warns for that tag.
						default: Base.Trace(TraceType.Warning, "Attribute not specified: " + ((GRAPH.GraphAttrib)i).ToString());	break;
					}
				}

				m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
			}

			return Error.Ok;
		}
		
		public override Error ProcessItem(System.Xml.XmlNode node)
		{
			Error err = base.ProcessItem(node);

			if(Error.Ok != err)
			{
				return err;
			}

			return CreateMemberList(node);
		}

		private Error CreateMemberList(System.Xml.XmlNode node)
		{
			XmlNode xMemberList;
			XmlNodeList members;
			
			MEMBER mem;
			
			int iMemCount;
			
			try
			{
				// A missing MEMBERS element, or one with no member descendants, ends in
				// Error.Fail, which ProcessItem returns for the whole item.
				xMemberList = node.SelectSingleNode("MEMBERS");
				
				if(xMemberList != null)
				{
					members = xMemberList.SelectNodes(".//member");
					
					if(members.Count > 0)
					{
						mem = null;
						iMemCount = 0;
						
						foreach(XmlNode memNode in members)
						{						
							mem = new MEMBER();
							
							// iMemCount passes each member's position in document order, counting
							// from 0. The first member that fails to initialize stops the loop
							// with Error.Fail.
							if(Error.Ok == mem.Initialize(m_Tokenizer, memNode, (short)this.Type, iMemCount))
							{
								m_htMembers.Add(mem.Name, mem);
							}
							else
							{
								Base.Trace(TraceType.Error, "failed to create member for: "+m_sName);
								return Error.Fail;
							}
							iMemCount++;
						}
						return Error.Ok;
					}
					else
					{
						Base.Trace(TraceType.Warning, "No members found for: "+node.Name);
					}
				}
			}
			catch(SystemException e)
			{
				Base.Trace(TraceType.Error, e.Message);
			}			
			return Error.Fail;
		}
	}
}
