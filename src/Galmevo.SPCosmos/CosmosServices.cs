// Galmevo.SPCosmos: the site's products from the cloud service, and the service licence (answered as with no licence).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cosmos.Authentication;
using Cosmos.Products.Contracts;
using Galmevo.SPCosmos.Api;
using Galmevo.SPCosmos.Client;

namespace Galmevo.SPCosmos.Services
{
	public static class ProductService
	{
		/// <summary>The site's products, asked of the service with the active sign-in's token.</summary>
		public static Task<List<Product>> GetProducts(Guid siteId)
		{
			var api = new ReferenceDataApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
			api.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin?.AccessToken;
			return api.GetProductsAsync(siteId);
		}
	}

	/// <summary>The licence of the cloud features. No licence is held here: renewal is always refused.</summary>
	public static class CosmosLicenceMgr
	{
		/// <summary>Tries to renew the activation without asking the user; always refused (false).</summary>
		public static bool SilentRenewActivation() => false;
	}
}
