// Galmevo.SPCosmos: HTTP client of the cloud service (JSON over HttpClient with the sign-in's bearer token).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Cosmos.Holes.Contracts.Get;
using Cosmos.Holes.Contracts.Post;
using Cosmos.PlanMetadata.Contracts.Get;
using Cosmos.Products.Contracts;
using Galmevo.SPCosmos.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Galmevo.SPCosmos.Client
{
	public enum CosmosEnvironment
	{
		Production,
		Staging,
		Test,
		Local,
	}

	/// <summary>
	/// Where the service is. Settings come from the environment variables SPCOSMOS_API_URI (default
	/// http://127.0.0.1:5089/, the replacement server on this machine) and SPCOSMOS_ENVIRONMENT
	/// (default Local).
	/// </summary>
	public static class CosmosConfiguration
	{
		public const string DefaultApiUri = "http://127.0.0.1:5089/";

		public static CosmosEnvironment Environment
		{
			get
			{
				string value = System.Environment.GetEnvironmentVariable("SPCOSMOS_ENVIRONMENT");
				return Enum.TryParse(value, true, out CosmosEnvironment env) ? env : CosmosEnvironment.Local;
			}
		}

		public static string Name() => Environment.ToString();

		/// <summary>The service's base address, always ending with '/'.</summary>
		public static Uri ExternalApiUri()
		{
			string value = System.Environment.GetEnvironmentVariable("SPCOSMOS_API_URI");
			if (string.IsNullOrWhiteSpace(value))
				value = DefaultApiUri;
			if (!value.EndsWith("/"))
				value += "/";
			return new Uri(value);
		}
	}

	/// <summary>Per-API settings: the base address and the bearer token sent with each request.</summary>
	public class Configuration
	{
		public string BasePath { get; set; }
		public string AccessToken { get; set; }
	}

	/// <summary>
	/// The service answered with an error status; ErrorCode is the HTTP status (callers catch it
	/// as an HttpException too, and read it there with GetHttpCode) and ErrorContent holds the
	/// body (JSON code, message, errors).
	/// </summary>
	public class ApiException : System.Web.HttpException
	{
		public string ErrorContent { get; }

		public new int ErrorCode => GetHttpCode();

		public ApiException(int errorCode, string message, string errorContent = null) : base(errorCode, message)
		{
			ErrorContent = errorContent;
		}
	}

	/// <summary>The service could not be reached at all (no connection).</summary>
	public class CosmosUnreachableException : Exception
	{
		public CosmosUnreachableException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>Sends the requests of one API: JSON in and out, bearer token from Configuration.</summary>
	public abstract class ApiBase
	{
		private static readonly HttpClient _Http = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

		public Configuration Configuration { get; }

		protected ApiBase(string basePath)
		{
			Configuration = new Configuration { BasePath = basePath };
		}

		protected Task<T> GetAsync<T>(string path) => SendAsync<T>(HttpMethod.Get, path, null);

		protected Task<T> PostAsync<T>(string path, object body) => SendAsync<T>(HttpMethod.Post, path, body);

		private async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
		{
			var uri = new Uri(new Uri(Configuration.BasePath.EndsWith("/") ? Configuration.BasePath : Configuration.BasePath + "/"), path);
			using (var request = new HttpRequestMessage(method, uri))
			{
				if (!string.IsNullOrEmpty(Configuration.AccessToken))
					request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Configuration.AccessToken);
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				if (body != null)
					request.Content = new StringContent(JsonConvert.SerializeObject(body, new StringEnumConverter()), Encoding.UTF8, "application/json");
				HttpResponseMessage response;
				try
				{
					response = await _Http.SendAsync(request).ConfigureAwait(false);
				}
				catch (HttpRequestException ex)
				{
					throw new CosmosUnreachableException("The cloud service at " + uri.GetLeftPart(UriPartial.Authority) + " cannot be reached.", ex);
				}
				using (response)
				{
					string content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						throw new ApiException((int)response.StatusCode, string.Format("{0} {1} failed: {2} {3}", method, uri.AbsolutePath, (int)response.StatusCode, response.ReasonPhrase), content);
					return string.IsNullOrWhiteSpace(content) ? default(T) : JsonConvert.DeserializeObject<T>(content, new StringEnumConverter());
				}
			}
		}
	}
}

namespace Galmevo.SPCosmos.Api
{
	public class HoleMeasurementApi : ApiBase
	{
		public HoleMeasurementApi(string basePath) : base(basePath)
		{
		}

		/// <summary>Every measurement recorded for the hole.</summary>
		public Task<HoleMeasurementArray> GetHoleMeasurementsForHoleAsync(Guid siteId, Guid holeId)
			=> GetAsync<HoleMeasurementArray>($"sites/{siteId}/holes/{holeId}/measurements");
	}

	public class DeckMeasurementApi : ApiBase
	{
		public DeckMeasurementApi(string basePath) : base(basePath)
		{
		}

		/// <summary>Every deck measurement recorded for the plan's holes.</summary>
		public Task<DeckMeasurementArray> GetDeckMeasurementsForPlanAsync(Guid siteId, Guid planId)
			=> GetAsync<DeckMeasurementArray>($"sites/{siteId}/plans/{planId}/deckmeasurements");

		/// <summary>Every deck measurement recorded for the hole.</summary>
		public Task<DeckMeasurementArray> GetDeckMeasurementsForHoleAsync(Guid siteId, Guid holeId)
			=> GetAsync<DeckMeasurementArray>($"sites/{siteId}/holes/{holeId}/deckmeasurements");
	}

	public class DeckActualsApi : ApiBase
	{
		public DeckActualsApi(string basePath) : base(basePath)
		{
		}

		/// <summary>Records the loaded decks of the plan's holes (by hole name).</summary>
		public Task ImportActualDecksAsync(Guid siteId, Guid planId, ActualDeckArrayPost actualDecks)
			=> PostAsync<object>($"sites/{siteId}/plans/{planId}/actualdecks", actualDecks);
	}

	public class PlanApi : ApiBase
	{
		public PlanApi(string basePath) : base(basePath)
		{
		}

		public Task<PlanReadyStatus> IsReadyAsync(Guid siteId, Guid planId)
			=> GetAsync<PlanReadyStatus>($"sites/{siteId}/plans/{planId}/ready");
	}

	public class ReferenceDataApi : ApiBase
	{
		public ReferenceDataApi(string basePath) : base(basePath)
		{
		}

		/// <summary>The products the site uses.</summary>
		public Task<List<Product>> GetProductsAsync(Guid siteId)
			=> GetAsync<List<Product>>($"sites/{siteId}/products");
	}
}
