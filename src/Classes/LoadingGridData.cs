/*
 * Moves actual deck loading data between a list of loading grid records and a remote plan service,
 * in both directions. On the way in, measurements for the blast's site and plan are fetched and
 * sorted. They are then filtered to the newest value per hole, deck and property, and read into
 * the records keyed by each hole's Cosmos GUID. On the way out, changed deck values are gathered
 * from the records and posted in batches of 500, with the plan polled until it reports ready
 * before each batch. Each API client gets the active login's access token, and in the Service test
 * configuration the fetched and posted payloads are also written as JSON beside the blast file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Adapa.Utils;
using Adapa.WinForms;
using Cosmos.Authentication;
using Cosmos.Holes.Contracts;
using Cosmos.Holes.Contracts.Get;
using Cosmos.Holes.Contracts.Post;
using Cosmos.XApi;
using DevExpress.XtraEditors;
using Newtonsoft.Json;
using Galmevo.CommonDesign;
using static Galmevo.CommonDesign.BlastContext;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCosmos.Api;
using Galmevo.SPCosmos.Client;

namespace Galmevo.SPCommon.Classes
{
    /// <summary>
    /// Carries one layer's tile dimensions, scaling, reference point, bearing and the image and
    /// legend streams; it has no behaviour of its own.
    /// </summary>
    public class TileSet
    {
        public string Layer { get; set; }
        public int TileSizeX { get; set; }
        public int TileSizeY { get; set; }
        public double Scaling { get; set; }
        public double ReferenceX { get; set; }
        public double ReferenceY { get; set; }
        public double Bearing { get; set; }
        public MemoryStream Image { get; set; }
        public MemoryStream Legend { get; set; }
    }

    public class LoadingGridData
    {
        /// <summary>
        /// Assigned only in the constructor, so the list object behind Records is never replaced
        /// and callers may keep a reference to it.
        /// </summary>
        private List<LoadingGridRecord> _Records;

        public List<LoadingGridRecord> Records
        {
            get { return _Records; }
        }

        public LoadingGridData()
        {
            _Records = new List<LoadingGridRecord>();
        }

        /// <summary>
        /// Returns the plan's measurements sorted so entries for the same hole, deck and property
        /// sit together with the newest first; DoFilterMeasurements and ReadMeasurements both
        /// depend on this order.
        /// </summary>
        public async Task<DeckMeasurementArray> DoGetMeasurements(SPBlast blast)
        {
            DeckMeasurementArray measurements;

            DeckMeasurementApi deckActualsApi = new DeckMeasurementApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
            deckActualsApi.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;
            measurements = await deckActualsApi.GetDeckMeasurementsForPlanAsync(blast.BlastHeader.CosmosSettings.SiteID, blast.BlastHeader.CosmosSettings.PlanID);

            // The raw response is dumped next to the blast file only when that folder exists, and
            // any write failure is swallowed so the dump cannot stop the fetch.
            if (AppUtils.AppTestConfiguration == AppUtils.TestConfiguration.Service && !string.IsNullOrEmpty(blast.FileName) &&
                Directory.Exists(Path.GetDirectoryName(blast.FileName)))
            {
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetDirectoryName(blast.FileName), "export_deckactuals.json"), measurements.ToJson());
                }
                catch
                {
                }
            }

            //Sort by the different columns (hole, deck), and in descending order for dates of gathering
            measurements.Measurements.Sort(new DynamicComparer<DeckMeasurement>("HoleId ASC,DeckNumber ASC,Property ASC,TimeOccurred DESC"));

            return measurements;
        }

        public void UpdateActualLoadings()
        {
            foreach (LoadingGridRecord lr in Records)
            {
                lr.UpdateActualLoading();
            }
        }

        /// <summary>
        /// Returns the number of decks queued for posting, 0 when no record has changed data, and
        /// -1 when the service rejects a batch with 503 or 400 after the user has been shown why.
        /// </summary>
        public async Task<int> DoSendMeasurements(SPBlast blast)
        {
            ActualDeckArrayPost deckActuals = new ActualDeckArrayPost
            {
                ActualDecks = new List<ActualDeckPost>()
            };

            foreach (LoadingGridRecord lr in Records)
            {
                if (lr.HasUpdatedData())
                {
                    string deckProductAbbrev = null;
                    double? deckWeight = null;
                    double? deckHorizon = null;
                    double? deckQty = null;

                    ExplResource deckProductExpl;

                    // Deck 0 is handled on its own because the loop starts at 1; decks 1 to
                    // MAX_DECKS are then added in order until the first missing one, so decks 1, 2
                    // and 4 would post only 1 and 2.
                    if (lr.HasDeck(0))
                    {
                        lr.GetDeckValues(0, out deckProductAbbrev, out deckWeight, out deckHorizon, out deckQty, out deckProductExpl);
                        AddDeck(lr.HoleId, 0, deckProductExpl, deckWeight, deckHorizon, deckQty, ref deckActuals);
                    }

                    for (int d = 1; d <= LoadingGridRecord.MAX_DECKS; ++d)
                    {
                        if (!lr.HasDeck(d))
                            break;
                        lr.GetDeckValues(d, out deckProductAbbrev, out deckWeight, out deckHorizon, out deckQty, out deckProductExpl);
                        AddDeck(lr.HoleId, d, deckProductExpl, deckWeight, deckHorizon, deckQty, ref deckActuals);
                    }
                }
            }

            if (AppUtils.AppTestConfiguration == AppUtils.TestConfiguration.Service && !string.IsNullOrEmpty(blast.FileName) &&
                Directory.Exists(Path.GetDirectoryName(blast.FileName)))
            {
                try
                {
                    File.WriteAllText(Path.Combine(Path.GetDirectoryName(blast.FileName), "import_deckactuals.json"), deckActuals.ToJson());
                }
                catch
                {
                }
            }

            // This check comes after the dump, so the Service export is written even when nothing
            // is sent.
            if (deckActuals.ActualDecks.Count == 0)
                return 0;

            PlanApi plansApi = new PlanApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
            plansApi.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;

            DeckActualsApi deckActualsApi = new DeckActualsApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
            deckActualsApi.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;

            try
            {
                const int batchSize = 500; // Don't make this too large to avoid the REST API timing out.

                // Chunck the data to batchSize
                for (int skip = 0; ;)
                {
                    // wait a short time for the plan to be ready
                    var isReady = await this.WaitForPlanIsReady(plansApi, blast);

                    // A plan that never becomes ready aborts the send with a TimeoutException,
                    // which the catch below rethrows because it is not an ApiException.
                    if (!isReady)
                        throw new TimeoutException("The plan did not become ready in time.");

                    // For 1,203 decks, batches start at skip 0, 500 and 1000, the last holding
                    // 203; at skip 1500 the batch is empty and the loop ends, but only after one
                    // more readiness wait, since the wait runs first.
                    var data = deckActuals.ActualDecks
                        .Skip(skip)
                        .Take(batchSize);

                    if (!data.Any())
                        break;

                    await deckActualsApi.ImportActualDecksAsync(blast.BlastHeader.CosmosSettings.SiteID, blast.BlastHeader.CosmosSettings.PlanID, ActualDeckArrayPostDto.FromRecords(data.ToList()));

                    skip += batchSize;
                }
            }
            catch (Exception ex)
            {
                // Task-based calls can wrap the real failure in AggregateException, so inner
                // exceptions are peeled off to find an ApiException; the bare throw below still
                // rethrows the exception originally caught.
                while (ex is AggregateException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                if (ex is ApiException awEx)
                {
                    if (awEx.ErrorCode == 503 || awEx.ErrorCode == 400)
                    {
                        // The model was not in the state that allows the post.
                        StringBuilder sb = new StringBuilder();

                        // The error body is read as dynamic JSON with code, message and an errors
                        // array whose items carry message; the text is logged as a warning and
                        // shown in a dialog.
                        dynamic data = JsonConvert.DeserializeObject(awEx.ErrorContent);

                        sb.AppendLine($"Error code: {(data.code)}");
                        sb.AppendLine($"Error message: {(data.message)}");
                        foreach (dynamic error in data.errors)
                            sb.AppendLine(error.message.Value);

                        AppUtils.LogWarning(sb.ToString());
                        XtraMessageBox.Show(sb.ToString(), StrResources.stBlastIQEditLoading, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return -1;
                    }
                }

                throw;
            }

            // On success the total number of queued decks is returned, not the number of batches.
            return deckActuals.ActualDecks.Count;
        }

        /// <summary>
        /// Builds its own PlanApi with the current token and reports whether the plan became ready
        /// within WaitForPlanIsReady's polling window.
        /// </summary>
        public async Task<bool> DoWaitForReady(SPBlast blast)
        {
            PlanApi plansApi = new PlanApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
            plansApi.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;

            var isReady = await this.WaitForPlanIsReady(plansApi, blast);

            return isReady;
        }

        /// <summary>
        /// Expects input sorted as DoGetMeasurements leaves it; Where keeps that order while
        /// dropping every property but weight, stemming, product, variant and horizon.
        /// </summary>
        public List<DeckMeasurement> DoFilterMeasurements(DeckMeasurementArray measurements)
        {
            List<DeckMeasurement> Dmeas = new List<DeckMeasurement>();

            // VariantID entries are kept here, so ReadMeasurements can look products up by variant
            // when one is present.
            Dmeas = measurements.Measurements.Where(x => x.Property == DeckMeasurementProperty.Weight || x.Property == DeckMeasurementProperty.Stemming || x.Property == DeckMeasurementProperty.ProductID || x.Property == DeckMeasurementProperty.VariantID || x.Property == DeckMeasurementProperty.Horizon).ToList();

            //Filter for the most recent results for each hole,deck independently
            for (int i = Dmeas.Count - 1; i > 0; i--)
            {
                // Walking backwards, an entry matching the one before it in hole, deck and
                // property is removed, so only the first of each run, the newest, survives; Weight
                // values sorted t3, t2, t1 lose t1, then t2, leaving t3.
                if (Dmeas[i - 1].HoleId == Dmeas[i].HoleId && Dmeas[i - 1].DeckNumber == Dmeas[i].DeckNumber
                && Dmeas[i - 1].Property == Dmeas[i].Property)
                {
                    Dmeas.RemoveAt(i);
                }
            }

            return Dmeas;
        }

        /// <summary>
        /// Resets the actual values on every record so a new read starts clean.
        /// </summary>
        public void ClearMeasurements()
        {
            foreach (LoadingGridRecord lr in _Records)
            {
                lr.ClearActuals();
            }
        }

        public int CosmosCount()
        {
            return Records.Where(x => x.HasCosmosData()).Count();
        }

        /// <summary>
        /// Requires measurements grouped by hole and deck, as the sorting and filtering above leave
        /// them.
        /// </summary>
        public void ReadMeasurements(List<DeckMeasurement> measurements)
        {
            ClearMeasurements();

            Dictionary<Guid, LoadingGridRecord> holeIds = new Dictionary<Guid, LoadingGridRecord>();
            foreach (var hole in _Records)
            {
                // Each record's hole must have a CosmosGuid, or .Value throws
                // InvalidOperationException; two records with the same GUID make Add throw
                // ArgumentException.
                holeIds.Add(hole.Hole.CosmosGuid.Value, hole);
            }

            //Loop over 2 variables - i and j
            //i is the 'root measurement' which will tell of the hole id
            //j is where we will go through from i until we find a different hole or deck number
            for (int i = 0, j = 0; j < measurements.Count; i = j + 1, j = i)
            {
                // j advances while the next entry shares hole and deck with entry i, so i..j is
                // one deck's group; for entries deck 1 ProductID, deck 1 Weight, deck 2 Horizon,
                // the first group is 0..1 and the next starts at 2.
                while (j < measurements.Count - 1 && (measurements[j + 1].HoleId == measurements[i].HoleId && measurements[j + 1].DeckNumber == measurements[i].DeckNumber))
                {
                    j++;
                }
                // A group whose hole is not in the grid, or whose deck number is above MAX_DECKS,
                // is skipped whole.
                if (!holeIds.ContainsKey(measurements[i].HoleId) || measurements[i].DeckNumber > LoadingGridRecord.MAX_DECKS)
                {
                    continue;
                }
                Guid? productGuid = null;
                Guid? variantGuid = null;
                double? deckWeight = null;
                double? deckHorizon = null;
                double? deckQuantity = null;
                double? nullablevalue = null;

                for (int k = i; k <= j; k++)
                {
                    //If it is a number, convert it. Otherwise, it is a Guid, and we will handle that later on
                    if (double.TryParse(measurements[k].Value, out double deckMeasurements))
                    {
                        nullablevalue = deckMeasurements;
                    }
                    // A continue inside this switch moves on to the next k, so an unparseable
                    // product or variant GUID, or any other property, leaves the values gathered
                    // so far as they are.
                    switch (measurements[k].Property)
                    {

                        case DeckMeasurementProperty.ProductID:
                            if (!Guid.TryParse(measurements[k].Value, out var pg))
                            {
                                continue;
                            }
                            productGuid = pg;
                            break;
                        case DeckMeasurementProperty.VariantID:
                            if (!Guid.TryParse(measurements[k].Value, out var vg))
                            {
                                continue;
                            }
                            variantGuid = vg;
                            break;
                        case DeckMeasurementProperty.Horizon:
                            deckHorizon = nullablevalue;
                            break;
                        // Weight values are stored in deckQuantity and Stemming values in
                        // deckWeight, and they reach SetDeckCosmosValues in the order horizon,
                        // quantity, weight.
                        case DeckMeasurementProperty.Weight:
                            deckQuantity = nullablevalue;
                            break;
                        case DeckMeasurementProperty.Stemming:
                            deckWeight = nullablevalue;
                            break;
                        default:
                            continue;
                    }
                }

                int deckNo = measurements[i].DeckNumber;
                // For deck 0 GetProduct insists on a stemming product, so a non-stemming product
                // there throws and stops the whole read.
                ExplResource deckProduct = GetProduct(productGuid, variantGuid, stemmingOnly: deckNo == 0) as ExplResource;

                // A deck with no resolvable product is skipped, and one whose three values are all
                // null stays cleared.
                if (deckProduct == null)
                    continue;

                if (deckHorizon != null || deckQuantity != null || deckWeight != null)
                    holeIds[measurements[i].HoleId].SetDeckCosmosValues(deckNo, deckProduct.GetRID(), deckHorizon, deckQuantity, deckWeight);
            }
        }

        /// <summary>
        /// The variant GUID wins over the product GUID when both are set; null comes back when
        /// neither is set or CosmosLookup has no entry for the chosen GUID.
        /// </summary>
        private BaseResource GetProduct(Guid? productId, Guid? variantId, bool stemmingOnly)
        {
            var guid = variantId ?? productId;
            if (!guid.HasValue)
                return null;

            if (!BlastContext.Context.Resources.CosmosLookup.TryGetValue(guid.Value, out var br))
            {
                new CosmosProductLookup.MissingProduct(productId, variantId, "unknown");
                return null;
            }

            // Only ExplResource products are checked for stemming; other resource types pass
            // through unchecked.
            if (stemmingOnly && br is ExplResource er)
            {
                if (er.Stemming == false)
                    throw new InvalidOperationException(string.Format(StrResources.stTheSpecifiedProductIsNotValidToUseAsBackfill, br.Abbrev));
            }

            return br;
        }

        /// <summary>
        /// Polls IsReadyAsync about once a second for up to 150 seconds of wall time and returns
        /// false if the plan never reports ready; a null status counts as not ready.
        /// </summary>
        private async Task<bool> WaitForPlanIsReady(PlanApi plansApi, SPBlast blast)
        {
            bool isReady = false;
            DateTime startTime = DateTime.Now;
            while (false == isReady && DateTime.Now.Subtract(startTime).TotalSeconds < 150)
            {
                // An HttpException with code 404 is treated as not ready and polling goes on; any
                // other HTTP error propagates and ends the wait.
                try
                {
                    var status = await plansApi.IsReadyAsync(blast.BlastHeader.CosmosSettings.SiteID, blast.BlastHeader.CosmosSettings.PlanID);
                    isReady = status?.IsReady ?? false;

                    Console.WriteLine($"PlanReadyStatus: {isReady}");
                }
                catch (System.Web.HttpException httpException)
                {
                    // Ignore not found errors
                    if (httpException.GetHttpCode() != 404)
                        throw;
                }
                // The delay is skipped once the plan is ready, so the method returns straight
                // away.
                if (!isReady)
                    await Task.Delay(1000);
            }
            return isReady;
        }

        /// <summary>
        /// Horizon is converted to decimal when present; weight is sent only for products that are
        /// neither packaged nor stemming; item count only for packaged products with a quantity,
        /// rounded by ItemCountBIQRound; and ProductId needs the product's CosmosID to be set.
        /// </summary>
        private static void AddDeck(string holeId, int deck, ExplResource expl, double? weight, double? horizon, double? qty, ref ActualDeckArrayPost deckActuals)
        {
            deckActuals.ActualDecks.Add(new ActualDeckPost
            {
                HoleName = holeId,
                Horizon = horizon == null ? null : (decimal?)horizon,
                Weight = (expl.Packaged || expl.Stemming) ? null : (decimal?)weight,
                Number = deck,
                ItemCount = expl.Packaged && qty != null ? HoleLoading.ItemCountBIQRound(qty.Value) : (int?)null,
                ProductId = expl.CosmosID.Value,
                VariantId = expl.CosmosVariantID
            });
        }
    }
}
