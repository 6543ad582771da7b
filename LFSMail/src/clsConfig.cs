/*
 * Holds the program's settings as plain get/set properties, grouped into MySQL connection, InSim
 * connection, mail command and notification, and private message options. Every property reads and
 * writes its own protected field directly, with no checks or conversion. The constructor assigns
 * nothing, so until a property is set, bool fields read false, numeric fields 0, the char '\0',
 * and string and array fields null. Array-valued properties store and return the array reference
 * itself, so every holder of that reference sees any element change. The fields are protected, so
 * a subclass can reach them without going through the properties.
 */
namespace LFSMail
{
    class clsConfig
    {
        //This class will handle the properties of the LFSMail

        protected bool _mysql_usemaster;
        /// <summary>
        /// Like every field here it has no initializer, so it stays null until MySql_Host is
        /// assigned.
        /// </summary>
        protected string _mysql_host;
        protected string _mysql_db;
        protected string _mysql_mailtablename;
        protected string _mysql_user;
        protected string _mysql_pass;

        protected string _insim_host;
        /// <summary>
        /// A ushort, so the stored port can only be 0 to 65535, and it stays 0 if never set.
        /// </summary>
        protected ushort _insim_tcpport;
        protected string _insim_pass;
        /// <summary>
        /// A single char; it reads as '\0' when never assigned.
        /// </summary>
        protected char _insim_prefixchar;
        protected bool _insim_showunknowcommand;
        protected bool _insim_shiftionunknowncommand;

        protected string _lfsmail_command;
        protected bool _lfsmail_enablenewmailmsg;
        protected string _lfsmail_newmailmsg;
        protected bool _lfsmail_enablenotifymsg;
        /// <summary>
        /// Kept as any int, so zero or negative values are stored unchanged.
        /// </summary>
        protected int _lfsmail_notifymsgdelay;
        protected string _lfsmail_notifymsg;
        protected bool _lfsmail_notifytonewclients;
        protected bool _lfsmail_notifyinspectateonly;
        /// <summary>
        /// Backs LFSMail_NotifyRaceLap, whose name differs from this field's by the plural.
        /// </summary>
        protected int _lfsmail_notifyracelaps;
        protected int _lfsmail_notifyqualmins;
        /// <summary>
        /// Backs LFSMail_NewMailRaceLap; the property name is singular.
        /// </summary>
        protected int _lfsmail_newmailracelaps;
        protected int _lfsmail_newmailqualmins;
        /// <summary>
        /// Null until assigned, so readers must handle null as well as an empty array.
        /// </summary>
        protected string[] _lfsmail_bannedusers;
        protected string[] _lfsmail_allowedusers;
        protected int _lfsmail_newmaillookupdelay;
        protected string _lfsmail_settingscommand;
        protected bool _lfsmail_enablebadlanguagefilter;
        /// <summary>
        /// Only the file name is held here; nothing in this class reads the file or fills
        /// _lfsmail_languagefilter from it.
        /// </summary>
        protected string _lfsmail_languagefilterfile;
        protected bool _lfsmail_allowshifti;
        protected string[] _lfsmail_languagefilter;

        protected bool _pm_enabled;
        protected string _pm_command;
        /// <summary>
        /// A separate list from _lfsmail_bannedusers; setting one leaves the other unchanged.
        /// </summary>
        protected string[] _pm_bannedusers;
        protected string[] _pm_allowedusers;
        protected bool _pm_applybadlanguagefilter;

        /// <summary>
        /// Sets nothing, so each value comes from whatever assigns the properties after
        /// construction.
        /// </summary>
        public clsConfig()
        {
        }

        //MySQL Props
        public bool MySql_UseMaster
        {
            set
            {
                _mysql_usemaster = value;
            }
            get
            {
                return _mysql_usemaster;
            }
        }

        public string MySql_Host
        {
            set
            {
                _mysql_host = value;
            }
            get
            {
                return _mysql_host;
            }
        }

        public string MySql_DB
        {
            set
            {
                _mysql_db = value;
            }
            get
            {
                return _mysql_db;
            }
        }

