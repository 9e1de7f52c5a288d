/*
 * Holds an image's URI, file name and last-updated value as plain settable strings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CalvoLio.Library.Data
{
    public class SmugImage
    {
        public string Uri { get; set; }
        public string FileName { get; set; }
        public string LastUpdated { get; set; }
    }
}
