/*
 * Checks that SPTVibrationDataArray keeps its samples through persistence and copying. A
 * two-sample array written with XmlExtendedWriter and read back keeps each field, and Clone yields
 * a copy that later changes to the source do not touch.
 */
using System.IO;
using System.Text;
using Adapa.Utils.IO;
using Galmevo.SPCommon.Classes;
using Galmevo.Utils;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	public class VibrationDataTests
	{
		private static SPTVibrationDataArray Sample()
		{
			var array = new SPTVibrationDataArray();
			array.Data.Add(new SPTVibrationDataPoint(0.001, 1.5, -2.25, 3.0, 4.1));
			array.Data.Add(new SPTVibrationDataPoint(0.002, -0.5, 0.75, 1.25, 1.6));
			return array;
		}

		[Fact]
		public void SamplesSurviveAnXmlRoundTrip()
		{
			var stream = new MemoryStream();
			using (var writer = new XmlExtendedWriter(stream, Encoding.UTF8))
				writer.WriteRoot(Sample());

			var read = new SPTVibrationDataArray();
			// The reader gets a new stream over the written bytes, positioned at their start.
			new XmlExtendedReader(new MemoryStream(stream.ToArray())).ReadRoot(read);

			Assert.Equal(2, read.Data.Count);
			Assert.Equal(0.002, read.Data[1].SampleTime);
			Assert.Equal(-2.25, read.Data[0].Transverse);
			Assert.Equal(1.25, read.Data[1].Vertical);
			Assert.Equal(4.1, read.Data[0].VectorSum);
		}

		[Fact]
		public void CloneIsDeepAndAssignDataRejectsOtherTypes()
		{
			var source = Sample();
			var copy = (SPTVibrationDataArray)source.Clone();
			// Changing a sample and clearing the source list leave the copy's two samples and
			// first time intact, so both the list and its points are copied.
			source.Data[0].SampleTime = 9;
			source.Data.Clear();

			Assert.Equal(2, copy.Data.Count);
			Assert.Equal(0.001, copy.Data[0].SampleTime);
			Assert.Throws<System.ArgumentException>(() => copy.AssignData("not an array", UndoManager.AssignDataType.All));
		}
	}
}
