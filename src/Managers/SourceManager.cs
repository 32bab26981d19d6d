using System.Collections.Generic;
using System.AutoUpdate.Interfaces;

namespace System.AutoUpdate.Managers
{
    /// <summary>
    /// Instance of this class serves as a manager of repositories.
    /// </summary>
    public sealed class SourceManager
    {
        /// <summary>
        /// Gets and sets array of all sources
        /// </summary>
        public List<IUpdateSource> Sources { get; private set; }

        // Source manager instance
        private static SourceManager _instance;

        /// <summary>
        /// Gets singleton instance of SourceManager.
        /// </summary>
        public static SourceManager Instance
        {
            // Created on first access. Every caller of Instance shares the same Sources list.
            get { return _instance ?? (_instance = new SourceManager()); }
        }
        private SourceManager()
        {
            Sources = new List<IUpdateSource>();
        }
    }
}
