/*
 * Wraps a single name string, set once at construction.
 */
namespace Mivolix.IO.Imaging
{
	internal sealed class ElementName
	{
		public ElementName(string name)
		{
			Value = name;
		}

		public string Value { get; private set; }
	}
}
