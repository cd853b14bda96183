/*
 * Describes a stored file with read-only times, size, name and storage path, plus a settable
 * string dictionary of custom metadata.
 */
using System;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common
{
    public class FileStorageMetadata
    {
        public DateTime CreatedTime { get; private set; }
        public DateTime ModifiedTime { get; private set; }
        public long SizeInBytes { get; private set; }
        public string FileName { get; private set; }
        public string StoragePath { get; private set; }
        /// <summary>
        /// The only settable property. The constructor keeps the passed dictionary reference, so
        /// later changes to that dictionary show through here.
        /// </summary>
        public Dictionary<string, string> CustomMetadataValues { get; set; }

        public FileStorageMetadata(DateTime createdTime, DateTime modifiedTime, long sizeInBytes, string fileName, string storagePath, Dictionary<string, string> customMetadataValues)
        {
            CreatedTime = createdTime;
            ModifiedTime = modifiedTime;
            SizeInBytes = sizeInBytes;
            FileName = fileName;
            StoragePath = storagePath;
            CustomMetadataValues = customMetadataValues;
        }
    }
}
