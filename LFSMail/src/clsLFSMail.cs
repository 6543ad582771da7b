/*
 * Holds one mail message being composed: its subject, destination, contents, a line count, and the
 * UCID passed to the constructor, stored as SrcUser. The constructor starts every string as empty
 * rather than null, so callers can append to Contents straight away. The properties do plain reads
 * and writes.
 */
namespace LFSMail
{
    class clsLFSMail
    {
        protected string _subject;
        protected string _destuser;
        protected byte _srcuser;
        protected string _contents;
        /// <summary>
        /// A byte, so its range is 0 to 255; incrementing past 255 wraps to 0 in an unchecked
        /// context.
        /// </summary>
        protected byte _linecount;

        public clsLFSMail(byte UCID)
        {
            _srcuser = UCID;
            _contents = "";
            _destuser = "";
            _subject = "";
            _linecount = 0;
        }

        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
            }
        }

        public string DestUser
        {
            get
            {
                return _destuser;
            }
            set
            {
                _destuser = value;
            }
        }

        public byte SrcUser
        {
            get
            {
                return _srcuser;
            }
            set
            {
                _srcuser = value;
            }
        }

        public string Contents
        {
            get
            {
                return _contents;
            }
            set
            {
                _contents = value;
            }
        }

        public byte LineCount
        {
            get
            {
                return _linecount;
            }
            set
            {
                _linecount = value;
            }
        }
    }
}
