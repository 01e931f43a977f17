/*
 * Holds an integer object number, set once at construction.
 */
namespace Mivolix.IO.Imaging
{
	internal sealed class Reference
	{
		public Reference(int refId)
		{
			ReferenceId = refId;
		}

		public int ReferenceId { get; private set; }
	}
}
