/*
 * Event payloads wrap one buddy record, one server record, or the outcome of a race-list fetch,
 * for handlers of the events that carry them. Each value is passed to the constructor and exposed
 * through a getter only, so the arguments cannot be changed after they are built. The fetch result
 * reports the servers list and the buddies list separately.
 */
using System;

namespace syneRia.Modules.RFactorUtil
{
    /// <summary>
    /// Carries the single buddy record an event refers to.
    /// </summary>
    public class RFactorBuddyInfoEventArgs : EventArgs
    {
        private RFactorBuddyInfo _buddy;
        public RFactorBuddyInfo Buddy
        {
            get
            {
                return _buddy;
            }
        }

        public RFactorBuddyInfoEventArgs(RFactorBuddyInfo buddy)
        {
            _buddy = buddy;
        }
    }

    /// <summary>
    /// Carries the single server record an event refers to.
    /// </summary>
    public class RFactorServerInfoEventArgs : EventArgs
    {
        private RFactorServerInfo _server;
        public RFactorServerInfo Server
        {
            get
            {
                return _server;
            }
        }

        public RFactorServerInfoEventArgs(RFactorServerInfo server)
        {
            _server = server;
        }
    }

    /// <summary>
    /// Keeps a success flag and an exception for each list, so one list can succeed while the other
    /// fails.
    /// </summary>
    public class RaceListFetchEndedEventArgs : EventArgs
    {
        private bool _serversListUpdateSuccesfull;
        private bool _buddiesListUpdateSuccesfull;

        private Exception _serversListUpdateException;
        private Exception _buddiesListUpdateException;

        public bool ServersListUpdateSuccesfull
        {
            get
            {
                return _serversListUpdateSuccesfull;
            }
        }
        public bool BuddiesListUpdateSuccesfull
        {
            get
            {
                return _buddiesListUpdateSuccesfull;
            }
        }

        public Exception ServersListUpdateException
        {
            get
            {
                return _serversListUpdateException;
            }
        }
        public Exception BuddiesListUpdateException
        {
            get
            {
                return _buddiesListUpdateException;
            }
        }

        /// <summary>
        /// With no arguments, both lists count as updated and no exception is recorded.
        /// </summary>
        public RaceListFetchEndedEventArgs() : this(true, true, null, null)
        {
        }

        /// <summary>
        /// Flags and exceptions are stored as given, with no check that they agree, so a handler
        /// should test the flag rather than expect a non-null exception on failure.
        /// </summary>
        public RaceListFetchEndedEventArgs(bool serversListUpdateSuccesfull, bool buddiesListUpdateSuccesfull,
            Exception serversListUpdateException, Exception buddiesListUpdateException)
        {
            _serversListUpdateSuccesfull = serversListUpdateSuccesfull;
            _buddiesListUpdateSuccesfull = buddiesListUpdateSuccesfull;
            _serversListUpdateException = serversListUpdateException;
            _buddiesListUpdateException = buddiesListUpdateException;
        }
    }
}
