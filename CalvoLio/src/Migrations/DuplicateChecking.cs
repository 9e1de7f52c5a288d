/*
 * Adds the columns that duplicate checking relies on. Up gives the Uploads table
 * DateCheckedDuplicate, DateModified, ForceUpload and MD5, and gives the Completed table
 * DateModified and MD5. Down drops those same six columns, so each method undoes the other.
 * BuildTargetModel describes the whole model as it stands after Up, across the Albums, Completed,
 * Folders, Uploads and Users tables. Rows that already exist when Up runs get the default set for
 * each non-nullable column.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CalvoLio.Data;

namespace CalvoLio.Migrations
{
    /// <summary>
    /// Binds this migration to DatabaseContext, so EF Core applies it as one of that context's
    /// migrations.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20170126184254_DuplicateChecking")]
    public class DuplicateChecking : Migration
    {

        /// <summary>
        /// Adds the columns one by one. Existing upload rows get 0 for the two long columns and
        /// false for ForceUpload, while MD5 stays null until a hash is written.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so a default is needed to fill rows that already exist;
            // every such row receives 0L.
            migrationBuilder.AddColumn<long>(
                name: "DateCheckedDuplicate",
                table: "Uploads",
                nullable: false,
                defaultValue: 0L);

            migrationBuilder.AddColumn<long>(
                name: "DateModified",
                table: "Uploads",
                nullable: false,
                defaultValue: 0L);

            // Defaults to false, so no existing upload starts out with the ForceUpload flag that
            // UploadJob checks before its duplicate lookup.
            migrationBuilder.AddColumn<bool>(
                name: "ForceUpload",
                table: "Uploads",
                nullable: false,
                defaultValue: false);

            // Nullable with no default, so existing rows keep a null hash until one is stored.
            migrationBuilder.AddColumn<string>(
                name: "MD5",
                table: "Uploads",
                nullable: true);

            // Completed gets the same DateModified and MD5 columns as Uploads, with the same
            // defaults, but neither DateCheckedDuplicate nor ForceUpload.
            migrationBuilder.AddColumn<long>(
                name: "DateModified",
                table: "Completed",
                nullable: false,
                defaultValue: 0L);

            migrationBuilder.AddColumn<string>(
                name: "MD5",
                table: "Completed",
                nullable: true);
        }

        /// <summary>
        /// Drops exactly the six columns Up added, returning both tables to their earlier shape.
        /// Any values stored in those columns are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DateCheckedDuplicate",
                table: "Uploads");

            migrationBuilder.DropColumn(
                name: "DateModified",
                table: "Uploads");

            migrationBuilder.DropColumn(
                name: "ForceUpload",
                table: "Uploads");

            migrationBuilder.DropColumn(
                name: "MD5",
                table: "Uploads");

            migrationBuilder.DropColumn(
                name: "DateModified",
                table: "Completed");

            migrationBuilder.DropColumn(
                name: "MD5",
                table: "Completed");
        }

        /// <summary>
        /// Snapshot of the model once Up has run. EF Core reads this, not the current entity
        /// classes, when it needs the model at this step, so later edits to those classes leave it
        /// unchanged.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1");

            modelBuilder.Entity("CalvoLio.Library.Data.SmugAlbum", b =>
                {
                    b.Property<string>("Uri");

                    b.Property<string>("Description");

                    b.Property<string>("Highlight");

                    b.Property<int>("ImageCount");

                    b.Property<bool>("LoadedAlbums");

                    b.Property<bool>("LoadedFolders");

                    b.Property<string>("Name");

                    b.Property<string>("NodeId");

                    b.Property<string>("ParentUri");

                    b.Property<string>("Privacy");

                    b.Property<string>("SecurityType");

                    b.Property<int>("SequenceInParent");

                    b.Property<string>("WebUri");

                    // Uri is the primary key, so each album row needs a unique, non-null Uri;
                    // Folders and Users use the same pattern.
                    b.HasKey("Uri");

                    b.ToTable("Albums");
                });

            modelBuilder.Entity("CalvoLio.Library.Data.SmugCompleted", b =>
                {
                    // ValueGeneratedOnAdd leaves ID to the database on insert. Completed and
                    // Uploads are the two tables keyed this way instead of by Uri.
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AlbumUri");

                    b.Property<bool>("AutoUpload");

                    b.Property<string>("Caption");

                    b.Property<long>("DateCompleted");

                    // DateModified and MD5 in this entity are the two columns Up adds to
                    // Completed.
                    b.Property<long>("DateModified");

                    b.Property<long>("DateQueued");

                    b.Property<string>("Keywords");

                    b.Property<string>("MD5");

                    b.Property<string>("Path");

                    b.Property<long>("Size");

                    b.Property<string>("Title");

                    b.HasKey("ID");

                    b.ToTable("Completed");
                });

            modelBuilder.Entity("CalvoLio.Library.Data.SmugFolder", b =>
                {
                    b.Property<string>("Uri");

                    b.Property<int>("AlbumCount");

                    b.Property<string>("Description");

                    b.Property<int>("FolderCount");

                    b.Property<string>("Highlight");

                    b.Property<bool>("IsEmpty");

                    b.Property<bool>("LoadedAlbums");

                    b.Property<bool>("LoadedFolders");

                    b.Property<string>("Name");

                    b.Property<string>("NodeId");

                    b.Property<string>("ParentUri");

                    b.Property<string>("Privacy");

                    b.Property<string>("SecurityType");

                    b.Property<int>("SequenceInParent");

                    b.Property<string>("UrlPath");

                    b.Property<string>("WebUri");

                    b.HasKey("Uri");

                    b.ToTable("Folders");
                });

            modelBuilder.Entity("CalvoLio.Library.Data.SmugUpload", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AlbumUri");

                    b.Property<bool>("AutoUpload");

                    b.Property<string>("Caption");

                    // DateCheckedDuplicate, DateModified, ForceUpload and MD5 in this entity are
                    // the four columns Up adds to Uploads; this migration does not touch the other
                    // properties.
                    b.Property<long>("DateCheckedDuplicate");

                    b.Property<long>("DateCompleted");

                    b.Property<long>("DateModified");

                    b.Property<long>("DateQueued");

                    b.Property<string>("FailureMessage");

                    b.Property<bool>("ForceUpload");

                    b.Property<string>("Keywords");

                    b.Property<string>("MD5");

                    b.Property<string>("Path");

                    b.Property<bool>("PermFailed");

                    b.Property<int>("Retries");

                    b.Property<long>("Size");

                    b.Property<int>("Status");

                    b.Property<string>("Title");

                    b.HasKey("ID");

                    b.ToTable("Uploads");
                });

            modelBuilder.Entity("CalvoLio.Library.Data.SmugUser", b =>
                {
                    b.Property<string>("Uri");

                    b.Property<string>("CoverImage");

                    b.Property<string>("Description");

                    b.Property<string>("Highlight");

                    b.Property<bool>("LoadedAlbums");

                    b.Property<bool>("LoadedFolders");

                    b.Property<string>("Name");

                    b.Property<string>("Nickname");

                    b.Property<string>("NodeId");

                    b.Property<string>("ParentUri");

                    b.Property<string>("Plan");

                    b.Property<string>("Privacy");

                    b.Property<string>("RefTag");

                    b.Property<string>("Secret");

                    b.Property<int>("SequenceInParent");

                    b.Property<string>("Token");

                    b.Property<string>("WebUri");

                    b.HasKey("Uri");

                    b.ToTable("Users");
                });
        }
    }
}
