// Replacement for the cloud service (not served by any registry): a loopback HTTP server with the endpoints the
// library's client calls, keeping hole and deck measurements, actual decks and products in memory.
// Built only by its own net10.0 project (NET is defined there); the net48 Stubs project skips it.
#if NET
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CosmosServer
{
	public class HoleRef
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}

	/// <summary>A hole measurement (get) and, without ids, a hole measurement post.</summary>
	public class HoleMeasurement
	{
		public Guid Id { get; set; }
		public Guid HoleId { get; set; }
		public string HoleName { get; set; }
		public string Property { get; set; }
		public string Value { get; set; }
		public DateTime TimeOccurred { get; set; }
		public string DeviceName { get; set; }
		public string EquipmentName { get; set; }
		public string UserName { get; set; }
	}

	/// <summary>A deck measurement (get) and, without ids, a deck measurement post.</summary>
	public class DeckMeasurement
	{
		public Guid Id { get; set; }
		public Guid HoleId { get; set; }
		public string HoleName { get; set; }
		public int DeckNumber { get; set; }
		public string Property { get; set; }
		public string Value { get; set; }
		public DateTime TimeOccurred { get; set; }
		public string DeviceName { get; set; }
		public string EquipmentName { get; set; }
		public string UserName { get; set; }
	}

	public class ActualDeck
	{
		public string HoleName { get; set; }
		public int Number { get; set; }
		public Guid ProductId { get; set; }
		public Guid? VariantId { get; set; }
		public decimal? Weight { get; set; }
		public decimal? Horizon { get; set; }
		public int? ItemCount { get; set; }
	}

	public class ActualDeckArray
	{
		public List<ActualDeck> ActualDecks { get; set; }
	}

	public class ProductVariant
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}

	public class Product
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Abbreviation { get; set; }
		public List<ProductVariant> Variants { get; set; } = new List<ProductVariant>();
	}

	/// <summary>A refused request: status, error code and the messages sent back as JSON.</summary>
	public class RequestException : Exception
	{
		public int Status { get; }
		public string Code { get; }
		public List<string> Errors { get; }

		public RequestException(int status, string code, string message, params string[] errors) : base(message)
		{
			Status = status;
			Code = code;
			Errors = errors.ToList();
		}
	}

	/// <summary>Everything posted, by site and plan. Holes get an id the first time their name is met in a plan.</summary>
	public class Store
	{
		private readonly Dictionary<(Guid, Guid), List<HoleRef>> _Holes = new Dictionary<(Guid, Guid), List<HoleRef>>();
		private readonly List<(Guid Site, Guid Plan, HoleMeasurement M)> _HoleMeasurements = new List<(Guid, Guid, HoleMeasurement)>();
		private readonly List<(Guid Site, Guid Plan, DeckMeasurement M)> _DeckMeasurements = new List<(Guid, Guid, DeckMeasurement)>();
		private readonly Dictionary<Guid, List<Product>> _Products = new Dictionary<Guid, List<Product>>();

		public List<HoleRef> Holes(Guid site, Guid plan)
		{
			if (!_Holes.TryGetValue((site, plan), out var list))
				_Holes[(site, plan)] = list = new List<HoleRef>();
			return list;
		}

		public HoleRef Hole(Guid site, Guid plan, string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				throw new RequestException(400, "InvalidRequest", "The request is not valid.", "A hole name is required.");
			var holes = Holes(site, plan);
			var hole = holes.FirstOrDefault(h => h.Name == name);
			if (hole == null)
				holes.Add(hole = new HoleRef { Id = Guid.NewGuid(), Name = name });
			return hole;
		}

		public List<HoleMeasurement> HoleMeasurementsOfPlan(Guid site, Guid plan) => _HoleMeasurements.Where(x => x.Site == site && x.Plan == plan).Select(x => x.M).ToList();
		public List<HoleMeasurement> HoleMeasurementsOfHole(Guid site, Guid hole) => _HoleMeasurements.Where(x => x.Site == site && x.M.HoleId == hole).Select(x => x.M).ToList();
		public List<DeckMeasurement> DeckMeasurementsOfPlan(Guid site, Guid plan) => _DeckMeasurements.Where(x => x.Site == site && x.Plan == plan).Select(x => x.M).ToList();
		public List<DeckMeasurement> DeckMeasurementsOfHole(Guid site, Guid hole) => _DeckMeasurements.Where(x => x.Site == site && x.M.HoleId == hole).Select(x => x.M).ToList();

		public int AddHoleMeasurements(Guid site, Guid plan, List<HoleMeasurement> posts)
		{
			foreach (var p in posts)
			{
				if (string.IsNullOrWhiteSpace(p.Property))
					throw new RequestException(400, "InvalidRequest", "The request is not valid.", "A measurement property is required.");
			}
			foreach (var p in posts)
			{
				var hole = Hole(site, plan, p.HoleName);
				_HoleMeasurements.Add((site, plan, new HoleMeasurement
				{
					Id = Guid.NewGuid(), HoleId = hole.Id, HoleName = hole.Name, Property = p.Property, Value = p.Value,
					TimeOccurred = p.TimeOccurred == default ? DateTime.UtcNow : p.TimeOccurred.ToUniversalTime(),
					DeviceName = p.DeviceName, EquipmentName = p.EquipmentName, UserName = p.UserName,
				}));
			}
			return posts.Count;
		}

		public int AddDeckMeasurements(Guid site, Guid plan, List<DeckMeasurement> posts)
		{
			foreach (var p in posts)
			{
				if (string.IsNullOrWhiteSpace(p.Property) || p.DeckNumber < 0)
					throw new RequestException(400, "InvalidRequest", "The request is not valid.", "Each deck measurement needs a property and a deck number of 0 or more.");
			}
			foreach (var p in posts)
			{
				var hole = Hole(site, plan, p.HoleName);
				_DeckMeasurements.Add((site, plan, new DeckMeasurement
				{
					Id = Guid.NewGuid(), HoleId = hole.Id, HoleName = hole.Name, DeckNumber = p.DeckNumber, Property = p.Property, Value = p.Value,
					TimeOccurred = p.TimeOccurred == default ? DateTime.UtcNow : p.TimeOccurred.ToUniversalTime(),
					DeviceName = p.DeviceName, EquipmentName = p.EquipmentName, UserName = p.UserName,
				}));
			}
			return posts.Count;
		}

		/// <summary>
		/// Records the loaded decks as deck measurements: product, variant, weight (the item count for
		/// packaged products) and horizon, all at the time of the import.
		/// </summary>
		public int ImportActualDecks(Guid site, Guid plan, ActualDeckArray decks)
		{
			if (decks?.ActualDecks == null)
				throw new RequestException(400, "InvalidRequest", "The request is not valid.", "actualDecks is required.");
			var errors = new List<string>();
			foreach (var d in decks.ActualDecks)
			{
				if (string.IsNullOrWhiteSpace(d.HoleName))
					errors.Add("A deck has no hole name.");
				if (d.Number < 0)
					errors.Add($"Hole {d.HoleName}: deck number {d.Number} is not valid.");
				if (d.ProductId == Guid.Empty)
					errors.Add($"Hole {d.HoleName} deck {d.Number}: a product is required.");
			}
			if (errors.Count > 0)
				throw new RequestException(400, "InvalidActualDecks", "The actual decks were not imported.", errors.ToArray());
			DateTime now = DateTime.UtcNow;
			var posts = new List<DeckMeasurement>();
			foreach (var d in decks.ActualDecks)
			{
				DeckMeasurement M(string property, string value) => new DeckMeasurement { HoleName = d.HoleName, DeckNumber = d.Number, Property = property, Value = value, TimeOccurred = now, DeviceName = "ActualDecksImport" };
				posts.Add(M("ProductID", d.ProductId.ToString()));
				if (d.VariantId.HasValue)
					posts.Add(M("VariantID", d.VariantId.Value.ToString()));
				decimal? weight = d.Weight ?? d.ItemCount;
				if (weight.HasValue)
					posts.Add(M("Weight", weight.Value.ToString(CultureInfo.InvariantCulture)));
				if (d.Horizon.HasValue)
					posts.Add(M("Horizon", d.Horizon.Value.ToString(CultureInfo.InvariantCulture)));
			}
			AddDeckMeasurements(site, plan, posts);
			return decks.ActualDecks.Count;
		}

		public List<Product> Products(Guid site) => _Products.TryGetValue(site, out var list) ? list : new List<Product>();

		/// <summary>Adds the products to the site's; a product with a known id replaces the old one.</summary>
		public int AddProducts(Guid site, List<Product> products)
		{
			if (!_Products.TryGetValue(site, out var list))
				_Products[site] = list = new List<Product>();
			foreach (var p in products)
			{
				if (p.Id == Guid.Empty || string.IsNullOrWhiteSpace(p.Name))
					throw new RequestException(400, "InvalidRequest", "The request is not valid.", "Each product needs an id and a name.");
				list.RemoveAll(x => x.Id == p.Id);
				list.Add(p);
			}
			return products.Count;
		}
	}

	public static class Program
	{
		public const int DefaultPort = 5089;
		public const string DefaultToken = "spcosmos-local-token";

		private static readonly JsonSerializerOptions _Json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true };
		private static readonly Regex _Route = new Regex(@"^/sites/(?<site>[0-9a-fA-F-]{36})/(?:(?<kind>plans|holes)/(?<id>[0-9a-fA-F-]{36})/)?(?<what>[a-z]+)/?$");

		/// <summary>Arguments: [port] [token]; the token defaults to SPCOSMOS_TOKEN, else DefaultToken.</summary>
		public static int Main(string[] args)
		{
			int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : DefaultPort;
			string token = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("SPCOSMOS_TOKEN");
			if (string.IsNullOrWhiteSpace(token))
				token = DefaultToken;
			var listener = new HttpListener();
			string prefix = $"http://127.0.0.1:{port}/";
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("Listening on " + prefix);
			var store = new Store();
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = listener.GetContext();
				}
				catch (HttpListenerException)
				{
					break;
				}
				Handle(ctx, store, token);
			}
			return 0;
		}

		private static void Handle(HttpListenerContext ctx, Store store, string token)
		{
			int status = 200;
			object result;
			try
			{
				string auth = ctx.Request.Headers["Authorization"] ?? "";
				if (auth != "Bearer " + token)
					throw new RequestException(401, "Unauthorized", "A valid bearer token is required.");
				result = Route(ctx.Request, store);
			}
			catch (RequestException ex)
			{
				status = ex.Status;
				result = new { code = ex.Code, message = ex.Message, errors = ex.Errors.Select(e => new { message = e }).ToList() };
			}
			catch (JsonException ex)
			{
				status = 400;
				result = new { code = "InvalidJson", message = "The request body is not valid JSON.", errors = new[] { new { message = ex.Message } } };
			}
			catch (Exception ex)
			{
				status = 500;
				result = new { code = "ServerError", message = ex.Message, errors = new object[0] };
			}
			Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} -> {status}");
			byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(result, _Json));
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}

		private static T Body<T>(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				T value = JsonSerializer.Deserialize<T>(reader.ReadToEnd(), _Json);
				if (value == null)
					throw new RequestException(400, "InvalidRequest", "The request body is empty.");
				return value;
			}
		}

		private static object Route(HttpListenerRequest request, Store store)
		{
			Match m = _Route.Match(request.Url.AbsolutePath);
			if (!m.Success)
				throw new RequestException(404, "NotFound", "No such resource: " + request.Url.AbsolutePath);
			Guid site = Guid.Parse(m.Groups["site"].Value);
			string kind = m.Groups["kind"].Value;
			Guid id = kind == "" ? Guid.Empty : Guid.Parse(m.Groups["id"].Value);
			string what = m.Groups["what"].Value;
			bool get = request.HttpMethod == "GET", post = request.HttpMethod == "POST";
			lock (store)
			{
				switch ((kind, what))
				{
					case ("plans", "measurements") when get: return new { measurements = store.HoleMeasurementsOfPlan(site, id) };
					case ("plans", "measurements") when post: return new { count = store.AddHoleMeasurements(site, id, Body<List<HoleMeasurement>>(request)) };
					case ("holes", "measurements") when get: return new { measurements = store.HoleMeasurementsOfHole(site, id) };
					case ("plans", "deckmeasurements") when get: return new { measurements = store.DeckMeasurementsOfPlan(site, id) };
					case ("plans", "deckmeasurements") when post: return new { count = store.AddDeckMeasurements(site, id, Body<List<DeckMeasurement>>(request)) };
					case ("holes", "deckmeasurements") when get: return new { measurements = store.DeckMeasurementsOfHole(site, id) };
					case ("plans", "actualdecks") when post: return new { count = store.ImportActualDecks(site, id, Body<ActualDeckArray>(request)) };
					case ("plans", "holes") when get: return store.Holes(site, id);
					case ("plans", "ready") when get: return new { isReady = true };
					case ("", "products") when get: return store.Products(site);
					case ("", "products") when post: return new { count = store.AddProducts(site, Body<List<Product>>(request)) };
				}
			}
			throw new RequestException(404, "NotFound", $"No such resource: {request.HttpMethod} {request.Url.AbsolutePath}");
		}
	}
}
#endif
