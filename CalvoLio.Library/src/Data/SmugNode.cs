/*
 * Defines the cached node records for albums, folders and users, which share identity, naming,
 * privacy and position fields through one abstract base. Each subclass override of UpdateFrom
 * first runs the base comparison and then compares its own fields, so one call merges another
 * node's values into this one. The returned flag is true when any single compared field differed.
 * Each override casts its argument to its own concrete type, so both nodes must be of the same
 * subclass.
 */
using System;
using CalvoLio.Library.Utils;

namespace CalvoLio.Library.Data
{
    /// <summary>
    /// Base of cached tree nodes, keyed by Uri.
    /// </summary>
    public abstract class SmugNode
    {
        // PK
        [System.ComponentModel.DataAnnotations.Key]
        public string Uri { get; set; }
        public string WebUri { get; set; }
        /// <summary>
        /// For albums, AlbumApi.FromResource fills this from the "NodeID" field, and
        /// GetRedirectToken builds its unlock request URI from it.
        /// </summary>
        public string NodeId { get; set; }
        public bool LoadedFolders { get; set; }
        public bool LoadedAlbums { get; set; }

        public string ParentUri{ get; set; }

        public string Name{ get; set; }
        public string Description {get; set;}
        public string Privacy {get; set;}
        /// <summary>
        /// For albums this holds the small image URL when the highlight was expanded, or else the
        /// raw highlight value, usually a URI string.
        /// </summary>
        public string Highlight {get; set;}

        public int SequenceInParent {get; set;}


        /// <summary>
        /// Copies changed fields from other and returns true if anything differed, so callers know
        /// to refresh. Uri, ParentUri and the Loaded flags are never copied.
        /// </summary>
        public virtual bool UpdateFrom(SmugNode other)
        {
            // Stays false only when every compared field is equal. String != compares values, so a
            // null Description against "" still counts as a change.
            bool refresh = false;
            if (this.WebUri != other.WebUri)
            {
                this.WebUri = other.WebUri;
                refresh = true;
            }

            if (this.NodeId != other.NodeId)
            {
                this.NodeId = other.NodeId;
                refresh = true;
            }

            // For albums the name is the normalized API title, so text that normalizes the same
            // compares equal here.
            if (this.Name != other.Name)
            {
                this.Name = other.Name;
                refresh = true;
            }
            if (this.Description != other.Description)
            {
                this.Description = other.Description;
                refresh = true;
            }
            if (this.Privacy != other.Privacy)
            {
                this.Privacy = other.Privacy;
                refresh = true;
            }
            if (this.Highlight != other.Highlight)
            {
                this.Highlight = other.Highlight;
                refresh = true;
            }
            if (this.SequenceInParent != other.SequenceInParent)
            {
                this.SequenceInParent = other.SequenceInParent;
                refresh = true;
            }
            return refresh;
        }
    }

    public class SmugAlbum : SmugNode
    {
        public int ImageCount { get; set; }
        public string SecurityType { get; set; }

        public override bool UpdateFrom(SmugNode other)
        {
            // The base fields are copied before the cast below, so they are already overwritten if
            // the cast throws.
            var result = base.UpdateFrom(other);
            // Throws InvalidCastException if other is not a SmugAlbum.
            var album = (SmugAlbum)other;
            // FromResource defaults a missing ImageCount to 0, so an album without a count
            // compares as 0.
            if (this.ImageCount != album.ImageCount)
            {
                this.ImageCount = album.ImageCount;
                result = true;
            }

            if (this.SecurityType != album.SecurityType)
            {
                this.SecurityType = album.SecurityType;
                result = true;
            }
            return result;
        }

    }

    public class SmugFolder : SmugNode
    {
        public int AlbumCount { get; set; }
        public int FolderCount { get; set; }
        public string SecurityType { get; set; }
        public string UrlPath { get; set; }
        public bool IsEmpty { get; set; }

        public override bool UpdateFrom(SmugNode other)
        {
            var result = base.UpdateFrom(other);
            // Throws if other is not a SmugFolder. AlbumCount and FolderCount are not compared.
            var folder = (SmugFolder)other;
            if (this.SecurityType != folder.SecurityType)
            {
                this.SecurityType = folder.SecurityType;
                result = true;
            }
            if (this.UrlPath != folder.UrlPath)
            {
                this.UrlPath = folder.UrlPath;
                result = true;
            }
            // A flip of IsEmpty in either direction counts as a change.
            if (this.IsEmpty != folder.IsEmpty)
            {
                this.IsEmpty = folder.IsEmpty;
                result = true;
            }
            return result;
        }
    }

    public class SmugUser : SmugNode
    {
        public string Nickname { get; set; }
        public string Plan { get; set; }
        public string RefTag { get; set; }

        public string Token { get; set; }
        public string Secret { get; set; }
        public string CoverImage { get; set; }

        public override bool UpdateFrom(SmugNode other)
        {
            var result = base.UpdateFrom(other);
            // Throws if other is not a SmugUser. Nickname, Token and Secret are left unchanged.
            var user = (SmugUser)other;
            // The base call has already compared and copied the shared fields, so result starts
            // true if any of them differed.
            if (this.Plan != user.Plan)
            {
                this.Plan = user.Plan;
                result = true;
            }
            if (this.RefTag != user.RefTag)
            {
                this.RefTag = user.RefTag;
                result = true;
            }
            // CoverImage is compared apart from the base Highlight, so a change to either one sets
            // result.
            if (this.CoverImage != user.CoverImage)
            {
                this.CoverImage = user.CoverImage;
                result = true;
            }
            return result;
        }
    }
}
