/*
 * Holds one connection's identity and status as plain get/set properties over protected fields,
 * with no checks; nothing here reads a packet, so whoever creates it copies each value in.
 */
namespace LFSMail
{
    /// <summary>
    /// One connection to the host, as its IS_NCN and IS_CPR packets describe it.
    /// </summary>
    class clsConnection
    {
        /// <summary>
        /// The connection's UCID, which is byte 3 of IS_NCN and of IS_CPR.
        /// </summary>
        protected byte _uniqueid;
        protected string _username;
        protected string _playername;
        /// <summary>
        /// A bool, while IS_NCN carries Admin as a byte, so whoever fills it turns that byte into
        /// true or false.
        /// </summary>
        protected bool _isadmin;
        /// <summary>
        /// Kept raw, as IS_NCN's byte 54.
        /// </summary>
        protected byte _flags;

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

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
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

        public bool IsAdmin
        {
            get
            {
                return _isadmin;
            }
            set
            {
                _isadmin = value;
            }
        }

        public byte Flags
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
    }
}
