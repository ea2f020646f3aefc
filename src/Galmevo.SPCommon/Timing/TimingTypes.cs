// Galmevo.SPCommon: the timing interface of a blast, firing event kinds and the small timing/electronics records a blast keeps.
using System.IO;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;

namespace Galmevo.SPCommon
{
	/// <summary>What a blast gives for timing: the firing network written as a linked list.</summary>
	public interface ITimingCalculation
	{
		string WriteTimingLinkedList(out int totalNodes, out int totalCharges, bool useScales, int aFormat, bool errorIfMissingAFiringEvent = true);
		string WriteTimingLinkedList(out int totalNodes, out int totalCharges, bool useScales, DesignStateType designState, bool errorIfMissingAFiringEvent = true);
		void WriteMSWTimingLinkedList(out MemoryStream aStream, out int totalNodes, out int totalCharges, double lscale, double wscale, int aFormat, bool errorIfMissingAFiringEvent = true);
	}

	/// <summary>What happens at a firing event: a surface node fires, a detonator initiates, or a charge detonates.</summary>
	public enum FiringEventType { Surface = 0, Initiation = 1, Charge = 2 }

	/// <summary>Settings of a timing overlap check, kept in the blast's list (stored with the blast).</summary>
	[XSerializable()]
	public class TimingOverlapSettings
	{
	}

	/// <summary>The field report of an electronic firing, stored with the blast.</summary>
	[XSerializable()]
	public class SPEBSFieldReport
	{
	}

	/// <summary>Electronic (EBS) helpers of a blast.</summary>
	public class SPEBSUtils
	{
		public SPEBSUtils(SPBlast blast)
		{
			Blast = blast;
		}

		public SPBlast Blast { get; }
	}
}

namespace Galmevo.SPCommon.Imports
{
	/// <summary>Products (loggers, detonators, wire) a timing plan needs that the blast does not hold.</summary>
	public class MissingResourceException : System.Exception
	{
		public MissingResourceException(System.Collections.Generic.IEnumerable<string> missingResources)
			: base("Missing resources: " + string.Join(", ", missingResources))
		{
			MissingResources = new System.Collections.Generic.List<string>(missingResources);
		}

		public System.Collections.Generic.List<string> MissingResources { get; }
	}

	/// <summary>The timing plan uses more loggers than the blaster type drives.</summary>
	public class InsufficientLoggersSupportedByBlasterTypeException : System.Exception
	{
		public InsufficientLoggersSupportedByBlasterTypeException()
			: base("The blaster type does not support the number of loggers in the timing plan.")
		{
		}
	}
}
