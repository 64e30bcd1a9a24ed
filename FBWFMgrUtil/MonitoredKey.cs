using System;

namespace FBWFMgrUtil
{
    /// <summary>
    /// Used to track monitored registry keys.
    /// </summary>
    class MonitoredKey
    {
        /// <summary>
        /// Index, class key, relative key and file name are fixed at construction; only the pending
        /// action can change afterwards.
        /// </summary>
        private int          index;
        private string       classKey;
        private string       relativeKey;
        private string       fileName;
        private MonitoredKeyAction actionNeeded;


        /// <summary>
        /// MonitoredKey constructor
        /// </summary>
        /// 
        public MonitoredKey(int idx, string clsKey, string relKey, string file)
        {
            index        = idx;
            classKey     = clsKey;
            relativeKey  = relKey;
            fileName     = file;
            // Every key starts with no pending action; callers set Add or Remove later through
            // ActionNeeded.
            actionNeeded = MonitoredKeyAction.None;
        }

        /// <summary>
        /// Gets the monitored key index.
        /// </summary>
        public int Index
        {
            get { return this.index; }
        }

        /// <summary>
        /// Gets the monitored key class name.
        /// </summary>
        public string ClassKey
        {
            get { return this.classKey; }
        }

        /// <summary>
        /// Gets the monitored key relative key path.
        /// </summary>
        public string RelativeKey
        {
            get { return this.relativeKey; }
        }

        /// <summary>
        /// Gets the monitored key file path.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        /// <summary>
        /// Gets or sets the action needed for the monitored key.
        /// </summary>
        public MonitoredKeyAction ActionNeeded
        {
            get { return this.actionNeeded; }
            set { this.actionNeeded = value; }
        }

    }
}
