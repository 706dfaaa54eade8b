/*
 * Holds one integer key paired with a string value.
 */
namespace MFWorkStation.Core.Model
{
	public class ComboItem
    {
		public int Key { get; set; }
		public string Value { get; set; }
	}
}
