// Galmevo.CommonDesign: the loading editor dialogs (decks and initiation points of a hole's design or actual loading).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;

namespace Galmevo.CommonDesign
{
	/// <summary>
	/// Edits a copy of a hole's loading in two grids (decks: product and length; initiation points:
	/// detonator, depth, primer and count). OK writes it back to the hole, and to the other holes
	/// being edited fitted to each of them.
	/// </summary>
	public class frmEditLoadingDlg : XtraForm
	{
		/// <summary>
		/// Every edit goes into this clone; the hole's own loading is written only by Apply after
		/// OK, so Cancel leaves it as it was.
		/// </summary>
		protected readonly HoleLoading _Work;
		protected readonly DataGridView _DeckGrid = MakeGrid();
		protected readonly DataGridView _InitGrid = MakeGrid();
		/// <summary>
		/// Upper bound on the summed deck lengths in ReadGrids; AddDeck fills the gap between it
		/// and the loaded length.
		/// </summary>
		private readonly double _HoleLength;
		/// <summary>The initiation points are edited too.</summary>
		protected bool _EditInits = true;
		/// <summary>
		/// Keyed by PackName, so two products with the same PackName leave only the later one. The
		/// combo cells hold these names and Product maps them back.
		/// </summary>
		private readonly Dictionary<string, ExplResource> _Products = new Dictionary<string, ExplResource>();
		/// <summary>
		/// Only selectors whose first item is neither surface-only nor sold by length are listed. A
		/// point whose detonator is not here shows an empty cell, and ReadGrids then gives it no
		/// selector.
		/// </summary>
		private readonly Dictionary<string, RMISSelector> _Detonators = new Dictionary<string, RMISSelector>();

		protected frmEditLoadingDlg(HoleLoading loading, double holeLength, string caption)
		{
			// Cloning keeps the dialog from touching the caller's loading until Apply.
			_Work = (HoleLoading)loading.Clone();
			_HoleLength = holeLength;
			Text = caption;
			Size = new Size(640, 520);
			StartPosition = FormStartPosition.CenterParent;
			RMResourceMgr res = LoadingResources.Current;

			// Cells hold the names shown; the names lead back to the products.
			foreach (ExplResource e in res.Explosives)
				_Products[e.PackName] = e;
			foreach (RMISSelector sel in res.Selectors.Where(x => !x[0].SurfaceOnly && !x[0].SoldByLength()))
				_Detonators[sel.Name] = sel;
			var product = new DataGridViewComboBoxColumn { HeaderText = "Product", Width = 240 };
			// The deck column lists non-primers and the primer column lists primers; Listed adds a
			// missing product to whichever column its Primer flag picks.
			product.Items.AddRange(_Products.Values.Where(x => !x.Primer).Select(x => x.PackName).ToArray());
			_DeckGrid.Columns.Add(product);
			_DeckGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Length (m)", Width = 90 });
			_DeckGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Mass (kg)", Width = 90, ReadOnly = true });

			var det = new DataGridViewComboBoxColumn { HeaderText = "Detonator", Width = 200 };
			// The empty first item means "none": its lookup fails in ReadGrids, so the point gets
			// a null selector.
			det.Items.Add("");
			det.Items.AddRange(_Detonators.Keys.ToArray());
			var primer = new DataGridViewComboBoxColumn { HeaderText = "Primer", Width = 150 };
			primer.Items.Add("");
			primer.Items.AddRange(_Products.Values.Where(x => x.Primer).Select(x => x.PackName).ToArray());
			_InitGrid.Columns.Add(det);
			_InitGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Depth (m)", Width = 80 });
			_InitGrid.Columns.Add(primer);
			_InitGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Count", Width = 50 });

			// OK does not close the form on its own: the click sets DialogResult.OK only when
			// ReadGrids accepts every row, so a bad cell keeps the dialog open behind the warning.
			var btnOK = new SimpleButton { Text = "OK", DialogResult = DialogResult.None, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var btnCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			btnOK.Click += (s, e) => { if (ReadGrids()) DialogResult = DialogResult.OK; };
			AcceptButton = btnOK;
			CancelButton = btnCancel;

			// Five rows: deck grid (55%), its buttons, initiation grid (45%), its buttons, then OK
			// and Cancel.
			var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5 };
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.Controls.Add(_DeckGrid, 0, 0);
			layout.Controls.Add(Buttons(("Add deck", AddDeck), ("Delete deck", () => DeleteRow(_DeckGrid))), 0, 1);
			layout.Controls.Add(_InitGrid, 0, 2);
			layout.Controls.Add(Buttons(("Add initiation point", AddInit), ("Delete initiation point", () => DeleteRow(_InitGrid))), 0, 3);
			var bottom = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
			bottom.Controls.Add(btnCancel);
			bottom.Controls.Add(btnOK);
			layout.Controls.Add(bottom, 0, 4);
			Controls.Add(layout);
			// Runs last because Listed may add items to the combo columns, which must already
			// exist.
			FillGrids();
		}

