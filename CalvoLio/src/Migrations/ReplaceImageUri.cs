/*
 * Adds one nullable text column to each of the Uploads and Completed tables, and describes the
 * full database model for DatabaseContext as it stands afterwards. Applying the migration runs Up,
 * and reverting it runs Down, which drops the same two columns. BuildTargetModel lists five
 * entities by string name. Each string key, property type and table name there has to agree with
 * what Up creates, because EF Core treats that model as the schema the database has once this
 * migration is applied.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using CalvoLio.Data;

namespace CalvoLio.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to DatabaseContext only. The Migration
    /// attribute's id string is what EF Core sorts by to decide the order in which migrations are
    /// applied.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20200103185713_ReplaceImageUri")]
    public class ReplaceImageUri : Migration
    {
        /// <summary>
        /// Both columns are added as nullable, so rows already in the tables simply get NULL and no
        /// default value is needed for the change to succeed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "ReplaceImageUri",
                table: "Uploads",
                nullable: true);
            // This column is spelled ReplacedImageUri, unlike ReplaceImageUri on Uploads. Down and
            // the Completed entity below use the same spelling, which they must for the drop and
            // the model to line up.
            migrationBuilder.AddColumn<string>(
                name: "ReplacedImageUri",
                table: "Completed",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping exactly the columns it added, so any values stored in them are
        /// discarded and not restored by a later reapply.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn("ReplaceImageUri", "Uploads");
            migrationBuilder.DropColumn("ReplacedImageUri", "Completed");
        }

        /// <summary>
        /// Describes every entity, property, key and table as EF Core should see them once Up has
        /// run. Entities are named by string, so this model does not depend on the program's
        /// current classes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.1");

            // Albums is keyed by the string Uri with no value generation configured, so every
            // inserted row has to supply its own Uri.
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

                    b.HasKey("Uri");

                    b.ToTable("Albums");
                });

            // Completed has an int ID that the database assigns on insert, through
            // ValueGeneratedOnAdd.
            modelBuilder.Entity("CalvoLio.Library.Data.SmugCompleted", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AlbumUri");

                    b.Property<bool>("AutoUpload");

                    b.Property<string>("Caption");

                    // The three date fields are stored as 64-bit integers rather than as date
                    // columns.
                    b.Property<long>("DateCompleted");

                    b.Property<long>("DateModified");

                    b.Property<long>("DateQueued");

                    b.Property<string>("Keywords");

                    b.Property<string>("MD5");

                    b.Property<string>("Path");

                    // Declared as a plain string with no required flag, which matches the nullable
                    // column that Up's second AddColumn creates.
                    b.Property<string>("ReplacedImageUri");

                    b.Property<long>("Size");

                    b.Property<string>("Title");

                    b.HasKey("ID");

                    // This table name must equal the one Up targets, "Completed", or the model and
                    // the schema would disagree.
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

            // Uploads carries every Completed field plus retry, failure, status and
            // duplicate-check fields.
            modelBuilder.Entity("CalvoLio.Library.Data.SmugUpload", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AlbumUri");

                    b.Property<bool>("AutoUpload");

                    b.Property<string>("Caption");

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

                    // Matches the nullable ReplaceImageUri column added to Uploads by Up's first
                    // AddColumn.
                    b.Property<string>("ReplaceImageUri");

                    b.Property<int>("Retries");

                    b.Property<long>("Size");

                    b.Property<int>("Status");

                    b.Property<string>("Title");

                    b.HasKey("ID");

                    b.ToTable("Uploads");
                });

            // Users is keyed by its string Uri, like Albums and Folders, and none of these three
            // keys has value generation configured.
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
