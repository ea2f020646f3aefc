// Galmevo.SPCommon: the profile workbox window (the selected hole's profile) and the profile image helpers the print managers use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.Utils;
using Adapa.WinForms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Printing;

namespace Galmevo.SPCommon
{
	public partial class frmProfileToolWorkbox
	{
		private PanelControl panelProfile;
		private RadioGroup radioOrientation;
		private SPHole _Hole;

		public frmProfileToolWorkbox()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			panelProfile = new PanelControl();
			radioOrientation = new RadioGroup();
			((System.ComponentModel.ISupportInitialize)radioOrientation.Properties).BeginInit();
			SuspendLayout();
			panelProfile.Dock = DockStyle.Fill;
			panelProfile.Name = "panelProfile";
			panelProfile.Paint += panelProfile_Paint;
			panelProfile.Resize += (s, e) => panelProfile.Invalidate();
			radioOrientation.Dock = DockStyle.Top;
			radioOrientation.Height = 30;
			radioOrientation.Name = "radioOrientation";
			radioOrientation.Properties.Columns = 3;
			foreach (ProfileViewOrientation o in Enum.GetValues(typeof(ProfileViewOrientation)))
				radioOrientation.Properties.Items.Add(new RadioGroupItem(o, o.ToString()));
			radioOrientation.SelectedIndex = 0;
			radioOrientation.SelectedIndexChanged += (s, e) => panelProfile.Invalidate();
			ClientSize = new Size(420, 560);
			Controls.Add(panelProfile);
			Controls.Add(radioOrientation);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			Name = "frmProfileToolWorkbox";
			ShowInTaskbar = false;
			Text = Properties.StrResources.stProfileLayerGroup;
			Load += (s, e) => { NotificationMgr.RegisterObserver(this); ShowSelectedHole(); };
			FormClosed += (s, e) => NotificationMgr.UnRegisterObserver(this);
			((System.ComponentModel.ISupportInitialize)radioOrientation.Properties).EndInit();
			ResumeLayout(false);
		}

		/// <summary>Follows the selection: the first selected hole of the current blast is shown.</summary>
		public void Notification(NotificationMessage anObject)
		{
			if (anObject is NotificationSelectionChanged)
				ShowSelectedHole();
		}

		private void ShowSelectedHole()
		{
			_Hole = (BlastContext.Context as SPBlast)?.Selected().OfType<SPHole>().FirstOrDefault();
			Text = _Hole == null ? Properties.StrResources.stProfileLayerGroup : Properties.StrResources.stProfileLayerGroup + ": " + _Hole.HoleID;
			panelProfile.Invalidate();
		}

