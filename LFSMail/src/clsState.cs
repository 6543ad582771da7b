/*
 * Stores a snapshot of server state behind instance properties: flags, connection, player and
 * finisher counts, qualifying minutes, race laps, track, weather and wind. Every backing field is
 * static, so all clsState instances share one set of values. Writing a property through one
 * instance changes what every other instance reads. A newly created instance starts with whatever
 * was last stored rather than with fresh values.
 */
using System;
using LFS_External.InSim;

namespace LFSMail
{
    class clsState
    {
        //This class will store the current state of the server

        private static LFS_External.InSim.Flags.StateFlags _flags;
        /// <summary>
        /// The counts are bytes, so each holds 0 to 255.
        /// </summary>
        private static byte _numconnections;
        private static byte _numfinished;
        private static byte _numplayers;
        private static byte _qualmins;
        /// <summary>
        /// A byte rather than a bool; this class attaches no meaning to its values.
        /// </summary>
        private static byte _raceinprogress;
        private static byte _racelaps;
        /// <summary>
        /// Null until first set, while the byte fields start at 0 and _flags at its default of
        /// zero.
        /// </summary>
        private static string _track;
        private static byte _weather;
        private static byte _wind;

        /// <summary>
        /// Returns the shared static value, so two instances always report the same flags.
        /// </summary>
        public LFS_External.InSim.Flags.StateFlags Flags
        {
            set
            {
                _flags = value;
            }
            get
            {
                return _flags;
            }
        }

        public byte NumConnections
        {
            set
            {
                _numconnections = value;
            }
            get
            {
                return _numconnections;
            }
        }

        public byte NumFinished
        {
            set
            {
                _numfinished = value;
            }
            get
            {
                return _numfinished;
            }
        }

        public byte NumPlayers
        {
            set
            {
                _numplayers = value;
            }
            get
            {
                return _numplayers;
            }
        }

        public byte QualMins
        {
            set
            {
                _qualmins = value;
            }
            get
            {
                return _qualmins;
            }
        }

        public byte RaceInProgress
        {
            set
            {
                _raceinprogress = value;
            }
            get
            {
                return _raceinprogress;
            }
        }

        public byte RaceLaps
        {
            set
            {
                _racelaps = value;
            }
            get
            {
                return _racelaps;
            }
        }

        /// <summary>
        /// Assigning through any instance replaces the track seen by every instance.
        /// </summary>
        public string Track
        {
            set
            {
                _track = value;
            }
            get
            {
                return _track;
            }
        }

        public byte Weather
        {
            set
            {
                _weather = value;
            }
            get
            {
                return _weather;
            }
        }

        public byte Wind
        {
            set
            {
                _wind = value;
            }
            get
            {
                return _wind;
            }
        }
    }
}
