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
		/// Fixed part first, then extension. The buffer is reset first, so each call gives the same
		/// bytes.
		/// </summary>
		public override byte[] GetBytes()
		{
			m_Buffer.Reset();
			Append(m_Fixed.GetBytes());
			Append(m_Ext.GetBytes());

			return base.GetBytes();
		}
	}
}
