// Galmevo.EVLibrary: invalidation sets and the calculations an entity owner reruns when data is invalidated.
using System.Collections.Generic;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// A set of invalidated data kinds, handed to each calculation of an owner.
	/// </summary>
	public interface IInvalidationSet
	{
		bool IsInvalid(int item);
		bool IsEmpty { get; }
	}

	/// <summary>
	/// The data kinds a blast invalidates (bit flags) and a set of them.
	/// </summary>
	public class SPInvalidationSet : IInvalidationSet
	{
		public const int INVLD_ADDDELETE = 0x0001;
		public const int INVLD_HOLEDATA = 0x0002;
		public const int INVLD_TIMING = 0x0004;
		public const int INVLD_QUANTITIES = 0x0008;
		public const int INVLD_MARKOUT = 0x0010;
		public const int INVLD_LAYERS = 0x0020;
		public const int INVLD_LAYERPROPS = 0x0040;
		public const int INVLD_VOLUME_CALC = 0x0080;
		public const int INVLD_DRILLSURFACES = 0x0100;
		public const int INVLD_PROFILEDIST_CALC = 0x0200;
		public const int INVLD_PROFILE = 0x0400;
		public const int INVLD_ALL = 0x7FFFFFFF;

		int _Mask;

		public SPInvalidationSet() { }

		public SPInvalidationSet(int mask)
		{
			_Mask = mask;
		}

		public void Add(int item)
		{
			_Mask |= item;
		}

		public void Clear()
		{
			_Mask = 0;
		}

		/// <summary>True when any of the item's flags is in the set.</summary>
		public bool IsInvalid(int item)
		{
			return (_Mask & item) != 0;
		}

		public bool IsEmpty
		{
			get { return _Mask == 0; }
		}
	}

	/// <summary>
	/// A calculation attached to an owner. The owner hands it every set of invalidations; it
	/// recalculates when the set touches what it depends on.
	/// </summary>
	public abstract class BaseCalculation
	{
		bool _Enabled = true;
		bool _Running;
		bool _Valid;

		public virtual IEntityOwner Owner { get; set; }

		/// <summary>A disabled calculation is skipped by the owner.</summary>
		public bool Enabled
		{
			get { return _Enabled; }
			set { _Enabled = value; }
		}

		/// <summary>True once the calculation has run since it was last invalidated.</summary>
		public bool Valid
		{
			get { return _Valid; }
		}

		protected abstract void DoCalculation(List<string> problems);

		/// <summary>Recalculates when anything at all is invalid; calculations narrow this down.</summary>
		public virtual void Update(IInvalidationSet mask, List<string> problems)
		{
			if (!mask.IsEmpty)
				StartCalculation(problems);
		}

		/// <summary>Runs the calculation now (unless disabled or already running).</summary>
		protected void StartCalculation(List<string> problems)
		{
			if (!_Enabled || _Running)
				return;
			_Running = true;
			_Valid = false;
			try
			{
				DoCalculation(problems);
				_Valid = true;
			}
			finally
			{
				_Running = false;
			}
		}
	}
}