        public string MySql_MailTableName
        {
            set
            {
                _mysql_mailtablename = value;
            }
            get
            {
                return _mysql_mailtablename;
            }
        }

        public string MySql_User
        {
            set
            {
                _mysql_user = value;
            }
            get
            {
                return _mysql_user;
            }
        }

        public string MySql_Pass
        {
            set
            {
                _mysql_pass = value;
            }
            get
            {
                return _mysql_pass;
            }
        }

        //InSim props
        public string InSim_Host
        {
            set
            {
                _insim_host = value;
            }
            get
            {
                return _insim_host;
            }
        }
        
        /// <summary>
        /// The setter takes a ushort, so a caller holding an int must cast it. In an unchecked
        /// context an out-of-range value wraps, for example 70000 becomes 4464.
        /// </summary>
        public ushort InSim_TCPPort
        {
            set
            {
                _insim_tcpport = value;
            }
            get
            {
                return _insim_tcpport;
            }
        }

        public string InSim_Pass
        {
            set
            {
                _insim_pass = value;
            }
            get
            {
                return _insim_pass;
            }
        }

        /// <summary>
        /// Holds exactly one character, so a multi-character prefix cannot be stored here.
        /// </summary>
        public char InSim_PrefixChar
        {
            set
            {
                _insim_prefixchar = value;
            }
            get
            {
                return _insim_prefixchar;
            }
        }

        public bool InSim_ShowUnknowCommand
        {
            set
            {
                _insim_showunknowcommand = value;
            }
            get
            {
                return _insim_showunknowcommand;
            }
        }


        /// <summary>
        /// Independent of InSim_ShowUnknowCommand; either flag can be true without the other.
        /// </summary>
        public bool InSim_ShiftIOnUnknownCommand
        {
            set
            {
                _insim_shiftionunknowncommand = value;
            }
            get
            {
                return _insim_shiftionunknowncommand;
            }
        }

        //LFSMail props
        public string LFSMail_Command
        {
            set
            {
                _lfsmail_command = value;
            }
            get
            {
                return _lfsmail_command;
            }
        }

        /// <summary>
        /// Stored apart from LFSMail_NewMailMsg, so enabling this flag does not require the message
        /// to be set; the message may still be null.
        /// </summary>
        public bool LFSMail_EnableNewMailMsg
        {
            set
            {
                _lfsmail_enablenewmailmsg = value;
            }
            get
            {
                return _lfsmail_enablenewmailmsg;
            }
        }

        public string LFSMail_NewMailMsg
        {
            set
            {
                _lfsmail_newmailmsg = value;
            }
            get
            {
                return _lfsmail_newmailmsg;
            }
        }

