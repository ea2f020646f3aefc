/*
 * Rebuilds strata surfaces from manually entered hole intercepts, reports the blast volume, and
 * keeps the blast's per-type entity lists in step with the base entity store. AddEntity and
 * RemoveEntity send each entity to a single list chosen by type. Entities, Contains and GetCount
 * read those same lists, so a new entity list has to be handled in all five methods. Notification
 * responds to a few message types by updating state and refreshing views. ReadXml restores the
 * whole blast by reading named values in a fixed order, and creates a default object wherever a
 * stored value comes back null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Galmevo.Utils;
using static Galmevo.Utils.UndoOperation;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using static Galmevo.CommonDesign.CDDefinitions;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Vibration;
using Galmevo.SPCommon.Fragmentation;
using Galmevo.SPReporting;
using Galmevo.SPCommon.Properties;

using Adapa.Utils;
using Adapa.WinForms;
using Adapa.Utils.IO;

namespace Galmevo.SPCommon
{
		public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, SPReporting.IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, IMSWVibrationProvider
		{
			public void CreateStrataSurfaces()
			{
				List<T3DVector> GetPoints (SPSurfaceType surfType)
				{
					var pts = new List<T3DVector>();
					// id is the index into each hole's ActualIntercepts and Intercepts arrays,
					// measured from SURF_STRATA1; enum values above 18 are moved down by a further
					// 3 so the second strata range continues the index.
					int id = (int) surfType - (int) SPSurfaceType.SURF_STRATA1;
					if ((int) surfType > 18)
					{
						id -= 3;
					} // In this case we know that SPSurfaceType.SURF_STRATA1
					// is less than the others so the enum values will always be incremental without a wrap-around

					foreach (BaseHole h in Holes())
					{
						SPHole sp_hole = h as SPHole;
						if (sp_hole != null && sp_hole.UseManualIntercepts)
						{
							// A hole adds a point only when that intercept is flagged as actual
							// and its value lies strictly between -999.9 and 999.9; all other
							// holes are left out of this surface.
							if (sp_hole.ActualIntercepts[id] &&
							    sp_hole.Intercepts[id] < 999.9 && sp_hole.Intercepts[id] > -999.9)
							{
								double intercept = sp_hole.Intercepts[id];
								// A negative intercept places the point straight above the collar,
								// so only Z changes: collar Z 100 with intercept -2 gives Z 102.
								if (sp_hole.Intercepts[id] < 0){ // Above hole collar projected to the drill plane
									pts.Add(new T3DVector(sp_hole.Coords.X, sp_hole.Coords.Y, sp_hole.Coords.Z - intercept));
								} else if(intercept > sp_hole.Length){
									// An intercept past the hole's length is extended beyond the
									// toe along the collar-to-toe direction: the unit vector is
									// scaled by the intercept and added to the collar. With length
									// 10 and intercept 12, the point lies 12 units from the
									// collar, 2 past the toe.
									T3DVector vTemp = new T3DVector(sp_hole.ToePt); 
									vTemp.SubVector(sp_hole.Coords);
									vTemp.Normalize();
									vTemp.Scale(intercept);
									vTemp.AddVector(sp_hole.Coords);
									pts.Add(vTemp);
								} else{
									// Intercepts from 0 up to the hole length, both ends included,
									// take the position along the drilled hole.
									pts.Add(sp_hole.GetPositionDownHole(intercept));
								}
							}
						}
					}

					return pts;
				}

				// Strata 1 to 12 map to layers 50 to 61 and strata 13 to 24 map to layers 73 to
				// 84; any other value falls back to layer 50.
				int GetLayerID (SPSurfaceType surf)
				{
					switch(surf){
						case SPSurfaceType.SURF_STRATA1:
							return 50;
						case SPSurfaceType.SURF_STRATA2:
							return 51;
						case SPSurfaceType.SURF_STRATA3:
							return 52;
						case SPSurfaceType.SURF_STRATA4:
							return 53;
						case SPSurfaceType.SURF_STRATA5:
							return 54;
						case SPSurfaceType.SURF_STRATA6:
							return 55;
						case SPSurfaceType.SURF_STRATA7:
							return 56;
						case SPSurfaceType.SURF_STRATA8:
							return 57;
						case SPSurfaceType.SURF_STRATA9:
							return 58;
						case SPSurfaceType.SURF_STRATA10:
							return 59;
						case SPSurfaceType.SURF_STRATA11:
							return 60;
						case SPSurfaceType.SURF_STRATA12:
							return 61;

						case SPSurfaceType.SURF_STRATA13:
							return 73;
						case SPSurfaceType.SURF_STRATA14:
							return 74;
						case SPSurfaceType.SURF_STRATA15:
							return 75;
						case SPSurfaceType.SURF_STRATA16:
							return 76;
						case SPSurfaceType.SURF_STRATA17:
							return 77;
						case SPSurfaceType.SURF_STRATA18:
							return 78;
						case SPSurfaceType.SURF_STRATA19:
							return 79;
						case SPSurfaceType.SURF_STRATA20:
							return 80;
						case SPSurfaceType.SURF_STRATA21:
							return 81;
						case SPSurfaceType.SURF_STRATA22:
							return 82;
						case SPSurfaceType.SURF_STRATA23:
							return 83;
						case SPSurfaceType.SURF_STRATA24:
							return 84;
						default:
							break;
					}
					return 50;  
				}


				// Stays empty, so the triangulation gets no hole polylines.
				List<PolylineClass> hole = new List<PolylineClass>();

				// Every surface replaced or added in the loop belongs to this one undo
				// transaction, and the surface manager is marked for edit before any registration
				// changes.
				UndoManager.BeginTransaction (Properties.StrResources.stUndoCreateSurface);
				UndoManager.MarkForEditUndo (SurfaceMgr as SPSurfaceMgr);

				// The number of strata surfaces defaults to 6. Allow24Intercepts is tested before
				// Allow12Intercepts, so it wins when both are set.
				SPSurfaceType maxID = SPSurfaceType.SURF_STRATA6;
				if (SPFeatures.Allow24Intercepts) {
					maxID = SPSurfaceType.SURF_STRATA24;
				} else if (SPFeatures.Allow12Intercepts) {
					maxID = SPSurfaceType.SURF_STRATA12;
				}

				for (var surfID = SPSurfaceType.SURF_STRATA1; surfID <= (SPSurfaceType)maxID; surfID++) {
					// Skips any enum values that lie between SURF_STRATA12 and SURF_STRATA13,
					// because they are not strata surfaces.
					if (surfID > SPSurfaceType.SURF_STRATA12 && surfID < SPSurfaceType.SURF_STRATA13) continue;
					List<T3DVector> pts = GetPoints (surfID);

					// At least four points are needed. With fewer, any existing surface for that
					// strata is left unchanged rather than deleted.
					if (pts.Count > 3) {
						SPSurfaceClass surfStrataX = SurfaceMgr.SurfaceByID (surfID) as SPSurfaceClass;
						if(surfStrataX != null) {
							// The current surface for this strata ID is deleted before its
							// replacement is built, so one ID never has two surfaces.
							surfStrataX.Delete(true, false);
						}
						SPSurfaceClass surfClassStrataX = new SPSurfaceClass (LayerManager.LayerByID (GetLayerID (surfID)));
						surfClassStrataX.Delaunay = new EVDelaunay (pts, hole, null, 1.0, 0.25);
						// The surface is added to the blast, marked for add undo and registered
						// under its strata ID, all inside the transaction opened above.
						AddEntity (surfClassStrataX, false);

						surfClassStrataX.Invalidate(UndoOperationType.USER_UNDOABLE);
						UndoManager.MarkForAddUndo (surfClassStrataX);
						SurfaceMgr.RegisterSurface (surfID, surfClassStrataX, UndoManager);

						surfClassStrataX.Invalidate(UndoOperationType.USER_UNDOABLE);
					}
				}

				UndoManager.CommitTransaction ();

				RefreshViews (false);
			}

			/// <summary>
			/// Returns the value already held by _VolumeCalc; nothing is computed here.
			/// </summary>
			public double CalculateBlastVolume ()
			{
				return _VolumeCalc.DesignVolume.BlastVolume;
			}

			/// <summary>
			/// Returns 0 when there are no nodes, and the manual volume when manual entry is on.
			/// Otherwise it sums each SPHole's excavated volume when subdrill is excluded, or its
			/// blasted volume when it is included. Holes that are not SPHole are ignored.
			/// </summary>
			public double CalculateBlastVolume (bool inclSubdrill)
			{
				if (_Nodes == null) return 0.0;

				if (_UserSettings.SummaryBlockVolumeManualEntry) {
					return _UserSettings.ManualBlastVolume;
				}

				if (!inclSubdrill)
					return (from x in Holes ().OfType<SPHole> ( ) select x.ExcavatedVolume ( )).Sum ( );
				return (from x in Holes ().OfType<SPHole> ( ) select x.BlastedVolume ( )).Sum ( );
			}

			public override bool CheckAssemblyForLoad (System.Reflection.Assembly asm)
			{
				// The simple name is the part of the full name before the first comma. For
				// example, "SPCommon, Version=..." becomes "spcommon", which matches the
				// exact-name list.
				string[] frn = asm.FullName.Split (',');
				var name = frn [0].ToLower ();

				return (name.Contains ("shotplus") || name.Contains ("adapa") || name.Contains ("galmevo")
				|| name == "rmlibrary" || name == "evlibrary" || name == "commondesign" || name == "spcommon");
			}

			public override void AddEntity (BaseEntity entity, bool silent = false)
			{
				// The base store is updated first. The chain below then sends the entity to the
				// first list whose type test it passes, so a type that matches several tests ends
				// up only in the earliest one.
				base.AddEntity (entity, silent);

				// Adding a node invalidates both markout and the volume calculation, because both
				// depend on the node set.
				if (entity is BaseNode) {
					_Nodes.Add ((BaseNode)entity);
					Invalidate (SPInvalidationSet.INVLD_MARKOUT);
					Invalidate (SPInvalidationSet.INVLD_VOLUME_CALC);
				} else if (entity is SPRow) {
					_Rows.Add ((SPRow)entity);
				} else if (entity is SPHoleGroup) {
					_Groups.Add ((SPHoleGroup)entity);
				} else if (entity is SPEncoderLink) {
					_EncoderLinks.Add ((SPEncoderLink)entity);
				} else if (entity is BaseTie) {
					_Ties.Add ((BaseTie)entity);
				} else if (entity is BaseLeadin) {
					_Leadins.Add((BaseLeadin) entity);
				} else if(entity is BaseBaseline){
					_Baselines.Add((BaseBaseline) entity);
					NotificationMgr.PostNotification (new NotifyBaselineOrMonitorChanged());
				} else if(entity is SPSurveyStationClass){
					_SurveyStations.Add((SPSurveyStationClass) entity);
				} else if(entity is SPMonitorPointClass){
					_MonitorPoints.Add((SPMonitorPointClass) entity);
					NotificationMgr.PostNotification (new NotifyBaselineOrMonitorChanged());
				} else if(entity is BaseSurface){
					_Surfaces.Add((BaseSurface) entity);
				} else if(entity is Galmevo.SPCommon.Classes.ReferencePointClass){
					// The blast holds only one reference point, so an existing one is deleted
					// before the new one is stored.
					if(_ReferencePoint != null){
						_ReferencePoint.Delete(true, false);
					}
					_ReferencePoint = entity as Galmevo.SPCommon.Classes.ReferencePointClass;
					NotificationMgr.PostNotification (new NotifyReferencePointChanged());
				} else {
					// Any entity type not tested above is stored in SurveyEntities.
					SurveyEntities.Add (entity);
				}
				
				Invalidate (SPInvalidationSet.INVLD_ADDDELETE);
			}

			public override void RemoveEntity (BaseEntity entity, bool massive)
			{
				// Mirrors AddEntity: base removal first, then removal from the list picked by the
				// same ordered type tests.
				base.RemoveEntity (entity, massive);

				if (entity is BaseNode) {
					_Nodes.Remove ((BaseNode)entity);
					Invalidate (SPInvalidationSet.INVLD_MARKOUT);
					Invalidate (SPInvalidationSet.INVLD_VOLUME_CALC);
				} else if (entity is SPRow) {
					_Rows.Remove ((SPRow)entity);
				} else if (entity is SPHoleGroup) {
					_Groups.Remove ((SPHoleGroup)entity);
				} else if (entity is SPEncoderLink) {
					_EncoderLinks.Remove ((SPEncoderLink)entity);
				} else if (entity is BaseTie) {
					_Ties.Remove ((BaseTie)entity);
				} else if (entity is BaseLeadin) {
					_Leadins.Remove((BaseLeadin) entity);
				} else if(entity is BaseBaseline){
					_Baselines.Remove((BaseBaseline) entity);
					NotificationMgr.PostNotification (new NotifyBaselineOrMonitorChanged());
				} else if(entity is SPSurveyStationClass){
					_SurveyStations.Remove((SPSurveyStationClass) entity);
				} else if(entity is SPMonitorPointClass){
					_MonitorPoints.Remove((SPMonitorPointClass) entity);
					NotificationMgr.PostNotification (new NotifyBaselineOrMonitorChanged());
				} else if(entity is BaseSurface){
					_Surfaces.Remove((BaseSurface) entity);
				} else if(entity is Galmevo.SPCommon.Classes.ReferencePointClass){
					// Only the field is cleared here; unlike AddEntity, nothing is deleted.
					_ReferencePoint = null;
					NotificationMgr.PostNotification (new NotifyReferencePointChanged());
				} else {
						SurveyEntities.Remove (entity);
					}

				// With massive set, the add/delete invalidation is skipped. Node removals still
				// invalidate markout and the volume calculation above.
				if (!massive)
					Invalidate (SPInvalidationSet.INVLD_ADDDELETE);
			}

			/// <summary>
			/// Yields lazily in a fixed order: surfaces, survey entities, nodes, rows, groups,
			/// encoder links, ties, leadins, baselines, survey stations, monitor points, and
			/// finally the reference point if one is set.
			/// </summary>
			public override IEnumerable<BaseEntity> Entities ()
			{
				foreach (BaseSurface obj in _Surfaces)
					yield return obj;
				
				foreach (BaseEntity obj in SurveyEntities)
					yield return obj;
				
				foreach (BaseNode obj in _Nodes)
					yield return obj;
				
				foreach (SPRow obj in _Rows)
					yield return obj;
				
				foreach (SPHoleGroup obj in _Groups)
					yield return obj;
				
				foreach (SPEncoderLink obj in _EncoderLinks)
					yield return obj;
				
				foreach (BaseTie obj in _Ties)
					yield return obj;
				
				foreach (BaseLeadin obj in _Leadins)
					yield return obj;
				
				foreach (BaseBaseline obj in _Baselines)
					yield return obj;
				
				foreach (SPSurveyStationClass obj in _SurveyStations)
					yield return obj;
				
				foreach (SPMonitorPointClass obj in _MonitorPoints)
					yield return obj;
				
				if(_ReferencePoint != null){
					yield return _ReferencePoint;
				}
			}

			public override bool Contains (BaseEntity entity)
			{
				// Each test needs both a type match and membership of that type's list. If every
				// test fails, SurveyEntities is searched for any entity type.
				if (entity is BaseNode && _Nodes.Contains((BaseNode)entity))
					return true;
				if (entity is SPRow && _Rows.Contains ((SPRow)entity))
					return true;
				if (entity is SPHoleGroup && _Groups.Contains ((SPHoleGroup)entity))
					return true;
				if (entity is SPEncoderLink && _EncoderLinks.Contains ((SPEncoderLink)entity))
					return true;
				if (entity is BaseTie && _Ties.Contains ((BaseTie)entity))
					return true;
				if (entity is BaseLeadin && _Leadins.Contains((BaseLeadin) entity))
					return true;
				if (entity is BaseBaseline && _Baselines.Contains((BaseBaseline) entity))
					return true;
				if (entity is SPSurveyStationClass && _SurveyStations.Contains((SPSurveyStationClass) entity))
					return true;
				if (entity is SPMonitorPointClass && _MonitorPoints.Contains((SPMonitorPointClass) entity))
					return true;
				if (entity is BaseSurface && _Surfaces.Contains((BaseSurface) entity))
					return true;
				if (entity is Galmevo.SPCommon.Classes.ReferencePointClass && _ReferencePoint == entity)
					return true;

				if (SurveyEntities.Contains (entity))
					return true;
				return false;
			}

			public override int GetCount ()
			{
				// The reference point adds one to the total when it is present.
				return 
					SurveyEntities.Count +
					_Nodes.Count +
					_Rows.Count +
					_Groups.Count +
					_EncoderLinks.Count +
					_Ties.Count +
					_Leadins.Count +
					_Baselines.Count +
					_SurveyStations.Count +
					_MonitorPoints.Count +
					_Surfaces.Count +
				     (_ReferencePoint == null ? 0 : 1);
			}

			public int GetSectionCount()
			{
				int secCount = 0;
				// Only SPSectionClass entries in SurveyEntities are counted; sections held in
				// other lists would be missed.
				foreach(BaseEntity obj in SurveyEntities)
				{
					if(obj is Galmevo.SPCommon.SPSectionClass)
						secCount++;
				}
				return secCount;
			}

            public void AddSurveyEntities(List<BaseEntity> entities)
            {
                // The whole batch forms one undo transaction. If any add throws, the transaction
                // is aborted and the exception is rethrown, so it is never left open.
                UndoManager.BeginTransaction(StrResources.stUndoAddSurveyEntities);
                try
                {
                    foreach (BaseEntity entity in entities)
                    {
                        // AddEntity sorts by type, so entities passed here can land in any of the
                        // typed lists, not only in SurveyEntities.
                        AddEntity(entity);
                        entity.Selected = false; // dont want to select imported items
                        UndoManager.MarkForAddUndo(entity);
                    }
                    UndoManager.CommitTransaction();
                }
                catch
                {
                    UndoManager.AbortTransaction();
                    throw;
                }
            }

			public override bool Verify (List<string> messages)
			{
				// ok starts from the resource selector check and is combined with &=, so every
				// check runs and one failure makes the result false.
				bool ok = _RMSelectorMgr.Verify (messages);

				ok &= base.Verify(messages);
				ok &= _SurfaceMgr.Verify(messages, this);

				int count = 0;
				foreach (BaseEntity obj in Entities()) {
					ok &= obj.Verify (messages);
					count++;
					// Entity checks stop once more than 20 messages exist. The test comes after
					// each Verify call, so one entity can push the list well beyond 20.
					if (messages.Count > 20)
						break;
				}

				return ok;
			}

			public override void Notification (NotificationMessage anObject)
			{
				if (anObject is NotifyHoleVisibilityChanged) {
					// The collar layer is switched on only when the message asks for collars and
					// Visible is true, and the layer exists and is currently hidden.
					if((anObject as NotifyHoleVisibilityChanged).TurnOnCollars){
						// Now Hole collars must be "on"
						var collarLayer = LayerManager.LayerByID(2); //ID 2 is HoleCollars layer
						if(collarLayer != null && !collarLayer.Visible
						   &&
						   (anObject as NotifyHoleVisibilityChanged).Visible){
							collarLayer.Visible = true;
						}
					}
					// Layers are invalidated for every visibility message, even when the collar
					// layer is left as it is.
					Invalidate (SPInvalidationSet.INVLD_LAYERS);
                    RefreshViews(false);
                }
                else
				if (anObject is NotifyProductLengthsUpdate) {
					// Every node recomputes its product length; the blast is then marked dirty and
					// its quantities invalidated.
					foreach (BaseNode nd in _Nodes)
						nd.UpdateProductLength ();
					IsDirty = true;
					Invalidate (SPInvalidationSet.INVLD_QUANTITIES);
                    RefreshViews(false);
                }
                else
				if (anObject is Galmevo.CommonDesign.NotifyUnlockDesign) {

					IsDirty = true;

					// Unlocking the design invalidates the drill surfaces.
					Invalidate (SPInvalidationSet.INVLD_DRILLSURFACES);
                    RefreshViews(false);
                }
                else
				if (anObject is Galmevo.RMLibrary.Notify_SelectorChg) {
					// Selector changes update the selector before the views refresh.
					UpdateSelector ();
                    RefreshViews(false);
                }
				else
				if(anObject is NotifyGammaLogDataChanged)
				{
					SetGammaDataRange();
					RefreshViews( false );
				}
			}

			public override void ReadXml(XmlReader reader)
			{
				// The reader has to be an XmlExtendedReader, since its methods are called without
				// a null check.
				XmlExtendedReader rdr = reader as XmlExtendedReader;

				_FileHeader = (FileHeader) rdr.ReadObjectValue("FileHeader");
				_FileAttachments = (Attachments)rdr.ReadObjectValue("Attachments");
				_BlastHeader = (BlastHeader)rdr.ReadObjectValue("BlastHeader");

				_RMSelectorMgr = (RMSelectorMgr) rdr.ReadObjectValue("ResourceMgr");
				// The pick list manager is rebuilt from the selector manager just read, which is
				// cast to RMResourceMgr.
				_PickListMgr = new RMPickListMgr((RMResourceMgr)_RMSelectorMgr);

				// Each settings object is deregistered from AppSettingsMgr before its field is
				// replaced by the loaded one.
				AppSettingsMgr.DeRegisterModule(_Defaults);
				_Defaults = (DefaultValues) rdr.ReadObjectValue("Defaults");

				AppSettingsMgr.DeRegisterModule(_DesignData);
				AppSettingsMgr.DeRegisterModule(LoadingRules);
				_DesignData = (DesignData) rdr.ReadObjectValue("Design");

				// The base class reads its own data here, between the design data and the entity
				// lists; the default layer check below depends on the layers it has loaded.
				base.ReadXml(reader);

				// When the stored default layer is missing or invalid, the layer with ID 1 is
				// used.
				if (LayerManager.DefaultLayer == null || !LayerManager.LayerValid(LayerManager.DefaultLayer)){
					LayerManager.DefaultLayer = LayerManager.LayerByID(1);
				}

				rdr.ReadList("Nodes",_Nodes);
				rdr.ReadList("Rows",_Rows);
				rdr.ReadList("Groups",_Groups);

				//BWD: Legacy, DipLinks and LoadLinks are no longer used (converted to Void _Leadins, and explosive links as SurveyEntities).
				rdr.SkipValue("DipLinks");
                rdr.SkipValue("LoadLinks");

				rdr.ReadList("Ties",_Ties);
				rdr.ReadList("Leadins",_Leadins);
				rdr.ReadList("Baselines",_Baselines);
				rdr.ReadList("SurveyStations",_SurveyStations);
				rdr.ReadList("MonitorPoints",_MonitorPoints);

				// Owner is set only on entities already loaded at this point. Surfaces and the
				// reference point are read later, and encoder links are given their owner
				// separately further down.
				foreach(BaseEntity obj in Entities())
					obj.Owner = this;

				// The stored horizon is still read, but the active horizon and charge number are
				// then always reset to 0.
				_ActiveHorizon = rdr.ReadInt("ActiveHorizon",0);
				_ActiveHorizon = 0;

				_ActiveChargeNum = 0;

				_HoleVisibilityMgr = (SPHoleVisibility) rdr.ReadObjectValue("HoleVisibilityMgr");
				if (_HoleVisibilityMgr == null) {
					_HoleVisibilityMgr = new SPHoleVisibility();
				}
				_EBSFieldReport = (SPEBSFieldReport)rdr.ReadObjectValue("EBSFieldReport");
				if (_EBSFieldReport == null)
				{
					_EBSFieldReport = new SPEBSFieldReport();
				}

				// When the horizon mask is not stored, all horizons are used.
				_HorizonCalculationMask = rdr.ReadInt("HorizonMask",ALL_HORIZONS_MASK);

				AppSettingsMgr.DeRegisterModule(_UserSettings);
				_UserSettings = (SPUserSettings)rdr.ReadObjectValue("UserSettings");
				if (_UserSettings == null) {
					_UserSettings = new SPUserSettings();
				}

				_SurfaceMgr = (SPSurfaceMgr) rdr.ReadObjectValue ("SPSurfaceMgr");
				if (_SurfaceMgr == null) {
					_SurfaceMgr = new SPSurfaceMgr ();
				}

				// A loaded face surface invalidates the profile distance calculation so that it is
				// recomputed.
				if(_SurfaceMgr.FaceSurfaceAvailable){
					Invalidate(SPInvalidationSet.INVLD_PROFILEDIST_CALC);
				}

				_BlastOutcomes = (SPBlastOutcomes)rdr.ReadObjectValue ("SPBlastOutcomes");

				if (_BlastOutcomes == null) {
					_BlastOutcomes = new SPBlastOutcomes ();
				}

				rdr.ReadList("Surfaces",_Surfaces);

				_MSWModel = (SPMSWModel)rdr.ReadObjectValue("MSWModel");

				_BlastBearing = rdr.ReadDouble("BlastBearing", _BlastBearing);
				_UseBlastBearing = rdr.ReadBool("UseBlastBearing", false);

				_BMLExportResources = (RMExclusionList)rdr.ReadObjectValue("BMLExportResources");
				if(_BMLExportResources == null)
				{
					_BMLExportResources = new RMExclusionList();
				}

				_VibrationData = (SPTVibrationDataArray)rdr.ReadObjectValue("VibrationData");
				_VibrationDataOffset = rdr.ReadDouble("VibrationDataOffset", _VibrationDataOffset);
				if (_VibrationData == null)
				{
					_VibrationData = new SPTVibrationDataArray();
				}

				_EnvironmentalModelling = (EnvironmentalModelling)rdr.ReadObjectValue("EnvironmentalModelling");
				if (_EnvironmentalModelling == null)
				{
					_EnvironmentalModelling = new EnvironmentalModelling();
				}

				_FragmentationModelling = (FragmentationModelling)rdr.ReadObjectValue("FragmentationModelling");
				if (_FragmentationModelling == null)
				{
					_FragmentationModelling = new FragmentationModelling();
				}

				_ReferencePoint = (Galmevo.SPCommon.Classes.ReferencePointClass) rdr.ReadObjectValue("ReferencePoint");

				_ResourceCostMgr = (RMResourceCostMgr)rdr.ReadObjectValue("RMResourceCostMgr");
				// When no cost manager is stored, one is built from the selector's resources and
				// from the blast outcome resources. _BlastOutcomes has already been given a
				// default above, so it is never null here.
				if(_ResourceCostMgr == null)
				{
					_ResourceCostMgr = new RMResourceCostMgr();
					_ResourceCostMgr.LoadFromResources(_RMSelectorMgr);
					_ResourceCostMgr.LoadFromResources(_BlastOutcomes.Resources.Select(x => x.Resource));
				}

				_RockStrataDefinition = (MwdRockStrataDefinition)rdr.ReadObjectValue("RockStrataDefinition");
				if (_RockStrataDefinition == null)
				{
					_RockStrataDefinition = new MwdRockStrataDefinition();
				}


				rdr.ReadList("EncoderLinks", _EncoderLinks);
				foreach(SPEncoderLink obj in _EncoderLinks)
				{
					obj.Owner = this;  
				}
				// A loaded encoder data manager has its owner set to this blast; when none is
				// stored, a new one is created with this blast as owner.
				_EncoderDataMgr = (EncoderDataMgr)rdr.ReadObjectValue("EncoderDataMgr");
				if (_EncoderDataMgr == null)
				{
					_EncoderDataMgr = new EncoderDataMgr(this);
				}
				else
				{
					_EncoderDataMgr.Owner = this;
				}

				_AvmDomain = (AvmDomain)rdr.ReadObjectValue("AvmDomain");

				// The gamma data range is set after the encoder links and encoder data have been
				// loaded.
				SetGammaDataRange();

				_FlyrockCalculator = (FlyrockCalculator)rdr.ReadObjectValue("FlyrockCalculator");
				if(_FlyrockCalculator == null)
				{
					// The default flyrock calculator is built from the user settings loaded
					// earlier.
					_FlyrockCalculator = new FlyrockCalculator(_UserSettings);
				}

				_SpatialTransform = (EVSpatialTransform)rdr.ReadObjectValue("SpatialTransform");
				if(_SpatialTransform == null)
				{
					_SpatialTransform = new EVSpatialTransform();
				}
				_CosmosPlanNoteMgr = (CosmosPlanNoteMgr)rdr.ReadObjectValue("CosmosPlanNoteMgr") ?? new CosmosPlanNoteMgr();
				_CosmosPlanLevelAccessories = (CosmosPlanLevelAccessories) rdr.ReadObjectValue("CosmosPlanLevelAccessories") ??
				                              new CosmosPlanLevelAccessories();

				rdr.ReadList("TimingOverlapSettings", _TimingOverlapSettings);
				// Ensures the list always holds at least one entry, adding defaults when none were
				// stored.
				if(_TimingOverlapSettings.Count == 0)_TimingOverlapSettings.Add(new TimingOverlapSettings() );
			}

	}
}
