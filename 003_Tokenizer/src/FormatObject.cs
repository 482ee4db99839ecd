namespace Tokenizer
{
	public class FormatObject : BinaryBase
	{		
		private DomainFixed m_Fixed = new DomainFixed();
		public DomainFixed Fixed		{	get	{return  m_Fixed;	}}

		private FormatExtension	m_Ext = new FormatExtension();
		public FormatExtension Ext	{	get	{return  m_Ext;	}}
		
		public FormatObject()
		{}

		/// <summary>
		/// Fixed part first, then extension. GetBytes on this object does not reset its own buffer,
		/// so each call appends another copy of both parts.
		/// </summary>
		public override byte[] GetBytes()
		{
			Append(m_Fixed.GetBytes());
			Append(m_Ext.GetBytes());

			return base.GetBytes();
		}
	}
}
