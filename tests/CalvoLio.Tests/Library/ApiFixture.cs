using System;
using CalvoLio.ApiServer;
using CalvoLio.Library.Api.Java;
using Xunit;

namespace CalvoLio.Tests.Library
{
	/// <summary>
	/// One stand-in server for all library tests (collection "Api": run one at a time, since they share the
	/// server, its account and CALVOLIO_API_BASE), and one signed-in session on it.
	/// </summary>
	public sealed class ApiFixture : IDisposable
	{
		public ApiServer.ApiServer Server { get; }
		public ServerState State => Server.State;
		public ApiAuthentication Auth { get; }

		public ApiFixture()
		{
			Server = ApiServer.ApiServer.Start(new ServerOptions { Port = 0 });
			Environment.SetEnvironmentVariable("CALVOLIO_API_BASE", Server.BaseUrl);
			// Once a test run, as the program does once a start: each call appends the default parameters again.
			CalvoLio.Library.Api.Java.Api.Initialize();
			Auth = NewAuth();
			var result = new Authenticator(Auth).Login(State.Email, State.Password, null).Result;
			Auth.Nickname = result.Access.User.Nickname;
		}

		public static ApiAuthentication NewAuth() =>
			new ApiAuthentication { APIKey = "YOUR_API_KEY", APISecret = "YOUR_API_SECRET", UserAgent = "CalvoLio.Tests" };

		public Node Folder(string name, Node parent = null) { lock (State.Sync) return State.AddFolder(parent, name); }
		public Node Album(string name, Node parent = null) { lock (State.Sync) return State.AddAlbum(parent, name); }
		public void Remove(Node node) { lock (State.Sync) State.Remove(node); }

		public void Dispose() => Server.Dispose();
	}

	[CollectionDefinition("Api")]
	public class ApiCollection : ICollectionFixture<ApiFixture> { }
}
