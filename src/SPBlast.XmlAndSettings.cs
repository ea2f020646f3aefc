/*
 * Saves, copies and reads blast data as XML inside zip packages, and also provides print,
 * selection-editing, TIN export and geometry helpers. WriteXml lays out the blast's own XML. The
 * save paths (SaveFileShort, and DataFileSave through a DataFileMgr) write the file header, blast
 * header, full blast data and UI defaults as separate XML entries. DataFileSave also writes
 * attachments and, when not doing a recovery save, BLIS data. ReadFileHeader and ReadBlastHeader
 * open only one entry of such a zip. The editing commands act on the current selection and wrap
 * new entities in undo transactions before refreshing the views.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


using Ionic.Zip;

using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;

using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using static Galmevo.CommonDesign.CDDefinitions;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.SPReporting;
using Galmevo.SPCommon.Vibration;
using Galmevo.Utils;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Adapa.WinForms;
using Galmevo.SPCommon.Fragmentation;

namespace Galmevo.SPCommon
{
    public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation
    , IHoleVisibilityOwner
    , IMSWVibrationProvider
    {
        /// <summary>
        /// Writes each part of the blast as a named element in a fixed sequence, with the base
        /// class data placed between Design and Nodes. When the writer is an XmlExtendedWriter in
        /// ShortFormat, survey stations and vibration data are replaced by empty containers. This
        /// keeps those element names in the output while leaving out their contents.
        /// </summary>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlExtendedWriter xmlWriter = writer as XmlExtendedWriter;

            xmlWriter.WriteValue("FileHeader", _FileHeader);
            xmlWriter.WriteValue("Attachments", _FileAttachments);
            xmlWriter.WriteValue("BlastHeader", _BlastHeader);
            xmlWriter.WriteValue("ResourceMgr", _RMSelectorMgr);
            xmlWriter.WriteValue("Defaults", _Defaults);
            xmlWriter.WriteValue("Design", _DesignData);
            base.WriteXml(writer);
            xmlWriter.WriteList("Nodes", _Nodes);
            xmlWriter.WriteList("Rows", _Rows);
            xmlWriter.WriteList("Groups", _Groups);
            // DipLinks and LoadLinks are always written with a null value. The element names
            // therefore stay in the output even though no data is stored for them.
            xmlWriter.WriteValue("DipLinks", null);
            xmlWriter.WriteValue("LoadLinks", null);
            xmlWriter.WriteList("Ties", _Ties);
            xmlWriter.WriteList("Leadins", _Leadins);
            xmlWriter.WriteList("Baselines", _Baselines);
            if (xmlWriter.ShortFormat)
                xmlWriter.WriteList("SurveyStations", new List<SPSurveyStationClass>());
            else
                xmlWriter.WriteList("SurveyStations", _SurveyStations);
            xmlWriter.WriteList("MonitorPoints", _MonitorPoints);
            xmlWriter.WriteValue("ActiveHorizon", _ActiveHorizon);
            xmlWriter.WriteValue("HoleVisibilityMgr", _HoleVisibilityMgr);
            xmlWriter.WriteValue("EBSFieldReport", _EBSFieldReport);
            xmlWriter.WriteValue("HorizonMask", _HorizonCalculationMask);
            xmlWriter.WriteValue("UserSettings", _UserSettings);
            xmlWriter.WriteValue("SPSurfaceMgr", _SurfaceMgr);
            xmlWriter.WriteValue("SPBlastOutcomes", _BlastOutcomes);
            xmlWriter.WriteList("Surfaces", _Surfaces);
            xmlWriter.WriteValue("MSWModel", _MSWModel);
            xmlWriter.WriteValue("BlastBearing", _BlastBearing);
            xmlWriter.WriteValue("UseBlastBearing", _UseBlastBearing);
            xmlWriter.WriteValue("BMLExportResources", _BMLExportResources);
            if (xmlWriter.ShortFormat)
                xmlWriter.WriteValue("VibrationData", new SPTVibrationDataArray());
            else
                xmlWriter.WriteValue("VibrationData", _VibrationData);
            xmlWriter.WriteValue("VibrationDataOffset", _VibrationDataOffset);
            xmlWriter.WriteValue("EnvironmentalModelling", _EnvironmentalModelling);
            xmlWriter.WriteValue("FragmentationModelling", _FragmentationModelling);
            xmlWriter.WriteValue("ReferencePoint", _ReferencePoint);
            xmlWriter.WriteValue("RMResourceCostMgr", _ResourceCostMgr);
            xmlWriter.WriteValue("RockStrataDefinition", _RockStrataDefinition);
            xmlWriter.WriteList("EncoderLinks", _EncoderLinks);
            xmlWriter.WriteValue("EncoderDataMgr", _EncoderDataMgr);
            xmlWriter.WriteValue("AvmDomain", _AvmDomain);
            xmlWriter.WriteValue("FlyrockCalculator", _FlyrockCalculator);
            xmlWriter.WriteValue("SpatialTransform", _SpatialTransform );
            xmlWriter.WriteValue("CosmosPlanNoteMgr", _CosmosPlanNoteMgr);
            xmlWriter.WriteValue("CosmosPlanLevelAccessories", _CosmosPlanLevelAccessories);
            xmlWriter.WriteList("TimingOverlapSettings", _TimingOverlapSettings);
        }

        /// <summary>
        /// Puts resource selections after the base copy data, so a paste carries the resources its
        /// entities refer to.
        /// </summary>
        public override void CopyXml(System.Xml.XmlWriter writer)
        {
            base.CopyXml(writer);
            XmlExtendedWriter xmlWriter = writer as XmlExtendedWriter;
            xmlWriter.WriteValue("Resources", _RMSelectorMgr);
        }

        /// <summary>
        /// Reads in the same order CopyXml writes: base data first, then the "Resources" value.
        /// </summary>
        public override void PasteXml(System.Xml.XmlReader reader)
        {
            base.PasteXml(reader);
            XmlExtendedReader xmlReader = reader as XmlExtendedReader;
            var newSelMgr = (RMSelectorMgr)xmlReader.ReadObjectValue("Resources");
            // Merges the pasted resources into the existing manager instead of replacing it, so
            // resources already in this blast are kept.
            _RMSelectorMgr.MergeResources(newSelMgr);
        }

        /// <summary>
        /// Chooses which default layer set to guarantee from the product variant. Standard gets two
        /// layer sets, Pro and P6 share the premium set with both intercept flags, and any other
        /// variant falls to the pro set.
        /// </summary>
        protected override void MakeDefaultLayers()
        {
            switch (Galmevo.Utils.SPFeatures.Variant)
            {
                case SPFeatures.SPVariant.Standard:
                    SPLayerDefs.EnsureSPILayersPresent(LayerManager);
                    SPLayerDefs.EnsureSPStandardLayersPresent(LayerManager);
                    break;
                case SPFeatures.SPVariant.Pro:
                case SPFeatures.SPVariant.P6:
                    SPLayerDefs.EnsureSPPremLayersPresent(LayerManager, SPFeatures.Allow12Intercepts, SPFeatures.Allow24Intercepts);
                    break;
                default:
                    SPLayerDefs.EnsureSPProLayersPresent(LayerManager, SPFeatures.Allow24Intercepts);
                    break;
            }
        }

        /// <summary>
        /// Builds an in-memory zip with four entries (Header, BlastHeader, SPNETData and
        /// UIDefaults), all written in ShortFormat, and returns its bytes. Unlike DataFileSave, it
        /// writes no thumbnail, attachments or BLIS data. The zip is saved to a temporary file
        /// after each entry is added, then read back into a byte array, and the temporary file is
        /// deleted.
        /// </summary>
        public byte[] SaveFileShort()
        {
            string tempFile = Path.GetTempFileName();

            // Refreshes the header before writing, so the Header.Xml entry reflects the current
            // state.
            FileHeader.RefreshHeader();

            // The file format for SPNet is zip, so zip up the data and the XML and save as a single zip
            using (ZipFile z = new ZipFile())
            {
                MemoryStream rootStream = new MemoryStream();
                using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(rootStream, Encoding.UTF8))
                {
                    xmlWriter.ShortFormat = true;
                    xmlWriter.WriteRoot(FileHeader);
                    xmlWriter.Flush();
                    // Rewinds the stream so the zip reads the XML from its start rather than from
                    // the end where the writer left it.
                    rootStream.Position = 0;
                    z.AddEntry("Header.Xml", rootStream);
                    // DotNetZip reads stream entries when Save runs, so the save has to happen
                    // while the source stream is still open inside this block.
                    z.Save(tempFile);
                }

                MemoryStream rootStream2 = new MemoryStream();
                using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(rootStream2, Encoding.UTF8))
                {
                    xmlWriter.ShortFormat = true;
                    xmlWriter.WriteRoot(BlastHeader);
                    xmlWriter.Flush();
                    rootStream2.Position = 0;
                    z.AddEntry("BlastHeader.Xml", rootStream2);
                    z.Save(tempFile);
                }

                //instead of saving the file as a memory stream, we're saving the file to a temporary location in the computer so we dont need to convert the file into 
                //a memory stream
                string spnetDataFile = Path.GetTempFileName();
                // The main blast data goes to a temporary file on disk instead of a MemoryStream,
                // so the largest part is not held twice in memory.
                using (XmlExtendedWriter xmlSpNetWriter = new XmlExtendedWriter(spnetDataFile, Encoding.UTF8))
                {
                    xmlSpNetWriter.ShortFormat = true;
                    xmlSpNetWriter.WriteRoot(this);
                    xmlSpNetWriter.Flush();

                }
                using (FileStream fs = new FileStream(spnetDataFile, FileMode.Open))
                {
                    z.AddEntry("SPNETData.Xml", fs);
                    // Saved inside the using block because the FileStream is only read during
                    // Save. The data file can only be deleted after this stream is closed.
                    z.Save(tempFile);
                }
                File.Delete(spnetDataFile);
                MemoryStream uiStream = new MemoryStream();
                using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(uiStream, Encoding.UTF8))
                {
                    xmlWriter.ShortFormat = true;
                    xmlWriter.WriteRoot(UIDefaults);
                    xmlWriter.Flush();
                    uiStream.Position = 0;
                    z.AddEntry("UIDefaults.Xml", uiStream);
                    z.Save(tempFile);
                }
            }

            // Copies the finished temporary zip into a byte array before deleting the file, so the
            // caller receives the whole package.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (FileStream file = new FileStream(tempFile, FileMode.Open, FileAccess.Read))
                {
                    byte[] bytes = new byte[file.Length];
                    file.Read(bytes, 0, (int)file.Length);
                    memoryStream.Write(bytes, 0, (int)file.Length);
                }
                memoryStream.Position = 0;
                File.Delete(tempFile);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Returns false without writing when this is a recovery save and nothing has changed;
        /// otherwise returns true after writing every entry. The steps run in this order: header
        /// (with an optional JPEG thumbnail), blast header, blast data through a temporary file, UI
        /// defaults, the attachments index and each attachment stream, then the BLIS data.
        /// </summary>
        protected override bool DataFileSave(DataFileMgr mgr, bool recovery)
        {
            // Skips recovery saves of unchanged data so that autosave does not rewrite the same
            // content.
            if (!IsDirty && mgr.RecoverySave)
                return false;

            FileHeader.RefreshHeader();

            // The thumbnail is stored as JPEG bytes in the header before the header is serialized,
            // so it appears in Header.Xml. Without a thumbnail, the header keeps whatever value it
            // already had.
            if (mgr.Thumbnail != null)
            {
                MemoryStream thumb = new MemoryStream();
                mgr.Thumbnail.Save(thumb, ImageFormat.Jpeg);
                FileHeader.Thumbnail = thumb.ToArray();
            }

            MemoryStream headerStream = new MemoryStream();
            using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(headerStream, Encoding.UTF8))
            {
                xmlWriter.WriteRoot(FileHeader);
                xmlWriter.Flush();
                headerStream.Position = 0;
                mgr.SaveStream("Header.Xml", headerStream);
            }

            MemoryStream blastHeaderStream = new MemoryStream();
            using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(blastHeaderStream, Encoding.UTF8))
            {
                xmlWriter.WriteRoot(BlastHeader);
                xmlWriter.Flush();
                blastHeaderStream.Position = 0;
                mgr.SaveStream("BlastHeader.Xml", blastHeaderStream);
            }

            // The full blast XML is written to a temporary file and then passed to the manager as
            // a stream. The file is deleted once that stream has been closed.
            string tempFile = Path.GetTempFileName();
            {
                using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(tempFile, Encoding.UTF8))
                {
                    xmlWriter.WriteRoot(this);
                    xmlWriter.Flush();
                }

                using (FileStream fs = new FileStream(tempFile, FileMode.Open))
                {
                    mgr.SaveStream("SPNETData.Xml", fs);
                }
            }
            File.Delete(tempFile);


            MemoryStream uiStream = new MemoryStream();
            using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(uiStream, Encoding.UTF8))
            {
                xmlWriter.WriteRoot(UIDefaults);
                xmlWriter.Flush();
                uiStream.Position = 0;
                mgr.SaveStream("UIDefaults.Xml", uiStream);
            }

            MemoryStream fileAttachments = new MemoryStream();
            using (XmlExtendedWriter xmlWriter = new XmlExtendedWriter(fileAttachments, Encoding.UTF8))
            {
                xmlWriter.WriteRoot(FileAttachments);
                xmlWriter.Flush();
                fileAttachments.Position = 0;
                // The attachments index and each attachment's stream are stored under an
                // "Attachments\" prefix, with every file named by its attachment name.
                mgr.SaveStream(@"Attachments\Attachments.Xml", fileAttachments);
            }

            foreach (FileAttachmentStream fs in FileAttachments.GetFileStreams())
            {
                mgr.SaveStream(@"Attachments\" + fs.Name, fs.Stream);
            }



            // BLIS data is produced only for normal saves, not recovery saves. It is serialized
            // with the plain XmlSerializer under its own namespace rather than with
            // XmlExtendedWriter.
            if (!recovery)
            {
                var blisInterface = new SPBlisInterface();
                BlisBlastData blisBlastData = blisInterface.GetData(this);
                MemoryStream blisStream = new MemoryStream();
                using (StreamWriter tw = new StreamWriter(blisStream, Encoding.UTF8))
                {
                    var x = new XmlSerializer(blisBlastData.GetType(), "http://www.blastdata.example/namespaces/blis");
                    x.Serialize(tw, blisBlastData);
                    blisStream.Position = 0;
                    mgr.SaveStream("BlisData.Xml", blisStream);
                }
            }


            return true;
        }

        /// <summary>
        /// Returns the settings page control for a page name from GetSettingPageNames. Any other
        /// name yields null.
        /// </summary>
        public IModuleAppSettingsPage CreateSettingsPage(string name)
        {
            if (name == OPTION_PAGE_HEADER)
                return new Galmevo.SPCommon.Forms.ucProjectHeader();
            else if (name == OPTION_PAGE_COORDINATESYSTEM)
                return new Galmevo.SPCommon.Forms.ucSiteCoordinateSystem();

            return null;
        }

        /// <summary>
        /// Lists the two settings pages that CreateSettingsPage can build, and uses this blast as
        /// the data container for each.
        /// </summary>
        public ModuleAppSettingsItem[] GetSettingPageNames()
        {
            return new ModuleAppSettingsItem[] {
                new ModuleAppSettingsItem() { PageName = OPTION_PAGE_HEADER, DataContainer = this},
                new ModuleAppSettingsItem() { PageName = OPTION_PAGE_COORDINATESYSTEM, DataContainer = this}
            };
        }

        /// <summary>
        /// Converts a horizon number into a bit mask. Horizon 0, or any number at or above
        /// MAX_HORIZONS, returns ALL_HORIZONS_MASK. Other horizons map to bit (n-1): for example,
        /// horizon 1 gives 1, and horizon 3 gives 1 &lt;&lt; 2 = 4.
        /// </summary>
        public static int GetHorizonMask(int ihorizon)
        {
            if (ihorizon == 0)
                return ALL_HORIZONS_MASK;
            if (ihorizon < CDDefinitions.MAX_HORIZONS)
                return 1 << (ihorizon - 1);

            return ALL_HORIZONS_MASK;
        }

        /// <summary>
        /// Reads the file header from a file without opening the file. This is quicker than opening the file.
        /// </summary>
        public static FileHeader ReadFileHeader(string filename)
        {
            // Any failure to open or parse the zip is swallowed, so callers get null for
            // unreadable files as well as for files without a Header.Xml entry.
            try
            {
                using (ZipFile zipFile = ZipFile.Read(filename))
                {
                    var entry = zipFile["Header.Xml"];

                    if(entry == null)
                        return null;

                    MemoryStream rootStream = null;
                    if (entry != null)
                    {
                        using (rootStream = new MemoryStream())
                        {
                            entry.Extract(rootStream);
                            rootStream.Position = 0;
                            XmlExtendedReader xmlReader = new XmlExtendedReader(rootStream);
                            // Registers the header's assembly classes so that ReadRoot can resolve
                            // the serialized types.
                            xmlReader.AddAssemblyClasses(typeof(FileHeader).Assembly);
                            FileHeader fileHeader = (FileHeader)xmlReader.ReadRoot();
                            xmlReader.Close();
                            return fileHeader;
                        }
                    }
                }
            }
            catch 
            {
            }
            return null;
        }

        /// <summary>
        /// Works like ReadFileHeader but reads the BlastHeader.Xml entry, and likewise returns null
        /// on a missing entry or on any exception.
        /// </summary>
        public static BlastHeader ReadBlastHeader(string filename)
        {
            try
            {
                using (ZipFile zipFile = ZipFile.Read(filename))
                {
                    var entry = zipFile["BlastHeader.Xml"];

                    if (entry == null)
                        return null;

                    MemoryStream rootStream = null;
                    if (entry != null)
                    {
                        using (rootStream = new MemoryStream())
                        {
                            entry.Extract(rootStream);
                            rootStream.Position = 0;
                            XmlExtendedReader xmlReader = new XmlExtendedReader(rootStream);
                            xmlReader.AddAssemblyClasses(typeof(BlastHeader).Assembly);
                            BlastHeader fileHeader = (BlastHeader)xmlReader.ReadRoot();
                            xmlReader.Close();
                            return fileHeader;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Prints in two passes over entities on visible layers. Entities whose PrintFirst is true
        /// are drawn first, so later entities print over them. An exception from one entity is
        /// logged with its type and message and then skipped, so the rest of the print continues.
        /// </summary>
        public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
        {
            IEnumerable<BaseEntity> entities = Entities().Where(x => x.Layer.Visible && x.PrintFirst());

            foreach (BaseEntity entity in entities)
            {
                try
                {
                    entity.PrintRender(gr, rect, viewport, screenPrint);
                }
                catch (Exception x)
                {
                    AppUtils.LogDebug("Exception in PrintRender: " + entity.GetType().ToString());
                    AppUtils.LogDebug(x.Message);
                }
            }

            entities = Entities().Where(x => x.Layer.Visible && !x.PrintFirst());

            foreach (BaseEntity entity in entities)
            {
                try
                {
                    entity.PrintRender(gr, rect, viewport, screenPrint);
                }
                catch (Exception x)
                {
                    AppUtils.LogDebug("Exception in PrintRender: " + entity.GetType().ToString());
                    AppUtils.LogDebug(x.Message);
                }
            }
        }

        /// <summary>
        /// Does nothing unless at least one hole is selected. If the dialog is confirmed, the
        /// chosen intercept value is applied to every selected hole and the views refresh;
        /// cancelling changes nothing.
        /// </summary>
        public void SetTopIntercept()
        {
            if (Selected().OfType<SPHole>().Count() == 0)
                return;
            int interceptval;
            if (Forms.frmSetTopIntercept.Execute(AppUtils.MainForm, out interceptval))
            {
                foreach (SPHole hole in Selected().OfType<SPHole>())
                {
                    hole.SetTopIntercept(interceptval);
                }
                RefreshViews(false);
            }
        }

        /// <summary>
        /// Same flow as SetTopIntercept, but the confirmed dialog value is applied as the horizon
        /// of each selected hole.
        /// </summary>
        public void SetHorizon()
        {
            if (Selected().OfType<SPHole>().Count() == 0)
                return;

            int horizonval;
            if (Forms.frmSetHorizon.Execute(AppUtils.MainForm, out horizonval))
            {
                foreach (SPHole hole in Selected().OfType<SPHole>())
                {
                    hole.SetHorizon(horizonval);
                }
                RefreshViews(false);
            }

        }

        /// <summary>
        /// Adds a point at the midpoint of each selected normal polyline that has exactly two
        /// vertices. For example, ends at (0,0,0) and (10,4,2) give a point at (5,2,1). If no such
        /// lines are selected, it shows a message and changes nothing.
        /// </summary>
        public void CreateMidpoints()
        {
            List<PolylineClass> selLines = Selected().OfType<PolylineClass>().
                Where(x => x.PolylineType == PolylineClassType.ptNormal && x.Count == 2).ToList();

            if (selLines.Count == 0)
            {
                XtraMessageBox.Show(StrResources.stBatterNothingToDo);
                return;
            }

            ILayer targetLayer = LayerManager.DefaultLayer;
            // The default layer is made visible so the new points show immediately.
            targetLayer.Visible = true;

            // All new points share one undo transaction, so a single undo removes them all.
            UndoManager.BeginTransaction(StrResources.stUndoCreateCentreOfGravity);

            foreach (PolylineClass polyLine in selLines)
            {
                PointClass newPoint = new PointClass(0.5 * (polyLine.CoordsList[0] + polyLine.CoordsList[1]), targetLayer);
                AddEntity(newPoint, false);
                UndoManager.MarkForAddUndo(newPoint);
                newPoint.InvalidateDisplay();
            }

            UndoManager.CommitTransaction();

            RefreshViews(false);

        }

        /// <summary>
        /// Writes surfaces in the text TIN layout shown in the comment at the end of this method,
        /// and overwrites the file. A non-null surface exports only that surface; null exports all
        /// selected surfaces. With no surfaces, the file contains only the "TIN" line.
        /// </summary>
        public void ExportTINSurface(SPSurfaceClass surface, string filename)
        {
            List<SPSurfaceClass> surflist = new List<SPSurfaceClass>();
            if (surface != null)
                surflist.Add(surface);
            else
                surflist = Selected().OfType<SPSurfaceClass>().ToList();

            using (StreamWriter sw = new StreamWriter(filename, false))
            {
                sw.WriteLine("TIN");

                //loop over surfaces
                foreach (SPSurfaceClass surf in surflist)
                {
                    sw.WriteLine("BEGT");

                    // name etc
                    string tname = surf.IDString;
                    // Falls back to the layer name when the surface has no ID string.
                    if (String.IsNullOrEmpty(tname))
                        tname = surf.Layer.Name;
                    sw.WriteLine("TNAM " + tname);
                    sw.WriteLine(
                    String.Format("TCOL {0} {1} {2}", surf.Layer.LayerColor.R,
                    surf.Layer.LayerColor.G, surf.Layer.LayerColor.B));


                    // vertices
                    sw.WriteLine(String.Format("VERT {0}",
                        ((BaseDelaunay)surf.Delaunay).NumPoints));

                    // Vertex coordinates are written with two decimals, in the order the Delaunay
                    // point list holds them.
                    for (int j = 0; j < ((BaseDelaunay)surf.Delaunay).NumPoints; j++)
                    {
                        sw.WriteLine(String.Format("{0:F2}  {1:F2} {2:F2}",
                        ((T3DVector)((BaseDelaunay)surf.Delaunay).GetPt(j)).X,
                        ((T3DVector)((BaseDelaunay)surf.Delaunay).GetPt(j)).Y,
                        ((T3DVector)((BaseDelaunay)surf.Delaunay).GetPt(j)).Z));
                    }

                    // triangles

                    sw.WriteLine("TRI " + (((BaseDelaunay)surf.Delaunay).NumValidTri).ToString());

                    foreach (DelTriangle aTriddle in ((BaseDelaunay)surf.Delaunay).Triangles)
                    {
                        if (((BaseTriangle)aTriddle).IsValid())
                        {
                            // Vertex indices are zero-based internally and written one-based. For
                            // example, an internal triangle (0, 1, 2) becomes "1 2 3".
                            sw.WriteLine(String.Format("{0} {1} {2}",
                            ((BaseTriangle)aTriddle).GetV(1) + 1,
                            ((BaseTriangle)aTriddle).GetV(2) + 1,
                            ((BaseTriangle)aTriddle).GetV(3) + 1));
                        }
                    }

                    sw.WriteLine("ENDT");
                }
            }
            return;
            /*
             TIN
             BEGT
             TNAM xxxxxx
             TCOL <r> <g> <b>
             VERT  <number_of_points>
             nnnn.nn nnnn.nn nnn.nn            - list of points
             ....
             TRI <number_of_triangles>
             nn nn nn                          - list of triangles
             ....
             ENDT
             BEGT
             .....
             .....
             ENDT            
             */
        }

        /// <summary>
        /// Adds a point at the 2D polygon centroid of every polyline, or only of the selected ones
        /// when all is false, on the layer with ID 1. Every polyline type counts, not only
        /// polygons.
        /// </summary>
        public void AddCentreOfGravity(bool all)
        {
            UndoManager.BeginTransaction(StrResources.stUndoCreateCentreOfGravity);
            ILayer targetLayer = LayerManager.LayerByID(1);
            List<PointClass> newPoints = new List<PointClass>();
            foreach (BaseEntity ent in Entities())
            {
                if (ent is PolylineClass)
                {
                    if (all || ent.Selected)
                    {
                        T3DVector c = EVGeometricAlgor.Get2DPolygonCentroid((ent as PolylineClass).CoordsList);
                        newPoints.Add(new PointClass(c, targetLayer));
                    }
                }
            }

            // If no points were produced, the transaction is aborted so that no empty undo step is
            // recorded.
            if (newPoints.Count > 0)
            {
                foreach (var pt in newPoints)
                {
                    AddEntity(pt, false);
                    UndoManager.MarkForAddUndo(pt);
                    pt.InvalidateDisplay();
                }
                UndoManager.CommitTransaction();
                RefreshViews(false);
            }
            else
                UndoManager.AbortTransaction();
        }


        /// <summary>
        /// Finds where segment p1-p2 crosses each edge of aPoly, including the closing edge from
        /// the last vertex back to the first. Results go into ResultCol, which is cleared first and
        /// kept sorted by Mu, the fraction along p1-p2. For example, p1=(0,0), p2=(10,0) and edge
        /// (5,-1)-(5,1) give Denom=20, mu1=0.5 and mu2=0.5, so the result is the point (5,0) with
        /// Mu 0.5.
        /// </summary>
        private void CountIntersectionsLineToPolygon(T3DVector p1, T3DVector p2, List<T3DVector> aPoly, List<EVGeometricAlgor.T4DVector> ResultCol)
        {
            ResultCol.Clear();

            for (int i = 0; i < aPoly.Count; i++)
            {
                T3DVector vect11 = aPoly[i];
                T3DVector vect12 = aPoly[(i + 1) % aPoly.Count];

                double Denom = (vect12.Y - vect11.Y) * (p2.X - p1.X) -
                              (vect12.X - vect11.X) * (p2.Y - p1.Y);

                // A near-zero denominator means the segment and the edge are parallel or
                // collinear, so that edge is skipped.
                if (Math.Abs(Denom) < 0.000001)
                    continue;

                double mu1 = ((vect12.X - vect11.X) * (p1.Y - vect11.Y) - (vect12.Y - vect11.Y) * (p1.X - vect11.X)) / Denom;
                double mu2 = ((p2.X - p1.X) * (p1.Y - vect11.Y) - (p2.Y - p1.Y) * (p1.X - vect11.X)) / Denom;
                // mu1 is the position along p1-p2 and mu2 the position along the edge. Both must
                // lie in [0,1] for the two segments to actually cross.
                if (mu1 < 0 || mu1 > 1 || mu2 < 0 || mu2 > 1)
                    continue; // there's no intersection!

                // Z is interpolated with mu1, so the result lies on the 3D line p1-p2.
                EVGeometricAlgor.T4DVector ResultPoint = new EVGeometricAlgor.T4DVector(p1.X + mu1 * (p2.X - p1.X), p1.Y + mu1 * (p2.Y - p1.Y), p1.Z + mu1 * (p2.Z - p1.Z));
                ResultPoint.Mu = mu1;

                // sort in along line order
                int iAtPos = 0;
                bool bInsert = false;
                // This insertion keeps ResultCol in order from p1 towards p2. An equal Mu is
                // placed after the existing entries, because the test is strictly less-than.
                while (!bInsert && iAtPos < ResultCol.Count)
                {
                    if (mu1 < ResultCol[iAtPos].Mu)
                        bInsert = true;
                    else
                        iAtPos++;
                }

                if (bInsert)
                    ResultCol.Insert(iAtPos, ResultPoint);
                else
                    ResultCol.Add(ResultPoint);
            }
        }

        /// <summary>
        /// Overwrites filename with one "x, y, z" line per point, each value written with three
        /// decimals.
        /// </summary>
        private static void DumpPointList(IEnumerable<T3DVector> pts, String filename)
        {
            List<String> saved = new List<string>();
            foreach (var pt in pts)
                saved.Add(String.Format("{0:f3}, {1:f3}, {2:f3}", pt.X, pt.Y, pt.Z));
            System.IO.File.WriteAllLines(filename, saved.ToArray());
        }

        /// <summary>
        /// Clips a polyline against a polygon that is already in Trans space. The polyline is
        /// transformed into that space, clipped, and each resulting piece becomes a new normal
        /// polyline mapped back with Trans.Invert. This method opens no undo transaction of its
        /// own.
        /// </summary>
        private void ClipPolyLineToPolygon(PolylineClass aPolyLine, List<T3DVector> transPolygon, T3DBaseViewTrans Trans)
        {
            List<T3DVector> temp = new List<T3DVector>();

            foreach (var pt in aPolyLine.CoordsList)
                temp.Add(Trans.Transform(pt));

            var clippedToBoundary =
                Galmevo.EVLibrary.Clipper.ClipperInterface.IntersectPolygonPolyline(transPolygon, temp,
                aPolyLine.PolylineType == PolylineClassType.ptPolygon, false);

            // Results go to layer ID 71 in group 1, which EnsureLayerExists provides, when that
            // group exists; otherwise they go to the default layer.
            ILayerGroup grp = LayerManager.GroupByID(1);
            ILayer ptsLayer = grp != null ?
                LayerManager.EnsureLayerExists(grp.ID, 71, StrResources.stLayerConverted, Color.Blue) :
                LayerManager.DefaultLayer;

            foreach (var segment in clippedToBoundary)
            {

                PolylineClass newPolyLine = new PolylineClass(PolylineClassType.ptNormal, ptsLayer);
                foreach (var pt in segment)
                    newPolyLine.CoordsList.Add(Trans.Invert(pt));

                AddEntity(newPolyLine, false);
                UndoManager.MarkForAddUndo(newPolyLine);
                newPolyLine.InvalidateDisplay();
            }


            // Layer properties are invalidated because a new layer may have been created for the
            // clipped lines.
            Invalidate(SPInvalidationSet.INVLD_LAYERPROPS);

        }

    }
}
