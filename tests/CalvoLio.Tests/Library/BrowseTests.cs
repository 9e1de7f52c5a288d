using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CalvoLio.Library.Api;
using CalvoLio.Library.Api.Java;
using Xunit;

namespace CalvoLio.Tests.Library
{
	/// <summary>Listing folders and galleries, and node existence, against the stand-in.</summary>
	[Collection("Api")]
	public class BrowseTests
	{
		private readonly ApiFixture fx;
		public BrowseTests(ApiFixture fx) { this.fx = fx; }

		[Fact]
		public void Folder_with_more_than_a_page_of_children_comes_back_complete_and_in_order()
		{
			// 300 subfolders and 130 galleries are more than one page of children, and both lists
			// are expected whole and in creation order.
			var big = fx.Folder("Big");
			var folders = Enumerable.Range(1, 300).Select(i => fx.Folder("Sub " + i, big).Name).ToArray();
			var albums = Enumerable.Range(1, 130).Select(i => fx.Album("Gallery " + i, big).Name).ToArray();
			string uri = fx.State.UriOf(big);

			Assert.Equal(folders, FolderApi.GetFolders(fx.Auth, uri).Select(f => f.Name));
			Assert.Equal(albums, AlbumApi.GetAlbums(fx.Auth, uri).Select(a => a.Name));
		}

		[Fact]
		public void Top_level_of_the_user_lists_its_folders_and_galleries()
		{
			var folder = fx.Folder("Top Folder");
			// The name and privacy are changed on the node after it is created; the listing is
			// expected to give back "Top Folder", with UrlPath "/Top-Folder".
			folder.Name = " Top\tFolder ";
			folder.Privacy = "Unlisted";
			var album = fx.Album("Top Gallery");
			album.SecurityType = "Password";
			// The one image makes ImageCount 1, and its download URL is expected as the gallery's
			// Highlight.
			var image = fx.State.AddImage(album, "cover.jpg", new byte[] { 1, 2, 3 });

			var f = FolderApi.GetFolders(fx.Auth).Single(x => x.NodeId == folder.NodeId);
			Assert.Equal(("Top Folder", "Unlisted", "None", "/Top-Folder", true), (f.Name, f.Privacy, f.SecurityType, f.UrlPath, f.IsEmpty));
			Assert.Equal(fx.State.WebUriOf(folder), f.WebUri);
			var a = AlbumApi.GetAlbums(fx.Auth).Single(x => x.NodeId == album.NodeId);
			Assert.Equal(("Top Gallery", "Password", 1), (a.Name, a.SecurityType, a.ImageCount));
			Assert.Equal(fx.State.DownloadUrl(image), a.Highlight);
		}

		[Fact]
		public void Exists_and_CheckExistence_are_false_only_once_the_node_is_removed()
		{
			var folder = fx.Folder("Doomed");
			var album = fx.Album("Doomed Gallery", folder);
			string folderUri = fx.State.UriOf(folder), albumUri = fx.State.UriOf(album);

			Assert.True(FolderApi.Exists(fx.Auth, folderUri));
			// The album's URI gets an answer that holds no Folder, so Exists reports false rather
			// than throwing.
			Assert.False(FolderApi.Exists(fx.Auth, albumUri)); // an answer without a Folder
			Assert.True(AlbumApi.CheckExistence(fx.Auth, albumUri));
			// Removing the folder takes its gallery with it, so both checks turn false.
			fx.Remove(folder);
			Assert.False(FolderApi.Exists(fx.Auth, folderUri));
			Assert.False(AlbumApi.CheckExistence(fx.Auth, albumUri));
		}

		[Fact]
		public void Failing_listing_raises_ApiException_with_the_servers_status()
		{
			var missing = Assert.Throws<ApiException>(() => FolderApi.GetFolders(fx.Auth, "/api/v2/folder/user/jdoe/No-Such-Folder"));
			Assert.Equal(404, missing.HTTP_CODE);

			// An unknown token and secret get 401, which is expected to surface as ApiException
			// from both listing and Exists.
			var stranger = ApiFixture.NewAuth();
			stranger.Token = "unknown";
			stranger.Secret = "unknown";
			Assert.Equal(401, Assert.Throws<ApiException>(() => AlbumApi.GetAlbums(stranger, fx.State.UriOf(fx.State.Root))).HTTP_CODE);
			Assert.Equal(401, Assert.Throws<ApiException>(() => FolderApi.Exists(stranger, fx.State.UriOf(fx.State.Root))).HTTP_CODE);
		}

		[Fact]
		public void A_page_request_that_fails_raises_its_own_ApiException()
		{
			// A server that counts one child (the count=1 request) and answers every page with 503.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			using var listener = new HttpListener();
			listener.Prefixes.Add(baseUrl + "/");
			listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					var ctx = await listener.GetContextAsync();
					// Only the request with count=1 gets 200; every page request gets 503, though
					// each response carries the same body that reports one page.
					ctx.Response.StatusCode = ctx.Request.QueryString["count"] == "1" ? 200 : 503;
					ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"Response\":{\"Pages\":{\"Total\":1}}}"));
					ctx.Response.Close();
				}
			});
			// This redirect holds only for the try block; the finally block restores the fixture's
			// address.
			Environment.SetEnvironmentVariable("CALVOLIO_API_BASE", baseUrl);
			try
			{
				Assert.Equal(503, Assert.Throws<ApiException>(() => FolderApi.GetFolders(fx.Auth, "/api/v2/folder/user/jdoe")).HTTP_CODE);
				Assert.Equal(503, Assert.Throws<ApiException>(() => ImageApi.GetImages(fx.Auth, "/api/v2/album/x")).HTTP_CODE);
			}
			finally
			{
				Environment.SetEnvironmentVariable("CALVOLIO_API_BASE", fx.Server.BaseUrl);
			}
		}
	}
}
