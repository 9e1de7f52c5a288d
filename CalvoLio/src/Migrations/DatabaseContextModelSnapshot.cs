/*
 * Describes the Entity Framework Core model for DatabaseContext as five entities, each in its own
 * table with a single-column key and no relationships, indexes or required-string rules. EF Core
 * migrations read BuildModel as the last known schema and diff it against the current model to
 * produce the next migration. This class must therefore match the schema after the latest
 * migration, and editing it by hand without a matching migration makes the next diff wrong.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CalvoLio.Data;

namespace CalvoLio.Migrations
{
    /// <summary>
    /// The attribute ties this snapshot to DatabaseContext, which is how migration tooling finds
    /// the snapshot for that context.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    class DatabaseContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are named by full type-name strings rather than generic types, so the snapshot
        /// still builds if an entity class is renamed or removed.
        /// </summary>
        protected override void BuildModel( ModelBuilder modelBuilder )
        {
            modelBuilder
                .HasAnnotation( "ProductVersion" , "2.2.6-servicing-10079" );

            // Albums rows are keyed by their Uri string. ParentUri is a plain column, not a
            // declared foreign key, so the database enforces no link to any parent row.
            modelBuilder.Entity( "CalvoLio.Library.Data.SmugAlbum" , b =>
            {
                b.Property<string>( "Uri" )
                    .ValueGeneratedOnAdd();

                b.Property<string>( "Description" );

                b.Property<string>( "Highlight" );

                // Int and bool properties map to non-nullable columns, while string properties
                // stay nullable because none is marked required.
                b.Property<int>( "ImageCount" );

                b.Property<bool>( "LoadedAlbums" );

                b.Property<bool>( "LoadedFolders" );

                b.Property<string>( "Name" );

                b.Property<string>( "NodeId" );

                b.Property<string>( "ParentUri" );

                b.Property<string>( "Privacy" );

                b.Property<string>( "SecurityType" );

                b.Property<int>( "SequenceInParent" );

                b.Property<string>( "WebUri" );

                b.HasKey( "Uri" );

                b.ToTable( "Albums" );
            } );

            // Completed holds the upload fields of Uploads without the queue state (Status,
            // Retries, FailureMessage, PermFailed, ForceUpload, DateCheckedDuplicate), keyed by an
            // int ID generated on insert.
            modelBuilder.Entity( "CalvoLio.Library.Data.SmugCompleted" , b =>
            {
                b.Property<int>( "ID" )
                    .ValueGeneratedOnAdd();

                b.Property<string>( "AlbumUri" );

                b.Property<bool>( "AutoUpload" );

                b.Property<string>( "Caption" );

                // Dates are stored as 64-bit integers rather than date types, so any conversion
                // happens outside the database.
                b.Property<long>( "DateCompleted" );

                b.Property<long>( "DateModified" );

                b.Property<long>( "DateQueued" );

                b.Property<string>( "ImageUri" );

                b.Property<string>( "Keywords" );

                b.Property<string>( "MD5" );

                b.Property<string>( "Path" );

                b.Property<string>( "ReplacedImageUri" );

                b.Property<long>( "Size" );

                b.Property<string>( "Title" );

                b.HasKey( "ID" );

                b.ToTable( "Completed" );
            } );

            // Folders share the Albums columns and key, but replace ImageCount with AlbumCount,
            // FolderCount, IsEmpty and UrlPath.
            modelBuilder.Entity( "CalvoLio.Library.Data.SmugFolder" , b =>
            {
                b.Property<string>( "Uri" )
                    .ValueGeneratedOnAdd();

                b.Property<int>( "AlbumCount" );

                b.Property<string>( "Description" );

                b.Property<int>( "FolderCount" );

                b.Property<string>( "Highlight" );

                b.Property<bool>( "IsEmpty" );

                b.Property<bool>( "LoadedAlbums" );

                b.Property<bool>( "LoadedFolders" );

                b.Property<string>( "Name" );

                b.Property<string>( "NodeId" );

                b.Property<string>( "ParentUri" );

                b.Property<string>( "Privacy" );

                b.Property<string>( "SecurityType" );

                b.Property<int>( "SequenceInParent" );

                b.Property<string>( "UrlPath" );

                b.Property<string>( "WebUri" );

                b.HasKey( "Uri" );

                b.ToTable( "Folders" );
            } );

            // Uploads is the only table that carries retry and failure state. Status is stored as
            // an int, so renumbering the values it encodes would change the meaning of existing
            // rows.
            modelBuilder.Entity( "CalvoLio.Library.Data.SmugUpload" , b =>
            {
                b.Property<int>( "ID" )
                    .ValueGeneratedOnAdd();

                b.Property<string>( "AlbumUri" );

                b.Property<bool>( "AutoUpload" );

                b.Property<string>( "Caption" );

                b.Property<long>( "DateCheckedDuplicate" );

                b.Property<long>( "DateCompleted" );

                b.Property<long>( "DateModified" );

                b.Property<long>( "DateQueued" );

                b.Property<string>( "FailureMessage" );

                b.Property<bool>( "ForceUpload" );

                b.Property<string>( "ImageUri" );

                b.Property<string>( "Keywords" );

                b.Property<string>( "MD5" );

                b.Property<string>( "Path" );

                b.Property<bool>( "PermFailed" );

                b.Property<string>( "ReplaceImageUri" );

                b.Property<int>( "Retries" );

                b.Property<long>( "Size" );

                b.Property<int>( "Status" );

                b.Property<string>( "Title" );

                b.HasKey( "ID" );

                b.ToTable( "Uploads" );
            } );

            // Users shares the node columns (NodeId, ParentUri, SequenceInParent, LoadedAlbums,
            // LoadedFolders) with albums and folders and adds account fields such as Token and
            // Secret as nullable strings.
            modelBuilder.Entity( "CalvoLio.Library.Data.SmugUser" , b =>
            {
                b.Property<string>( "Uri" )
                    .ValueGeneratedOnAdd();

                b.Property<string>( "CoverImage" );

                b.Property<string>( "Description" );

                b.Property<string>( "Highlight" );

                b.Property<bool>( "LoadedAlbums" );

                b.Property<bool>( "LoadedFolders" );

                b.Property<string>( "Name" );

                b.Property<string>( "Nickname" );

                b.Property<string>( "NodeId" );

                b.Property<string>( "ParentUri" );

                b.Property<string>( "Plan" );

                b.Property<string>( "Privacy" );

                b.Property<string>( "RefTag" );

                b.Property<string>( "Secret" );

                b.Property<int>( "SequenceInParent" );

                b.Property<string>( "Token" );

                b.Property<string>( "WebUri" );

                b.HasKey( "Uri" );

                b.ToTable( "Users" );
            } );
        }
    }
}
