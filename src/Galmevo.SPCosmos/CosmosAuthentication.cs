// Cosmos.Authentication: sign-in to the cloud service; a plain stand-in that signs in with a user name and a fixed token.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Cosmos.Authentication
{
	public enum LoginResultStatus
	{
		Success,
		Cancelled,
		Failed,
	}

	/// <summary>A signed-in user and the bearer token sent to the service.</summary>
	public class CosmosLogin
	{
		public string Username { get; set; }
		public string AccessToken { get; set; }
	}

	public class LoginResult
	{
		public LoginResultStatus Status { get; set; }
		public CosmosLogin Login { get; set; }
	}

	/// <summary>
	/// Stand-in for the service's sign-in: no dialog, the user is SPCOSMOS_USER (default the system
	/// user) and the token is SPCOSMOS_TOKEN (default DefaultToken, which the replacement server
	/// accepts by default).
	/// </summary>
	public class CosmosAuthenticator
	{
		public const string DefaultToken = "spcosmos-local-token";

		public static CosmosAuthenticator Instance { get; } = new CosmosAuthenticator();

		/// <summary>The current sign-in, null until AuthenticateWithUserLogin succeeds.</summary>
		public CosmosLogin ActiveLogin { get; private set; }

		public Task<LoginResult> AuthenticateWithUserLogin(IWin32Window owner)
		{
			if (ActiveLogin == null)
			{
				string user = Environment.GetEnvironmentVariable("SPCOSMOS_USER");
				string token = Environment.GetEnvironmentVariable("SPCOSMOS_TOKEN");
				ActiveLogin = new CosmosLogin
				{
					Username = string.IsNullOrWhiteSpace(user) ? Environment.UserName : user,
					AccessToken = string.IsNullOrWhiteSpace(token) ? DefaultToken : token,
				};
			}
			return Task.FromResult(new LoginResult { Status = LoginResultStatus.Success, Login = ActiveLogin });
		}
	}
}
