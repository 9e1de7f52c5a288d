/*
 * Adds a nullable ImageUri text column to both the Uploads and Completed tables, and records the
 * complete model that DatabaseContext has afterwards. Up creates the two columns, and Down removes
 * them by the same name and table. BuildTargetModel lists the five entities by string name,
 * including the ImageUri property on both affected entities. It keeps the ReplaceImageUri and
 * ReplacedImageUri columns, so this migration builds on a schema that already has those.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using CalvoLio.Data;

namespace CalvoLio.Migrations
{
    /// <summary>
    /// The Migration id string fixes where this migration falls in EF Core's ordering. It must sort
    /// after the migration that created the ReplaceImageUri and ReplacedImageUri columns, because
    /// the model below already expects them.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20210715215545_UploadImageUri")]
    public class UploadImageUri : Migration
    {
        /// <summary>
        /// Unlike the two differently spelled replace columns, both tables get a column with the
        /// identical name ImageUri. It is nullable so existing rows receive NULL.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "ImageUri",
                table: "Uploads",
                nullable: true);
            // The table name must match the Completed entity's ToTable mapping, or the model and
            // the actual schema would diverge.
            migrationBuilder.AddColumn<string>(
                name: "ImageUri",
                table: "Completed",
                nullable: true);
        }

        /// <summary>
        /// Drops only the two ImageUri columns, leaving the replace columns and all other data in
        /// place. Values held in ImageUri are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn("ImageUri", "Uploads");
            migrationBuilder.DropColumn("ImageUri", "Completed");
        }

        /// <summary>
        /// The annotation records the EF Core tooling version string that produced this model. The
        /// remaining calls declare the schema EF Core takes as current once Up has run.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079");

            modelBuilder.Entity("CalvoLio.Library.Data.SmugAlbum", b =>
                {
                    // In this model the string Uri key of Albums is marked ValueGeneratedOnAdd.
                    // The Folders and Users Uri keys are configured the same way.
                    b.Property<string>("Uri")
                        .ValueGeneratedOnAdd();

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

            // Completed keeps its database-assigned int ID and now lists ImageUri beside
            // ReplacedImageUri.
            modelBuilder.Entity("CalvoLio.Library.Data.SmugCompleted", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AlbumUri");

                    b.Property<bool>("AutoUpload");

                    b.Property<string>("Caption");

                    b.Property<long>("DateCompleted");

                    b.Property<long>("DateModified");

                    b.Property<long>("DateQueued");

                    // Declared without a required flag, matching the nullable ImageUri column that
                    // Up adds to Completed.
                    b.Property<string>("ImageUri");

                    b.Property<string>("Keywords");

                    b.Property<string>("MD5");

                    b.Property<string>("Path");

                    // Still present here, so reverting only this migration leaves this column and
                    // its data untouched.
                    b.Property<string>("ReplacedImageUri");

                    b.Property<long>("Size");

                    b.Property<string>("Title");

                    b.HasKey("ID");

                    b.ToTable("Completed");
                });

            // Folders is keyed by the string Uri and mapped to the Folders table. This migration
            // does not touch that table.
            modelBuilder.Entity("CalvoLio.Library.Data.SmugFolder", b =>
                {
                    b.Property<string>("Uri")
                        .ValueGeneratedOnAdd();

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

            // Uploads has an int ID assigned by the database on insert, and it now holds both
            // ImageUri and ReplaceImageUri.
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

                    // Matches the nullable ImageUri column that Up's first AddColumn creates on
                    // Uploads.
                    b.Property<string>("ImageUri");

                    b.Property<string>("Keywords");

                    b.Property<string>("MD5");

                    b.Property<string>("Path");

                    b.Property<bool>("PermFailed");

                    // Comes from an earlier schema and remains, so both ImageUri and
                    // ReplaceImageUri coexist on Uploads.
                    b.Property<string>("ReplaceImageUri");

                    b.Property<int>("Retries");

                    b.Property<long>("Size");

                    // Status is stored as a plain int column, with no conversion declared in this
                    // model.
                    b.Property<int>("Status");

                    b.Property<string>("Title");

                    b.HasKey("ID");

                    b.ToTable("Uploads");
                });

            // Users closes the model with its string Uri key and the Users table. Its columns are
            // unchanged by this migration.
            modelBuilder.Entity("CalvoLio.Library.Data.SmugUser", b =>
                {
                    b.Property<string>("Uri")
                        .ValueGeneratedOnAdd();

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
