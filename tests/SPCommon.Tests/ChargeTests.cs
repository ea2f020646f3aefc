/*
 * Tests for loading rules, firing times, timing link-list export and electronic timing-plan
 * import. Each test starts from ChargeBlast.Make, whose default template gives every hole 3 m of
 * stemming, a 7 m ANFO deck and a primer at 9.5 m, and then adds holes along y = 0 with
 * ChargeBlast.Hole. Results are checked as deck summaries from Decks, as link-list lines from
 * Lines, or as out counts. Many tests finish with UndoManager.Undo to show that an operation was
 * recorded as one undoable step.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Imports;
using Ionic.Zip;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	/// <summary>A blast whose production holes load 3 m of drill cuttings over ANFO, primed 0.5 m above the toe with a 500 ms in-hole delay.</summary>
	internal static class ChargeBlast
	{
		/// <summary>
		/// Example: 0.102 squared is 0.010404, and times pi / 4 gives about 0.0081713. The expected
		/// deck weights multiply this by a factor and a deck length, e.g. 820 * Area * 7 ≈ 46.90
		/// and 820 * Area * 11 ≈ 73.71.
		/// </summary>
		public static readonly double Area = Math.PI * 0.102 * 0.102 / 4;   // 102 mm hole, m2

		/// <summary>
		/// The template sets deck 0 to 3 m of stemming, deck 1 to 7 m of ANFO, and one INH500
		/// initiation point at 9.5 m with a BOOST400 primer. Holes added after this call are loaded
		/// from it by ApplyRules.
		/// </summary>
		public static SPBlast Make()
		{
			var blast = new SPBlast();
			// This is the loading object held by the first hole default, and it is changed in
			// place. Tests that copy or edit the template later read the same object.
			HoleLoading t = blast.SPDesignData.HoleDefaults[0].Loading;
			t.AddDeck(0, HoleDeckType.Stemming).Length = 3;
			HoleLoadingDeck anfo = t.AddDeck(1, HoleDeckType.Charge);
			anfo.Explosive = Expl(blast, "ANFO");
			anfo.Length = 7;
			t.AddInitPt(new InitiationPoint(blast.Resources.GetSelector("INH500"), 9.5, 0) { Primer = Expl(blast, "BOOST400") });
			return blast;
		}

		public static ExplResource Expl(SPBlast blast, string rid) => (ExplResource)blast.Resources.GetResource(rid);

		/// <summary>
		/// The collar is at (x, 0, 100), so the tests use x for spacing.
		/// ResetDesignPutsTheChosenHolesBackOnTheirDesignTrack shows that a 10 m design hole has
		/// its toe at z = 90.
		/// </summary>
		public static SPHole Hole(SPBlast blast, double x, double length) =>
			SPHole.AddHole(blast, new T3DVector(x, 0, 100), new HoleDesignData { Length = length, DrillDiameter = 102 }, Guid.NewGuid());

		/// <summary>
		/// Carriage returns are removed first, so the split gives the same lines whatever the
		/// newline style. Text that ends with a newline leaves an empty last element, which
		/// LinkListRefusesBlastsThatCannotFire expects.
		/// </summary>
		public static string[] Lines(string text) => text.Replace("\r", "").Split('\n');

		/// <summary>
		/// Each deck is written as its explosive RID and its length with up to two decimals.
		/// Example: "STEMCUT 3;ANFO 7". A zero-length deck still appears, as "STEMCUT 0".
		/// </summary>
		public static string Decks(SPHole h) => string.Join(";", h.Loading.Decks.Select(d => d.ExplosiveRID + " " + d.Length.ToString("0.##")));
	}

	public class ChargeRulesTests
	{
		[Fact]
		public void ApplyRulesLoadsHolesAndCountsTheirProducts()
		{
			SPBlast blast = ChargeBlast.Make();
			SPHole h1 = ChargeBlast.Hole(blast, 0, 10), h2 = ChargeBlast.Hole(blast, 4, 14);
			// Example: the 14 m hole keeps 3 m of stemming and takes the 4 extra metres as charge,
			// so it gets ANFO 11. Its primer moves from 9.5 to 13.5.
			blast.ApplyRules(ItemSelection.All, out int count, out int loaded, out int initiated, out _, true);

			Assert.Equal(new[] { 2, 2, 2 }, new[] { count, loaded, initiated });
			Assert.Equal("STEMCUT 3;ANFO 11", ChargeBlast.Decks(h2));
			Assert.Equal(3.0, h2.StemmingDepth(), 6);
			Assert.Equal(13.5, h2.Loading.InitPoints.Single().Depth, 6);   // the primer keeps its 0.5 m above the toe
			Assert.Equal(820 * ChargeBlast.Area * 11, h2.Loading.Decks[1].Weight, 3);
			Assert.Equal(500.0, h1.Charges.Single().MeanInholeTime);

			var consumption = new RMConsumption();
			blast.UpdateConsumption(consumption, false);
			// ANFO by mass, cuttings by volume (m3), boosters by items, detonators of the shortest lead
			// reaching the collar (from 9.5 m and 13.5 m), drilled metres.
			double[] expected = { 820 * ChargeBlast.Area * 18, ChargeBlast.Area * 6, 2, 1, 1, 24 };
			// Single fails if a RID is in no consumption entry or in more than one, so each
			// product must be counted in exactly one entry. Both sides are rounded to five
			// decimals so that floating-point noise does not affect the result.
			Assert.Equal(expected.Select(x => Math.Round(x, 5)), new[] { "ANFO", "STEMCUT", "BOOST400", "INH500/12", "INH500/18", null }
				.Select(rid => Math.Round(consumption.Consumption.Values.Single(x => x.Resource?.GetRID() == rid).Quantity, 5)));

			// Holes already loaded are left alone by ApplyRules.
			blast.ApplyRules(ItemSelection.All, out count, out loaded, out _, out _, true);
			// Two holes are counted, but neither is loaded again.
			Assert.Equal(2, count);
			Assert.Equal(0, loaded);
		}

		[Fact]
		public void ReapplyRulesUsesTheMatchingRuleSkipsManualHolesAndUndoes()
		{
			SPBlast blast = ChargeBlast.Make();
			// The third hole is as long as the second. The only difference is its manual flag, so
			// any difference in their results comes from that flag.
			SPHole shortHole = ChargeBlast.Hole(blast, 0, 10), longHole = ChargeBlast.Hole(blast, 4, 14), manual = ChargeBlast.Hole(blast, 8, 14);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			manual.Loading.SetManualLoading();
			var rule = new LoadingRule { Name = "Long holes", MinLength = 12 };
			rule.Template.AssignData(blast.SPDesignData.HoleDefaults[0].Loading);
			rule.Template.Decks[1].Explosive = ChargeBlast.Expl(blast, "EMUL");
			blast.SPDesignData.LoadingRules.Rules.Add(rule);

			// Passing false skips the manual hole, so count is 2. The 14 m hole meets MinLength 12
			// and takes the EMUL rule. The 10 m hole falls back to the ANFO default.
			blast.ReapplyRules(blast.GetHoleList(), false, out int count, out int success, out int init, out _);
			Assert.Equal(new[] { 2, 2, 2 }, new[] { count, success, init });
			Assert.Equal("STEMCUT 3;EMUL 11", ChargeBlast.Decks(longHole));
			Assert.Equal("Long holes", longHole.Loading.TemplateName);
			// Example: 1150 * 0.0081713 * 11 ≈ 103.37, the weight of the 11 m EMUL deck.
			Assert.Equal(1150 * ChargeBlast.Area * 11, longHole.Loading.ExplosiveWeight, 3);
			Assert.Equal("STEMCUT 3;ANFO 7", ChargeBlast.Decks(shortHole));
			Assert.Equal("STEMCUT 3;ANFO 11", ChargeBlast.Decks(manual));

			blast.UndoManager.Undo();
			Assert.Equal("STEMCUT 3;ANFO 11", ChargeBlast.Decks(longHole));

			// Passing true includes the manual hole. It gets the rule's loading, and its manual
			// flag is cleared.
			blast.ReapplyRules(blast.GetHoleList(), true, out count, out _, out _, out _);
			Assert.Equal(3, count);
			Assert.Equal("STEMCUT 3;EMUL 11", ChargeBlast.Decks(manual));
			Assert.False(manual.Loading.ManuallyEditted);

			// ApplyLoadingRules reloads every drilled hole but those already charged in the field.
			rule.MinLength = 0;
			// A charge in the actual (field) loading makes ApplyLoadingRules count this hole
			// without reloading it, giving 3 counted and 2 loaded. With MinLength now 0, the short
			// hole also takes EMUL.
			HoleLoadingDeck charged = longHole.ActualLoading.AddDeck(0, HoleDeckType.Charge);
			charged.Explosive = ChargeBlast.Expl(blast, "ANFO");
			charged.Length = 11;
			blast.ApplyLoadingRules(blast.Holes(), out count, out success, out _, true);
			Assert.Equal(new[] { 3, 2 }, new[] { count, success });
			Assert.Equal("STEMCUT 3;EMUL 7", ChargeBlast.Decks(shortHole));
		}

		[Fact]
		public void ReapplyRulesGivesElectronicDetonatorsBackTheirTimes()
		{
			SPBlast blast = ChargeBlast.Make();
			HoleLoading template = blast.SPDesignData.HoleDefaults[0].Loading;
			template.InitPoints.Clear();
			foreach (double depth in new[] { 9.5, 8, 6.5, 5 })
				template.AddInitPt(new InitiationPoint(blast.Resources.GetSelector("IKON2"), depth, ISResource.EBS_UNDEF_TIME));
			SPHole hole = ChargeBlast.Hole(blast, 0, 10);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			hole.Loading.InitPoints[0].ProgramTime = 100;
			hole.Loading.InitPoints[1].ProgramTime = 110;

			// Programmed times stay with their points by order. The two deeper points keep the
			// undefined time and are reported as unprogrammed. The single charge takes 100, the
			// lower of the two programmed times.
			blast.ReapplyRules(blast.GetHoleList(), false, out _, out _, out _, out int unprogrammed);
			Assert.Equal(new[] { "9.5@100", "8@110", "6.5@-99999", "5@-99999" }, hole.Loading.InitPoints.Select(i => i.Depth + "@" + i.ProgramTime));
			Assert.Equal(2, unprogrammed);
			Assert.Equal(100, hole.Charges.Single().NominalTime);
		}

		[Fact]
		public void HolesDrilledTooDeepAreBackfilled()
		{
			SPBlast blast = ChargeBlast.Make();
			// A measured length of more than 0.3 m beyond the design length causes a backfill
			// deck.
			blast.SPDesignData.HoleDefaults[0].BackfillTolerance = 0.3;
			SPHole hole = ChargeBlast.Hole(blast, 0, 10);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);

			// Rules not reapplied: the loading stays and the extra length is backfilled (AfterLengthChange).
			hole.MeasuredLength = 11;
			hole.UpdateBestAvailableData(true);
			Assert.Equal("STEMCUT 3;ANFO 7;STEMCUT 1", ChargeBlast.Decks(hole));
			// The 0.2 m overrun is within tolerance. The backfill deck stays but is set to length
			// 0.
			hole.MeasuredLength = 10.2;                   // within the tolerance: no backfill
			hole.UpdateBestAvailableData(true);
			Assert.Equal("STEMCUT 3;ANFO 7;STEMCUT 0", ChargeBlast.Decks(hole));

			// Rules reapplied: the template is fitted to the design length and the rest backfilled.
			blast.SPDesignData.ReapplyRule = true;
			// With ReapplyRule on, the template is fitted to the 10 m design length again. The 1.5
			// m left over is backfilled, and the primer returns to 9.5.
			hole.MeasuredLength = 11.5;
			hole.UpdateBestAvailableData(true);
			Assert.Equal("STEMCUT 3;ANFO 7;STEMCUT 1.5", ChargeBlast.Decks(hole));
			Assert.Equal(9.5, hole.Loading.InitPoints.Single().Depth, 6);
		}

		[Fact]
		public void ManualLoadingIsCutAndBackfilledFromItsTemplate()
		{
			SPBlast blast = ChargeBlast.Make();
			blast.SPDesignData.HoleDefaults[0].BackfillTolerance = 0.3;
			SPHole hole = ChargeBlast.Hole(blast, 0, 10);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			hole.Loading.Decks[0].Length = 2.5;          // edited by hand, as EditLoading leaves it
			hole.Loading.Decks[1].Length = 7.5;
			hole.Loading.SetManualLoading();
			// The edited loading becomes the hole's template, so later measured lengths are cut
			// from it and not from the default.
			hole.LoadingTemplate = hole.Loading;

			// Sets the measured length, updates the hole, and returns its decks plus the primer
			// depth, e.g. "STEMCUT 2.5;ANFO 7.5 @9.5".
			string Measure(double length)
			{
				hole.MeasuredLength = length;
				hole.UpdateBestAvailableData(true);
				return ChargeBlast.Decks(hole) + " @" + hole.Loading.InitPoints.Single().Depth;
			}
			// At 8 m the charge is cut from 7.5 to 5.5. The primer ends at 8, the new bottom of
			// the charge.
			Assert.Equal("STEMCUT 2.5;ANFO 5.5 @8", Measure(8));
			// Each measurement is cut from the stored template, so a shorter earlier measurement
			// is not carried forward.
			Assert.Equal("STEMCUT 2.5;ANFO 7.5 @9.5", Measure(10));   // the template is whole again
			Assert.Equal("STEMCUT 2.5;ANFO 7.5;STEMCUT 1 @9.5", Measure(11));
			Assert.True(hole.Loading.ManuallyEditted);
		}

		[Fact]
		public void EditLoadingCopiesTheFirstHolesLoadingToTheOtherChosenHoles()
		{
			SPBlast blast = ChargeBlast.Make();
			SPHole first = ChargeBlast.Hole(blast, 0, 10), other = ChargeBlast.Hole(blast, 4, 14), left = ChargeBlast.Hole(blast, 8, 14);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			first.Loading.Decks[0].Length = 2.5;
			first.Loading.Decks[1].Length = 7.5;
			// Only the first two holes are selected, so the third must stay unchanged.
			first.Selected = other.Selected = true;

			// The loading dialog opens on the first hole; OK keeps what it shows.
			var ok = new System.Windows.Forms.Timer { Interval = 50 };
			// A WinForms timer ticks on the UI message loop that a modal dialog runs. This makes
			// the tick fire while EditLoading waits and closes each open loading dialog with OK.
			ok.Tick += (s, e) => { foreach (var f in System.Windows.Forms.Application.OpenForms.OfType<frmEditExplLoadingDlg>().ToList()) f.DialogResult = System.Windows.Forms.DialogResult.OK; };
			ok.Start();
			// The finally block disposes the timer so it stops even if EditLoading throws.
			try { blast.EditLoading(false); }
			finally { ok.Dispose(); }

			// The copied 2.5 m of stemming stays. The charge fills the rest of the 14 m hole, so
			// 14 - 2.5 = 11.5.
			Assert.Equal("STEMCUT 2.5;ANFO 11.5", ChargeBlast.Decks(other));   // fitted to its own length
			Assert.True(first.Loading.ManuallyEditted && other.Loading.ManuallyEditted);
			Assert.Equal(14.0, other.LoadingTemplate.Length, 6);                // kept as its manual template
			Assert.Equal("STEMCUT 3;ANFO 11", ChargeBlast.Decks(left));
			blast.UndoManager.Undo();
			Assert.Equal("STEMCUT 3;ANFO 11", ChargeBlast.Decks(other));
			Assert.False(other.Loading.ManuallyEditted);
		}

		[Fact]
		public void EmptyHolesKeepsManualLoadingUnlessForcedAndInitRulesReprime()
		{
			SPBlast blast = ChargeBlast.Make();
			SPHole auto = ChargeBlast.Hole(blast, 0, 10), manual = ChargeBlast.Hole(blast, 4, 10);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			manual.Loading.SetManualLoading();

			// Passing false empties only the automatic hole. The manual hole keeps its two decks.
			blast.EmptyHoles(ItemSelection.All, false);
			Assert.True(auto.Loading.IsEmpty);
			Assert.Equal(2, manual.Loading.NumDecks);
			blast.UndoManager.Undo();
			Assert.Equal(2, auto.Loading.NumDecks);

			// The initiation rules prime the charge that lost its primer, as the template does.
			manual.Loading.InitPoints.Clear();
			// Both holes are counted and both succeed. The manual hole is primed again at 9.5 with
			// BOOST400, the same as the template.
			blast.ApplyInitRules(ItemSelection.All, out int count, out int success, out _, true);
			Assert.Equal((2, 2, 9.5, "BOOST400"), (count, success, manual.Loading.InitPoints.Single().Depth, manual.Loading.InitPoints[0].Primer.GetRID()));

			// Passing true empties manual holes as well. A second ApplyInitRules then has no
			// charge to prime.
			blast.EmptyHoles(ItemSelection.All, true);
			Assert.True(manual.Loading.IsEmpty);
			blast.ApplyInitRules(ItemSelection.All, out _, out success, out _, true);
			Assert.Equal(0, success);                     // nothing to initiate in an empty hole
		}

		[Fact]
		public void ResetDesignPutsTheChosenHolesBackOnTheirDesignTrack()
		{
			SPBlast blast = ChargeBlast.Make();
			SPHole chosen = ChargeBlast.Hole(blast, 0, 10), other = ChargeBlast.Hole(blast, 4, 10);
			foreach (SPHole h in new[] { chosen, other })
			{
				// The angle is in radians, as the Math.Cos check below shows.
				h.MeasuredAngle = 0.2;
				h.UpdateBestAvailableData();
			}
			chosen.Selected = true;
			blast.ResetDesign(false);
			Assert.Equal(0.0, chosen.Angle);
			// Example: 100 - 10 * cos(0.2) ≈ 100 - 9.8007 = 90.199. The hole that was not chosen
			// keeps its measured track.
			Assert.Equal(100 - 10 * Math.Cos(0.2), other.ToePt.Z, 6);
			Assert.Equal(90.0, chosen.ToePt.Z, 6);
			blast.UndoManager.Undo();
			Assert.Equal(0.2, chosen.Angle);
		}
	}

	public class ChargeTimingTests
	{
		// Three loaded holes in a row, fired from a lead-in on the first, tied 25 ms then 42 ms.
		private static SPHole[] TiedHoles(SPBlast blast)
		{
			// The holes are 10 m long and 4 m apart, at x 0, 4 and 8.
			SPHole[] holes = Enumerable.Range(0, 3).Select(i => ChargeBlast.Hole(blast, i * 4, 10)).ToArray();
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			var leadin = new SPLeadin { Delay = 0 };
			leadin.Link(holes[0]);
			blast.AddEntity(leadin, false);
			SPTie.AddTie(holes[0], holes[1], blast.Resources.GetSelector("SURF25"), SPTie.BendType.None);
			SPTie.AddTie(holes[1], holes[2], blast.Resources.GetSelector("SURF42"), SPTie.BendType.None);
			// The tests call this after each change to ties or lead-ins, before they read times or
			// export a list.
			blast.RefreshViews();
			return holes;
		}

		[Fact]
		public void FiringTimesFollowTiesAndTheLinkListHasTheDocumentedLayout()
		{
			SPBlast blast = ChargeBlast.Make();
			SPHole[] holes = TiedHoles(blast);
			// Times add along the ties: 0, then 0 + 25, then 25 + 42 = 67. Charge times add the
			// 500 in-hole delay.
			Assert.Equal(new[] { 0.0, 25.0, 67.0 }, holes.Select(h => h.NominalTime));
			Assert.Equal(new[] { 500.0, 525.0, 567.0 }, holes.Select(h => h.Charges.Single().NominalTime));
			Assert.Equal("2: Charge: 525", new SPFiringEvent(FiringEventType.Charge, holes[1].Charges[0].MeanTime) { Node = holes[1] }.ToString());

			// Format 0: header (start node, nodes, spacing); per node "index,links,charges,id", its tie
			// rows "to,delay,sd" and charge rows "x,y,z,length,mass,in-hole delay,sd"; then the totals.
			string weight = (820 * ChargeBlast.Area * 7).ToString("f4", System.Globalization.CultureInfo.InvariantCulture);
			// Trace: there is no electronic node, so the header starts at the lead-in's node 1,
			// counts 3 nodes, and gives 4.000 spacing. Node 1 has one tie and one charge. The
			// charge is at z 93.500 = 100 - 6.5, the middle of the 3 to 10 m deck, and 7.000
			// equals that deck's length.
			string[] list = ChargeBlast.Lines(blast.WriteTimingLinkedList(out int nodes, out int charges, false, 0));
			Assert.Equal(new[] { "1,3,4.000", "1,1,1,1", "2,25.00,1.00", "0.000,0.000,93.500,7.000," + weight + ",500.00,6.00", "2,1,1,2", "3,42.00,1.50" }, list.Take(6));
			// Skip(7) passes over the second hole's charge line. The third hole has no forward
			// ties, so its node line shows 0.
			Assert.Equal(new[] { "3,0,1,3", "8.000,0.000,93.500,7.000," + weight + ",500.00,6.00", "", "", "Num holes is: 3", "Num decks is: 3" }, list.Skip(7).Take(6));
			Assert.Equal((3, 3), (nodes, charges));

			// The design-state list and the MSW list (no spacing in the header) have the same layout.
			Assert.Equal(list, ChargeBlast.Lines(blast.WriteTimingLinkedList(out _, out _, false, DesignStateType.Design)));
			// With both scales at 1 and format 0, only the header differs, because it has no
			// spacing field.
			blast.WriteMSWTimingLinkedList(out MemoryStream msw, out _, out _, 1, 1, 0);
			Assert.Equal(new[] { "1,3" }.Concat(list.Skip(1)), ChargeBlast.Lines(new StreamReader(msw).ReadToEnd()));
			// A hole ID with a space stays one field of the MSW list.
			holes[1].HoleID = "B 2";
			blast.WriteMSWTimingLinkedList(out msw, out _, out _, 1, 1, 0);
			// Element 4 is the second hole's node line. Only commas are replaced in IDs, so the
			// space stays.
			Assert.Equal("2,1,1,B 2", ChargeBlast.Lines(new StreamReader(msw).ReadToEnd())[4]);
			holes[1].HoleID = "2";
			// Format 1 adds the direction cosines and stemming; format 2 the diameter, and per deck its
			// initiation points with their firing times.
			Assert.Equal("2,1,1,2,0.00000,0.00000,-1.00000,3.0", ChargeBlast.Lines(blast.WriteTimingLinkedList(out _, out _, false, 1))[4]);
			string[] f2 = ChargeBlast.Lines(blast.WriteTimingLinkedList(out _, out _, false, 2));
			Assert.Equal("2,1,1,2,0.00000,0.00000,-1.00000,3.0,102.00", f2[5]);
			Assert.Equal("4.000,0.000,90.500,525.0,6.0", f2[8]);
		}

		[Fact]
		public void LinkListRefusesBlastsThatCannotFire()
		{
			SPBlast blast = ChargeBlast.Make();
			SPHole[] holes = TiedHoles(blast);
			blast.UndoManager.BeginTransaction("Delete tie");
			holes[2].BackwardTies.First().Delete(true);
			blast.UndoManager.CommitTransaction();
			blast.RefreshViews();
			// The third hole has lost its only incoming tie, so the export stops with
			// stHolesNotFiring.
			Exception e = Assert.Throws<Exception>(() => blast.WriteTimingLinkedList(out _, out _, false, 0));
			Assert.Equal(Properties.StrResources.stHolesNotFiring, e.Message);
			// Asked not to fail, it writes an empty list instead.
			Assert.Equal(new[] { "0,0,4.000", "", "", "Num holes is: 0", "Num decks is: 0", "" },
				ChargeBlast.Lines(blast.WriteTimingLinkedList(out int nodes, out _, false, 0, false)));
			Assert.Equal(0, nodes);
			blast.UndoManager.Undo();                    // the tie is back and fires the hole again
			blast.RefreshViews();
			Assert.Equal(67.0, holes[2].NominalTime);
			// Each of the three charges writes a 500.00 in-hole time with 6.00 spread.
			Assert.Equal(3, ChargeBlast.Lines(blast.WriteTimingLinkedList(out _, out _, false, 0)).Count(x => x.EndsWith(",500.00,6.00")));

			// With no electronic node, the list needs exactly one SPLeadin. None gives
			// stNoLeadinDefined, and the two added below give stTooManyLeadins.
			holes[0].Leadin.Delete(false);
			Assert.Equal(Properties.StrResources.stNoLeadinDefined, Assert.Throws<Exception>(() => blast.WriteTimingLinkedList(out _, out _, false, 0)).Message);
			foreach (SPHole h in holes.Take(2))
			{
				var leadin = new SPLeadin();
				leadin.Link(h);
				blast.AddEntity(leadin, false);
			}
			Assert.Equal(Properties.StrResources.stTooManyLeadins, Assert.Throws<Exception>(() => blast.WriteTimingLinkedList(out _, out _, false, 0)).Message);
		}
	}

	public class ChargeImportTests
	{
		/// <summary>
		/// The placeholders are blaster type, logger id, and the type of E2's deeper detonator. E1
		/// is named 1, which matches the existing hole's ID.
		/// </summary>
		private const string Plan = @"<TimingPlan xmlns='http://schemas.galmevo.com/i-kon/1'><Blaster id='1' type='{0}'><Logger id='{1}' type='i-kon Logger II'>
<Hole id='E1' name='1' x='0' y='0' z='100' angle='0' bearing='0' diameter='102' length='11'><Detonator type='i-kon II' depth='9' firingTime='100'/></Hole>
<Hole id='E2' name='B2' x='4' y='0' z='100' angle='10' bearing='90' diameter='115' length='12'><Detonator type='{2}' depth='11' firingTime='125'/><Detonator type='i-kon II' depth='6' firingTime='140'/></Hole>
</Logger></Blaster></TimingPlan>";

		private static string PlanText(string blaster = "Blaster 3000", int logger = 1, string det = "i-kon II") => string.Format(Plan, blaster, logger, det);

		/// <summary>
		/// The fixed prefix means repeated runs overwrite the same temp files.
		/// </summary>
		private static string TempFile(string name) => Path.Combine(Path.GetTempPath(), "charge_" + name);

		[Fact]
		public void IknxPlanUpdatesAndAddsHolesDetonatorsLeadinAndTies()
		{
			SPBlast blast = ChargeBlast.Make();
			SPHole existing = ChargeBlast.Hole(blast, 0, 10);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			string file = TempFile("plan.iknx");
			using (var zip = new ZipFile())
			{
				zip.AddEntry("TimingPlan.xml", PlanText());
				zip.Save(file);
			}
			// The existing 10 m hole is matched by name. It takes length 11, the ExternalID, and
			// the programmed time 100.
			ikonTimingPlanFileV1Importer.ImportFromIKNFile(file);

			Assert.Equal(2, blast.GetHoleList().Count);
			Assert.Equal(("E1", 11.0, 100.0), (existing.ExternalID, existing.Length, existing.Loading.InitPoints.Single().ProgramTime));   // matched by name
			Assert.IsType<SPEBSLeadin>(existing.Leadin);
			SPHole added = blast.GetHoleList().Single(h => h.HoleID == "B2");
			// Angle and bearing are held in radians and converted to degrees here. Rounding to six
			// decimals removes conversion noise.
			Assert.Equal(new[] { 12.0, 115, 10, 90 }, new[] { added.Length, added.Diameter, added.Angle * 180 / Math.PI, added.Bearing * 180 / Math.PI }.Select(x => Math.Round(x, 6)));
			// The file lists 11 m before 6 m, but the points come back shallowest first.
			Assert.Equal(new[] { "6@140", "11@125" }, added.Loading.InitPoints.Select(i => i.Depth + "@" + i.ProgramTime));
			Assert.True(added.Loading.InitPoints.All(i => i.Selector.XRID == "IKON2"));
			Assert.Same(added, existing.ForwardTies.Single().Node2);
			Assert.Equal("EBSWIRE", existing.ForwardTies.Single().Selector.XRID);
			// The electronic holes start the link list and are chained with no delay.
			blast.RefreshViews();
			// Node 1 starts the list with two zero-delay rows to node 2. One is the EBSWIRE tie
			// and the other is the electronic chain. The charge keeps its 7 m deck at z 93.5, with
			// time 100 and a 0.00 spread.
			Assert.Equal(new[] { "1,2,4.000", "1,2,1,1", "2,0.00,0.00", "2,0.00,0.00", "0.000,0.000,93.500,7.000," + (820 * ChargeBlast.Area * 7).ToString("f4", System.Globalization.CultureInfo.InvariantCulture) + ",100.00,0.00" },
				ChargeBlast.Lines(blast.WriteTimingLinkedList(out _, out _, false, 0)).Take(5));

			// Undo takes the whole import back.
			blast.UndoManager.Undo();
			// Undo restores hole count, length, lead-in, ties, detonator selector and blaster
			// model together.
			Assert.Equal((1, 10.0, null, 0, "INH500", CDDefinitions.EBSBlasterType.SURFACE), (blast.GetHoleList().Count, existing.Length, existing.Leadin,
				existing.ForwardTies.Count, existing.Loading.InitPoints.Single().Selector.XRID, blast.SPDefaultValues.EBSBlasterModel));

			// Imported twice as plain XML, the holes are found again and not added twice.
			File.WriteAllText(TempFile("plan.xml"), PlanText());
			ikonTimingPlanFileV1Importer.ImportFromXMLFile(TempFile("plan.xml"));
			ikonTimingPlanFileV1Importer.ImportFromXMLFile(TempFile("plan.xml"));
			// The second import finds both holes by name, so the count stays 2. The blaster model
			// follows the file's Blaster 3000.
			Assert.Equal((2, CDDefinitions.EBSBlasterType.B3000), (blast.GetHoleList().Count, blast.SPDefaultValues.EBSBlasterModel));
			// A detonator below the loaded decks (10 m) but within the hole (11 m) keeps the file's depth.
			ikonTimingPlanFileV1Importer.ImportFromXDocument(XDocument.Parse(PlanText().Replace("depth='9'", "depth='10.5'")));
			// 10.5 m is below the 10 m of loaded decks but within the 11 m hole, so the file's
			// depth is kept.
			Assert.Equal(10.5, existing.Loading.InitPoints.Single().Depth);
		}

		[Fact]
		public void InvalidPlansAreRefusedAndLeaveTheBlastAsItWas()
		{
			SPBlast blast = ChargeBlast.Make();
			XDocument Doc(string text) => XDocument.Parse(text);

			// A valid plan gives no messages. A missing length, an unknown blaster type, or a
			// second 2400S blaster each gives at least one.
			Assert.Empty(ikonTimingPlanFileV1Importer.ValidateAgainstSchema(Doc(PlanText())));
			Assert.NotEmpty(ikonTimingPlanFileV1Importer.ValidateAgainstSchema(Doc(PlanText().Replace("length='12'", ""))));
			Assert.NotEmpty(ikonTimingPlanFileV1Importer.ValidateAgainstSchema(Doc(PlanText("Blaster 9000"))));
			string two = PlanText("Blaster 2400S / SURBS").Replace("</TimingPlan>", "<Blaster id='2' type='Blaster 2400S / SURBS'/></TimingPlan>");
			Assert.Single(ikonTimingPlanFileV1Importer.ValidateAgainstSchema(Doc(two)));   // one blaster of that type only

			File.WriteAllText(TempFile("bad.xml"), PlanText().Replace("firingTime='100'", ""));
			// A plan with no firing time, plain text in place of a zip, and a missing file each
			// throw before anything is added.
			Assert.Throws<InvalidOperationException>(() => ikonTimingPlanFileV1Importer.ImportFromXMLFile(TempFile("bad.xml")));
			File.WriteAllText(TempFile("bad.iknx"), PlanText());   // not a zip
			Assert.Throws<InvalidOperationException>(() => ikonTimingPlanFileV1Importer.ImportFromIKNFile(TempFile("bad.iknx")));
			Assert.Throws<FileNotFoundException>(() => ikonTimingPlanFileV1Importer.ImportFromXMLFile(TempFile("none.xml")));

			var missing = Assert.Throws<MissingResourceException>(() => ikonTimingPlanFileV1Importer.ImportFromXDocument(Doc(PlanText(det: "i-kon IX"))));
			// The unknown detonator type is reported by name as "i-kon IX detonator".
			Assert.Equal(new[] { "i-kon IX detonator" }, missing.MissingResources);

			// Logger 25 is more than a Blaster 2400S drives: the whole import is undone.
			Assert.Throws<InsufficientLoggersSupportedByBlasterTypeException>(() =>
				ikonTimingPlanFileV1Importer.ImportFromXDocument(Doc(PlanText("Blaster 2400S / SURBS", 25))));
			// After the failed import, the blast still has no holes and no electronic lead-ins.
			Assert.Empty(blast.GetHoleList());
			Assert.Empty(blast.GetEBSLeadins());
		}
	}
}
