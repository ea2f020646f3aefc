// Adapa.Utils: deep copies of lists and a comparer that sorts objects by named properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Adapa.Utils
{
	public static class AdapaUtils
	{
		/// <summary>A copy of the item: its Clone() when it is cloneable, else the item itself (values and immutable objects).</summary>
		public static T DeepClone<T>(T item)
		{
			return item is ICloneable c ? (T)c.Clone() : item;
		}

		/// <summary>A new list holding a deep copy of each item (null gives null).</summary>
		public static List<T> DeepCloneList<T>(this List<T> source)
		{
			return source?.Select(DeepClone).ToList();
		}

		/// <summary>Replaces the destination's items with deep copies of the source's items.</summary>
		public static void DeepCopyList<T>(this List<T> destination, List<T> source)
		{
			destination.Clear();
			if (source != null)
				destination.AddRange(source.Select(DeepClone));
		}
	}

	/// <summary>
	/// Compares objects by a list of public properties or fields, each ascending or descending,
	/// e.g. "HoleId ASC,DeckNumber ASC,TimeOccurred DESC".
	/// </summary>
	public class DynamicComparer<T> : IComparer<T>
	{
		private readonly List<Tuple<Func<T, object>, bool>> _Keys = new List<Tuple<Func<T, object>, bool>>();

		public DynamicComparer(string sortExpression)
		{
			foreach (string part in sortExpression.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				bool descending = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
				PropertyInfo prop = typeof(T).GetProperty(words[0], BindingFlags.Public | BindingFlags.Instance);
				FieldInfo field = prop == null ? typeof(T).GetField(words[0], BindingFlags.Public | BindingFlags.Instance) : null;
				if (prop == null && field == null)
					throw new ArgumentException("No member " + words[0] + " in " + typeof(T).Name);
				Func<T, object> get = prop != null ? (Func<T, object>)(x => prop.GetValue(x)) : x => field.GetValue(x);
				_Keys.Add(Tuple.Create(get, descending));
			}
		}

		public int Compare(T x, T y)
		{
			if (ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;
			foreach (var key in _Keys)
			{
				int c = Comparer<object>.Default.Compare(key.Item1(x), key.Item1(y));
				if (c != 0)
					return key.Item2 ? -c : c;
			}
			return 0;
		}
	}
}