		/// <summary>The hole's profile, scaled to fill 90% of the panel in the chosen orientation.</summary>
		private void panelProfile_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.Clear(Color.White);
			if (_Hole == null || panelProfile.Width < 2 || panelProfile.Height < 2)
				return;
			var orientation = (ProfileViewOrientation)Math.Max(0, radioOrientation.SelectedIndex);
			var owner = ProfileImageOwner(_Hole, new Set<ProfilePrintOptions>(), BurdenValRec.BurdenType.Perpendicular, null, true);
			double scale = FitScale(_Hole, orientation, panelProfile.Width, panelProfile.Height);
			var viewport = ProfileImageViewport(_Hole, panelProfile.Width, panelProfile.Height, scale, 3.0, false, orientation);
			owner.PrintRender(e.Graphics, new Rectangle(0, 0, panelProfile.Width, panelProfile.Height), viewport, 1f);
		}

		#region Profile images

		/// <summary>
		/// Draws the hole's profile (perpendicular burdens) into a width x height image at the print
		/// scale (pixels per metre) on a white background.
		/// </summary>
		public static void ProfileImage(Graphics gr, SPHole hole, int width, int height, Set<ProfilePrintOptions> options, double printScale, double textSize, bool blackAndWhite, bool showGrid)
		{
			gr.Clear(Color.White);
			var owner = ProfileImageOwner(hole, options, BurdenValRec.BurdenType.Perpendicular, null, showGrid);
			var viewport = ProfileImageViewport(hole, width, height, printScale, textSize, blackAndWhite, ProfileViewOrientation.Profile);
			owner.PrintRender(gr, new Rectangle(0, 0, width, height), viewport, 1f);
		}

		/// <summary>
		/// The entities of a hole's profile in world coordinates, each on its workbox layer: design
		/// and surveyed tracks, the face profiles (calculated and edited), the charge columns, the
		/// grade and stemming lines, the largest and smallest burdens and the burden markers (the
		/// exceedances, or every burden row with BurdenAllDepths). ThreeD burdens use the 3D
		/// distance to the face. The grid is centred on the collar when asked for.
		/// </summary>
		public static ProfileWorkboxEntityOwner ProfileImageOwner(SPHole hole, Set<ProfilePrintOptions> options, BurdenValRec.BurdenType burdenType, string title, bool showGrid)
		{
			var owner = new ProfileWorkboxEntityOwner
			{
				_PrintTitle = title,
				_BurdenDisplayMode = burdenType,
				_GridOrigin = showGrid ? new T3DVector(hole.Coords) : null,
			};
			T3DVector s = SliceVector(hole);

			if (hole.DesignCoords != null && hole.DesignToe != null)
				AddLine(owner, ProfileWorkboxEntityOwner.LAYER_DESIGN_TRACK, hole.DesignCoords, hole.DesignToe);
			else
				AddLine(owner, ProfileWorkboxEntityOwner.LAYER_DESIGN_TRACK, hole.Coords, hole.ToePt);
			if (hole.HasBoretrakData())
				AddLine(owner, ProfileWorkboxEntityOwner.LAYER_DEVIATION_TRACK, new[] { hole.Coords }.Concat(hole.Boretrack.TrakPolyline).ToArray());

			AddProfile(owner, hole.BaseProfile, false);
			AddProfile(owner, hole.DevProfile, true);

			// Charge columns down the hole.
			foreach (HoleLoadingDeck deck in hole.FinalLoading.Decks)
				AddLine(owner, deck.IsStemming ? ProfileWorkboxEntityOwner.LAYER_STEMMING_CHARGE : ProfileWorkboxEntityOwner.LAYER_EXPLOSIVE_CHARGE,
					hole.GetPointDownHole(deck.DeckStart, true), hole.GetPointDownHole(deck.DeckEnd, true));

			// Grade and stemming lines run along the slice direction, as far as the design maximum
			// burden (at least 5 m) in front of the hole.
			double reach = Math.Max(5.0, hole.GetDesignData().MaxBurden);
			T3DVector grade = hole.GradePt;
			if (grade != null)
				AddLine(owner, ProfileWorkboxEntityOwner.LAYER_GRADE, grade - s * reach * 0.25, grade + s * reach);
			double stemming = hole.StemmingDepth() == 0 ? hole.GetDesignData().Stemming : hole.StemmingDepth();
			if (stemming > 0)
			{
				T3DVector p = hole.GetPointDownHole(stemming, true);
				AddLine(owner, ProfileWorkboxEntityOwner.LAYER_STEMMING, p - s * reach * 0.25, p + s * reach);
			}

			SPProfile profile = hole.DevProfile ?? hole.BaseProfile;
			if (profile != null)
			{
				double benchHeight = hole.Coords.Z - (grade?.Z ?? hole.ToePt.Z);
				double maxBurden, maxDepth, minBurden, minDepth;
				if (burdenType == BurdenValRec.BurdenType.ThreeD)
					SetAbsoluteMaxMinValues(hole, out maxBurden, out maxDepth, out minBurden, out minDepth, stemming, benchHeight);
				else
					profile.SetMaxMinValues(out maxBurden, out maxDepth, out minBurden, out minDepth, stemming, benchHeight);
				if (maxBurden > 0)
					AddBurden(owner, ProfileWorkboxEntityOwner.LAYER_MAXMIN_BURDEN, hole, s, maxDepth, maxBurden);
				if (minBurden > 0)
					AddBurden(owner, ProfileWorkboxEntityOwner.LAYER_MAXMIN_BURDEN, hole, s, minDepth, minBurden);

				if (options != null && options.Contains(ProfilePrintOptions.BurdenAllDepths))
				{
					double minAllowed = hole.GetDesignData().MinBurden;
					foreach (BurdenValRec r in profile.EditVertBurdenArray)
					{
						double b = burdenType == BurdenValRec.BurdenType.ThreeD ? r.AbsVertMinDist : r.Burden;
						if (b == SPProfile.NO_VALUE || b <= 0)
							continue;
						// Burdens under the design minimum go on the light burden layer.
						AddBurden(owner, minAllowed > 0 && b < minAllowed ? ProfileWorkboxEntityOwner.LAYER_LIGHT_BURDENS : ProfileWorkboxEntityOwner.LAYER_BURDEN_MARKERS, hole, s, r.Dist, b);
					}
				}
				else
				{
					foreach (BurdenExceedanceRec rec in profile.BurdenExceedance)
					{
						var p = new PointClass(new T3DVector(rec.BurdenPoint), owner.LayerManager.LayerByID(ProfileWorkboxEntityOwner.LAYER_LIGHT_BURDENS));
						p.DisplayText = string.Format("{0:f1}@{1:f1}", rec.BurdenX, rec.DepthX);
						owner.AddEntity(p, true);
					}
				}
			}
			return owner;
		}

		/// <summary>
		/// The viewport of a profile image: world points are turned so the chosen view's horizontal
		/// axis is the viewport's Y and its vertical axis Z (along the slice direction and up for the
		/// profile; across it and up for the face; along it and across for the horizontal slice),
		/// and the middle of the hole's profile goes to the centre of the image.
		/// </summary>
		public static ProfilePrintScaleViewport ProfileImageViewport(SPHole hole, float width, float height, double printScale, double textSize, bool blackAndWhite, ProfileViewOrientation orientation)
		{
			T3DTransform transform = ViewTransform(hole, orientation);
			var ext = new T3DRectPrism();
			foreach (T3DVector p in ProfilePoints(hole))
				ext.Include(transform.Transform(p));
			if (ext.MinPt != null && ext.MaxPt != null)
			{
				T3DVector mid = T3DVector.FindIntermediate(ext.MinPt, ext.MaxPt, 0.5);
				transform.Translate(0, -mid.Y, -mid.Z);
			}
			transform.ReadyToUse();
			return new ProfilePrintScaleViewport(Convert.ToInt32(width), Convert.ToInt32(height), transform, printScale, textSize, blackAndWhite);
		}

		/// <summary>
		/// Like SPProfile.SetMaxMinValues but on the 3D distance from the hole to the face: the
		/// largest and smallest of the hole's profile (deviation profile first) below the stemming
		/// and within the bench height, with their depths. All 0 without a profile or a distance.
		/// </summary>
		public static void SetAbsoluteMaxMinValues(SPHole hole, out double maxBurden, out double maxDepth, out double minBurden, out double minDepth, double stemming, double benchHeight)
		{
			maxBurden = maxDepth = minBurden = minDepth = 0;
			SPProfile profile = hole.DevProfile ?? hole.BaseProfile;
			if (profile == null)
				return;
			bool any = false;
			foreach (BurdenValRec r in profile.EditVertBurdenArray)
			{
				if (r.AbsVertMinDist == SPProfile.NO_VALUE || r.Dist < stemming)
					continue;
				if (hole.Coords.Z - hole.GetPointDownHole(r.Dist, true).Z > benchHeight + 1e-6)
					continue;
				if (!any || r.AbsVertMinDist > maxBurden) { maxBurden = r.AbsVertMinDist; maxDepth = r.Dist; }
				if (!any || r.AbsVertMinDist < minBurden) { minBurden = r.AbsVertMinDist; minDepth = r.Dist; }
				any = true;
			}
		}

		/// <summary>Pixels per metre that fit the hole's profile into 90% of width x height.</summary>
		private static double FitScale(SPHole hole, ProfileViewOrientation orientation, int width, int height)
		{
			T3DTransform transform = ViewTransform(hole, orientation);
			double minY = double.MaxValue, maxY = double.MinValue, minZ = double.MaxValue, maxZ = double.MinValue;
			foreach (T3DVector p in ProfilePoints(hole).Select(transform.Transform))
			{
				minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
				minZ = Math.Min(minZ, p.Z); maxZ = Math.Max(maxZ, p.Z);
			}
			double w = Math.Max(1.0, maxY - minY), h = Math.Max(1.0, maxZ - minZ);
			return Math.Min(width / w, height / h) * 0.9;
		}

		/// <summary>Collar to the origin, the slice direction to +Y, then the chosen view's axes onto Y (across) and Z (up).</summary>
		private static T3DTransform ViewTransform(SPHole hole, ProfileViewOrientation orientation)
		{
			var t = new T3DTransform();
			t.Translate(-hole.Coords.X, -hole.Coords.Y, -hole.Coords.Z);
			t.RotateAboutZ(hole.SliceDir);
			if (orientation == ProfileViewOrientation.Face)
				t.RotateAboutZ(Math.PI / 2);
			else if (orientation == ProfileViewOrientation.Horizontal)
				t.RotateAboutY(-Math.PI / 2);
			return t;
		}

		/// <summary>The points the profile view must show: the hole's tracks and its face profiles.</summary>
		private static IEnumerable<T3DVector> ProfilePoints(SPHole hole)
		{
			yield return hole.Coords;
			yield return hole.ToePt;
			if (hole.DesignCoords != null) yield return hole.DesignCoords;
			if (hole.DesignToe != null) yield return hole.DesignToe;
			if (hole.HasBoretrakData())
				foreach (T3DVector p in hole.Boretrack.TrakPolyline)
					yield return p;
			foreach (SPProfile profile in new[] { hole.BaseProfile, hole.DevProfile })
			{
				if (profile == null)
					continue;
				foreach (T3DVector p in (profile.VertProfile ?? new List<T3DVector>()).Concat(profile.EditVertProfile ?? new List<T3DVector>()))
					yield return p;
			}
		}

		private static T3DVector SliceVector(SPHole hole)
		{
			return new T3DVector(Math.Sin(hole.SliceDir), Math.Cos(hole.SliceDir), 0);
		}

		private static void AddLine(ProfileWorkboxEntityOwner owner, int layerID, params T3DVector[] points)
		{
			if (points.Length < 2 || points.Any(p => p == null))
				return;
			var line = new PolylineClass(PolylineClassType.Polyline, owner.LayerManager.LayerByID(layerID));
			line.CoordsList.AddRange(points.Select(p => new T3DVector(p)));
			owner.AddEntity(line, true);
		}

		/// <summary>The calculated face profile (fixed) and the edited one (editable, written back to the hole's profile).</summary>
		private static void AddProfile(ProfileWorkboxEntityOwner owner, SPProfile profile, bool isDev)
		{
			if (profile == null)
				return;
			if (profile.VertProfile != null)
				AddLine(owner, isDev ? ProfileWorkboxEntityOwner.LAYER_FIX_DEV_PROFILE : ProfileWorkboxEntityOwner.LAYER_FIX_DESIGN_PROFILE, profile.VertProfile.ToArray());
			if (profile.EditVertProfile != null && profile.EditVertProfile.Count > 1)
			{
				var line = new SPProfilePolylineClass
				{
					Profile = profile,
					IsDevProfile = isDev,
					Layer = owner.LayerManager.LayerByID(isDev ? ProfileWorkboxEntityOwner.LAYER_EDIT_DEV_PROFILE : ProfileWorkboxEntityOwner.LAYER_EDIT_DESIGN_PROFILE),
				};
				line.CoordsList.AddRange(profile.EditVertProfile.Select(p => new T3DVector(p)));
				owner.AddEntity(line, true);
			}
		}

		/// <summary>A burden line from the hole at depth, burden metres along the slice direction, labelled "burden@depth".</summary>
		private static void AddBurden(ProfileWorkboxEntityOwner owner, int layerID, SPHole hole, T3DVector s, double depth, double burden)
		{
			T3DVector from = hole.GetPointDownHole(depth, true);
			T3DVector to = from + s * burden;
			AddLine(owner, layerID, from, to);
			var label = new PointClass(to, owner.LayerManager.LayerByID(layerID));
			label.DisplayText = string.Format("{0:f1}@{1:f1}", burden, depth);
			owner.AddEntity(label, true);
		}

		#endregion
	}
}
