namespace FBWFMgrUtil
{
    /// <summary>
    /// Holds the protection state of one volume, keyed by its drive letter.
    /// </summary>
    class Volume
    {
        private string volumeName;
        private string driveLetter;
        private bool   protectedCurrent;
        private bool   protectedNext;
        /// <summary>
        /// Working flag for the protection state; NeedsReboot compares it against protectedNext.
        /// </summary>
        private bool   volProtected;


        /// <summary>
        /// Volume constructor
        /// </summary>
        /// 
        /// <param name="drvLetter">
        /// The drive letter for this volume.
        /// </param>
        public Volume(string drvLetter)
        {
            driveLetter      = drvLetter;
            protectedCurrent = false;
            // volProtected is not set here and keeps the bool default of false, so a new volume
            // reports no reboot until one of the flags is changed.
            protectedNext    = false;
        }

        /// <summary>
        /// Gets or sets the volume name.
        /// </summary>
        public string VolumeName
        {
            get { return this.volumeName; }
            set { this.volumeName = value; }
        }

        /// <summary>
        /// Gets volume drive letter.
        /// </summary>
        public string DriveLetter
        {
            get { return this.driveLetter; }
        }

        /// <summary>
        /// Gets or sets a boolean flag identifying whether volume is
        /// currently protected or not.
        /// </summary>
        public bool ProtectedCurrent
        {
            get { return this.protectedCurrent; }
            set { this.protectedCurrent = value; }
        }

        /// <summary>
        /// Gets or sets a boolean flag identifying whether volume will be
        /// protected on next boot.
        /// </summary>
        public bool ProtectedNext
        {
            get { return this.protectedNext; }
            set { this.protectedNext = value; }
        }

        /// <summary>
        /// Gets or sets a boolean flag identifying whether volume is being
        /// protected.
        /// </summary>
        public bool Protected
        {
            get { return this.volProtected; }
            set { this.volProtected = value; }
        }

        /// <summary>
        /// Gets boolean flag identifying whether volume needs a reboot.
        /// </summary>
        /// <remarks>
        /// The property returns true if the protection list flags don't match.
        /// </remarks>
        public bool NeedsReboot
        {
            // Compares the working flag with the next-boot flag only; ProtectedCurrent is not part
            // of the test. Example: Protected true and ProtectedNext false gives true.
            get { return (this.volProtected != this.protectedNext); }
        }
    }
}
