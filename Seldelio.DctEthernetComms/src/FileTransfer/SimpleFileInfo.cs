/*
 * Holds one directory entry's name, length text, creation date and source disk, all fixed at
 * construction; only the active-archive flag can still be set afterward.
 */
using System;
using System.Net.NetworkInformation;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.FileTransfer
{
    class SimpleFileInfo : ISimpleFileInfo
    {
        public string FileOrFolderName { get; private set; }
        public bool IsActiveApplicationArchive { get; set; }
        public bool IsFolder { get; private set; }
        public string Length { get; private set; }
        public DateTime CreationDate { get; private set; }
        public string SourceDisk { get; private set; }

        public SimpleFileInfo(string fileName, string length, DateTime creationDate, string sourceDisk)
        {
            FileOrFolderName = fileName;
            Length = length;
            // Length is kept as text, so an entry counts as a folder only when it is exactly
            // "<DIR>"; any other value marks a file.
            IsFolder = length == "<DIR>";
            CreationDate = creationDate;
            SourceDisk = sourceDisk;
        }
    }
}
