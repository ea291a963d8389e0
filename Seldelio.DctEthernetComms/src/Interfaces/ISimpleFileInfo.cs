/*
 * Entry in a drive file listing: name, folder flag, creation date, length as text, source disk and
 * archive flag.
 */
using System;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface ISimpleFileInfo
    {
        DateTime CreationDate { get; }
        string FileOrFolderName { get; }
        bool IsFolder { get; }
        bool IsActiveApplicationArchive { get; set; }
        string Length { get; }
        string SourceDisk { get; }
    }


}
