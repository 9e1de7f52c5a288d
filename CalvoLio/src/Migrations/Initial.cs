/*
 * Builds the first version of the local SQLite schema, which App's call to Database.Migrate
 * applies to a new database before later migrations add their columns. Up creates five independent
 * tables and Down drops the same five. Gallery, folder and user rows are keyed by their Uri
 * string, and upload rows by an integer ID. No foreign keys are declared, so ParentUri and
 * AlbumUri are plain text that the database never checks against another table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CalvoLio.Data;

namespace CalvoLio.Migrations
{
    /// <summary>
    /// Creates the five tables as they stood before DuplicateChecking: the snapshot less the
    /// columns that DuplicateChecking, ReplaceImageUri and UploadImageUri add.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20170101000000_Initial")]
    public class Initial : Migration
    {
        /// <summary>
        /// Runs once, when the database has no record of this migration. Each table is created with
        /// its primary key inline, so no separate index step follows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Albums are keyed by Uri. ParentUri names the containing folder or user only by
            // value, so removing a parent row leaves its albums in place.
            migrationBuilder.CreateTable(
                name: "Albums",
                columns: table => new
                {
                    Uri = table.Column<string>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    Highlight = table.Column<string>(nullable: true),
                    ImageCount = table.Column<int>(nullable: false),
                    LoadedAlbums = table.Column<bool>(nullable: false),
                    LoadedFolders = table.Column<bool>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    NodeId = table.Column<string>(nullable: true),
                    ParentUri = table.Column<string>(nullable: true),
                    Privacy = table.Column<string>(nullable: true),
                    SecurityType = table.Column<string>(nullable: true),
                    SequenceInParent = table.Column<int>(nullable: false),
                    WebUri = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Albums", x => x.Uri));

            // Archive of finished uploads. The SQLite autoincrement annotation keeps an ID from
            // being reused after its row is deleted. The dates are stored as 64-bit numbers;
            // UploadQueue fills DateQueued with UTC ticks.
            migrationBuilder.CreateTable(
                name: "Completed",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    AlbumUri = table.Column<string>(nullable: true),
                    AutoUpload = table.Column<bool>(nullable: false),
                    Caption = table.Column<string>(nullable: true),
                    DateCompleted = table.Column<long>(nullable: false),
                    DateQueued = table.Column<long>(nullable: false),
                    Keywords = table.Column<string>(nullable: true),
                    Path = table.Column<string>(nullable: true),
                    Size = table.Column<long>(nullable: false),
                    Title = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Completed", x => x.ID));

            // Folders carry the same tree columns as Albums, plus counts of their child albums and
            // folders and an IsEmpty flag, all stored as non-null values.
            migrationBuilder.CreateTable(
                name: "Folders",
                columns: table => new
                {
                    Uri = table.Column<string>(nullable: false),
                    AlbumCount = table.Column<int>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    FolderCount = table.Column<int>(nullable: false),
                    Highlight = table.Column<string>(nullable: true),
                    IsEmpty = table.Column<bool>(nullable: false),
                    LoadedAlbums = table.Column<bool>(nullable: false),
                    LoadedFolders = table.Column<bool>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    NodeId = table.Column<string>(nullable: true),
                    ParentUri = table.Column<string>(nullable: true),
                    Privacy = table.Column<string>(nullable: true),
                    SecurityType = table.Column<string>(nullable: true),
                    SequenceInParent = table.Column<int>(nullable: false),
                    UrlPath = table.Column<string>(nullable: true),
                    WebUri = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Folders", x => x.Uri));

            // The live queue, including failed and duplicate entries. Status is an int column, so
            // the stored number of each SmugUpload.STATUS value must keep its meaning for rows
            // that already exist.
            migrationBuilder.CreateTable(
                name: "Uploads",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    AlbumUri = table.Column<string>(nullable: true),
                    AutoUpload = table.Column<bool>(nullable: false),
                    Caption = table.Column<string>(nullable: true),
                    DateCompleted = table.Column<long>(nullable: false),
                    DateQueued = table.Column<long>(nullable: false),
                    FailureMessage = table.Column<string>(nullable: true),
                    Keywords = table.Column<string>(nullable: true),
                    Path = table.Column<string>(nullable: true),
                    PermFailed = table.Column<bool>(nullable: false),
                    Retries = table.Column<int>(nullable: false),
                    Size = table.Column<long>(nullable: false),
                    Status = table.Column<int>(nullable: false),
                    Title = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Uploads", x => x.ID));

            // One row per signed-in account, keyed by Uri. Token and Secret are plain nullable
            // text columns.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Uri = table.Column<string>(nullable: false),
                    CoverImage = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    Highlight = table.Column<string>(nullable: true),
                    LoadedAlbums = table.Column<bool>(nullable: false),
                    LoadedFolders = table.Column<bool>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Nickname = table.Column<string>(nullable: true),
                    NodeId = table.Column<string>(nullable: true),
                    ParentUri = table.Column<string>(nullable: true),
                    Plan = table.Column<string>(nullable: true),
                    Privacy = table.Column<string>(nullable: true),
                    RefTag = table.Column<string>(nullable: true),
                    Secret = table.Column<string>(nullable: true),
                    SequenceInParent = table.Column<int>(nullable: false),
                    Token = table.Column<string>(nullable: true),
                    WebUri = table.Column<string>(nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Users", x => x.Uri));
        }

        /// <summary>
        /// Drops the five tables that Up created. With no foreign keys between them, the drop order
        /// does not matter.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes every row it holds; nothing is copied elsewhere first.
            migrationBuilder.DropTable(name: "Albums");
            migrationBuilder.DropTable(name: "Completed");
            migrationBuilder.DropTable(name: "Folders");
            migrationBuilder.DropTable(name: "Uploads");
            migrationBuilder.DropTable(name: "Users");
        }
    }
}
