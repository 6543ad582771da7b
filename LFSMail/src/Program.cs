/*
 * Runs a console bridge between a Live for Speed server's InSim interface and a MySQL mail table,
 * giving connected players an in-game mailbox, private messages and periodic chat notices through
 * InSim buttons. Main loads database credentials and config.txt, tests the database, connects to
 * InSim and asks for the current players, connections and state, then leaves the work to packet
 * handlers and two timers. The handlers keep the static Connections, Players and State in step
 * with the server, and the menu code uses them to turn a UCID into a username for queries. Every
 * button is created with a ReqI that routes its click or typed text to a branch of BTC or BTT (20
 * PM, 30 command menu, 40 mail window, 41 to 44 mail rows). Per-user drafts wait in NewMail and
 * ReplyMail between clicks, and the one shared DB connection is opened before queries and closed
 * again in finally blocks by BTC and CheckForNewMail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Timers;
using LFS_External.InSim;
using LFS_External.InSim.Packets;
using LFS_External.InSim.Enums;
using LFS_External.InSim.Flags;
using MySql.Data.MySqlClient;
using System.IO;
using System.Threading;

namespace LFSMail
{
    /// <summary>
    /// All members are static: one InSim link and one database connection serve every player, and
    /// the packet handlers and the timer callbacks all read and change the lists below.
    /// </summary>
    class Program
    {
        #region Variables

		/// <summary>
		/// Shown in the console title and in the footer bar of the mail window.
		/// </summary>
		private const string LFSMAIL_VERSION    = "1.02 Alpha";

		/// <summary>
		/// Button ClickIDs for bars and buttons, counting down from 239. Content lines take the IDs
		/// from MNU_BTN_LOWEST (222) downward, and ShowMailMenu deletes 222 to 212 before it draws
		/// a mail.
		/// </summary>
		private const byte MNU_BTN_CLOSE        = 239;
		private const byte MNU_BAR_VERSI        = 238;
		private const byte MNU_BAR_TITLE        = 237;
		private const byte MNU_BAR_MLNOT        = 236;
        private const byte MNU_BTN_INBOX        = 235;
        private const byte MNU_BTN_SENTM        = 234;
        private const byte MNU_BTN_NEWML        = 233;
		private const byte MNU_BAR_SUBTI        = 232;
		private const byte MNU_BAR_MLCON        = 231;
		private const byte MNU_BAR_MLCBG        = 230;
		private const byte MNU_BAR_MLSUB        = 229;
		private const byte MNU_BAR_MLUSR        = 228;
		private const byte MNU_BAR_MLDAT        = 227;
		private const byte MNU_BTN_REPLY        = 226;
        /// <summary>
        /// These compose-view IDs reuse the values 231 down to 226 from the read-view IDs above, so
        /// one number names a different button depending on which view was drawn. In BTC's ReqI 40
        /// switch, 226 is handled as MNU_BTN_REPLY.
        /// </summary>
        private const byte MNU_BTN_TOUSR        = 231;
		private const byte MNU_BAR_TOUSR        = 230;
        private const byte MNU_BTN_SUBJE        = 229;
		private const byte MNU_BAR_SUBJE        = 228;
        private const byte MNU_BTN_ADDLI        = 227;
		private const byte MNU_BAR_NMCON        = 226;
        private const byte MNU_BTN_SENDM        = 225;
		private const byte MNU_BAR_NMERR        = 224;
		private const byte MNU_BAR_CUSTO        = 223;
		/// <summary>
		/// Highest ID used for content lines. Each line takes one ID counting down from here, in
		/// both the compose view and the read view.
		/// </summary>
		private const byte MNU_BTN_LOWEST       = 222;

		/// <summary>
		/// ClickIDs of the command menu's buttons. Their clicks are handled under ReqI 30 in BTC.
		/// </summary>
		private const byte MNU_BTN_MMAIL        = 1;
		private const byte MNU_BTN_ADMIN        = 2;
		private const byte MNU_BTN_MNUPM        = 3;
		private const byte MNU_BTN_SETTI        = 4;

        static InSimInterface InSim;
        static ConnectionSettings config;
        /// <summary>
        /// Single shared MySQL connection. Code that queries it opens it first if it is not open.
        /// MySql_Query assumes it is already open.
        /// </summary>
        static MySqlConnection DB;

        /// <summary>
        /// Filled first by GetMasterSqlSettings and then by LoadConfigFile, which may overwrite the
        /// MySQL fields.
        /// </summary>
        static clsConfig cfg = new clsConfig();

        static System.Timers.Timer tmrMailCheck = new System.Timers.Timer();
        static System.Timers.Timer tmrLFSMailNote = new System.Timers.Timer();

        /// <summary>
        /// Mirrors of the server: Connections is keyed by UniqueID (UCID) and Players by PlayerID
        /// (PLID). They are filled from NCN and NPL packets and pruned by CNL and PLL.
        /// </summary>
        static List<clsConnection> Connections = new List<clsConnection>();
        static List<clsPlayer> Players = new List<clsPlayer>();
        /// <summary>
        /// Per-user state keyed by SrcUser, the author's UCID. NewMail holds the mail being
        /// composed. ReplyMail holds the sender and subject of the inbox mail opened last, for the
        /// Reply button.
        /// </summary>
        static List<clsLFSMail> NewMail = new List<clsLFSMail>();
        static List<clsLFSMail> ReplyMail = new List<clsLFSMail>();
        /// <summary>
        /// Latest IS_STA values. The notify and new-mail gates read the race status, laps and
        /// qualifying minutes from it.
        /// </summary>
        static clsState State = new clsState();

        /// <summary>
        /// Selects which view ShowMailMenu draws. Inbox and Sent list rows from the mail table;
        /// SendNew draws the compose controls.
        /// </summary>
        enum MailMenu : byte
        {
            Inbox = 0,
            Sent = 1,
            SendNew = 2
        }

        #endregion

        /// <summary>
        /// Startup order matters. Master credentials are fetched before config.txt so that the
        /// config can overwrite them when mysql_usemaster is false. The event handlers are hooked
        /// before connecting so that the replies to the startup requests are handled. A failure
        /// fetching master settings is only logged; a config, database or InSim failure waits for
        /// Enter and exits with code 1.
        /// </summary>
        static void Main(string[] args)
        {
            Console.Title = "LFS Mail - Version " + LFSMAIL_VERSION;
            Console.WriteLine("LFS Mail - Version " + LFSMAIL_VERSION);
           
            //Get master MySql settings
            try
            {
                Console.WriteLine("Returning master MySql settings...");
                GetMasterSqlSettings();
                Console.WriteLine("Returned master MySql settings successfully");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            //Load up the configuration file
            try
            {
                LoadConfigFile();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading config file: " + ex.Message);
                Console.ReadLine();
                Environment.Exit(1);
            }
            Console.WriteLine("Config file loaded successfully");

            //Initialize InSim events
            InitializeInSimEvents();

            //Connect to MySql
            if (cfg.MySql_UseMaster)
                Console.WriteLine("Connecting to MySql... (Master)");
            else
                Console.WriteLine("Connecting to MySql... (Custom)");

            try
            {
                // Builds the connection string from cfg. Opening and closing at once only proves
                // the credentials work; the connection is reopened each time it is used.
                DB = new MySqlConnection("Database=" + cfg.MySql_DB + ";Data Source=" + cfg.MySql_Host + ";User Id=" + cfg.MySql_User + ";Password=" + cfg.MySql_Pass);
                DB.Open();
                DB.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Connection failed: " + ex.Message);
                Console.ReadLine();
                Environment.Exit(1);
            }
            Console.WriteLine("Connection succeeded");

            //Connect to InSim
            Console.WriteLine("Connecting to InSim...");
            try
            {
                // Passes the configured host, port, command prefix character and password, and the
                // ISF_MCI flag.
                config = new ConnectionSettings(cfg.InSim_Host, cfg.InSim_TCPPort, 0, InSimFlags.ISF_MCI, cfg.InSim_PrefixChar, 0, cfg.InSim_Pass, "LFS Mail");
                InSim = new InSimInterface(config);
                InSim.Connect();
                // Waits half a second after connecting, then asks the server for every player
                // (NPL), every connection (NCN) and the state (SST). ReqI 0xFF marks these
                // replies, and the NCN handler uses it to skip the notify message for connections
                // that were already on the server.
                Thread.Sleep(500);
                InSim.Send_TINY(Tiny.TINY_NPL, 0xFF);
                InSim.Send_TINY(Tiny.TINY_NCN, 0xFF);
                InSim.Send_TINY(Tiny.TINY_SST, 0xFF);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Connection failed: " + ex.Message);
                Console.ReadLine();
                Environment.Exit(1);
            }

            // The delays are stored in milliseconds (minutes × 60000), so a lookup delay of 5
            // becomes 300000 ms. A value of 0 or less leaves this timer stopped, and mail is then
            // only checked on connect and after a send.
            if (cfg.LFSMail_NewMailLookupDelay > 0)
            {
                //Initialize new mail timer
                tmrMailCheck.Interval = cfg.LFSMail_NewMailLookupDelay;
                tmrMailCheck.Start();
                tmrMailCheck.Elapsed += new ElapsedEventHandler(tmrMailCheck_Elapsed);
            }

            // Without this timer, notices only go to new connections, and only when
            // LFSMail_NotifyToNewClients is set.
            if (cfg.LFSMail_NotifyMsgDelay > 0)
            {
                //Initialize LFSMail notify message timer
                tmrLFSMailNote.Interval = cfg.LFSMail_NotifyMsgDelay;
                tmrLFSMailNote.Start();
                tmrLFSMailNote.Elapsed += new ElapsedEventHandler(tmrLFSMailNote_Elapsed);
            }

            Console.WriteLine("Connection succeeded");

            Console.WriteLine("Up and running");
            // Blocks the main thread so the process stays alive while the InSim events and timers
            // do the work.
            Console.Read();
        }

        /// <summary>
        /// Runs on a timer thread and rechecks unread mail for every known connection. Each call
        /// opens and closes DB on its own.
        /// </summary>
        static void tmrMailCheck_Elapsed(object sender, EventArgs eArgs)
        {
            foreach (clsConnection conn in Connections)
                CheckForNewMail(conn.UniqueID);
        }

        /// <summary>
        /// UCID 0 makes SendNotifyMsg send to every connection instead of to one.
        /// </summary>
        static void tmrLFSMailNote_Elapsed(object sender, EventArgs eArgs)
        {
            SendNotifyMsg(0);
        }

        #region Initialize events

        /// <summary>
        /// Hooks every handler before Main connects, so the NPL, NCN and STA replies to the startup
        /// TINY requests reach them.
        /// </summary>
        public static void InitializeInSimEvents()
        {
            Events.BTC_Received += new Events.BTC_EventHandler(BTC);
            Events.BTT_Received += new Events.BTT_EventHandler(BTT);
            Events.BFN_Received += new Events.BFN_EventHandler(BFN);
            Events.CNL_Received += new Events.CNL_EventHandler(CNL);
            Events.CPR_Received += new Events.CPR_EventHandler(CPR);
            Events.MSO_Received += new Events.MSO_EventHandler(MSO);
            Events.NCN_Received += new Events.NCN_EventHandler(NCN);
            Events.NPL_Received += new Events.NPL_EventHandler(NPL);
            Events.PLL_Received += new Events.PLL_EventHandler(PLL);
            Events.STA_Received += new Events.STA_EventHandler(STA);
            Events.TOC_Received += new Events.TOC_EventHandler(TOC);
        }

        #endregion

        #region List functions

        /// <summary>
        /// Keeps the last entry whose UCID matches. If none matches, the fresh object is not in the
        /// list and Remove does nothing.
        /// </summary>
        private static void RemoveFromConnectionsList(IS_CNL CNL)
        {
            clsConnection Conn = new clsConnection();
            foreach (clsConnection c in Connections)
            {
                if (CNL.UCID == c.UniqueID)
                {
                    Conn = c;
                }
            }
            Connections.Remove(Conn);
        }

        /// <summary>
        /// A UCID already in the list is ignored, so repeated NCN packets add no duplicates. Admin
        /// arrives as a number, and any non-zero value becomes true.
        /// </summary>
        private static void AddToConnectionsList(IS_NCN NCN)
        {
            bool Found = false;
            foreach (clsConnection c in Connections)
                if (c.UniqueID == NCN.UCID)
                    Found = true;

            if (!Found)
            {
                clsConnection Conn = new clsConnection();
                Conn.UniqueID = NCN.UCID;
                Conn.Username = NCN.UName;
                Conn.PlayerName = NCN.PName;
                Conn.IsAdmin = Convert.ToBoolean(NCN.Admin);
                Conn.Flags = NCN.Flags;
                Connections.Add(Conn);
            }
        }

        /// <summary>
        /// Same approach as RemoveFromConnectionsList, keyed by PLID. An unknown PLID leaves the
        /// list unchanged.
        /// </summary>
        private static void RemoveFromPlayersList(IS_PLL PLL)
        {
            clsPlayer Ply = new clsPlayer();
            foreach (clsPlayer p in Players)
            {
                if (PLL.PLID == p.PlayerID)
                {
                    Ply = p;
                }
            }
            Players.Remove(Ply);
        }

        /// <summary>
        /// An NPL for a PLID that is already known updates the car, skin, tyres, plate, mass,
        /// passengers, flags and type in place, but keeps the stored UCID and name. Otherwise a new
        /// entry is added. Returns true when the player already existed; the NPL handler ignores
        /// the result.
        /// </summary>
        private static bool AddToPlayersList(IS_NPL NPL)
        {
            bool Found = false;
            foreach (clsPlayer p in Players)
            {
                if (p.PlayerID == NPL.PLID)
                {
                    p.AddedMass = NPL.H_Mass;
                    p.CarName = NPL.CName;
                    p.Flags = NPL.Flags;
                    p.Passengers = NPL.Pass;
                    p.Plate = NPL.Plate;
                    p.PlayerType = (clsPlayer.enuPType)NPL.PType;
                    p.SkinName = NPL.SName;
                    p.Tyre_FL = NPL.Tyre_FL;
                    p.Tyre_FR = NPL.Tyre_FR;
                    p.Tyre_RL = NPL.Tyre_RL;
                    p.Tyre_RR = NPL.Tyre_RR;
                    Found = true;
                    break;
                }
            }
            if (!Found)
            {
                clsPlayer ply = new clsPlayer();
                ply.AddedMass = NPL.H_Mass;
                ply.CarName = NPL.CName;
                ply.Flags = NPL.Flags;
                ply.Passengers = NPL.Pass;
                ply.Plate = NPL.Plate;
                ply.PlayerID = NPL.PLID;
                ply.UniqueID = NPL.UCID;
                ply.PlayerName = NPL.PName;
                ply.PlayerType = (clsPlayer.enuPType)NPL.PType;
                ply.SkinName = NPL.SName;
                ply.Tyre_FL = NPL.Tyre_FL;
                ply.Tyre_FR = NPL.Tyre_FR;
                ply.Tyre_RL = NPL.Tyre_RL;
                ply.Tyre_RR = NPL.Tyre_RR;
                Players.Add(ply);
            }
            return Found;
        }

        #endregion

        #region Index grabbers

        /// <summary>
        /// Linear search by UCID that returns the list position. It returns byte.MaxValue (255)
        /// when the UCID is absent, so callers that index Connections with it throw
        /// ArgumentOutOfRangeException, and their catch blocks log the error.
        /// </summary>
        public static byte GetConnIdx(Int32 UNID)
        {
            for (byte i = 0; i < Connections.Count; i++)
            {
                if (Connections[i].UniqueID == UNID)
                {
                    return i;
                }
            }
            return byte.MaxValue;
        }

        /// <summary>
        /// Returns 0 when no player matches, which is also a valid index. Callers must check that
        /// the player exists first, as TOC does.
        /// </summary>
        public static byte GetPlyIdx(Int32 PLID)
        {
            for (byte i = 0; i < Players.Count; i++)
            {
                if (Players[i].PlayerID == PLID)
                {
                    return i;
                }
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Downloads five encrypted lines: host, database, mail table, user and password, in that
        /// order. Each line is decrypted with the same fixed parameters, and after a successful
        /// read a local copy, master_mysql.dat, is saved. Any exception during download or
        /// decryption falls back to that saved copy; with no copy the method throws, which Main
        /// only logs.
        /// </summary>
        static void GetMasterSqlSettings()
        {
            string passPhrase = "PASSPHRASE_PLACEHOLDER";
            string saltValue = "SALT_PLACEHOLDER";
            string hashAlgorithm = "SHA1";
            int passwordIterations = 5;
            string initVector = "IV_PLACEHOLDER16";
            int keySize = 256;

            try
            {
                WebClient client = new WebClient();
                string downloadString = client.DownloadString("http://www.mailmaster.example/lfsmail/master_mysql.dat");
                string[] split = downloadString.Split('\n');
                // Exactly five parts are required. A trailing newline makes six parts, and then
                // nothing is assigned and no copy is written, yet no exception triggers the
                // fallback either.
                if (split.Length == 5)
                {
                    // Fetches the same resource a second time to keep a copy on disk for the
                    // fallback path below.
                    client.DownloadFile("http://www.mailmaster.example/lfsmail/master_mysql.dat", "master_mysql.dat");
                    for (int i = 0; i < split.Length; i++)
                    {
                        // The position decides the field: 0 host, 1 database, 2 mail table, 3
                        // user, 4 password.
                        if (i == 0)
                            cfg.MySql_Host = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                        if (i == 1)
                            cfg.MySql_DB = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                        if (i == 2)
                            cfg.MySql_MailTableName = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                        if (i == 3)
                            cfg.MySql_User = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                        if (i == 4)
                            cfg.MySql_Pass = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                    }
                }
            }
            catch (Exception)
            {
                // Fallback path: the same five-line layout, read from the copy saved by an earlier
                // successful download.
                if (File.Exists("master_mysql.dat"))
                {
                    StreamReader read = new StreamReader("master_mysql.dat");
                    string downloadString = read.ReadToEnd();
                    string[] split = downloadString.Split('\n');
                    if (split.Length == 5)
                    {
                        for (int i = 0; i < split.Length; i++)
                        {
                            if (i == 0)
                                cfg.MySql_Host = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                            if (i == 1)
                                cfg.MySql_DB = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                            if (i == 2)
                                cfg.MySql_MailTableName = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                            if (i == 3)
                                cfg.MySql_User = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                            if (i == 4)
                                cfg.MySql_Pass = Rijndael.Decrypt(split[i], passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                        }
                    }
                }
                else
                    throw new Exception("ERROR: unable to retrieve master MySql settings");
            }
        }

        #region Config

        /// <summary>
        /// Reads config.txt as key=value lines with case-insensitive keys, where // starts a
        /// comment. Unknown keys are ignored, and a value that fails to parse throws, which makes
        /// Main exit. After parsing, it fills the %PREFIX and %COMMAND tokens in the two chat
        /// messages and loads the bad-language list.
        /// </summary>
        private static void LoadConfigFile()
        {
            StreamReader sr = new StreamReader("config.txt");
            char[] seperator = new char[] {'\r'};
            char[] seperator1 = new char[] {'='};
            string[] seperator2 = new string[] {"//"};
            // Lines are split on '\r' only, so keys are separated only when lines end in CR or
            // CRLF. The leading '\n' that CRLF leaves on each line is removed by the Trim below.
            string[] LinesBuffer = sr.ReadToEnd().Split(seperator);
            sr.Close();
            for (int i = 0; i < LinesBuffer.Length; i++)
            {
                // Everything from the first "//" onward is dropped, so a value cannot contain
                // "//".
                string[] tmp = LinesBuffer[i].Split(seperator2, StringSplitOptions.None);
                LinesBuffer[i] = tmp[0].Trim();
                // Splits on the first '=' only, so a value may itself contain '='. Lines without
                // '=', such as blank or comment-only lines, are skipped.
                string[] tmp2 = LinesBuffer[i].Split(seperator1, 2);
                if (tmp2.Length > 1)
                {
                    string option = tmp2[0].ToLower().Trim();
                    string value = tmp2[1].Trim();
                    char[] seperator3 = new char[] { ';' };
                    switch (option)
                    {
                        #region Config functionality

                        // Once mysql_usemaster=true has been read, the custom MySQL keys below are
                        // skipped. Keys that appear before it in the file still overwrite the
                        // master values, so the order of lines matters.
                        case "mysql_usemaster":
                            cfg.MySql_UseMaster = bool.Parse(value);
                            break;
                        case "mysql_customhost":
                            if (cfg.MySql_UseMaster) break;
                            cfg.MySql_Host = value;
                            break;
                        case "mysql_customdb":
                            if (cfg.MySql_UseMaster) break;
                            cfg.MySql_DB = value;
                            break;
                        case "mysql_custommailtablename":
                            if (cfg.MySql_UseMaster) break;
                            cfg.MySql_MailTableName = value;
                            break;
                        case "mysql_customuser":
                            if (cfg.MySql_UseMaster) break;
                            cfg.MySql_User = value;
                            break;
                        case "mysql_custompass":
                            if (cfg.MySql_UseMaster) break;
                            cfg.MySql_Pass = value;
                            break;
                        case "insim_host":
                            cfg.InSim_Host = value;
                            break;
                        case "insim_tcpport":
                            cfg.InSim_TCPPort = ushort.Parse(value);
                            break;
                        case "insim_showunknowcommand":
                            cfg.InSim_ShowUnknowCommand = bool.Parse(value);
                            break;
                        case "insim_shiftionunknowncommand":
                            cfg.InSim_ShiftIOnUnknownCommand = bool.Parse(value);
                            break;
                        case "insim_pass":
                            cfg.InSim_Pass = value;
                            break;
                        case "insim_prefixchar":
                            cfg.InSim_PrefixChar = char.Parse(value);
                            break;
                        case "lfsmail_command":
                            cfg.LFSMail_Command = value;
                            break;
                        case "lfsmail_enablenewmailmsg":
                            cfg.LFSMail_EnableNewMailMsg = bool.Parse(value);
                            break;
                        case "lfsmail_newmailmsg":
                            cfg.LFSMail_NewMailMsg = value;
                            break;
                        case "lfsmail_notifyracelaps":
                            cfg.LFSMail_NotifyRaceLap = int.Parse(value);
                            break;
                        case "lfsmail_notifyqualmins":
                            cfg.LFSMail_NotifyQualMins = int.Parse(value);
                            break;
                        case "lfsmail_newmailracelaps":
                            cfg.LFSMail_NewMailRaceLap = int.Parse(value);
                            break;
                        case "lfsmail_newmailqualmins":
                            cfg.LFSMail_NewMailQualMins = int.Parse(value);
                            break;
                        case "lfsmail_notifytonewclients":
                            cfg.LFSMail_NotifyToNewClients = bool.Parse(value);
                            break;
                        case "lfsmail_notifyinspectateonly":
                            cfg.LFSMail_NotifyInSpectateOnly = bool.Parse(value);
                            break;
                        case "lfsmail_notifymsg":
                            cfg.LFSMail_NotifyMsg = value;
                            break;
                        case "lfsmail_bannedusers":
                            // Semicolon-separated list with each name trimmed. An empty value
                            // yields a single empty entry, which MSO treats as "everyone" for the
                            // allowed lists.
                            cfg.LFSMail_BannedUsers = value.Split(seperator3);
                            for (int ii = 0; ii < cfg.LFSMail_BannedUsers.Length; ii++)
                                cfg.LFSMail_BannedUsers[ii] = cfg.LFSMail_BannedUsers[ii].Trim();
                            break;
                        case "lfsmail_allowedusers":
                            cfg.LFSMail_AllowedUsers = value.Split(seperator3);
                            for (int ii = 0; ii < cfg.LFSMail_AllowedUsers.Length; ii++)
                                cfg.LFSMail_AllowedUsers[ii] = cfg.LFSMail_AllowedUsers[ii].Trim();
                            break;
                        case "lfsmail_settingscommand":
                            cfg.LFSMail_SettingsCommand = value;
                            break;
                        case "lfsmail_enablenotifymsg":
                            cfg.LFSMail_EnableNotifyMsg = bool.Parse(value);
                            break;
                        case "lfsmail_notifymsgdelay":
                            // A value of 2 gives 120000 ms for the timer interval.
                            cfg.LFSMail_NotifyMsgDelay = int.Parse(value) * 60000; //this is to convert min to milisec
                            break;
                        case "lfsmail_newmaillookupdelay":
                            cfg.LFSMail_NewMailLookupDelay = int.Parse(value) * 60000; //this is to convert min to milisec
                            break;
                        case "lfsmail_enablebadlanguagefilter":
                            cfg.LFSMail_EnableBadLanguageFilter = bool.Parse(value);
                            break;
                        case "lfsmail_languagefilterfile":
                            cfg.LFSMail_LanguageFilterFile = value;
                            break;
                        case "lfsmail_allowshifti":
                            cfg.LFSMail_AllowShiftI = bool.Parse(value);
                            break;
                        case "pm_enabled":
                            cfg.PM_Enabled = bool.Parse(value);
                            break;
                        case "pm_command":
                            cfg.PM_Command = value;
                            break;
                        case "pm_bannedusers":
                            cfg.PM_BannedUsers = value.Split(seperator3);
                            for (int ii = 0; ii < cfg.PM_BannedUsers.Length; ii++)
                                cfg.PM_BannedUsers[ii] = cfg.PM_BannedUsers[ii].Trim();
                            break;
                        case "pm_allowedusers":
                            cfg.PM_AllowedUsers = value.Split(seperator3);
                            for (int ii = 0; ii < cfg.PM_AllowedUsers.Length; ii++)
                                cfg.PM_AllowedUsers[ii] = cfg.PM_AllowedUsers[ii].Trim();
                            break;
                        case "pm_applybadlanguagefilter":
                            cfg.PM_ApplyBadLanguageFilter = bool.Parse(value);
                            break;

                        #endregion
                    }
                }
            }

            // With prefix '!' and command "mail", the text "%PREFIX%COMMAND" becomes "!mail".
            cfg.LFSMail_NotifyMsg = cfg.LFSMail_NotifyMsg.Replace("%PREFIX", cfg.InSim_PrefixChar.ToString());
            cfg.LFSMail_NotifyMsg = cfg.LFSMail_NotifyMsg.Replace("%COMMAND", cfg.LFSMail_Command);

            cfg.LFSMail_NewMailMsg = cfg.LFSMail_NewMailMsg.Replace("%PREFIX", cfg.InSim_PrefixChar.ToString());
            cfg.LFSMail_NewMailMsg = cfg.LFSMail_NewMailMsg.Replace("%COMMAND", cfg.LFSMail_Command);

            //Get bad language filter
            sr = new StreamReader(cfg.LFSMail_LanguageFilterFile);
            // The filter file holds one word or phrase per line and is split on '\r' like the
            // config. Entries are trimmed, and empty ones are skipped later by BadLang.
            cfg.LFSMail_LanguageFilter = sr.ReadToEnd().Split(seperator);
            for (int i = 0; i < cfg.LFSMail_LanguageFilter.Length; i++)
                cfg.LFSMail_LanguageFilter[i] = cfg.LFSMail_LanguageFilter[i].Trim();
            sr.Close();
        }

        #endregion

        /// <summary>
        /// Runs a write with optional parameters on the shared connection. The caller must already
        /// have DB open, and any MySQL error propagates to the caller's catch.
        /// </summary>
        private static void MySql_Query(string sql, params MySqlParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql, DB);                       // Generate a new command
            command.Parameters.AddRange(parameters);
            command.ExecuteNonQuery();
        }

        #region LFS Events

        private static void NPL(IS_NPL NPL)
        {
            AddToPlayersList(NPL);                                                  // A NEW PLAYER, ADD TO LIST
        }

        /// <summary>
        /// Adds the connection and tells it how many unread mails it has; UCID 0 skips the lookup.
        /// The notify message goes only to live joins, because the replies to the startup TINY_NCN
        /// request carry ReqI 255 and are excluded.
        /// </summary>
        private static void NCN(IS_NCN NCN)
        {
            AddToConnectionsList(NCN);                                              // NEW CONNECTION, ADD TO LIST

            CheckForNewMail(NCN.UCID);

            if (cfg.LFSMail_NotifyToNewClients && NCN.ReqI != 255)
                SendNotifyMsg(NCN.UCID);
        }

        private static void CNL(IS_CNL CNL)
        {
            RemoveFromConnectionsList(CNL);                                         // REMOVE CONNECTION FROM LIST 
        }

        /// <summary>
        /// A rename updates the connection and every player that connection owns, including the
        /// players' plates.
        /// </summary>
        private static void CPR(IS_CPR CPR)
        {
            foreach (clsConnection conn in Connections)
            {
                if (conn.UniqueID == CPR.UCID)
                {
                    conn.PlayerName = CPR.PName;
                }
            }
            foreach (clsPlayer ply in Players)
            {
                if (ply.UniqueID == CPR.UCID)
                {
                    ply.PlayerName = CPR.PName;
                    ply.Plate = CPR.Plate;
                }
            }
        }

        /// <summary>
        /// Keeps the latest server state. SendNotifyMsg and CheckForNewMail read RaceInProgress,
        /// RaceLaps and QualMins from it to decide whether to send anything.
        /// </summary>
        private static void STA(IS_STA STA)
        {
            State.Flags = STA.Flags;
            State.NumConnections = STA.NumConns;
            State.NumFinished = STA.NumFinished;
            State.NumPlayers = STA.NumP;
            State.QualMins = STA.QualMins;
            State.RaceInProgress = STA.RaceInProg;
            State.RaceLaps = STA.RaceLaps;
            State.Track = STA.Track;
            State.Weather = STA.Weather;
            State.Wind = STA.Wind;
        }

        private static void PLL(IS_PLL PLL)
        {
            RemoveFromPlayersList(PLL);                                             // REMOVE FROM LIST THE PLAYER THAT LEFT
        }

        /// <summary>
        /// On a car take-over the player entry moves to the new UCID. The Exists check is needed
        /// because GetPlyIdx returns 0, a valid index, when nothing matches.
        /// </summary>
        private static void TOC(IS_TOC TOC)
        {
            if (!Players.Exists(p => p.PlayerID == TOC.PLID))
                return;
            Players[GetPlyIdx(TOC.PLID)].UniqueID = TOC.NewUCID;
        }

        /// <summary>
        /// Handles chat commands. The text after TextStart must begin with the configured prefix,
        /// and the first word minus the prefix picks mail, PM, settings or admin. Any other command
        /// is ignored unless InSim_ShowUnknowCommand is set.
        /// </summary>
        private static void MSO(IS_MSO MSO)
        {
            try
            {
                string msgstr = MSO.Msg.Substring(MSO.TextStart,
                                         MSO.Msg.Length - MSO.TextStart);

                // An empty message makes Substring throw, and the catch below logs it.
                if (msgstr.Substring(0, 1) == cfg.InSim_PrefixChar.ToString())
                {
                    char[] seperator = new char[] { ' ' };
                    string[] msg = msgstr.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
                    // Every word is lowercased, so configured command names only match when they
                    // are written in lowercase.
                    for (int i = 0; i < msg.Length; i++)
                        msg[i] = msg[i].ToLower();
                    // With prefix '!', the message "!Mail inbox" gives the command "mail".
                    string command = msg[0].Substring(1, msg[0].Length - 1);

                    if (command == cfg.LFSMail_Command)
                    {
                        bool AllowedToUse;

                        #region Check if allowed

                        // An allowed list holding exactly one empty entry (an empty config value)
                        // lets everyone in; otherwise only listed usernames are allowed. The
                        // banned list is checked afterwards and overrides, and names are compared
                        // ignoring case. With the allowed list empty and "bob" banned, everyone
                        // except bob may use mail. A UCID missing from Connections keeps the
                        // starting value.
                        if (cfg.LFSMail_AllowedUsers.Length == 1 && cfg.LFSMail_AllowedUsers[0] == "")
                            AllowedToUse = true;
                        else
                            AllowedToUse = false;

                        foreach (clsConnection conn in Connections)
                        {
                            if (conn.UniqueID == MSO.UCID)
                            {
                                for (int i = 0; i < cfg.LFSMail_AllowedUsers.Length; i++)
                                {
                                    if (conn.Username.ToLower() == cfg.LFSMail_AllowedUsers[i].ToLower())
                                    {
                                        AllowedToUse = true;
                                        break;
                                    }
                                }

                                for (int i = 0; i < cfg.LFSMail_BannedUsers.Length; i++)
                                {
                                    if (conn.Username.ToLower() == cfg.LFSMail_BannedUsers[i].ToLower())
                                    {
                                        AllowedToUse = false;
                                        break;
                                    }
                                }
                            }
                        }

                        #endregion

                        if (AllowedToUse)
                            ShowMailMenu(MSO.UCID, MailMenu.Inbox, 0, null, null);
                        else
                            InSim.Send_MTC_MessageToConnection("You are not allowed to use LFS Mail on this host", MSO.UCID, 0);
                    }
                    else if (command == cfg.PM_Command)
                    {
                        // PM access follows the same allowed/banned rule as mail, using the PM
                        // lists.
                        if (cfg.PM_Enabled)
                        {
                            #region Check if allowed

                            bool AllowedToUse;
                            if (cfg.PM_AllowedUsers.Length == 1 && cfg.PM_AllowedUsers[0] == "")
                                AllowedToUse = true;
                            else
                                AllowedToUse = false;

                            foreach (clsConnection conn in Connections)
                            {
                                if (conn.UniqueID == MSO.UCID)
                                {
                                    for (int i = 0; i < cfg.PM_AllowedUsers.Length; i++)
                                    {
                                        if (conn.Username.ToLower() == cfg.PM_AllowedUsers[i].ToLower())
                                        {
                                            AllowedToUse = true;
                                            break;
                                        }
                                    }

                                    for (int i = 0; i < cfg.PM_BannedUsers.Length; i++)
                                    {
                                        if (conn.Username.ToLower() == cfg.PM_BannedUsers[i].ToLower())
                                        {
                                            AllowedToUse = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            #endregion

                            if (AllowedToUse)
                                ShowPMMenu(MSO.UCID);
                            else
                                InSim.Send_MTC_MessageToConnection("You are not allowed to use PM on this host", MSO.UCID, 0);
                        }
                        else
                            InSim.Send_MTC_MessageToConnection("LFS Mail: Private Message option is disabled", MSO.UCID, 0);
                    }
                    else if (command == cfg.LFSMail_SettingsCommand)
                    {
                        ShowSettingsMenu(MSO.UCID);
                    }
                    else if (command == "admin")
                    {
                        // The admin command name is fixed in code rather than read from config.
                        ShowAdminMenu(MSO.UCID);
                    }
                    else
                    {
                        // With ShowUnknowCommand on, an unknown command either opens the command
                        // menu (which also needs LFSMail_AllowShiftI) or gets a chat reply. With
                        // it off, nothing is sent.
                        if (cfg.InSim_ShowUnknowCommand)
                        {
                            if (cfg.InSim_ShiftIOnUnknownCommand)
                                ShowShiftIMenu(MSO.UCID);
                            else
                                InSim.Send_MTC_MessageToConnection("LFS Mail: Unknown command '" + command + "'", MSO.UCID, 0);
                        }
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Routes button clicks by the ReqI the button was created with. 20 is the PM menu, 30 the
        /// command menu, 40 the mail window's fixed buttons, 41 and 42 the inbox and sent subject
        /// rows, and 43 and 44 their delete buttons. DB is opened up front and closed in finally,
        /// whatever the branch does.
        /// </summary>
        private static void BTC(IS_BTC BTC)
        {
            try
            {
                if (DB.State != System.Data.ConnectionState.Open)
                    DB.Open();

                switch (BTC.ReqI)
                {
                    #region Shift + I

                    // ReqI 20 buttons come from ShowPMMenu. Only its Close button is handled here;
                    // the player buttons take typed text, which arrives through BTT.
                    case 20:
                        {
                            switch (BTC.ClickID)
                            {
                                case MNU_BTN_CLOSE:
                                    {
                                        // BFN_CLEAR removes every button this program has drawn
                                        // for the user.
                                        InSim.Send_BFN_DeleteButton(BtnFunc.BFN_CLEAR, 0, BTC.UCID);
                                        if (DB.State != System.Data.ConnectionState.Closed)
                                            DB.Close();
                                        break;
                                    }
                            }
                            break;
                        }

                    // ReqI 30 buttons come from the command menu drawn by ShowShiftIMenu; each one
                    // opens its menu.
                    case 30:
                        {
                            switch (BTC.ClickID)
                            {
                                case MNU_BTN_MMAIL:
                                    {
                                        ShowMailMenu(BTC.UCID, MailMenu.Inbox, 0, null, null);
                                        break;
                                    }
                                case MNU_BTN_ADMIN:
                                    {
                                        ShowAdminMenu(BTC.UCID);
                                        break;
                                    }
                                case MNU_BTN_MNUPM:
                                    {
                                        ShowPMMenu(BTC.UCID);
                                        break;
                                    }
                                case MNU_BTN_SETTI:
                                    {
                                        ShowSettingsMenu(BTC.UCID);
                                        break;
                                    }
                                case MNU_BTN_CLOSE:
                                    {
                                        InSim.Send_BFN_DeleteButton(BtnFunc.BFN_CLEAR, 0, BTC.UCID);
                                        break;
                                    }
                            }
                            break;
                        }

                    #endregion

                    #region Mail menu

                    case 40:
                        {
                            switch (BTC.ClickID)
                            {
                                // These bars are drawn without ISB_CLICK, and these cases just
                                // absorb any click on them.
                                case MNU_BAR_MLNOT: //info bar
                                case MNU_BAR_TITLE: //info bar
                                case MNU_BAR_VERSI: //info bar
                                    {
                                        break;
                                    }
                                // Closing the mail window discards the user's unsent draft and
                                // pending reply data. If no reply entry is found, Mail still
                                // refers to the draft already removed, so the second Remove does
                                // nothing.
                                case MNU_BTN_CLOSE:
                                    {
                                        //close LFS Mail button
                                        InSim.Send_BFN_DeleteButton(BtnFunc.BFN_CLEAR, 0, BTC.UCID);

                                        //clear unsend mail
                                        clsLFSMail Mail = null;
                                        foreach (clsLFSMail lfsmail in NewMail)
                                        {
                                            if (lfsmail.SrcUser == BTC.UCID)
                                            {
                                                Mail = lfsmail;
                                            }
                                        }
                                        NewMail.Remove(Mail);

                                        //clear reply mail
                                        foreach (clsLFSMail lfsmail in ReplyMail)
                                        {
                                            if (lfsmail.SrcUser == BTC.UCID)
                                            {
                                                Mail = lfsmail;
                                            }
                                        }
                                        ReplyMail.Remove(Mail);

                                        Console.WriteLine(Connections[GetConnIdx(BTC.UCID)].Username + " closed mailbox");

                                        if (DB.State != System.Data.ConnectionState.Closed)
                                            DB.Close();
                                        break;
                                    }
                                case MNU_BTN_INBOX: //inbox
                                    {
                                        ShowMailMenu(BTC.UCID, MailMenu.Inbox, 0, null, null);
                                        break;
                                    }
                                case MNU_BTN_SENTM: //sent
                                    {
                                        ShowMailMenu(BTC.UCID, MailMenu.Sent, 0, null, null);
                                        break;
                                    }
                                case MNU_BTN_NEWML: //new mail
                                    {
                                        ShowMailMenu(BTC.UCID, MailMenu.SendNew, 0, null, null);
                                        break;
                                    }
                                // Sends the user's draft only when recipient, subject and contents
                                // are all non-empty, inserting one row per ';'-separated recipient
                                // with all three flags set to 'N'. "anna; ben" gives two rows, for
                                // "anna" and "ben". Connected recipients are then told about the
                                // new mail and the draft is dropped. On the error path tmpMail
                                // stays the fresh object, so the draft survives for correction.
                                case MNU_BTN_SENDM: //send mail
                                    {
                                        clsLFSMail tmpMail = new clsLFSMail(0);
                                        foreach (clsLFSMail lfsmail in NewMail)
                                        {
                                            if (lfsmail.SrcUser == BTC.UCID)
                                            {
                                                if (lfsmail.Contents != "" && lfsmail.DestUser != "" && lfsmail.Subject != "")
                                                {
                                                    // The time parts are not zero-padded, so 9:05:03 is
                                                    // stored as "9:5:3".
                                                    DateTime now = DateTime.Now;
                                                    string nowstr = now.Year + "-" + now.Month + "-" + now.Day + " " +
                                                                    now.Hour + ":" + now.Minute + ":" + now.Second;
                                                    char[] seperator = new char[] { ';' };
                                                    string[] destusers = lfsmail.DestUser.Split(seperator);
                                                    for (int i = 0; i < destusers.Length; i++)
                                                    {
                                                        Console.WriteLine(Connections[GetConnIdx(lfsmail.SrcUser)].Username + " sent a mail to " + lfsmail.DestUser);
                                                        destusers[i] = destusers[i].Trim();
                                                        // Column order used throughout: mailid, destplayer,
                                                        // srcplayer, subject, contents, isread, in_del,
                                                        // out_del, date. The reading code uses indexes 5, 6
                                                        // and 7 for those three flags.
                                                        MySql_Query("INSERT INTO " + cfg.MySql_MailTableName + " VALUES(0, @destplayer, @srcplayer, @subject, @contents, 'N', 'N', 'N', @date)",
                                                                    new MySqlParameter("@destplayer", destusers[i]),
                                                                    new MySqlParameter("@srcplayer", Connections[GetConnIdx(lfsmail.SrcUser)].Username),
                                                                    new MySqlParameter("@subject", lfsmail.Subject),
                                                                    new MySqlParameter("@contents", lfsmail.Contents),
                                                                    new MySqlParameter("@date", nowstr));
                                                    }
                                                    // Reuses the Send button's ClickID, so the
                                                    // confirmation replaces the Send button in place.
                                                    InSim.Send_BTN_CreateButton("^2Your LFS mail has been sent", ButtonStyles.ISB_RIGHT | ButtonStyles.ISB_C1,
                                                                           6, 81, 119, 45, MNU_BTN_SENDM, BTC.UCID, 40, false);

                                                    tmpMail = lfsmail;
                                                }
                                                else
                                                {
                                                    InSim.Send_BTN_CreateButton("^1You did not supply enough information!", ButtonStyles.ISB_RIGHT | ButtonStyles.ISB_C1,
                                                                        6, 81, 125, 45, MNU_BAR_NMERR, BTC.UCID, 40, false);
                                                }
                                            }
                                        }
                                        foreach (clsConnection conn in Connections)
                                        {
                                            // Recipients are matched after trimming and ignoring
                                            // case, so "Anna; ben" reaches the connections named
                                            // anna and Ben.
                                            if (tmpMail.DestUser.ToLower().Split(';').Any(u => u.Trim() == conn.Username.ToLower()))
                                            {
                                                // CheckForNewMail closes DB in its finally block;
                                                // nothing after this loop queries the database.
                                                CheckForNewMail(conn.UniqueID);
                                            }
                                        }
                                        NewMail.Remove(tmpMail);
                                        break;
                                    }
                                // Opens a compose view prefilled from the ReplyMail entry stored
                                // when the user last opened an inbox mail. The recipient is that
                                // mail's sender, and the subject gets "RE: " in front, so "Hi"
                                // becomes "RE: Hi".
                                case MNU_BTN_REPLY: //reply
                                    {
                                        foreach (clsLFSMail lfsmail in ReplyMail)
                                        {
                                            if (lfsmail.SrcUser == BTC.UCID)
                                            {
                                                ShowMailMenu(BTC.UCID, MailMenu.SendNew, 0, lfsmail.DestUser, "RE: " + lfsmail.Subject);
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                            break;
                        }

                    // Subject rows carry odd ClickIDs 1, 3, 5 for the first, second and third
                    // query row. ShowMailMenu uses the ID to pick which row to display.
                    case 41:
                        {
                            ShowMailMenu(BTC.UCID, MailMenu.Inbox, BTC.ClickID, null, null);
                            break;
                        }

                    case 42:
                        {
                            ShowMailMenu(BTC.UCID, MailMenu.Sent, BTC.ClickID, null, null);
                            break;
                        }

                    // Delete buttons use even IDs 2, 4, 6, so subtracting one gives the odd number
                    // that the row walk below counts in. ClickID 6 becomes 5, which is the third
                    // row (i = 1, 3, 5). Rows already marked deleted are still counted, matching
                    // how ShowMailMenu numbered the buttons.
                    case 43:
                        {
                            Console.WriteLine(Connections[GetConnIdx(BTC.UCID)].Username + " deleted a mail from Inbox");

                            MySqlCommand command = new MySqlCommand("SELECT * FROM " + cfg.MySql_MailTableName + " WHERE destplayer=@user ORDER BY mailid DESC", DB);
                            command.Parameters.AddWithValue("@user", Connections[GetConnIdx(BTC.UCID)].Username);
                            MySqlDataReader reader = command.ExecuteReader();

                            BTC.ClickID--;                              // return to actual click id

                            byte i = 1;
                            int mailid = 0;
                            while (reader.Read())                       // check each players mailbox
                            {
                                if (i == BTC.ClickID)
                                {
                                    mailid = reader.GetInt32(0);
                                    break;
                                }
                                i += 2;
                            }
                            reader.Close();

                            // mailid stays 0 when no row matched, and then nothing is updated.
                            // Only in_del is set, so the sender's copy in Sent remains.
                            if (mailid > 0)                             // if check passed, delete the mail
                                MySql_Query("UPDATE " + cfg.MySql_MailTableName + " SET in_del='Y' WHERE mailid='" + mailid + "'");

                            ShowMailMenu(BTC.UCID, MailMenu.Inbox, 0, null, null);
                            break;
                        }

                    // Same numbering as case 43, over the srcplayer query. It sets out_del, so the
                    // recipient's copy is kept.
                    case 44:
                        {
                            Console.WriteLine(Connections[GetConnIdx(BTC.UCID)].Username + " deleted a mail from Sent");

                            MySqlCommand command = new MySqlCommand("SELECT * FROM " + cfg.MySql_MailTableName + " WHERE srcplayer=@user ORDER BY mailid DESC", DB);
                            command.Parameters.AddWithValue("@user", Connections[GetConnIdx(BTC.UCID)].Username);
                            MySqlDataReader reader = command.ExecuteReader();

                            BTC.ClickID--;                              // return to actual click id

                            byte i = 1;
                            int mailid = 0;
                            while (reader.Read())                       // check each players mailbox
                            {
                                if (i == BTC.ClickID)
                                {
                                    mailid = reader.GetInt32(0);
                                    break;
                                }
                                i += 2;
                            }
                            reader.Close();

                            if (mailid > 0)                             // if check passed, delete the mail
                                MySql_Query("UPDATE " + cfg.MySql_MailTableName + " SET out_del='Y' WHERE mailid='" + mailid + "'");

                            ShowMailMenu(BTC.UCID, MailMenu.Sent, 0, null, null);
                            break;
                        }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
            finally
            {
                if (DB.State != System.Data.ConnectionState.Closed)
                    DB.Close();
            }
        }

        /// <summary>
        /// Receives text typed into type-in buttons. ReqI 20 is a private message whose ClickID is
        /// the recipient's UCID, because ShowPMMenu gives each connection's button that UCID as its
        /// ID. ReqI 40 edits the user's mail draft.
        /// </summary>
        private static void BTT(IS_BTT BTT)
        {
            try
            {
                switch (BTT.ReqI)
                {
                    #region PM

                    case 20:
                        {
                            // PMs use the same word list as mail, and are filtered only when
                            // PM_ApplyBadLanguageFilter is set.
                            if (cfg.PM_ApplyBadLanguageFilter)
                                BTT.Text = BadLang(BTT.Text);

                            // Two lines go to the recipient, then two confirmation lines go back
                            // to the sender.
                            InSim.Send_MTC_MessageToConnection("^7> ^2PM from ^7" + Connections[GetConnIdx(BTT.UCID)].PlayerName + "^7:", BTT.ClickID, 0); //show  message to receiver
                            InSim.Send_MTC_MessageToConnection("^7> ^2" + BTT.Text, BTT.ClickID, 0);

                            InSim.Send_MTC_MessageToConnection("^7> ^2PM to ^7" + Connections[GetConnIdx(BTT.ClickID)].PlayerName + "^7:", BTT.UCID, 0); //confirmations
                            InSim.Send_MTC_MessageToConnection("^7> ^2" + BTT.Text, BTT.UCID, 0);

                            break;
                        }

                    #endregion

                    #region Mail

                    // Only the sender's own draft in NewMail is edited. Without a draft, for
                    // example after leaving the compose view, the typed text is dropped.
                    case 40:
                        {
                            foreach (clsLFSMail lfsmail in NewMail)
                            {
                                if (lfsmail.SrcUser == BTT.UCID)
                                {
                                    char[] lineseperator = new char[] { '\n' };
                                    string[] lines;

                                    // Content lines are redrawn from top 67, 4 units apart, with
                                    // IDs counting down from 222. This matches the content box
                                    // that ShowMailMenu's compose view places at 65.
                                    byte CurY = 67;
                                    byte CurZ = MNU_BTN_LOWEST;

                                    switch (BTT.ClickID)
                                    {
                                        // Stores the recipients, then redraws the recipient bar,
                                        // the subject bar and every content line, since each edit
                                        // rebuilds the whole display.
                                        case MNU_BTN_TOUSR: //Username
                                            {
                                                InSim.Send_BFN_DeleteButton(BtnFunc.BFN_DEL_BTN, MNU_BAR_NMERR, BTT.UCID);

                                                lfsmail.DestUser = BTT.Text;
                                                InSim.Send_BTN_CreateButton("^3" + lfsmail.Subject, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                                               5, 40, 52, 31, MNU_BAR_SUBJE, BTT.UCID, 40, false);
                                                InSim.Send_BTN_CreateButton("^3" + lfsmail.DestUser, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                                               5, 40, 47, 31, MNU_BAR_TOUSR, BTT.UCID, 40, false);

                                                // Contents end in '\n' once a line has been added,
                                                // so the split yields one trailing empty line.
                                                // "a\nb\n" gives "a", "b" and "", drawn at tops 67,
                                                // 71 and 75 with IDs 222, 221 and 220.
                                                lines = lfsmail.Contents.Split(lineseperator);
                                                for (int i = 0; i < lines.Length; i++)
                                                {
                                                    InSim.Send_BTN_CreateButton("^7" + lines[i], ButtonStyles.ISB_LEFT,
                                                                                5, 115, CurY, 10, CurZ, BTT.UCID, 40, false);
                                                    CurY += 4;
                                                    CurZ--;
                                                }
                                                break;
                                            }

                                        // Same redraw as the recipient case, after storing the new
                                        // subject.
                                        case MNU_BTN_SUBJE: //Subject
                                            {
                                                InSim.Send_BFN_DeleteButton(BtnFunc.BFN_DEL_BTN, MNU_BAR_NMERR, BTT.UCID);

                                                lfsmail.Subject = BTT.Text;
                                                InSim.Send_BTN_CreateButton("^3" + lfsmail.Subject, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                                                5, 40, 52, 31, MNU_BAR_SUBJE, BTT.UCID, 40, false);
                                                InSim.Send_BTN_CreateButton("^3" + lfsmail.DestUser, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                                               5, 40, 47, 31, MNU_BAR_TOUSR, BTT.UCID, 40, false);
                                                lines = lfsmail.Contents.Split(lineseperator);
                                                for (int i = 0; i < lines.Length; i++)
                                                {
                                                    InSim.Send_BTN_CreateButton("^7" + lines[i], ButtonStyles.ISB_LEFT,
                                                                                5, 115, CurY, 10, CurZ, BTT.UCID, 40, false);
                                                    CurY += 4;
                                                    CurZ--;
                                                }
                                                break;
                                            }

                                        case MNU_BTN_ADDLI: //New line
                                            {
                                                InSim.Send_BFN_DeleteButton(BtnFunc.BFN_DEL_BTN, MNU_BAR_NMERR, BTT.UCID);

                                                // Caps a draft at 10 lines. Ten lines plus the
                                                // trailing empty entry use IDs 222 down to 212, the
                                                // lowest ID that ShowMailMenu deletes. The warning
                                                // is written over the Add-line button itself, which
                                                // still accepts text.
                                                if (lfsmail.LineCount >= 10)
                                                {
                                                    InSim.Send_BTN_CreateButton("^1Maximum of 10 lines reached",
                                                                "Enter line",
                                                                ButtonStyles.ISB_DARK,
                                                                5, 30, 59, 10, 96, MNU_BTN_ADDLI, BTT.UCID, 40, false);
                                                    break;
                                                }

                                                // Each accepted line gets a trailing '\n', the
                                                // separator that both the drawing code and the
                                                // reading code split on.
                                                lfsmail.Contents = lfsmail.Contents + BTT.Text + '\n';
                                                InSim.Send_BTN_CreateButton("^3" + lfsmail.Subject, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                                               5, 40, 52, 31, MNU_BAR_SUBJE, BTT.UCID, 40, false);
                                                InSim.Send_BTN_CreateButton("^3" + lfsmail.DestUser, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                                              5, 40, 47, 31, MNU_BAR_TOUSR, BTT.UCID, 40, false);
                                                lines = lfsmail.Contents.Split(lineseperator);
                                                for (int i = 0; i < lines.Length; i++)
                                                {
                                                    InSim.Send_BTN_CreateButton("^7" + lines[i], ButtonStyles.ISB_LEFT,
                                                                                5, 115, CurY, 10, CurZ, BTT.UCID, 40, false);
                                                    CurY += 4;
                                                    CurZ--;
                                                }
                                                lfsmail.LineCount++;
                                                break;
                                            }
                                    }
                                    
                                }
                            }
                            break;
                        }

                    #endregion

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Any button-function packet from a user, whatever its subtype, shows the command menu,
        /// which itself requires LFSMail_AllowShiftI.
        /// </summary>
        private static void BFN(IS_BFN BFN)
        {
            ShowShiftIMenu(BFN.UCID);
        }

        #endregion

        /// <summary>
        /// Sends the configured notice to one connection, or to all connections when UCID is 0. It
        /// fires only when no race is running, in a race of at most LFSMail_NotifyRaceLap laps, or
        /// in qualifying of at most LFSMail_NotifyQualMins minutes. With a lap threshold of 5, a
        /// 3-lap race passes and a 10-lap race does not.
        /// </summary>
        private static void SendNotifyMsg(byte UCID)
        {
            if (cfg.LFSMail_EnableNotifyMsg)
            {
                if ((State.RaceInProgress == 1 && State.RaceLaps <= cfg.LFSMail_NotifyRaceLap) ||
                    (State.RaceInProgress == 2 && State.QualMins <= cfg.LFSMail_NotifyQualMins) ||
                    State.RaceInProgress == 0)
                {
                    if (UCID != 0)
                        InSim.Send_MTC_MessageToConnection(cfg.LFSMail_NotifyMsg, UCID, 0);
                    else
                    {
                        // IsInSpec is set when the connection owns an entry in Players. In
                        // spectate-only mode during a session, the notice therefore goes only to
                        // connections with no player in the list; with no session, every
                        // connection gets it.
                        bool IsInSpec;
                        foreach (clsConnection conn in Connections)
                        {
                            IsInSpec = false;
                            if (cfg.LFSMail_NotifyInSpectateOnly)
                            {
                                if (State.RaceInProgress == 0)
                                    InSim.Send_MTC_MessageToConnection(cfg.LFSMail_NotifyMsg, conn.UniqueID, 0);
                                else
                                {
                                    foreach (clsPlayer ply in Players)
                                    {
                                        if (ply.UniqueID == conn.UniqueID)
                                            IsInSpec = true;
                                    }
                                    if (!IsInSpec)
                                        InSim.Send_MTC_MessageToConnection(cfg.LFSMail_NotifyMsg, conn.UniqueID, 0);
                                }
                            }
                            else
                                InSim.Send_MTC_MessageToConnection(cfg.LFSMail_NotifyMsg, conn.UniqueID, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the user's inbox rows that are neither deleted (index 6) nor read (index 5), and
        /// posts LFSMail_NewMailMsg with %COUNT and %S filled in; zero unread sends nothing. It
        /// uses the same race and qualifying gate as SendNotifyMsg, with the new-mail thresholds.
        /// DB is closed in finally, so a caller that still needs it must reopen it.
        /// </summary>
        private static void CheckForNewMail(byte UCID)
        {
            try
            {
                if (cfg.LFSMail_EnableNewMailMsg)
                {
                    if ((State.RaceInProgress == 1 && State.RaceLaps <= cfg.LFSMail_NewMailRaceLap) ||
                        (State.RaceInProgress == 2 && State.QualMins <= cfg.LFSMail_NewMailQualMins) ||
                        State.RaceInProgress == 0)
                    {
                        // The connection is opened only inside the gate, and the finally block
                        // closes it either way.
                        if (DB.State != System.Data.ConnectionState.Open)
                            DB.Open();

                        if (UCID != 0 && cfg.LFSMail_EnableNewMailMsg)
                        {
                            Console.WriteLine("Looking up new mail for " + Connections[GetConnIdx(UCID)].Username);

                            MySqlCommand command = new MySqlCommand("SELECT * FROM " + cfg.MySql_MailTableName + " WHERE destplayer=@user ORDER BY mailid DESC", DB);
                            command.Parameters.AddWithValue("@user", Connections[GetConnIdx(UCID)].Username);
                            MySqlDataReader reader = command.ExecuteReader();

                            byte MailNum = 0;
                            while (reader.Read())                       // check each players mailbox
                            {
                                if (reader.GetString(6) == "N")
                                {
                                    if (reader.GetString(5) == "N")
                                    {
                                        MailNum++;
                                    }
                                }
                            }
                            reader.Close();
                            string msg = cfg.LFSMail_NewMailMsg;
                            msg = msg.Replace("%COUNT", MailNum.ToString());

                            // With the text "%COUNT new mail%S", 1 unread mail gives "1 new mail"
                            // and 3 give "3 new mails".
                            if (MailNum == 1)
                            {
                                msg = msg.Replace("%S", "");
                                InSim.Send_MTC_MessageToConnection(msg, UCID, 0);
                            }
                            else if (MailNum > 1)
                            {
                                msg = msg.Replace("%S", "s");
                                InSim.Send_MTC_MessageToConnection(msg, UCID, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
            finally
            {
                if (DB.State != System.Data.ConnectionState.Closed)
                    DB.Close();
            }
        }

        /// <summary>
        /// Masks every non-empty filter entry found anywhere in Source, ignoring case, with one '*'
        /// per letter and the spaces between words kept. The entry "bad word" turns "A BAD WORD"
        /// into "A *** ****". Matches inside longer words are masked too, since neither Contains
        /// nor ReplaceEx checks word boundaries.
        /// </summary>
        private static string BadLang(string Source)
        {
            for (int i = 0; i < cfg.LFSMail_LanguageFilter.Length; i++)
            {
                if (cfg.LFSMail_LanguageFilter[i] != "" && Source.ToLower().Contains(cfg.LFSMail_LanguageFilter[i].ToLower()))
                {
                    if (cfg.LFSMail_LanguageFilter[i].Contains(" "))                                                        // If the phrase contains a space character
                    {
                        char[] seperator = new char[]{' '};                                                                 // Create seperator
                        string[] split = cfg.LFSMail_LanguageFilter[i].Split(seperator);                                    // Split LanguageFilter string...
                        string mask = "";                                                                                   // Create new string
                        for (int j = 0; j < split.Length; j++)                                                              // Loop through each split
                        {
                            for (int f = 0; f < split[j].Length; f++)
                            {
                                mask = mask + "*";
                            }
                            if (j != split.Length - 1)
                                mask = mask + ' ';
                        }
                        Source = ReplaceEx(Source, cfg.LFSMail_LanguageFilter[i], mask);                                    // Then finally, update the source and return it
                    }
                    else                                                                                                    // If it doesn't have any spaces, do that instead
                    {
                        string mask = "";
                        for (int j = 0; j < cfg.LFSMail_LanguageFilter[i].Length; j++)                                      // add a * for each character in the string
                        {
                            mask = mask + "*";
                        }
                        Source = ReplaceEx(Source, cfg.LFSMail_LanguageFilter[i], mask);                                    // replace it
                    }
                }
            }
            return Source;
        }

        /// <summary>
        /// Replaces every match while ignoring case. Matches are found on upper-cased copies but
        /// characters are copied from the original, so unmatched text keeps its case. pattern must
        /// be non-empty because it is used as a divisor; BadLang never passes an empty entry.
        /// </summary>
        private static string ReplaceEx(string original, string pattern, string replacement)
        {
            int count = 0;
            int start = 0;
            int found = 0;
            string upperOriginal = original.ToUpper();
            string upperPattern = pattern.ToUpper();
            // Estimates the buffer size. An original of 6 characters with pattern "abc" and
            // replacement "***" gives 6/3*3 - 3 = 3 extra, so a 9-character buffer. With BadLang's
            // equal-length masks, the output never exceeds the input length.
            int extra = original.Length / pattern.Length * replacement.Length - pattern.Length;
            char[] result = new char[original.Length + Math.Max(0, extra)];

            while ((found = upperOriginal.IndexOf(upperPattern, start)) != -1)
            {
                for (int i = start; i < found; i++)                                                                         // copy text before the match
                    result[count++] = original[i];
                for (int i = 0; i < replacement.Length; i++)                                                                // copy the replacement
                    result[count++] = replacement[i];
                // The search resumes after each match, so overlapping matches are not both
                // replaced: "aaa" with pattern "aa" changes only the first two characters.
                start = found + pattern.Length;
            }

            // start stays 0 only when nothing matched, because a match always moves it past
            // pattern.Length; the original string is then returned unchanged.
            if (start == 0)
                return original;

            for (int i = start; i < original.Length; i++)                                                                   // copy the rest
                result[count++] = original[i];

            return new string(result, 0, count);
        }

        #region Stupid I+ menu

        /// <summary>
        /// Draws the command menu with ReqI 30, so its clicks land in BTC case 30. It does nothing
        /// when LFSMail_AllowShiftI is off, and BFN_CLEAR first removes any other window the user
        /// has open.
        /// </summary>
        private static void ShowShiftIMenu(byte UCID)
        {
            if (cfg.LFSMail_AllowShiftI)
            {
                InSim.Send_BFN_DeleteButton(BtnFunc.BFN_CLEAR, 0, UCID);

                InSim.Send_BTN_CreateButton("^3LFS Mail commands", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                    4, 120, 21, 10, MNU_BAR_TITLE, UCID, 30, false);

                InSim.Send_BTN_CreateButton("^7Click a button to open it's corresponding menu", ButtonStyles.ISB_LEFT,
                                    4, 88, 25, 10, MNU_BAR_MLNOT, UCID, 30, false);

                InSim.Send_BTN_CreateButton("^7Manage Mailbox", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                    6, 33, 35, 10, MNU_BTN_MMAIL, UCID, 30, false);

                InSim.Send_BTN_CreateButton("^7Private Message", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                    6, 33, 42, 10, MNU_BTN_MNUPM, UCID, 30, false);

                InSim.Send_BTN_CreateButton("^7Settings", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                    6, 33, 49, 10, MNU_BTN_SETTI, UCID, 30, false);

                InSim.Send_BTN_CreateButton("^7Admin Panel", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                    6, 33, 56, 10, MNU_BTN_ADMIN, UCID, 30, false);

                InSim.Send_BTN_CreateButton("^7Close Window", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                    5, 20, 66, 10, MNU_BTN_CLOSE, UCID, 30, false);
            }
        }

        #endregion

        #region LFS Mail menu

        /// <summary>
        /// Draws the mail window for one user. ShowID 0 clears all buttons and redraws the chosen
        /// view; a non-zero ShowID is the odd ClickID of a clicked subject row, and then only the
        /// content area is replaced. Inbox rows are counted in every view so the new-mail banner is
        /// right. reply_destuser and reply_subject prefill the compose view and are null otherwise.
        /// DB is opened here and left for the caller to close.
        /// </summary>
        private static void ShowMailMenu(byte UCID, MailMenu Menu, byte ShowID, string reply_destuser, string reply_subject)
        {
            try
            {
                if (DB.State != System.Data.ConnectionState.Open)
                    DB.Open();

                //Show users what menu they opened
                if (ShowID == 0)
                    Console.WriteLine(Connections[GetConnIdx(UCID)].Username + " opened menu " + Menu.ToString());

                //Clear unsend mail
                clsLFSMail Mail;
                // Leaving the compose view discards the user's draft. Removing the fresh object
                // when no draft exists does nothing.
                if (Menu != MailMenu.SendNew)
                {
                    Mail = new clsLFSMail(0);
                    foreach (clsLFSMail lfsmail in NewMail)
                    {
                        if (lfsmail.SrcUser == UCID)
                        {
                            Mail = lfsmail;
                        }
                    }
                    NewMail.Remove(Mail);
                }


                if (ShowID == 0)
                    InSim.Send_BFN_DeleteButton(BtnFunc.BFN_CLEAR, 0, UCID);

                if (cfg.MySql_UseMaster)
                {
                    InSim.Send_BTN_CreateButton("^3LFS Mail", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                            4, 120, 21, 10, MNU_BAR_TITLE, UCID, 40, false);
                }
                else
                {
                    InSim.Send_BTN_CreateButton("^3LFS Mail - ^6Private Server Mode", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                            4, 120, 21, 10, MNU_BAR_TITLE, UCID, 40, false);
                }

                InSim.Send_BTN_CreateButton("^7Inbox", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                            6, 18, 32, 10, MNU_BTN_INBOX, UCID, 40, false);

                InSim.Send_BTN_CreateButton("^7Sent", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                            6, 18, 32, 29, MNU_BTN_SENTM, UCID, 40, false);

                InSim.Send_BTN_CreateButton("^7New Mail", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                            6, 18, 32, 48, MNU_BTN_NEWML, UCID, 40, false);

                byte NewMMail = 0;
                byte TotalInMail = 0;
                byte TotalOutMail = 0;
                byte CurY = 47;
                // Row numbering: subject rows get odd IDs from 1 and delete buttons even IDs from
                // 2, both stepping 2 per query row with deleted rows included, so BTC can map an
                // ID back to a row position.
                byte CurDelID = 2;
                byte CurZ = 1;

                #region Get New Mail

                MySqlCommand command = new MySqlCommand("SELECT * FROM " + cfg.MySql_MailTableName + " WHERE destplayer=@user ORDER BY mailid DESC", DB);
                command.Parameters.AddWithValue("@user", Connections[GetConnIdx(UCID)].Username);
                MySqlDataReader reader = command.ExecuteReader();

                while (reader.Read())                                           // check each players mailbox
                {
                    // Index 6 is the inbox-deleted flag and index 5 the read flag; rows that are
                    // unread and not deleted count toward NewMMail.
                    if (reader.GetString(6) == "N")                        // if marked as deleted, don't show
                    {
                        if (reader.GetString(5) == "Y")
                        {
                            if (Menu == MailMenu.Inbox)
                                InSim.Send_BTN_CreateButton("^7Subject: " + reader.GetString(3), ButtonStyles.ISB_DARK | ButtonStyles.ISB_CLICK | ButtonStyles.ISB_LEFT,
                                                   5, 50, CurY, 10, CurZ, UCID, 41, false);
                            if (Menu == MailMenu.Inbox)
                                InSim.Send_BTN_CreateButton("^1X", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                                   5, 4, CurY, 60, CurDelID, UCID, 43, false);
                        }
                        else
                        {
                            if (Menu == MailMenu.Inbox)
                                InSim.Send_BTN_CreateButton("^2New Mail: ^7" + reader.GetString(3), ButtonStyles.ISB_DARK | ButtonStyles.ISB_CLICK | ButtonStyles.ISB_LEFT,
                                                   5, 50, CurY, 10, CurZ, UCID, 41, false);
                            if (Menu == MailMenu.Inbox)
                                InSim.Send_BTN_CreateButton("^1X", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                                   5, 4, CurY, 60, CurDelID, UCID, 43, false);
                            NewMMail++;
                        }
                        TotalInMail++;
                        if (Menu == MailMenu.Inbox)
                            CurY += 5;
                    }
                    // IDs advance even for deleted rows, while CurY advances only for shown rows.
                    // Rows that are visible, deleted and visible get IDs 1, 3 and 5 but tops 47
                    // and 52.
                    if (Menu == MailMenu.Inbox)
                        CurZ += 2;
                    if (Menu == MailMenu.Inbox)
                        CurDelID += 2;
                }
                reader.Close();
                #endregion
                #region Get Sent Mail
                // The sent view restarts the numbering over the srcplayer rows and uses index 7,
                // the sent-deleted flag, to hide rows.
                if (Menu == MailMenu.Sent)
                {
                    CurY = 47;
                    CurZ = 1;
                    CurDelID = 2;
                    command = new MySqlCommand("SELECT * FROM " + cfg.MySql_MailTableName + " WHERE srcplayer=@user ORDER BY mailid DESC", DB);
                    command.Parameters.AddWithValue("@user", Connections[GetConnIdx(UCID)].Username);
                    reader = command.ExecuteReader();

                    while (reader.Read())                                           // check each players mailbox
                    {
                        if (reader.GetString(7) == "N")                        // if marked as deleted, don't show
                        {
                            if (reader.GetString(5) == "Y")
                            {
                                InSim.Send_BTN_CreateButton("^7Subject: " + reader.GetString(3) + " ^6(Read)", ButtonStyles.ISB_DARK | ButtonStyles.ISB_CLICK | ButtonStyles.ISB_LEFT,
                                                            5, 50, CurY, 10, CurZ, UCID, 42, false);
                            }
                            if (reader.GetString(5) == "N")
                            {
                                InSim.Send_BTN_CreateButton("^7Subject: " + reader.GetString(3) + " ^6(Unread)", ButtonStyles.ISB_DARK | ButtonStyles.ISB_CLICK | ButtonStyles.ISB_LEFT,
                                                            5, 50, CurY, 10, CurZ, UCID, 42, false);
                            }
                            InSim.Send_BTN_CreateButton("^1X", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                                        5, 4, CurY, 60, CurDelID, UCID, 44, false);
                            CurY += 5;
                            TotalOutMail++;
                        }
                        CurZ += 2;
                        CurDelID += 2;
                    }
                    reader.Close();
                }
                #endregion
                #region Show mail count
                if (NewMMail > 0)
                    InSim.Send_BTN_CreateButton("^7You have ^2" + NewMMail.ToString() + "^7 new LFS mail(s)!", ButtonStyles.ISB_LEFT,
                                                4, 88, 25, 10, MNU_BAR_MLNOT, UCID, 40, false);
                else
                    InSim.Send_BTN_CreateButton("^7You don't have new LFS mails", ButtonStyles.ISB_LEFT,
                                                4, 88, 25, 10, MNU_BAR_MLNOT, UCID, 40, false);

                if (Menu == MailMenu.Inbox)
                    InSim.Send_BTN_CreateButton("^3Inbox (" + TotalInMail.ToString() + ")", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                4, 115, 41, 10, MNU_BAR_SUBTI, UCID, 40, false);

                if (Menu == MailMenu.Sent)
                    InSim.Send_BTN_CreateButton("^3Sent (" + TotalOutMail.ToString() + ")", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                4, 115, 41, 10, MNU_BAR_SUBTI, UCID, 40, false);

                if (Menu == MailMenu.SendNew)
                    InSim.Send_BTN_CreateButton("^3Compose a new LFS mail", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                4, 115, 41, 10, MNU_BAR_SUBTI, UCID, 40, false);
                #endregion

                // Two visible inbox rows move CurY from 47 to 57, and this step puts the contents
                // header at 62. The compose view skips this step and starts at 47.
                if (Menu != MailMenu.SendNew)
                    CurY += 5;
                //Mail shower
                if (Menu == MailMenu.Inbox && TotalInMail > 0)
                    InSim.Send_BTN_CreateButton("^3Mail contents: ^7(select a mail above)", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                   4, 115, CurY, 10, MNU_BAR_MLCON, UCID, 40, false);
                if (Menu == MailMenu.Sent && TotalOutMail > 0)
                    InSim.Send_BTN_CreateButton("^3Mail contents: ^7(select a mail above)", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                   4, 115, CurY, 10, MNU_BAR_MLCON, UCID, 40, false);

                // Clears the previous mail's content lines, IDs 222 down to 212, before drawing
                // the chosen mail. The loop stops when i drops to 211 and never wraps.
                if (ShowID > 0)
                {
                    for (byte i = MNU_BTN_LOWEST; i >= 212; i--)
                        InSim.Send_BFN_DeleteButton(BtnFunc.BFN_DEL_BTN, i, UCID);
                    CurY += 5;
                    switch (Menu)
                    {
                        case MailMenu.Inbox:
                            {

                                // Replaces this user's reply data with the sender (index 2) and
                                // subject of the mail being opened, for use by the Reply button.
                                clsLFSMail tmpMail = null;
                                foreach (clsLFSMail lfsmail in ReplyMail)
                                {
                                    if (lfsmail.SrcUser == UCID)
                                    {
                                        tmpMail = lfsmail;
                                    }
                                }
                                ReplyMail.Remove(tmpMail);
                                clsLFSMail Mail2 = new clsLFSMail(UCID);
                                string updatestr = "";

                                command = new MySqlCommand("SELECT * FROM " + cfg.MySql_MailTableName + " WHERE destplayer=@user ORDER BY mailid DESC", DB);
                                command.Parameters.AddWithValue("@user", Connections[GetConnIdx(UCID)].Username);
                                reader = command.ExecuteReader();

                                // CurTID walks 1, 3, 5 in step with the subject IDs. The matching
                                // row is displayed and then marked read by its mailid.
                                byte CurTID = 1;
                                while (reader.Read())                                           // check each players mailbox
                                {
                                    if (CurTID == ShowID)
                                    {
                                        Console.WriteLine(Connections[GetConnIdx(UCID)].Username + " reads mail from Inbox");
                                        InSim.Send_BTN_CreateButton("", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                      60, 115, CurY, 10, MNU_BAR_MLCBG, UCID, 40, false);
                                        InSim.Send_BTN_CreateButton("^3Subject: ^7" + reader.GetString(3), ButtonStyles.ISB_LEFT, //subject
                                                              5, 115, (byte)(CurY + 2), 10, MNU_BAR_MLSUB, UCID, 40, false);
                                        InSim.Send_BTN_CreateButton("^3From: ^7" + reader.GetString(2), ButtonStyles.ISB_LEFT, //from
                                                              5, 115, (byte)(CurY + 6), 10, MNU_BAR_MLUSR, UCID, 40, false);
                                        InSim.Send_BTN_CreateButton("^3Date: ^7" + reader.GetString(8), ButtonStyles.ISB_LEFT, //date
                                                              5, 115, (byte)(CurY + 10), 10, MNU_BAR_MLDAT, UCID, 40, false);

                                        InSim.Send_BTN_CreateButton("^3Reply", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                                              5, 20, (byte)(CurY + 62), 105, MNU_BTN_REPLY, UCID, 40, false);
                                        #region Read contents
                                        //add lines from mail contents
                                        char[] lineseperator = new char[] { '\n' };
                                        string[] lines = reader.GetString(4).Split(lineseperator);

                                        // Content lines start 15 units below the top of the box, 4
                                        // units apart, with IDs from 222 downward, the same range
                                        // cleared above.
                                        byte CurY2 = (byte)(CurY + 15);
                                        byte CurZ2 = MNU_BTN_LOWEST;

                                        for (int i = 0; i < lines.Length; i++)
                                        {
                                            if (cfg.LFSMail_EnableBadLanguageFilter)
                                                lines[i] = BadLang(lines[i]);
                                            InSim.Send_BTN_CreateButton("^7" + lines[i],
                                                                       ButtonStyles.ISB_LEFT,
                                                                       5, 115, CurY2, 10, CurZ2, UCID, 40, false);
                                            CurY2 = (byte)(CurY2 + 4);
                                            CurZ2--;
                                        }

                                        #endregion
                                        updatestr = reader.GetUInt32(0).ToString();
                                        //put destuser & subject into reply mail
                                        Mail2.Subject = reader.GetString(3);
                                        Mail2.DestUser = reader.GetString(2);
                                        ReplyMail.Add(Mail2);
                                        break;
                                    }
                                    CurTID = (byte)(CurTID + 2);
                                }
                                reader.Close();

                                //update readstatus
                                if (updatestr != "")
                                    MySql_Query("UPDATE " + cfg.MySql_MailTableName + " SET isread='Y' WHERE mailid=" + updatestr);

                                // Moves CurY below the 60-high contents box so the Close button
                                // sits under it.
                                CurY = (byte)(CurY + 52);
                                break;
                            }
                        case MailMenu.Sent:
                            {
                                command = new MySqlCommand("SELECT * FROM " + cfg.MySql_MailTableName + " WHERE srcplayer=@user ORDER BY mailid DESC", DB);
                                command.Parameters.AddWithValue("@user", Connections[GetConnIdx(UCID)].Username);
                                reader = command.ExecuteReader();

                                byte CurTID = 1;
                                while (reader.Read())                                           // check each players mailbox
                                {
                                    if (CurTID == ShowID)
                                    {
                                        Console.WriteLine(Connections[GetConnIdx(UCID)].Username + " reads mail from Sent");
                                        InSim.Send_BTN_CreateButton("", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                                      60, 115, CurY, 10, MNU_BAR_MLCBG, UCID, 40, false);
                                        InSim.Send_BTN_CreateButton("^3Subject: ^7" + reader.GetString(3), ButtonStyles.ISB_LEFT, //subject
                                                              5, 115, (byte)(CurY + 2), 10, MNU_BAR_MLSUB, UCID, 40, false);
                                        // The sent view shows destplayer (index 1) where the inbox
                                        // shows srcplayer, and it has no Reply button.
                                        InSim.Send_BTN_CreateButton("^3To: ^7" + reader.GetString(1), ButtonStyles.ISB_LEFT, //to
                                                              5, 115, (byte)(CurY + 6), 10, MNU_BAR_MLUSR, UCID, 40, false);
                                        InSim.Send_BTN_CreateButton("^3Date: ^7" + reader.GetString(8), ButtonStyles.ISB_LEFT, //date
                                                              5, 115, (byte)(CurY + 10), 10, MNU_BAR_MLDAT, UCID, 40, false);
                                        #region Read contents
                                        char[] lineseperator = new char[] {'\n'};
                                        string[] lines = reader.GetString(4).Split(lineseperator);

                                        byte CurY2 = (byte)(CurY + 15);
                                        byte CurZ2 = MNU_BTN_LOWEST;

                                        for (int i = 0; i < lines.Length; i++)
                                        {
                                            if (cfg.LFSMail_EnableBadLanguageFilter)
                                                lines[i] = BadLang(lines[i]);
                                            InSim.Send_BTN_CreateButton("^7" + lines[i],
                                                                       ButtonStyles.ISB_LEFT,
                                                                       5, 115, CurY2, 10, CurZ2, UCID, 40, false);
                                            CurY2 = (byte)(CurY2 + 4);
                                            CurZ2--;
                                        }

                                        #endregion
                                        break;
                                    }
                                    CurTID = (byte)(CurTID + 2);
                                }
                                if (DB.State != System.Data.ConnectionState.Closed)
                                    reader.Close();

                                CurY = (byte)(CurY + 52);
                                break;
                            }
					}
				}

				// Compose view: an existing draft is kept, otherwise a new one is stored holding
				// any reply prefill. Starting from CurY 47, the controls land at 47, 52 and 59 and
				// the content box at 65, matching the fixed tops used by BTT. Send goes at 117,
				// and the -10 and +10 steps put Close at 117 too, beside it.
				if (Menu == MailMenu.SendNew)
				{
					bool AlreadyExists = false;
					foreach (clsLFSMail lfsmail in NewMail)
					{
						if (lfsmail.SrcUser == UCID)
						{
							AlreadyExists = true;
						}
					}

					clsLFSMail Mail2 = new clsLFSMail(UCID);
					{
						// The recipient and subject buttons open a text entry. BTT receives the
						// text under ReqI 40 with these ClickIDs.
						InSim.Send_BTN_CreateButton("^7To (username):",
													"Enter username(s). Seperator is ;",
													ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
													5, 20, CurY, 10, 24, MNU_BTN_TOUSR, UCID, 40, false);
						// Prefill bars; with no reply values they show only the colour code.
						InSim.Send_BTN_CreateButton("^3" + reply_destuser, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
													5, 40, 47, 31, MNU_BAR_TOUSR, UCID, 40, false);
						CurY += 5;
						InSim.Send_BTN_CreateButton("^7Subject:",
													"Enter subject",
													ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
													5, 20, CurY, 10, 24, MNU_BTN_SUBJE, UCID, 40, false);
						InSim.Send_BTN_CreateButton("^3" + reply_subject, ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
													5, 40, 52, 31, MNU_BAR_SUBJE, UCID, 40, false);
						CurY += 7;
						InSim.Send_BTN_CreateButton("^7Add text line to mail",
													"Enter line",
													ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
													5, 30, CurY, 10, 96, MNU_BTN_ADDLI, UCID, 40, false);
						CurY += 6;
						InSim.Send_BTN_CreateButton("", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
													50, 115, CurY, 10, MNU_BAR_NMCON, UCID, 40, false);
						CurY += 52;
						InSim.Send_BTN_CreateButton("^3Send Mail!", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
													5, 20, CurY, 105, MNU_BTN_SENDM, UCID, 40, false);
						CurY -= 10;
						if (reply_subject != null)
							Mail2.Subject = reply_subject;
						if (reply_destuser != null)
							Mail2.DestUser = reply_destuser;
						if (!AlreadyExists)
							NewMail.Add(Mail2);
					}
				}
                #region Box Close & Version bar
                // Places Close 10 units below the last content drawn.
                CurY += 10;
                InSim.Send_BTN_CreateButton("^7Close Window", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                            5, 20, CurY, 10, MNU_BTN_CLOSE, UCID, 40, false);

                InSim.Send_BTN_CreateButton("^7LFS Mail - Version " + LFSMAIL_VERSION, ButtonStyles.ISB_LEFT | ButtonStyles.ISB_C1,
                                            4, 25, 195, 10, MNU_BAR_VERSI, UCID, 40, false);
                #endregion
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Lists every connection except UCID 0 as a type-in button whose ClickID is that
        /// connection's UCID, so text typed into it reaches BTT case 20 addressed to that user.
        /// Rows start at 33 and step by 5, and admins get a tag. The buttons use ReqI 20, so Close
        /// is handled by BTC case 20.
        /// </summary>
        private static void ShowPMMenu(byte UCID)
        {
            try
            {
                InSim.Send_BFN_DeleteButton(BtnFunc.BFN_CLEAR, 0, UCID);

                byte CurLine = 33;

                InSim.Send_BTN_CreateButton("^3Private Message", ButtonStyles.ISB_DARK | ButtonStyles.ISB_LEFT,
                                    4, 120, 21, 10, MNU_BAR_TITLE, UCID, 20, false);

                InSim.Send_BTN_CreateButton("^7Send a private message to a player", ButtonStyles.ISB_LEFT,
                                    4, 88, 25, 10, MNU_BAR_VERSI, UCID, 20, false);

                for (int i = 0; i < Connections.Count; i++) //loop through every connection
                {
                    // UCID 0 is the host connection, which gets no PM button.
                    if (Connections[i].UniqueID != 0)
                    {
                        if (Connections[i].IsAdmin)
                            InSim.Send_BTN_CreateButton( "^7" + Connections[i].PlayerName + 
                                                        "  ^7-  (" + Connections[i].Username + "^7) ^3Admin", 
                                                        "PM to ^7" + Connections[i].PlayerName,
                                                        ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                                        5, 50, CurLine, 10, 64, Connections[i].UniqueID, UCID, 20, false);
                        else
                            InSim.Send_BTN_CreateButton( "^7" + Connections[i].PlayerName +
                                                        "  ^7-  (" + Connections[i].Username + "^7)", 
                                                        "PM to ^7" + Connections[i].PlayerName,
                                                        ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                                        5, 50, CurLine, 10, 64, Connections[i].UniqueID, UCID, 20, false);
                        CurLine = (byte)(CurLine + 5);
                    }
                }

                CurLine = (byte)(CurLine + 5);

                InSim.Send_BTN_CreateButton("^7Close Window", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK,
                                    5, 20, CurLine, 10, MNU_BTN_CLOSE, UCID, 20, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }

        private static void ShowAdminMenu(byte UCID)
        {
            InSim.Send_MTC_MessageToConnection("Not implemented yet", UCID, 0);
        }

        private static void ShowSettingsMenu(byte UCID)
        {
            InSim.Send_MTC_MessageToConnection("Not implemented yet", UCID, 0);
        }
    }
}
