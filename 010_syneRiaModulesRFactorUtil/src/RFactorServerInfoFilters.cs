using System;
using System.Collections;

namespace syneRia.Modules.RFactorUtil
{
    /// <summary>
    /// Represents a list of filters for filtering out server info results.
    /// </summary>
    public class RFactorServerInfoFilters
    {
        #region EventArgs
        /// <summary>
        /// Filter event args passed when a filter is added or removed.
        /// </summary>
        public class FilterEventArgs : EventArgs
        {
            private RFactorServerInfoFilter _filter;
            /// <summary>
            /// The filter concerned.
            /// </summary>
            public RFactorServerInfoFilter Filter
            {
                get
                {
                    return _filter;
                }
            }

            public FilterEventArgs(RFactorServerInfoFilter filter)
            {
                _filter = filter;
            }
        }
        #endregion EventArgs
        #region Delegates
        public delegate void FilterEventHandler(object sender, FilterEventArgs e);
        #endregion Delegates
        #region Events
        /// <summary>
        /// One delegate is kept and reused, so removing it from the old filter removes exactly what
        /// was added. A freshly created delegate would also be removed, because delegates compare
        /// by target and method.
        /// </summary>
        private EventHandler _activeFilterUpdatedEventHandler;
        /// <summary>
        /// Occurs whenever the active filter is updated.
        /// </summary>
        public event EventHandler ActiveFilterUpdated;
        /// <summary>
        /// Occurs whenever a filter is added.
        /// </summary>
        public event FilterEventHandler FilterAdded;
        /// <summary>
        /// Occurs whenever a filter is removed.
        /// </summary>
        public event FilterEventHandler FilterRemoved;
        #endregion Events
        #region Properties
        /// <summary>
        /// Filter currently active besides all atomatic filters.
        /// </summary>
        public RFactorServerInfoFilter ActiveFilter
        {
            get
            {
                return _activeFilter;
            }
            set
            {
                // Reassigning the same instance does nothing, which avoids adding the handler
                // twice.
                if (!object.ReferenceEquals(_activeFilter, value))
                {
                    // The handler is moved from the old filter to the new one, so only the current
                    // active filter's changes are passed on.
                    if (_activeFilter != null)
                    {
                        _activeFilter.FilterUpdated -= _activeFilterUpdatedEventHandler;
                    }
                    if (value != null)
                    {
                        value.FilterUpdated += _activeFilterUpdatedEventHandler;
                    }
                    _activeFilter = value;
                    // Listeners are told about the switch itself, including a switch to null.
                    onActiveFilterUpdated(new EventArgs());
                }
            }
        }
        #endregion Properties
        #region Members
        private RFactorServerInfoFilter _activeFilter = null;
        private ArrayList _filters = new ArrayList();

        /// <summary>
        /// Creates a list of server filters.
        /// </summary>
        public RFactorServerInfoFilters()
        {
            // Created in the constructor, so it exists before the first ActiveFilter assignment
            // subscribes it.
            _activeFilterUpdatedEventHandler = new EventHandler(_activeFilter_filterUpdated);
        }

        /// <summary>
        /// Add a filter to the servers.
        /// </summary>
        /// <param name="filter">New filter to add to the list of filters.</param>
        /// <returns>true if newly added, othwewise false (already exists).</returns>
        public bool AddFilter(RFactorServerInfoFilter filter)
        {
            // Contains uses RFactorServerInfoFilter.Equals, so a different instance with a name
            // already in the list is rejected.
            if (!_filters.Contains(filter))
            {
                _filters.Add(filter);
                onFilterAdded(new FilterEventArgs(filter));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove a filter from the servers.
        /// </summary>
        /// <param name="filter">Filter to remove from the list of filters.</param>
        /// <returns>true if successfully removed, otherwise false.</returns>
        public bool RemoveFilter(RFactorServerInfoFilter filter)
        {
            // Removal also matches by name; a removed active filter filters no more.
            if (_filters.Contains(filter))
            {
                _filters.Remove(filter);
                if (filter.Equals(_activeFilter))
                {
                    ActiveFilter = null;
                }
                onFilterRemoved(new FilterEventArgs(filter));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a list of filters stored at the moment.
        /// </summary>
        /// <returns></returns>
        public RFactorServerInfoFilter[] GetFilters()
        {
            return (RFactorServerInfoFilter[])_filters.ToArray(typeof(RFactorServerInfoFilter));
        }
        /// <summary>
        /// Check whether a given server passes the filter.
        /// </summary>
        /// <param name="server">Server to check.</param>
        /// <returns>true if server supplied has passed the filter, otherwise false.</returns>
        public bool IsServerFiltered(RFactorServerInfo server)
        {
            // With no active filter, no server is excluded.
            if (_activeFilter == null)
            {
                return false;
            }
            return _activeFilter.IsServerFiltered(server);
        }
        /// <summary>
        /// Get filter with a certain name.
        /// </summary>
        /// <param name="filterName">Name of the filter to lookup.</param>
        /// <returns>The filter with the name supplied, otherwise null if not found.</returns>
        public RFactorServerInfoFilter GetFilter(string filterName)
        {
            foreach (RFactorServerInfoFilter filter in _filters)
            {
                // Returns the first filter with this name. Because AddFilter rejects duplicate
                // names, there is at most one.
                if (filter.Name == filterName)
                {
                    return filter;
                }
            }
            return null;
        }

        protected void onActiveFilterUpdated(EventArgs e)
        {
            if (ActiveFilterUpdated != null)
            {
                ActiveFilterUpdated(this, e);
            }
        }

        protected void onFilterAdded(RFactorServerInfoFilters.FilterEventArgs e)
        {
            if (FilterAdded != null)
            {
                FilterAdded(this, e);
            }
        }

        protected void onFilterRemoved(RFactorServerInfoFilters.FilterEventArgs e)
        {
            if (FilterRemoved != null)
            {
                FilterRemoved(this, e);
            }
        }
        #endregion Members
        #region Event Handling
        private void _activeFilter_filterUpdated(object sender, EventArgs e)
        {
            // A new EventArgs is sent, so listeners see this collection as the sender, not the
            // filter that changed.
            onActiveFilterUpdated(new EventArgs());
        }
        #endregion Event Handling
    }
}
