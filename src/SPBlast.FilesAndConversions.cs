/*
 * Loads a blast's in-memory model from XML, converter-produced or container files, saves it as a
 * template, and converts selected drawing entities into other entity kinds. Every load path parses
 * XML into this object through XmlExtendedReader and then calls AfterLoading, which drops dangling
 * references, relinks redrills and, when attaching, registers the settings modules. The conversion
 * and creation commands read the current selection and wrap their changes in one UndoManager
 * transaction, marking each added or edited entity so the step can be undone. New holes draw their
 * IDs from the shared design data's NextHoleID, which is advanced after each use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Adapa.Utils.IO;
using Adapa.WinForms;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Fragmentation;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCommon.Vibration;
using Galmevo.SPReporting;
using Galmevo.Utils;
using static Galmevo.Utils.UndoOperation;
using DevExpress.XtraEditors;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// This class defines the In-memory DataModel for a blast.
    /// </summary>
    public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner,
        IMSWVibrationProvider
    {
        #region BaseBlast Overrides

        /// <summary>
        /// Reads the SPF file, but does not perform after-processing.
        /// </summary>
        /// <param name="attach">if set to <c>true</c> [attach].</param>
        public override void ReadFile(bool attach, bool checkForOldVersions = false)
        {
            // The extension is lower-cased before it is compared, so ".XML" and ".xml" take the
            // same branch; an unmatched extension loads nothing but still reaches the final
            // Invalidate.
            var ext = Path.GetExtension(_DataFileMgr.Filename).ToLower();
            if (ext == ".xml")
            {
                using (Stream stream = new FileStream(_DataFileMgr.Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var reader = new XmlExtendedReader(stream);
                    reader.AddDefaultClasses(CheckAssemblyForLoad);
                    reader.ReadRoot(this);
                    reader.Close();
                    // After import the data manager has no file name, so the blast is no longer
                    // associated with the XML file it came from.
                    _DataFileMgr.Filename = "";
                }
                this.AfterLoading(attach);
            }
            else if (ext == ".sp2")
            {
                // The .sp2 format is not parsed here: an external converter writes XML to a
                // temporary file, which is then read the same way as an .xml import.
                var tmpname = Path.GetTempFileName();
                var proc = new Process();
                proc.StartInfo.FileName = AppUtils.ExePath() + "SP2Converter.exe";
                proc.StartInfo.Arguments = '"' + _DataFileMgr.Filename + "\" \"" + tmpname + '"';
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                // Waiting for exit keeps the temporary file from being opened before the converter
                // has finished writing it.
                proc.WaitForExit();
                int exitValue = proc.ExitCode;
                proc.Close();
                using (Stream stream = new FileStream(tmpname, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var reader = new XmlExtendedReader(stream);
                    reader.AddDefaultClasses(CheckAssemblyForLoad);
                    reader.ReadRoot(this);
                    reader.Close();
                    _DataFileMgr.Filename = "";
                }
                // The temporary XML is deleted only after its stream has been disposed by the
                // using block.
                File.Delete(tmpname);
                AfterLoading(attach);
            }
            else
            {
                // Native and .tmp files are containers read between BeginRead and EndRead; EndRead
                // is in the finally so the container is released even when parsing or the version
                // check throws.
                if ((ext == DEFAULT_EXTENSION_WITHDOT || ext == ".tmp"))
                {
                    try
                    {
                        _DataFileMgr.BeginRead();
                        Stream stream;
                        using (stream = _DataFileMgr.GetFileStream("SPNETData.Xml"))
                        {
                            // A missing SPNETData.Xml entry yields a null stream, in which case no
                            // blast data is read but processing continues.
                            if (stream != null)
                            {
                                var reader = new XmlExtendedReader(stream);
                                reader.AddDefaultClasses(CheckAssemblyForLoad);
                                reader.ReadRoot(this);
                                reader.Close();
                                stream.Close();
                            }
                        }

                        OldFileFormat = false;
                        // The version check runs only when the caller asks for it, the header's
                        // ApplicationVersion parses as a Version, and the running product version
                        // does not start with "16.7."; the non-short-circuit & still evaluates
                        // every operand.
                        if (Version.TryParse((FileHeader as FileHeader)?.ApplicationVersion, out var fileVersion) &&
                            !Application.ProductVersion.StartsWith("16.7.") & checkForOldVersions)
                        {
                            var defaultVersion = new Version(Application.ProductVersion);
                            // A file whose major version is above the running application's cannot
                            // be opened, e.g. a file at 8.x opened by 7.x throws here.
                            if (fileVersion.Major > defaultVersion.Major)
                                throw new FileSavedByAMoreRecentVersionException(fileVersion);
                            // Any other major version except 6 opens read-only and flags
                            // OldFileFormat, with a warning to the user; major version 6 is
                            // writable.
                            if (fileVersion.Major != 6)
                            {
                                DataFileMgr.ReadOnly = true;   // must be able to support this fully in EV
                                OldFileFormat = true;
                                XtraMessageBox.Show(AppUtils.MainForm, StrResources.stVer5SaveDisabled, StrResources.stWarnReadOnly);
                            }
                            else
                            {
                                DataFileMgr.ReadOnly = false;
                                OldFileFormat = false;
                            }
                        }

                        // UI defaults come from a separate entry and are read into UIDefaults
                        // rather than into the blast; this entry is opened with GetStream, unlike
                        // the GetFileStream call above.
                        using (stream = _DataFileMgr.GetStream("UIDefaults.Xml"))
                        {
                            if (stream != null)
                            {
                                var reader = new XmlExtendedReader(stream);
                                reader.AddDefaultClasses(CheckAssemblyForLoad);
                                reader.ReadRoot(UIDefaults);
                                reader.Close();
                                stream.Close();
                            }
                        }
                    }
                    finally
                    {
                        _DataFileMgr.EndRead();
                    }

                    // AfterLoading sits outside the try, so it is skipped when any read step
                    // throws.
                    AfterLoading(attach);
                }
            }

            base.Invalidate(SPInvalidationSet.INVLD_ALL);
        }

        /// <summary>
        /// Reads a template from a given filename
        /// </summary>
        /// <param name="filename"></param>
        public void ReadTemplate(string filename)
        {
            // A template is read like a native container, but afterwards it is detached from its
            // file and given a fresh identity.
            _DataFileMgr.Filename = filename;
            _DataFileMgr.BeginRead();
            Stream stream = _DataFileMgr.GetStream("SPNETData.Xml");
            XmlExtendedReader reader = new XmlExtendedReader(stream);
            reader.AddDefaultClasses(CheckAssemblyForLoad);
            reader.ReadRoot(this);
            reader.Close();
            stream.Close();

            _DataFileMgr.EndRead();
            _DataFileMgr.Filename = "";
            // A new Guid and a revision of zero keep a blast created from a template distinct from
            // the template and from other blasts made from it.
            _BlastHeader.Guid = Guid.NewGuid();
            _FileHeader.Revision = 0;
            AfterLoading(true);
            // Resources are refreshed after AfterLoading, which has already packed the resource
            // selector manager.
            _RMSelectorMgr.RefreshResources();
        }

        /// <summary>
        /// Saves a template to a given filename
        /// </summary>
        /// <param name="filename"></param>
        public void SaveTemplate(string filename)
        {
            // The blast's own file name is swapped out only for the save and put back in the
            // finally, so a failed template save leaves it unchanged.
            string orgFilename = _DataFileMgr.Filename;
            try
            {
                _DataFileMgr.Filename = filename;
                if (_DataFileMgr.BeginSave(true))
                {
                    DataFileSave(_DataFileMgr, true);
                }
            }
            finally
            {
                // EndSave runs even when BeginSave returned false and nothing was written.
                _DataFileMgr.EndSave(true);
                _DataFileMgr.Filename = orgFilename;
            }
        }

        /// <summary>
        /// Performs post-load processing of the blast data.
        /// </summary>
        /// <param name="attach">if set to <c>true</c> [attach].</param>
        public override void AfterLoading(bool attach)
        {
            // Each node, tie and lead-in first finishes its own load step before the
            // cross-reference checks below inspect them.
            foreach (var node in _Nodes)
            {
                node.AfterLoad();
            }

            foreach (var tie in _Ties)
            {
                tie.AfterLoad();
            }

            foreach (var leadin in _Leadins)
            {
                leadin.AfterLoad();
            }

            // Walks backwards so that entries removed while looping do not shift the indices still
            // to be visited.
            for (int i = _Ties.Count - 1; i >= 0; i--)
            {
                bool deleteTie = false;
                // A tie is dropped if it is an SPTie with an empty selector or if either end
                // refers to a node not present in _Nodes; a null end on its own does not remove
                // it.
                if (_Ties[i] is SPTie tie1 && tie1.Selector.IsEmpty())
                {
                    deleteTie = true;
                }

                if (_Ties[i].Node1 != null && !_Nodes.Contains(_Ties[i].Node1))
                {
                    deleteTie = true;
                }

                if (_Ties[i].Node2 != null && !_Nodes.Contains(_Ties[i].Node2))
                {
                    deleteTie = true;
                }

                if (deleteTie) _Ties[i].Delete(false);
            }

            // Lead-ins attached to a node that is not in _Nodes are removed; lead-ins with no node
            // are kept.
            for (int i = _Leadins.Count - 1; i >= 0; i--)
            {
                if (_Leadins[i].Node != null && !_Nodes.Contains(_Leadins[i].Node))
                {
                    _Leadins[i].Delete(false);
                }
            }

            // Baseline rows that are SPRow instances but are not in the blast's row list are
            // removed from each baseline.
            for (int i = 0; i < _Baselines.Count; i++)
            {
                for (int j = _Baselines[i].Rows.Count - 1; j >= 0; j--)
                {
                    if (_Baselines[i].Rows[j] is SPRow rowj && !_Rows.Contains(rowj))
                    {
                        _Baselines[i].Rows.RemoveAt(j);
                    }
                }
            }

            // Each row keeps only holes that are still present in _Nodes.
            for (int i = 0; i < _Rows.Count; i++)
            {
                for (int j = _Rows[i].Holes.Count - 1; j >= 0; j--)
                {
                    if (!_Nodes.Contains(_Rows[i].Holes[j]))
                    {
                        _Rows[i].Holes.RemoveAt(j);
                    }
                }
            }

            // Forward ties are removed when either end is missing from _Nodes; unlike the loop
            // over _Ties, a null end counts as missing here.
            for (int i = 0; i < _Nodes.Count; i++)
            {
                for (int j = _Nodes[i].ForwardTies.Count - 1; j >= 0; j--)
                {
                    if (!_Nodes.Contains(_Nodes[i].ForwardTies[j].Node1) ||
                        !_Nodes.Contains(_Nodes[i].ForwardTies[j].Node2))
                    {
                        _Nodes[i].ForwardTies[j].Delete(false);
                    }
                }
            }

            // Redrill links stored as a Guid in _OldRedrill are resolved to hole objects; if no
            // hole has that HoleGuid, RedrillOf stays null.
            foreach (var hole in Holes())
            {
                if (hole.RedrillOf == null && hole._OldRedrill != null)
                {
                    hole.RedrillOf = Holes().Where(x => x.HoleGuid == hole._OldRedrill).FirstOrDefault();
                }
            }

            _FragmentationModelling.AfterLoad();
            _DesignData.AfterLoad();
            _RMSelectorMgr.Pack();
            _SurfaceMgr.RegisterSurfaces(this);

            // Settings modules are registered with AppSettingsMgr only when the blast is being
            // attached.
            if (attach)
            {
                AppSettingsMgr.RegisterModule(_Defaults);
                AppSettingsMgr.RegisterModule(_DesignData);
                AppSettingsMgr.RegisterModule(LoadingRules);
                AppSettingsMgr.RegisterModule(_UserSettings);
            }

            // The hole target radius is reset to zero after every load.
            HoleTargetRadius = 0.0;
        }

        #endregion BaseBlast Overrides

        /// <summary>
        /// Converts selected connection points to holes.
        /// </summary>
        public override int ConvertToHole()
        {
            int numHoles = 0;
            if (SelectionCount == 0)
            {
                XtraMessageBox.Show(StrResources.stNoneSelected);
                return 0;
            }

            // Only SPConnectionPoint objects are taken from the selection; the whole selection is
            // then cleared, so the new holes end up as the only selected items.
            List<SPConnectionPoint> connPointList = new List<SPConnectionPoint>();
            foreach (var selectedObj in Selected())
            {
                if (selectedObj is SPConnectionPoint)
                {
                    connPointList.Add((SPConnectionPoint) selectedObj);
                }
            }
            SelectNone();

            if (connPointList.Count == 0)
            {
                XtraMessageBox.Show(StrResources.stNoneSelected);
                return 0;
            }

            HoleDesignData holeData;
            if (!frmDefaultHoleProps.Execute(AppUtils.MainForm, out holeData) || holeData == null)
                return 0;

            UndoManager.BeginTransaction(StrResources.stConvertDummyHoles);
            foreach (var selConnPoint in connPointList)
            {
                SPHole hole = new SPHole(selConnPoint.Coords, holeData);
                // The hole keeps the connection point's X and Y, but its Z is replaced by the RL
                // from the chosen hole data.
                hole.Coords.Z = holeData.RL;
                // The next hole ID is taken from the shared design data and then advanced by one
                // step, so each converted hole gets the next ID in sequence.
                hole.HoleID = BlastContext.Context.SPDesignData.NextHoleID;
                BlastContext.Context.SPDesignData.NextHoleID =
                    BaseHole.ChangeHoleIDHole(hole.HoleID, 1);
                hole.Layer = LayerManager.LayerByID(2);
                AddEntity(hole);
                hole.DrillHole();
                hole.Invalidate();
                UndoManager.MarkForAddUndo(hole);
                hole.Selected = true;
                hole.MakeSnapshot(HoleUpdateSource.ConvertDummyHole);
                if (selConnPoint.Row != null)
                {
                    hole.SetPlaceInRow(selConnPoint.Row, selConnPoint.RowIndex);
                }

                // Outgoing ties are copied onto the hole as their first node, except ties of Input
                // type; the original tie goes when the connection point is deleted.
                foreach (var tie in selConnPoint.ForwardTies)
                {
                    SPTie tie2 = (SPTie) tie.Clone();
                    if (tie2.TieType != BaseTie.InholeTieType.Input)
                    {
                        tie2.Node1 = hole;
                        tie2.Link();
                        AddEntity(tie2);
                        UndoManager.MarkForAddUndo(tie2);
                        tie2.UpdatePosition();
                        tie2.InvalidateDisplay();
                    }
                }

                // Incoming ties are copied with the hole as their second node, skipping
                // Output-type ties.
                foreach (var tie in selConnPoint.BackwardTies)
                {
                    SPTie tie2 = (SPTie) tie.Clone();
                    if (tie2.TieType != BaseTie.InholeTieType.Output)
                    {
                        tie2.Node2 = hole;
                        tie2.Link();
                        AddEntity(tie2);
                        UndoManager.MarkForAddUndo(tie2);
                        tie2.UpdatePosition();
                        tie2.InvalidateDisplay();
                    }
                }

                // A lead-in on the connection point is cloned and attached to the new hole.
                if (selConnPoint.Leadin != null)
                {
                    BaseLeadin leadin = (BaseLeadin) selConnPoint.Leadin.Clone();
                    leadin.Node = hole;
                    leadin.Link();
                    AddEntity(leadin);
                    UndoManager.MarkForAddUndo(leadin);
                    leadin.InvalidateDisplay();
                }

                // The connection point is deleted inside the same transaction, so undoing restores
                // it along with its original ties.
                selConnPoint.Delete(true);
                numHoles++;
            }

            if (numHoles > 0)
                UndoManager.CommitTransaction();
            else
                UndoManager.AbortTransaction();

            return numHoles;
        }

        /// <summary>
        /// Converts selected polygons to polylines
        /// </summary>
        public void ConvertPolygonsToPolylines()
        {
            List<PolylineClass> polygons = new List<PolylineClass>();
            foreach (var obj in Selected())
            {
                // Only closed polygons are collected; other polylines and other entity types in
                // the selection are ignored.
                if (obj is PolylineClass line &&
                    line.PolylineType == PolylineClassType.Polygon)
                {
                    polygons.Add(obj as PolylineClass);
                }
            }

            if (polygons.Count > 0)
            {
                UndoManager.BeginTransaction(StrResources.stUndoConvertToPolylines);
                foreach (var line in polygons)
                {
                    // Each line is marked for edit undo before its type changes so the transaction
                    // records the previous type.
                    UndoManager.MarkForEditUndo(line);
                    line.PolylineType = PolylineClassType.Polyline;
                    line.Invalidate();
                }

                UndoManager.CommitTransaction();
            }
        }

        /// <summary>
        /// Converts selected polylines to polygons
        /// </summary>
        public void ConvertPolylinesToPolygons()
        {
            List<PolylineClass> lines = new List<PolylineClass>();
            foreach (var obj in Selected())
            {
                // Only open polylines are collected; lines already typed as polygons are left
                // alone.
                if (obj is PolylineClass line &&
                    line.PolylineType == PolylineClassType.Polyline)
                {
                    lines.Add(obj as PolylineClass);
                }
            }

            // No undo transaction is opened when the selection holds no polylines.
            if (lines.Count > 0)
            {
                UndoManager.BeginTransaction(StrResources.stUndoConvertToPolygons);
                foreach (var line in lines)
                {
                    UndoManager.MarkForEditUndo(line);
                    line.PolylineType = PolylineClassType.Polygon;
                    line.Invalidate();
                }

                UndoManager.CommitTransaction();
            }
        }

        /// <summary>
        /// Converts selected points to monitoring points.
        /// </summary>
        public void ConvertPointsToMonitoring()
        {
            List<PointClass> points = new List<PointClass>();
            foreach (var obj in Selected())
            {
                // Every PointClass in the selection is replaced by a new monitor point at the same
                // coordinates.
                if (obj is PointClass point)
                {
                    points.Add(obj as PointClass);
                }
            }

            if (points.Count > 0)
            {
                UndoManager.BeginTransaction(StrResources.stUndoConvertToMonitorPts);
                foreach (var point in points)
                {
                    SPMonitorPointClass monPoint = new SPMonitorPointClass();
                    monPoint.Coords = point.Coords;
                    // The ID is chosen before the new point is added, so monitor points converted
                    // in the same call each get a different letter.
                    monPoint.ID = GetNextMonitorPtID();
                    // The original point is deleted inside the transaction, so undo brings it back
                    // and removes the monitor point.
                    point.Delete(true);
                    monPoint.Layer = LayerManager.LayerByID(29);
                    AddEntity(monPoint);
                    UndoManager.MarkForAddUndo(monPoint);
                    monPoint.Invalidate(UndoOperationType.Add);
                }

                UndoManager.CommitTransaction();
            }
        }

        /// <summary>
        /// Gets the next name for the monitoring points
        /// </summary>
        /// <returns></returns>
        public string GetNextMonitorPtID()
        {
            // Tries single capital letters from A through Y in order and returns the first one no
            // monitor point uses, comparing IDs without regard to case; for example, with A and C
            // in use it returns B. When all are taken it returns an empty string.
            string nextID = "";
            for (int x = 0; x < 25; x++)
            {
                string testID = Convert.ToString(Convert.ToChar(65 + x));
                bool IDInUse = false;
                foreach (var monPt in _MonitorPoints)
                {
                    if (monPt.ID.ToUpper() == testID)
                    {
                        IDInUse = true;
                        break;
                    }
                }

                if (!IDInUse)
                {
                    nextID = testID;
                    break;
                }
            }

            return nextID;
        }

        /// <summary>
        /// Creates a fully set-up hole: layer, next hole ID and a drilled state, with the shared
        /// NextHoleID advanced by one.
        /// </summary>
        protected override BaseHole MakeHoleAtPoint(T3DVector p, object holeData)
        {
            SPHole result = new SPHole(p, holeData as HoleDesignData);

            result.Layer = LayerManager.LayerByID(2);
            result.HoleID = BlastContext.Context.SPDesignData.NextHoleID;
            BlastContext.Context.SPDesignData.NextHoleID = BaseHole.ChangeHoleIDHole(result.HoleID, 1);

            // Track maintenance is turned off while DrillHole runs and then restored to its
            // previous setting.
            var maintainTrackSetting = result.MaintainTrack;
            result.MaintainTrack = false;

            result.DrillHole();

            result.MaintainTrack = maintainTrackSetting;
            return result;
        }

        /// <summary>
        /// Unlike MakeHoleAtPoint, this only constructs the hole, with no layer, hole ID or
        /// drilling.
        /// </summary>
        public override BaseHole CreateHole(T3DVector p, IHoleDesignData holeData)
        {
            SPHole result = new SPHole(p, holeData as HoleDesignData);

            return result;
        }

        /// <summary>
        /// Creates a surface from details of the selected points.
        /// </summary>
        public void CreateSurface()
        {
            if (SelectionCount == 0)
            {
                XtraMessageBox.Show(StrResources.stNoneSelected);
                return;
            }

            // Only selected BasePoint objects contribute, and each one's coordinates are copied
            // into a new vector before the surface is built.
            List<T3DVector> points = new List<T3DVector>();
            foreach (var selObj in Selected().OfType<BasePoint>())
            {
                points.Add(new T3DVector(selObj.Coords));
            }

            if (points.Count == 0)
            {
                XtraMessageBox.Show(StrResources.stNoPointsSelected);
                return;
            }

            UndoManager.BeginTransaction(StrResources.stCreateSurface);

            var surface = new SPSurfaceClass();
            surface.Layer = LayerManager.DefaultLayer;
            surface.CreateSurfaceFromPoints(points);
            AddEntity(surface);
            UndoManager.MarkForAddUndo(surface);

            UndoManager.CommitTransaction();
            // The new surface is selected only after the transaction has been committed.
            surface.Selected = true;
        }

        /// <summary>
        /// Shows the hole properties dialog; on cancel it returns false and sets holeDataObject to
        /// null.
        /// </summary>
        public override bool GetHoleDesignData(out IHoleDesignData holeDataObject, bool useRules)
        {
            HoleDesignData holeData;
            if (frmDefaultHoleProps.Execute(AppUtils.MainForm, out holeData, useRules))
            {
                holeDataObject = (IHoleDesignData)holeData;
                return true;
            }
            holeDataObject = null;
            return false;
        }

        public override void AddHolesAlongSelectedLines()
        {
            // The loop leaves line set to the last selected object cast to PolylineClass; the
            // check below also requires exactly one selected item, so that item must be a closed
            // polyline.
            PolylineClass line = null;
            foreach (var selectedObj in Selected())
            {
                line = selectedObj as PolylineClass;
            }

            if (SelectionCount != 1 || line == null || line.PolylineType == PolylineClassType.NotClosed)
            {
                XtraMessageBox.Show(StrResources.stYouMustSelectOnePolyline);
                return;
            }

            if (!GetHoleDesignData(out var holeData, false))
                return;

            var holeSpacing = (holeData as HoleDesignData).Spacing;
            double minDistFromEnd = 0.0;
            bool angledPolyline = false;
            bool flipDirectionOrder = false;
            bool skipFirstHole = false;
            bool skipLastHole = false;
            // The dialog's check box is enabled when the hole data is not drilled from the bench
            // or its drill method is not zero.
            var enableCheckBox = !(holeData as HoleDesignData).DrillFromBench || (int)(holeData as HoleDesignData).DrillMethod != 0;
            // The dialog may change the spacing and placement options passed by reference; holes
            // are added only if it is confirmed.
            if (frmAddHolesToLine.Execute(AppUtils.MainForm, line, ref holeSpacing, ref minDistFromEnd, ref angledPolyline,
                ref flipDirectionOrder, ref skipFirstHole, ref skipLastHole, enableCheckBox))
            {
                AddHolesAlongSelectedLines(holeData, line, holeSpacing, minDistFromEnd, angledPolyline, flipDirectionOrder, skipFirstHole, skipLastHole);
            }
        }

        /// <summary>
        /// Creates holes from the vectors defined by selected polylines
        /// </summary>
        public void CreateHolesFromLines()
        {
            // Only selected polylines with exactly two vertices are used, each one defining a
            // single hole.
            var holeList = Selected().OfType<PolylineClass>().Where(x => x.CoordsList.Count == 2).ToList();

            if (holeList.Count == 0)
            {
                XtraMessageBox.Show(StrResources.stYouMustSelectLinesOfTwoPoints);
                return;
            }

            if (!GetHoleDesignData(out var holeData, false))
                return;

            UndoManager.BeginTransaction(StrResources.stCreateHolesFromLines);
            foreach (var h in holeList)
            {
                // The vertex with the higher Z is passed to AddHole first; when both Z values are
                // equal the second vertex is passed first.
                if (h.CoordsList[0].Z > h.CoordsList[1].Z)
                {
                    AddHole(h.CoordsList[0], h.CoordsList[1], holeData, Guid.NewGuid());
                }
                else
                {
                    AddHole(h.CoordsList[1], h.CoordsList[0], holeData, Guid.NewGuid());
                }
            }

            UndoManager.CommitTransaction();
        }

        /// <summary>
        /// Need to reapply the rules due to a change in SPSCOSRMOS-SPEXRUL setting
        /// Use the list of newly created holes to trigger a reapply 
        /// </summary>
        /// <param name="holeImportResult"></param>
        public void ReapplyRulesCosmosDisableRules(NotifyHolesImported holeImportResult)
        {
            // Holes are found by CosmosGuid; IDs with no matching SPHole are skipped, and rules
            // are reapplied only if at least one hole matched.
            var holeList = new List<SPHole>();
            foreach (var guid in holeImportResult.HolesWithDisableRulesTrueIds)
            {
                var hole = Holes().OfType<SPHole>().FirstOrDefault(x => x.CosmosGuid == guid);
                if (hole == null) continue;

                holeList.Add(hole);
            }

            if (holeList.Count > 0)
            {
                // Manual holes are included, and the counts returned by ReapplyRules are
                // discarded.
                ReapplyRules(holeList, true, out _, out _, out _, out _);
            }
        }

        /// <summary>
        /// Need to reapply the rules due to a change in SPSCOSRMOS-SPNEWMEA setting
        /// Use the list of newly created holes to trigger a reapply 
        /// </summary>
        /// <param name="holeImportResult"></param>
        public void ReapplyRulesCosmosNewMeasurements(NotifyHolesImported holeImportResult)
        {
            // Works the same way as the disable-rules case, but uses the holes that received new
            // measurements.
            var holeList = new List<SPHole>();
            foreach (var guid in holeImportResult.HolesReceiveMeasurement)
            {
                var hole = Holes().OfType<SPHole>().FirstOrDefault(x => x.CosmosGuid == guid);
                if (hole == null) continue;

                holeList.Add(hole);
            }

            if (holeList.Count > 0)
            {
                ReapplyRules(holeList, true, out _, out _, out _, out _);
            }
        }

        public void ReapplyRules(ItemSelection itemSelection, bool inclManualHoles, 
            out int holeCount, out int successCount, out int initCount, out int unprogrammedEBSInitCount)
        {
            // Narrows the item selection to SPHole nodes and passes them to the list overload,
            // which fills in the four counts.
            var holeList = NodesOfType<SPHole>(itemSelection);

            ReapplyRules(holeList, inclManualHoles, out holeCount, out successCount, out initCount, out unprogrammedEBSInitCount);
        }
    }
}