        /// <summary>
        /// No range check: zero or negative values are stored as given.
        /// </summary>
        public int LFSMail_NewMailLookupDelay
        {
            set
            {
                _lfsmail_newmaillookupdelay = value;
            }
            get
            {
                return _lfsmail_newmaillookupdelay;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, not a copy, so changing an element through
        /// it changes the configuration.
        /// </summary>
        public string[] LFSMail_BannedUsers
        {
            set
            {
                _lfsmail_bannedusers = value;
            }
            get
            {
                return _lfsmail_bannedusers;
            }
        }

        /// <summary>
        /// Independent of LFSMail_BannedUsers; this class neither merges the two lists nor checks
        /// for a name appearing in both.
        /// </summary>
        public string[] LFSMail_AllowedUsers
        {
            set
            {
                _lfsmail_allowedusers = value;
            }
            get
            {
                return _lfsmail_allowedusers;
            }
        }

        public string LFSMail_SettingsCommand
        {
            set
            {
                _lfsmail_settingscommand = value;
            }
            get
            {
                return _lfsmail_settingscommand;
            }
        }

        public bool LFSMail_EnableNotifyMsg
        {
            set
            {
                _lfsmail_enablenotifymsg = value;
            }
            get
            {
                return _lfsmail_enablenotifymsg;
            }
        }

        public bool LFSMail_EnableBadLanguageFilter
        {
            set
            {
                _lfsmail_enablebadlanguagefilter = value;
            }
            get
            {
                return _lfsmail_enablebadlanguagefilter;
            }
        }

        public string LFSMail_LanguageFilterFile
        {
            set
            {
                _lfsmail_languagefilterfile = value;
            }
            get
            {
                return _lfsmail_languagefilterfile;
            }
        }

        /// <summary>
        /// Unrelated here to LFSMail_LanguageFilterFile: setting the file name leaves this array as
        /// it was.
        /// </summary>
        public string[] LFSMail_LanguageFilter
        {
            set
            {
                _lfsmail_languagefilter = value;
            }
            get
            {
                return _lfsmail_languagefilter;
            }
        }

        public bool LFSMail_AllowShiftI
        {
            set
            {
                _lfsmail_allowshifti = value;
            }
            get
            {
                return _lfsmail_allowshifti;
            }
        }

        public string LFSMail_NotifyMsg
        {
            set
            {
                _lfsmail_notifymsg = value;
            }
            get
            {
                return _lfsmail_notifymsg;
            }
        }

        /// <summary>
        /// Plain int with no validation; the meaning of its units is left to the code that reads
        /// it.
        /// </summary>
        public int LFSMail_NotifyMsgDelay
        {
            set
            {
                _lfsmail_notifymsgdelay = value;
            }
            get
            {
                return _lfsmail_notifymsgdelay;
            }
        }

        /// <summary>
        /// Reads and writes _lfsmail_notifyracelaps.
        /// </summary>
        public int LFSMail_NotifyRaceLap
        {
            set
            {
                _lfsmail_notifyracelaps = value;
            }
            get
            {
                return _lfsmail_notifyracelaps;
            }
        }

        public int LFSMail_NotifyQualMins
        {
            set
            {
                _lfsmail_notifyqualmins = value;
            }
            get
            {
                return _lfsmail_notifyqualmins;
            }
        }

        /// <summary>
        /// Reads and writes _lfsmail_newmailracelaps.
        /// </summary>
        public int LFSMail_NewMailRaceLap
        {
            set
            {
                _lfsmail_newmailracelaps = value;
            }
            get
            {
                return _lfsmail_newmailracelaps;
            }
        }

        public int LFSMail_NewMailQualMins
        {
            set
            {
                _lfsmail_newmailqualmins = value;
            }
            get
            {
                return _lfsmail_newmailqualmins;
            }
        }

        public bool LFSMail_NotifyInSpectateOnly
        {
            set
            {
                _lfsmail_notifyinspectateonly = value;
            }
            get
            {
                return _lfsmail_notifyinspectateonly;
            }
        }

        public bool LFSMail_NotifyToNewClients
        {
            set
            {
                _lfsmail_notifytonewclients = value;
            }
            get
            {
                return _lfsmail_notifytonewclients;
            }
        }

        //PM Props

        public bool PM_Enabled
        {
            set
            {
                _pm_enabled = value;
            }
            get
            {
                return _pm_enabled;
            }
        }

        public string PM_Command
        {
            set
            {
                _pm_command = value;
            }
            get
            {
                return _pm_command;
            }
        }

        /// <summary>
        /// Array reference shared with the caller, like the LFSMail lists, and null until set.
        /// </summary>
        public string[] PM_BannedUsers
        {
            set
            {
                _pm_bannedusers = value;
            }
            get
            {
                return _pm_bannedusers;
            }
        }

        public string[] PM_AllowedUsers
        {
            set
            {
                _pm_allowedusers = value;
            }
            get
            {
                return _pm_allowedusers;
            }
        }

        /// <summary>
        /// Separate from LFSMail_EnableBadLanguageFilter; each flag is stored on its own.
        /// </summary>
        public bool PM_ApplyBadLanguageFilter
        {
            set
            {
                _pm_applybadlanguagefilter = value;
            }
            get
            {
                return _pm_applybadlanguagefilter;
            }
        }
    }
}
