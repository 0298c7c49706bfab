namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Tag of a component list item: the catalogue node name, the slot type it was listed for and
	/// its DialogClass (null if none).
	/// </summary>
	public class MTBConfigCompListTag
	{
		private string m_Id;
		private string m_Type;
		private string m_DialogClass;

		public MTBConfigCompListTag(string id, string type, string dialogClass)
		{
			m_Id = id;
			m_Type = type;
			m_DialogClass = dialogClass;
		}

		public string Id
		{
			get { return m_Id; }
		}

		public string Type
		{
			get { return m_Type; }
		}

		public string DialogClass
		{
			get { return m_DialogClass; }
		}
	}
}
