// Adapa.Utils: an unordered set of distinct values (view modes, visibility options, print options).
using System.Collections.Generic;

namespace Adapa.Utils
{
	public class Set<T> : HashSet<T>
	{
		public Set()
		{
		}

		public Set(IEnumerable<T> items) : base(items)
		{
		}

		/// <summary>Adds every item of the other set (the union).</summary>
		public void Add(IEnumerable<T> items)
		{
			UnionWith(items);
		}
	}
}
