using Galmevo.CommonDesign;
using static Galmevo.CommonDesign.CDDefinitions;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.Utils;
using Rebex.IO.Compression;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using static Galmevo.SPCommon.SPBlast;

namespace Galmevo.SPCommon.Imports
{
	/// <summary>
	/// Static class with functionality to import ikon Timing Plans from i-kon timing plan files.
	/// Supported formats for import: .xml or .iknx
	/// </summary>
	public static class ikonTimingPlanFileV1Importer
	{
		/// <summary>
		/// Imports ikon Timing Plan from the specified i-kon timing plan file if that file is
		/// a .iknx file.
		/// </summary>
		/// <param name="filename">Filename of .iknx file</param>
		/// <exception cref="System.IO.FileNotFoundException"></exception>
		/// <exception cref="System.InvalidOperationException"></exception>
		public static void ImportFromIKNFile(string filename)
		{
			if (!File.Exists(filename))
				throw new FileNotFoundException("The specified file was not found.", filename);

			XDocument xml;
			//load timing plan file and load the xml
			try
			{
				using (ZipArchive archive = new ZipArchive(filename, ArchiveOpenMode.Open, ArchiveAccessMode.Read))
				{
					// The plan must sit at the archive root as TimingPlan.xml. Any failure to open
					// or parse it is reported as an invalid IKN file.
					var timingPlanFile = archive.GetItem(@"\TimingPlan.xml");
					xml = XDocument.Load(timingPlanFile.Open());
				}
			}
			catch (Exception ex)
			{ throw new InvalidOperationException("Invalid IKN file.", ex); }

			ImportFromXDocument(xml);
		}

		/// <summary>
		/// Imports ikon Timing Plan from the specified i-kon timing plan file if that file is
		/// a .xml file.
		/// </summary>
		/// <param name="filename">Filename of .xml file</param>
		/// <exception cref="System.IO.FileNotFoundException"></exception>
		public static void ImportFromXMLFile(string filename)
		{
			if (!File.Exists(filename))
				throw new FileNotFoundException("The specified file was not found.", filename);

			XDocument xml;
			//load XML file into XDocument
			xml = XDocument.Load(filename);

			ImportFromXDocument(xml);
		}

