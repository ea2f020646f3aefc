// Galmevo.SPReporting: the report data sources (named lists of rows) a blast hands to the reports, and sample data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galmevo.SPReporting.Classes;

namespace Galmevo.SPReporting
{
	/// <summary>Something that fills report data sources by name (null asks for all of its sources).</summary>
	public interface IReportDataGenerator
	{
		void GetReportDataSources(string sourceReq, List<ReportDataCollection> dataList, bool selectedOnly, object extraData);
	}

	/// <summary>One named data source of a report: its rows, all of one row type.</summary>
	public class ReportDataCollection
	{
		public string Name { get; }
		public IList Data { get; }

		public ReportDataCollection(string name, IList data)
		{
			Name = name;
			Data = data;
		}
	}

	/// <summary>Named values a report can show besides its data sources (for example NumHoles).</summary>
	public class Reporting
	{
		private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

		public static Reporting Instance { get; } = new Reporting();

		/// <summary>The value of the name, null when never set.</summary>
		public object this[string name]
		{
			get { lock (_Values) return _Values.TryGetValue(name, out object value) ? value : null; }
			set { lock (_Values) _Values[name] = value; }
		}
	}

	/// <summary>
	/// Sample rows for designing reports: a source named after a row type ("RPTHole" or "Hole")
	/// gets three rows of that type with every public value filled with a sample of its type.
	/// Other names add nothing.
	/// </summary>
	public class ReportSampleDataGenerator : IReportDataGenerator
	{
		public const int SampleRows = 3;

		public void GetReportDataSources(string sourceReq, List<ReportDataCollection> dataList, bool selectedOnly, object extraData)
		{
			Type[] rowTypes = typeof(RPTRow).Assembly.GetTypes().Where(t => t.Namespace == typeof(RPTRow).Namespace && t.IsClass && t.IsPublic && t.Name.StartsWith("RPT")).ToArray();
			foreach (Type type in rowTypes)
			{
				if (sourceReq != null && sourceReq != type.Name && sourceReq != type.Name.Substring(3))
					continue;
				ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
				if (ctor == null)
					continue;
				IList rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
				for (int i = 1; i <= SampleRows; i++)
				{
					object row = ctor.Invoke(null);
					foreach (PropertyInfo p in type.GetProperties().Where(p => p.CanWrite))
					{
						object sample = Sample(p.PropertyType, p.Name, i);
						if (sample != null)
							p.SetValue(row, sample);
					}
					rows.Add(row);
				}
				dataList.Add(new ReportDataCollection(sourceReq ?? type.Name, rows));
			}
		}

		private static object Sample(Type type, string name, int i)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
				return name + " " + i;
			if (type == typeof(int))
				return i;
			if (type == typeof(double))
				return i * 1.5;
			if (type == typeof(bool))
				return i % 2 == 1;
			if (type == typeof(DateTime))
				return DateTime.Today.AddDays(-i);
			return null;
		}
	}
}
