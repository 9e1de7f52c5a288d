/*
 * Creates galleries and folders through AlbumApi and FolderApi, then checks both the API listing
 * and the node tree kept in the fixture's server state, because some fields, such as passwords and
 * sort settings, appear only on the stored node. Every class in the "Api" collection shares one
 * fixture, so each test builds its own folder with a distinct name. The GenerateNiceName test
 * calls the method directly and needs no server.
 */
using System.Linq;
using CalvoLio.Library.Api;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using Xunit;

namespace CalvoLio.Tests.Library
{
	/// <summary>Creating folders and galleries against the stand-in, and GenerateNiceName.</summary>
	[Collection("Api")]
	public class CreateTests
	{
		/// <summary>
		/// The fixture is shared across the collection, so nodes created here stay visible to later
		/// tests.
		/// </summary>
		private readonly ApiFixture fx;
		public CreateTests(ApiFixture fx) { this.fx = fx; }

		[Fact]
		public void Gallery_created_in_a_folder_is_listed_there_with_privacy_and_security()
		{
			var folder = fx.Folder("Holidays");

			// The arguments in order are parent path, name, description, URL name, privacy,
			// security type, password, hint and grant list, which is null here.
			var created = AlbumApi.CreateAlbum(fx.Auth, folder.UrlPath, "Rome 2024", "desc", "rome", "Unlisted", "Password", "pw", "hint", null);

			// GetAlbums takes the folder's URI rather than its URL path. Single also proves the
			// new folder holds exactly one child.
			var listed = AlbumApi.GetAlbums(fx.Auth, fx.State.UriOf(folder)).Single();
			Assert.Equal((created.Uri, "Rome 2024", "Unlisted", "Password"), (listed.Uri, listed.Name, listed.Privacy, listed.SecurityType));
			var node = folder.Children.Single();
			// The stored URL name is expected as "Rome-2024", the nice-name form of the gallery
			// name, not the "rome" argument.
			Assert.Equal(("Rome-2024", "pw", "hint"), (node.UrlName, node.Password, node.PasswordHint));
		}

		[Fact]
		public void Password_gallery_without_a_password_inside_a_password_folder_inherits_it()
		{
			var folder = fx.Folder("Locked");
			(folder.SecurityType, folder.Password, folder.PasswordHint) = ("Password", "pw", "hint");

			// The gallery asks for "Password" security but passes a null password and hint.
			AlbumApi.CreateAlbum(fx.Auth, folder.UrlPath, "Inside", null, null, "Public", "Password", null, null, null);

			Assert.Equal("Password", AlbumApi.GetAlbums(fx.Auth, fx.State.UriOf(folder)).Single().SecurityType);
			var node = folder.Children.Single();
			// The stored node carries the folder's password and hint.
			Assert.Equal(("pw", "hint"), (node.Password, node.PasswordHint));
		}

		[Fact]
		public void Folder_created_at_the_root_is_listed_at_the_root()
		{
			// With a null security type the folder lists as "None" and stores no password, even
			// though "pw" is passed.
			var created = FolderApi.CreateFolder(fx.Auth, "/", "New Root Folder", "", "", "Private", null, "pw", "hint", null, "Name", "Ascending");

			// The test filters by URI because other tests may have left folders at the root.
			var listed = FolderApi.GetFolders(fx.Auth).Single(f => f.Uri == created.Uri);
			Assert.Equal(("New Root Folder", "/New-Root-Folder", "Private", "None"), (listed.Name, listed.UrlPath, listed.Privacy, listed.SecurityType));
			var node = fx.State.FindByUri(created.Uri);
			Assert.Equal(("Name", "Ascending", null), (node.SortMethod, node.SortDirection, node.Password));
		}

		[Fact]
		public void Second_node_with_the_same_name_is_renamed_not_refused()
		{
			var folder = fx.Folder("Twins");

			var first = AlbumApi.CreateAlbum(fx.Auth, folder.UrlPath, "Same", null, null, "Public", "None", null, null, null);
			// The second create uses the same name in the same folder.
			var second = AlbumApi.CreateAlbum(fx.Auth, folder.UrlPath, "Same", null, null, "Public", "None", null, null, null);

			Assert.NotEqual(first.Uri, second.Uri);
			// The second name gets " (2)" appended, and the listing keeps creation order.
			Assert.Equal(new[] { "Same", "Same (2)" }, AlbumApi.GetAlbums(fx.Auth, fx.State.UriOf(folder)).Select(a => a.Name));
		}

		[Fact]
		public void Create_under_a_missing_folder_returns_null()
		{
			// A parent path that resolves to no folder yields null, not an exception.
			Assert.Null(AlbumApi.CreateAlbum(fx.Auth, "/No-Such-Folder", "Lost", null, null, "Public", "None", null, null, null));
		}

		[Fact]
		public void Grant_list_with_one_bad_address_raises_AddGrantException_naming_it_and_the_gallery_stays()
		{
			var folder = fx.Folder("Shared");

			// The grant list mixes comma and space separators, and its middle entry is not a valid
			// address.
			var e = Assert.Throws<AddGrantException>(() => AlbumApi.CreateAlbum(fx.Auth, folder.UrlPath, "Family", null, null, "Private", "GrantAccess", null, null, "ann@example.com, not-an-address bob@example.org"));

			// The exception message is exactly the bad entry.
			Assert.Equal("not-an-address", e.Message);
			// The gallery already exists when the exception is thrown, and GetNode hands it back.
			var album = (SmugAlbum)e.GetNode();
			Assert.Equal(album.Uri, AlbumApi.GetAlbums(fx.Auth, fx.State.UriOf(folder)).Single().Uri);
			// Both valid entries are still granted, in input order.
			Assert.Equal(new[] { "ann@example.com", "bob@example.org" }, fx.State.FindByUri(album.Uri).Grants);
		}

		[Fact]
		public void GenerateNiceName_rules()
		{
			// Spaces become dashes, punctuation goes, letters of any script stay, the first is upper case.
			Assert.Equal("Été-2024-ab-c", AlbumApi.GenerateNiceName("été 2024, a.b (c)!"));
			// A single lower-case letter is upper-cased.
			Assert.Equal("X", AlbumApi.GenerateNiceName("x"));
			// An 81-character input is cut to 60 characters.
			Assert.Equal("A" + new string('b', 59), AlbumApi.GenerateNiceName("a" + new string('b', 80)));
		}
	}
}