		/// <summary>
		/// Performs the actual import. This will import the ikon Timing Plan into the current ikon project
		/// as returned by <see cref="Galmevo.CommonDesign.BlastContext.Context"/>. The given XML Document
		/// schema will be validated prior to import. Throws an exception if validation fails or if XML
		/// is not compliant with specifications.
		/// </summary>
		/// <param name="xml">An i-kon Surface Programming Plan v1 input file.</param>
		/// <exception cref="System.IO.InvalidDataException">Thrown when validation against
		/// the schemas fails or when the XML input file does not comply with specifications.</exception>
		/// <exception cref="SPCommon.Imports.MissingResourceException">Thrown when Detonator
		/// type is not found in ikon Project.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown if XML is not
		/// compliant with specifications.</exception>
		public static void ImportFromXDocument(XDocument xml)
		{
			IEnumerable<Exception> exceptions = ValidateAgainstSchema(xml);
			if (exceptions.Any())
			{
				// A single error is passed on as itself. Two or more are wrapped in an
				// AggregateException.
				var exception = exceptions.Count() == 1
					? exceptions.First()
					: new AggregateException(exceptions);
				throw new InvalidOperationException("Invalid IKN file.", exception);
			}

			SPBlast blast = BlastContext.Context as SPBlast;

			Dictionary<string, EBSBlasterType> blasterTypesByName = GetBlasterTypes();
			Dictionary<string, RMISSelector> detonatorTypes = GetDetonatorTypes();
			Dictionary<string, EBSLoggerType> loggerTypesByName = GetLoggerTypes();
			RMISSelector wireType = GetWireType();

			Dictionary<System.Guid, Galmevo.CommonDesign.BaseHole> holesByGUID;
			Dictionary<string, Galmevo.CommonDesign.BaseHole> holesByExternalID;
			Dictionary<string, Galmevo.CommonDesign.BaseHole> holesByName;

			GetExistingHolesByIDs(out holesByGUID, out holesByExternalID, out holesByName);

			// This query is deferred and runs again on every enumeration. The missing-resource
			// checks, the First() call for the blaster type and the import loop each re-read the
			// XML and redo the type lookups.
			var eBSBlasters = from b in xml.Root.Elements()
							  select new
							  {
								  ID = XmlConvert.ToInt32(b.Attribute("id").Value),
								  Type = b.Attribute("type").Value,
								  Loggers = from x in b.Elements()
											select new
											{
												ID = XmlConvert.ToInt32(x.Attribute("id").Value),
												Type = loggerTypesByName.TryGetValue(x.Attribute("type").Value, out EBSLoggerType loggerType) ? (EBSLoggerType?)loggerType : null,
												TypeName = x.Attribute("type").Value,
												Holes = from h in x.Elements()
														select new
														{
															ID = h.Attribute("id").Value,
															GUID = Guid.TryParse(h.Attribute("id").Value, out Guid externalGUID) ? (Guid?)externalGUID : null,
															Name = h.Attribute("name").Value,
															Angle = UnitsMgr.ConvertExternal(XmlConvert.ToDouble(h.Attribute("angle").Value), UnitType.HALF_ANGLE),
															Bearing = UnitsMgr.ConvertExternal(XmlConvert.ToDouble(h.Attribute("bearing").Value), UnitType.ANGLE),
															DrillDiameter = XmlConvert.ToDouble(h.Attribute("diameter").Value),
															Length = XmlConvert.ToDouble(h.Attribute("length").Value),
															Location = new T3DVector(XmlConvert.ToDouble(h.Attribute("x").Value),
																					 XmlConvert.ToDouble(h.Attribute("y").Value),
																					 XmlConvert.ToDouble(h.Attribute("z").Value)),
															Detonators = from d in h.Elements()
																		 orderby XmlConvert.ToDouble(d.Attribute("depth").Value)
																		 select new
																		 {
																			 Type = detonatorTypes.TryGetValue(d.Attribute("type").Value, out RMISSelector detonatorType) ? detonatorType : null,
																			 TypeName = d.Attribute("type").Value,
                                                                             Depth = XmlConvert.ToDouble(d.Attribute("depth").Value),
																			 FiringTime = XmlConvert.ToDouble(d.Attribute("firingTime").Value),
																		 }
														}
											}
							  };

			var loggersFromIKN = from b in eBSBlasters
								 from l in b.Loggers
								 select l;

			var detonatorTypesFromIKN = from l in loggersFromIKN
										from h in l.Holes
										from d in h.Detonators
										select d;

			// Union drops duplicate names, so each missing logger or detonator type is listed
			// once. Detonator names get a " detonator" suffix.
			var missingResources = (from l in loggersFromIKN
									where !l.Type.HasValue
									select l.TypeName)
									.Union(from d in detonatorTypesFromIKN
										   where d.Type == null
										   select d.TypeName + " detonator").ToList();

			if (wireType == null)
				missingResources.Add(Properties.StrResources.stHarnessWire);

			if (missingResources.Any())
				throw new MissingResourceException(missingResources);

			//BEGIN IMPORT

			blast.UndoManager.BeginTransaction(Properties.StrResources.stAddHole);

			//Set blaster type
			EBSBlasterType blasterType = blasterTypesByName[eBSBlasters.First().Type];
			if (blast.SPDefaultValues.EBSBlasterModel != blasterType)
			{
				blast.UndoManager.MarkForEditUndo(blast.SPDefaultValues as DefaultValues);
				blast.SPDefaultValues.EBSBlasterModel = blasterType;
			}

			try
			{
				foreach (var eBSBlaster in eBSBlasters)
				{
					foreach (var logger in eBSBlaster.Loggers)
					{
						BaseHole lastHole = null;
						foreach (var hole in logger.Holes)
						{
							//check if hole already exists in project

							BaseHole existingHole = null;

							// Lookup order is GUID first, then external ID, then name. The first
							// match wins, so a file hole whose ID parses as a GUID and matches an
							// existing hole is never matched by name.
							if (!(hole.GUID.HasValue && holesByGUID.TryGetValue(hole.GUID.Value, out existingHole)) &&
								!holesByExternalID.TryGetValue(hole.ID, out existingHole) &&
								!holesByName.TryGetValue(hole.Name, out existingHole))
							{
								//hole doesn't exist yet; add it
								existingHole = SPHole.AddHole(blast, hole.Location,
									new HoleDesignData
									{
										Angle = hole.Angle,
										Bearing = hole.Bearing,
										DrillDiameter = hole.DrillDiameter,
										DrillMethod = 0,
										Length = hole.Length
									}, Guid.NewGuid());
								// A new hole gets a fresh GUID as its identity, and the file's
								// GUID, if any, is kept separately in HoleGuid.
								existingHole.ExternalID = hole.ID;
								existingHole.HoleID = hole.Name;
                                existingHole.HoleGuid = hole.GUID;

								existingHole.UpdateBestAvailableData();
								existingHole.MakeSnapshot(HoleUpdateSource.IKonPlanImport);
							}
							else
							{
								//hole exists; update its design data
								blast.UndoManager.MarkForEditUndo(existingHole);
								existingHole.DesignAngle = hole.Angle;
								// SliceDir is set to the same bearing as the design bearing.
								existingHole.DesignBearing = existingHole.SliceDir = hole.Bearing;
								existingHole.DesignCoords.AssignValues(hole.Location);
								existingHole.DesignDiameter = hole.DrillDiameter;
								existingHole.ExternalID = hole.ID;
								existingHole.HoleID = hole.Name;
								existingHole.DesignLength = hole.Length;
								// An existing GUID is never overwritten. The file GUID is applied
								// only when the hole has none.
								if (!existingHole.HoleGuid.HasValue && hole.GUID.HasValue)
									existingHole.HoleGuid = hole.GUID;

								existingHole.UpdateBestAvailableData();
							}

							blast.UndoManager.MarkForEditUndo(existingHole.Loading);
							// Existing init points are removed, so the file's detonators replace
							// the hole's loading instead of adding to it.
							existingHole.Loading.InitPoints.Clear();

							foreach (var detonator in hole.Detonators)
							{
								// The depth is passed in here and set again after AddInitPt. Only
								// the second assignment, made once the point belongs to the hole,
								// picks up the hole's angle.
								var initPoint = new InitiationPoint(detonator.Type, detonator.Depth, detonator.FiringTime);
								existingHole.Loading.AddInitPt(initPoint);
								//have to set depth after it's added to the hole to get correct angle
								initPoint.Depth = detonator.Depth;
							}

							//connect hole to logger or tie hole to pervious to form a group
							if (lastHole == null)
							{
								// Loggers on the third and later blasters (ID 2 or more) get an ID
								// offset by 12, so logger 1 on blaster 2 becomes lead-in 13. This
								// ID must match what GetEBSLeadin and GetLastEBSLeadinID see, or
								// the logger limit check further down counts wrong.
								int externalID = eBSBlaster.ID >= 2 ? logger.ID + 12 : logger.ID;
								SPEBSLeadin leadin = blast.GetEBSLeadin(externalID);
								if (leadin == null)
								{
									// logger.Type.Value cannot be null here, because any logger
									// with an unknown type was already reported as a missing
									// resource before the transaction began.
									SPEBSLeadin.AddToNode(blast, existingHole, externalID, string.Empty, string.Empty, logger.Type.Value, false);
								}
								else if (leadin.Node != existingHole)
								{
									blast.UndoManager.MarkForEditUndo(leadin);
									leadin.Unlink();
									leadin.Node = existingHole;
									leadin.Link();
									leadin.Invalidate(); //this will update holes in netform
								}
							}
							else
							{
								SPTie.AddTie(lastHole, existingHole, wireType, SPTie.BendType.None);
							}

							existingHole.Invalidate();
							lastHole = existingHole;
						}
					}
				}

				// This check runs only after every hole and lead-in is added. Throwing here falls
				// into the catch below, which aborts the whole transaction.
				var maxLoggers = DefaultValues.MaxEBSHardwareLoggers(blasterType);
				//Validate number of loggers does not exceed the maximum for the blaster type
				if (maxLoggers < blast.GetLastEBSLeadinID())
					throw new InsufficientLoggersSupportedByBlasterTypeException();

				blast.UndoManager.CommitTransaction();
			}
			catch
			{
				blast.UndoManager.AbortTransaction();
				throw;
			}
		}

