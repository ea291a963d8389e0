/*
 * Orders entries with folders before files, then by name within each group.
 */
using System;
using System.Collections.Generic;
using Seldelio.DctEthernetComms.Interfaces;

namespace Seldelio.DctEthernetComms.FileTransfer
{
    class SimpleFileInfoComparer : IComparer<ISimpleFileInfo>
    {
        public int Compare(ISimpleFileInfo x, ISimpleFileInfo y)
        {
            // The arguments are swapped so that true sorts first: a folder x against a file y
            // gives -1.
            int compare = y.IsFolder.CompareTo(x.IsFolder);
            if (compare == 0)
                compare = x.FileOrFolderName.CompareTo(y.FileOrFolderName);

            return compare;
        }
    }
}
