/*
 * Pairs a display name with a string id, and ToString returns the name so lists show it.
 */
namespace Ixlerex.Verbot4
{
	public class TTSModeItem
	{
		/// <summary>
		/// Quick constructor
		/// </summary>
		public TTSModeItem(string name, string id)
		{
			Name = name;
			Id = id;
		}

		public string Name;
		public string Id;

		public override string ToString()
		{
			return Name;
		}
	}
}
