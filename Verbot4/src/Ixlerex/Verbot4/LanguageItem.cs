namespace Ixlerex.Verbot4
{
	/// <summary>
	/// Container class for items in comboboxes.
	/// </summary>
	public class LanguageItem
	{
		/// <summary>
		/// Quick constructor
		/// </summary>
		public LanguageItem(string name, int id)
		{
			Name = name;
			Id = id;
		}

		public string Name;
		public int Id;

		/// <summary>
		/// Default value when displayed in comboboxes.
		/// </summary>
		public override string ToString()
		{
			// Comboboxes display this text, so the Name shows while the Id stays hidden.
			return Name;
		}
	}
}