		/// <summary>
		/// Validates the given XML Document against the schemas listed below. Returns a collection
		/// of exceptions containing schema validation errors. Will return an empty collection when
		/// no errors are found.
		/// </summary>
		/// <param name="xml">An i-kon Surface Programming Plan v1 input file.</param>
		/// <returns>A collection of exceptions containing XML schema validation errors. Returns an
		/// empty collection when no errors are found.</returns>
		public static IEnumerable<Exception> ValidateAgainstSchema(XDocument xml)
		{
			var schemas = new XmlSchemaSet();
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Galmevo.SPCommon.Imports.ikonTimingPlan.i-kon Timing Plan v1.xsd"))
			{
				schemas.Add("http://schemas.galmevo.com/i-kon/1", XmlReader.Create(stream));
			}

			var exceptions = new List<Exception>();
			// Validation errors are collected, not thrown, so every problem in the file is
			// reported together.
			xml.Validate(schemas, (o, e) => { if (e.Exception != null) exceptions.Add(e.Exception); });

			var blasterTypes = (from b in xml.Root.Elements()
								select b.Attribute("type").Value).ToList();

			// Three or more blasters are accepted only if all are "Blaster 3000". Two blasters
			// also allow "Blaster 2400S Master/Slave". These errors are added to the schema errors
			// rather than replacing them.
			if (blasterTypes.Count > 2)
			{
				if (blasterTypes.Any(t => !string.Equals(t, @"Blaster 3000")))
				{
					exceptions.Add(new XmlSchemaValidationException(@"The specified blaster type(s) does not support more than two blasters."));
				}
			}
			else if (blasterTypes.Count > 1)
			{
				if (blasterTypes.Any(t => !string.Equals(t, @"Blaster 3000") && !string.Equals(t, @"Blaster 2400S Master/Slave")))
				{
					exceptions.Add(new XmlSchemaValidationException(@"The specified blaster type(s) does not support multiple blasters."));
				}
			}

			return exceptions;
		}