		private static DataGridView MakeGrid() => new DataGridView
		{
			Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect
		};

		private static FlowLayoutPanel Buttons(params (string text, Action action)[] buttons)
		{
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
			foreach (var b in buttons)
			{
				var btn = new SimpleButton { Text = b.text, AutoSize = true };
				btn.Click += (s, e) => b.action();
				panel.Controls.Add(btn);
			}
			return panel;
		}

		/// <summary>
		/// Up to three decimals in the current culture, e.g. 1.23456 gives "1.235" and 2.5 gives
		/// "2.5"; TryNum parses with the same culture so cells read back.
		/// </summary>
		private static string Num(double v) => v.ToString("0.###", CultureInfo.CurrentCulture);

		/// <summary>
		/// Rows follow the list order of _Work, which ReadGrids relies on to pair each row with the
		/// old deck or point at the same index.
		/// </summary>
		private void FillGrids()
		{
			_Work.UpdatePositions();
			_DeckGrid.Rows.Clear();
			foreach (HoleLoadingDeck d in _Work.Decks)
				_DeckGrid.Rows.Add(Listed(d.Explosive), Num(d.Length), d.IsNonExplosive ? "" : Num(d.Weight));
			_InitGrid.Rows.Clear();
			foreach (InitiationPoint ip in _Work.InitPoints)
				_InitGrid.Rows.Add(ip.Selector != null && _Detonators.ContainsKey(ip.Selector.Name) ? ip.Selector.Name : "", Num(ip.Depth), Listed(ip.Primer) ?? "", ip.PrimerCount.ToString());
		}

		/// <summary>The name a product is listed by, adding products of the loading the lists lack.</summary>
		private string Listed(ExplResource e)
		{
			// Null gives an empty deck cell; initiation rows turn it into "" themselves.
			if (e == null)
				return null;
			// A combo cell whose value is not among its items raises DataError, so products found
			// in the loading but missing from the resources are added first.
			if (!_Products.ContainsKey(e.PackName))
			{
				_Products[e.PackName] = e;
				var col = (DataGridViewComboBoxColumn)(e.Primer ? _InitGrid.Columns[2] : _DeckGrid.Columns[0]);
				col.Items.Add(e.PackName);
			}
			return e.PackName;
		}

		private ExplResource Product(object cell) =>
			_Products.TryGetValue(Convert.ToString(cell) ?? "", out ExplResource e) ? e : null;

		/// <summary>
		/// ReadGrids moves pending grid edits into _Work first, because FillGrids rebuilds every
		/// row from _Work.
		/// </summary>
		private void AddDeck()
		{
			ReadGrids();
			// E.g. hole 12 m with decks summing 10 m gives a new 2 m deck; decks that already fill
			// the hole give 0.
			double rest = Math.Max(0.0, _HoleLength - _Work.Length);
			HoleLoadingDeck d = _Work.AddDeck(_Work.NumDecks, HoleDeckType.Charge);
			// The first product that is not stemming, air or a primer; null when there is none.
			d.Explosive = LoadingResources.Current.Explosives.FirstOrDefault(x => !x.Stemming && !x.IsAir() && !x.Primer);
			d.Length = rest;
			FillGrids();
		}

