/*
 * Ordered list of untyped items. GetItem uses List indexing, so a bad index throws.
 */
using System.Collections.Generic;

namespace Mivolix.IO.Imaging
{
	internal sealed class PDFArray
	{
		public IEnumerable<object> Items
		{
			get
			{
				return list;
			}
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public object GetItem(int index)
		{
			return list[index];
		}

		public void Add(object o)
		{
			list.Add(o);
		}

		List<object> list = new List<object>();
	}
}