		private static Dictionary<string, EBSBlasterType> GetBlasterTypes()
		{
			Dictionary<string, EBSBlasterType> blasterTypeMappings = new Dictionary<string, EBSBlasterType>();
			blasterTypeMappings.Add("Blaster 2400S / SURBS", EBSBlasterType.B2400);
			blasterTypeMappings.Add("Blaster 2400S Master/Slave", EBSBlasterType.B2400SLA);
			blasterTypeMappings.Add("Blaster 3000", EBSBlasterType.B3000);
			return blasterTypeMappings;
		}

		private static Dictionary<string, RMISSelector> GetDetonatorTypes()
		{
			//Get detonator types from project
			IEnumerable<PickListItem> detonatorTypes =
				BlastContext.Context.PickLists.GetPickList(RMPickListMgr.GetEBS | RMPickListMgr.GetNoPackages).Items
				.Where(i => i.Name.StartsWith(@"i-kon"));
			Dictionary<string, RMISSelector> detonatorTypesMap = new Dictionary<string, RMISSelector>();
			foreach (PickListItem dtype in detonatorTypes)
			{
				// The " detonator" suffix is removed so names match the type attribute in the
				// file. When two items reduce to the same name, the first one is kept.
				string dtypeName = dtype.Name.IndexOf(@" detonator") == -1 ? dtype.Name : dtype.Name.Substring(0, dtype.Name.IndexOf(@" detonator"));
				if (!detonatorTypesMap.ContainsKey(dtypeName))
				{
					detonatorTypesMap.Add(dtypeName, BlastContext.Context.Resources.GetSelector(dtype.XRID));
				}
			}
			return detonatorTypesMap;
		}

		private static void GetExistingHolesByIDs(
			out Dictionary<Guid, BaseHole> byGUID,
			out Dictionary<string, BaseHole> byExternalID,
			out Dictionary<string, BaseHole> byName)
		{
			var blast = BlastContext.Context as SPBlast;
			var existingHoles = blast.Holes();
			// ToDictionary throws on duplicate keys, so two existing holes that share a HoleGuid
			// stop the import here.
			byGUID = existingHoles.Where(h => h.HoleGuid.HasValue).ToDictionary(h => h.HoleGuid.Value, h => h);
			byExternalID = existingHoles.Where(h => !String.IsNullOrEmpty(h.ExternalID)).ToDictionary(h => h.ExternalID, h => h);
			// Unlike the other two maps, this one takes every hole. Two holes in the project with
			// the same HoleID make ToDictionary throw before any import work starts.
			byName = existingHoles.ToDictionary(h => h.HoleID, h => h);
		}

		private static Dictionary<string, EBSLoggerType> GetLoggerTypes()
		{
			Dictionary<string, EBSLoggerType> loggerTypesMap = new Dictionary<string, EBSLoggerType>();
			loggerTypesMap.Add(@"i-kon Logger I", EBSLoggerType.EBS1);
			loggerTypesMap.Add(@"i-kon Logger II", EBSLoggerType.EBS2);

			return loggerTypesMap;
		}

		private static RMISSelector GetWireType()
		{
			//this gets the first item
			var wireType = BlastContext.Context.PickLists.GetPickList(RMPickListMgr.GetWires).Items
				.Select(i => BlastContext.Context.Resources.GetSelector(i.XRID))
				.FirstOrDefault();

			BlastContext.Context.Resources.UpdateTieIndex();
			return wireType;
		}
	}
}