		private void AddInit()
		{
			ReadGrids();
			// The new point takes the first primer and is placed at the bottom of the loading.
			var ip = new InitiationPoint { Primer = LoadingResources.Current.Explosives.FirstOrDefault(x => x.Primer) };
			_Work.AddInitPt(ip);
			ip.Depth = _Work.Length;
			FillGrids();
		}

		/// <summary>
		/// Only the grid row goes; _Work changes on the next ReadGrids.
		/// </summary>
		private static void DeleteRow(DataGridView grid)
		{
			if (grid.CurrentRow != null)
				grid.Rows.Remove(grid.CurrentRow);
		}

		private static bool TryNum(object cell, out double v) =>
			double.TryParse(Convert.ToString(cell, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out v);

		/// <summary>Reads the grids into the working loading; false (with a message) when a value is not valid.</summary>
		protected bool ReadGrids()
		{
			// Every row is checked into these lists before _Work is touched, so a failing row
			// leaves _Work unchanged.
			var decks = new List<(string name, double length)>();
			foreach (DataGridViewRow row in _DeckGrid.Rows)
			{
				if (!TryNum(row.Cells[1].Value, out double len) || len < 0 || Product(row.Cells[0].Value) == null)
					return Fail(string.Format("Deck {0}: the product or length is not valid.", row.Index + 1));
				decks.Add((Convert.ToString(row.Cells[0].Value), len));
			}
			// A 1 mm allowance: decks of 12.0005 m pass in a 12 m hole, 12.002 m fail.
			if (decks.Sum(x => x.length) > _HoleLength + 0.001)
				return Fail(string.Format("The decks are longer than the hole ({0} m).", Num(_HoleLength)));
			var inits = new List<(string sel, double depth, string primer, int count)>();
			if (_EditInits)
				foreach (DataGridViewRow row in _InitGrid.Rows)
				{
					if (!TryNum(row.Cells[1].Value, out double depth) || depth < 0 || !int.TryParse(Convert.ToString(row.Cells[3].Value), out int count) || count < 0)
						return Fail(string.Format("Initiation point {0}: the depth or count is not valid.", row.Index + 1));
					inits.Add((Convert.ToString(row.Cells[0].Value), depth, Convert.ToString(row.Cells[2].Value), count));
				}
			// Tolerance, loading factor and actual flags are not in the grid, so they carry over
			// by row position, not by product: deleting a middle deck shifts them onto the decks
			// below it.
			var old = _Work.Decks.ToList();
			_Work.Decks.Clear();
			for (int i = 0; i < decks.Count; i++)
			{
				ExplResource e = Product(decks[i].name);
				// Stemming products make stemming decks, all others charge decks.
				var d = new HoleLoadingDeck(_Work, e?.Stemming ?? false ? HoleDeckType.Stemming : HoleDeckType.Charge) { Explosive = e, Length = decks[i].length };
				if (i < old.Count)
				{
					d.Tolerance = old[i].Tolerance;
					d.LoadingFactor = old[i].LoadingFactor;
					d.ActualsEnteredForProperties = old[i].ActualsEnteredForProperties;
				}
				_Work.Decks.Add(d);
			}
			if (_EditInits)
			{
				// As with decks, program time, logged ID, auto-time and safety carry over by
				// position.
				var oldInits = _Work.InitPoints.ToList();
				_Work.InitPoints.Clear();
				for (int i = 0; i < inits.Count; i++)
				{
					var ip = new InitiationPoint
					{
						Selector = _Detonators.TryGetValue(inits[i].sel ?? "", out RMISSelector sel) ? sel : null, Primer = Product(inits[i].primer), PrimerCount = inits[i].count
					};
					if (i < oldInits.Count)
					{
						ip.ProgramTime = oldInits[i].ProgramTime;
						ip.IkonID = oldInits[i].IkonID;
						ip.AutoTime = oldInits[i].AutoTime;
						ip.Safety = oldInits[i].Safety;
					}
					_Work.AddInitPt(ip);
					// The depth is set after the point is added, the same order AddInit uses.
					ip.Depth = inits[i].depth;
				}
			}
			// Recomputes deck starts, the loaded length and each point's deck index from the
			// rebuilt lists.
			_Work.UpdatePositions();
			return true;
		}

		private bool Fail(string message)
		{
			XtraMessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}

		/// <summary>
		/// Edits the design (or, with actual, the actual) loading of a hole. On OK the loading is
		/// written back (a design loading becomes a manual loading) and copied, fitted, to the other
		/// holes in holes. Returns true on OK.
		/// </summary>
		public static bool Execute(IWin32Window owner, IHoleLoading hole, bool actual, int options, List<BaseEntity> holes, string caption, ILoadingRulesHoleData holeData)
		{
			// With no loading of the chosen kind, the dialog is not shown.
			HoleLoading target = actual ? hole.ActualLoading : hole.Loading;
			if (target == null)
				return false;
			// The hole's length caps the decks; without hole data the loading's own length does.
			using (var dlg = new frmEditLoadingDlg(target, holeData?.Length ?? target.Length, caption) { Options = options })
			{
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return false;
				dlg.Apply(target, actual);
				if (holes != null)
					foreach (IHoleLoading other in holes.OfType<IHoleLoading>().Where(x => !ReferenceEquals(x, hole)))
					{
						HoleLoading o = actual ? other.ActualLoading : other.Loading;
						o?.AssignTemplate(dlg._Work, other as ILoadingRulesHoleData, 0.001);
						// AssignTemplate clears the manual flag, so design copies are marked
						// manual again here.
						if (o != null && !actual)
							o.SetManualLoading();
					}
			}
			return true;
		}

		/// <summary>The loading limitation flags the caller passed (which products and decks may be used).</summary>
		public int Options { get; protected set; }

		/// <summary>
		/// AssignData copies _Work's diameter, so the target's own diameter is saved and put back.
		/// </summary>
		protected void Apply(HoleLoading target, bool actual)
		{
			double diameter = target.Diameter;
			target.AssignData(_Work);
			target.Diameter = diameter;
			if (actual)
			{
				// Actual loadings become averaged and every deck is marked as having a measured
				// depth, which GetActualHorizon reads; a design loading instead becomes manual,
				// which also stops FitLength lengthening it.
				target.LoadingType = HoleLoadingType.Avg;
				foreach (HoleLoadingDeck d in target.Decks)
					d.ActualsEnteredForProperties |= DeckProperties.Depth;
			}
			else
				target.SetManualLoading();
		}
	}

	/// <summary>Edits the explosive decks of a hole's design loading only (its initiation points are kept).</summary>
	public class frmEditExplLoadingDlg : frmEditLoadingDlg
	{
		private frmEditExplLoadingDlg(HoleLoading loading, double holeLength)
			: base(loading, holeLength, "Explosive loading")
		{
			// With _EditInits false, ReadGrids leaves the cloned points as they were, so Apply
			// writes them back unchanged.
			_EditInits = false;
			_InitGrid.Visible = false;
		}

		public static bool Execute(IWin32Window owner, IHoleLoading hole, int options)
		{
			HoleLoading target = hole?.Loading;
			if (target == null)
				return false;
			// The hole's length is used when the hole carries rules data, else the loading's own
			// length.
			using (var dlg = new frmEditExplLoadingDlg(target, (hole as ILoadingRulesHoleData)?.Length ?? target.Length) { Options = options })
			{
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return false;
				dlg.Apply(target, false);
			}
			return true;
		}
	}
}
