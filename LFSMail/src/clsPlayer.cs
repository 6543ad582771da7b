/*
 * Holds one player's race entry as plain get/set properties over protected fields, with no checks
 * or conversions, so each value is whatever its creator copied from IS_NPL. PlayerID names the
 * player in the per-player packets, whose byte 3 is PLID, while UniqueID links it to the
 * clsConnection with the same UniqueID.
 */
using System;

namespace LFSMail
{
    /// <summary>
    /// One player on track, as its IS_NPL packet describes it. A connection that has no player is
    /// spectating.
    /// </summary>
    class clsPlayer
    {
        /// <summary>
        /// The PType bits of IS_NPL.
        /// </summary>
        [Flags]
        public enum enuPType : byte
        {
            /// <summary>
            /// Each value is one bit, so a PType can hold several at once; for example 6 means AI
            /// and Remote together.
            /// </summary>
            Female = 1,
            AI = 2,
            Remote = 4
        }

        protected byte _playerid;
        protected byte _uniqueid;
        protected string _playername;
        /// <summary>
        /// IS_NPL reads the car name from a 4-byte field, so it has at most 4 characters.
        /// </summary>
        protected string _carname;
        /// <summary>
        /// At most 16 characters, the width of IS_NPL's skin field.
        /// </summary>
        protected string _skinname;
        /// <summary>
        /// At most 8 characters, from IS_NPL's plate field.
        /// </summary>
        protected string _plate;
        /// <summary>
        /// IS_NPL's H_Mass byte, taken from byte 64 and kept raw.
        /// </summary>
        protected byte _addedmass;
        /// <summary>
        /// IS_NPL's Pass byte, taken from byte 67 and kept raw.
        /// </summary>
        protected byte _passengers;
        /// <summary>
        /// A 16-bit word, unlike clsConnection's one-byte flags, because IS_NPL reads it low byte
        /// first from bytes 6 and 7.
        /// </summary>
        protected ushort _flags;
        /// <summary>
        /// IS_NPL gives PType as a raw byte; the enum is byte-sized, so a cast loses nothing and
        /// unnamed bits stay set.
        /// </summary>
        protected enuPType _playertype;
        /// <summary>
        /// The four tyre bytes follow IS_NPL's order, bytes 60 to 63: front left, front right, rear
        /// left, rear right.
        /// </summary>
        protected byte _tyre_fl;
        protected byte _tyre_fr;
        protected byte _tyre_rl;
        protected byte _tyre_rr;

        public byte PlayerID
        {
            get
            {
                return _playerid;
            }
            set
            {
                _playerid = value;
            }
        }

        public byte UniqueID
        {
            get
            {
                return _uniqueid;
            }
            set
            {
                _uniqueid = value;
            }
        }

        public string PlayerName
        {
            get
            {
                return _playername;
            }
            set
            {
                _playername = value;
            }
        }

        public string CarName
        {
            get
            {
                return _carname;
            }
            set
            {
                _carname = value;
            }
        }

        public string SkinName
        {
            get
            {
                return _skinname;
            }
            set
            {
                _skinname = value;
            }
        }

        public string Plate
        {
            get
            {
                return _plate;
            }
            set
            {
                _plate = value;
            }
        }

        public byte AddedMass
        {
            get
            {
                return _addedmass;
            }
            set
            {
                _addedmass = value;
            }
        }

        public byte Passengers
        {
            get
            {
                return _passengers;
            }
            set
            {
                _passengers = value;
            }
        }

        public ushort Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        public enuPType PlayerType
        {
            get
            {
                return _playertype;
            }
            set
            {
                _playertype = value;
            }
        }

        public byte Tyre_FL
        {
            get
            {
                return _tyre_fl;
            }
            set
            {
                _tyre_fl = value;
            }
        }

        public byte Tyre_FR
        {
            get
            {
                return _tyre_fr;
            }
            set
            {
                _tyre_fr = value;
            }
        }

        public byte Tyre_RL
        {
            get
            {
                return _tyre_rl;
            }
            set
            {
                _tyre_rl = value;
            }
        }

        public byte Tyre_RR
        {
            get
            {
                return _tyre_rr;
            }
            set
            {
                _tyre_rr = value;
            }
        }
    }
}
