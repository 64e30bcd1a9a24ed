using System;
using System.IO;

namespace FBWFMgrUtil
{
    class Exclusion
    {
        private string    fullPath;
        private string    volumeName;
        private string    pathName;
        private bool      excludesCurrent;
        private bool      excludesNext;
        /// <summary>
        /// Working flag for the exclusion; NeedsReboot checks it against excludesNext.
        /// </summary>
        private bool      excludes;
        private bool      directory;


        /// <summary>
        /// Exclusion constructor
        /// </summary>
        /// 
        /// <param name="path">
        /// The exclusion path.
        /// </param>
        public Exclusion(string path)
        {
            int pos;

            fullPath   = path;

            // We need to split the full path into the path on the given
            // volume name (ie, \Device\HarddiskVolume2) and the path
            // under the volume name (ie, \Windows\Temp); a Unix path splits after its root "/"
            pos        = path.StartsWith("/") ? 1 : path.IndexOf('\\');
            // With no backslash at all, volumeName and pathName stay null.
            if (pos != -1)
            {
                volumeName = path.Substring(0, pos);
                pathName   = path.Substring(pos);
            }

            excludesCurrent = false;
            excludesNext    = false;

            // Determine whether the exclusion path is a directory.
            DirectoryInfo dir = new DirectoryInfo(fullPath);

            // Exists is false for files, for missing paths and for paths that cannot be read, so
            // Directory is true only for a directory that exists when the object is built.
            directory = dir.Exists;
        }

        /// <summary>
        /// Gets the exclusion full path.
        /// </summary>
        public string FullPath
        {
            get { return this.fullPath; }
        }

        /// <summary>
        /// Gets the exclusion volume name.
        /// </summary>
        public string VolumeName
        {
            get { return this.volumeName; }
        }

        /// <summary>
        /// Gets the exclusion path name.
        /// </summary>
        public string PathName
        {
            get { return this.pathName; }
        }

        /// <summary>
        /// Gets or sets the excludes current flag.
        /// </summary>
        public bool ExcludesCurrent
        {
            get { return this.excludesCurrent; }
            set { this.excludesCurrent = value; }
        }

        /// <summary>
        /// Gets or sets the excludes next flag.
        /// </summary>
        public bool ExcludesNext
        {
            get { return this.excludesNext; }
            set { this.excludesNext = value; }
        }

        /// <summary>
        /// Gets or sets the excludes flag.
        /// </summary>
        public bool Excludes
        {
            get { return this.excludes; }
            set { this.excludes = value; }
        }

        /// <summary>
        /// Gets the directory flag.
        /// </summary>
        public bool Directory
        {
            get { return this.directory; }
        }

        /// <summary>
        /// Gets the NeedsReboot flag.
        /// </summary>
        /// 
        /// <remarks>
        /// The property returns true if the exclusions list flags don't
        /// match.
        /// </remarks>
        public bool NeedsReboot
        {
            get { 
                // True if the next-boot flag differs from either the current flag or the working
                // flag. Example: current false, working true, next true gives true.
                return ((this.excludesNext != this.excludesCurrent) || 
                        (this.excludesNext != this.excludes));
            }
        }
    }
}
