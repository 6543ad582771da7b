namespace LFS_External_Client
{
    /// <summary>
    /// One driver's connection to the host and the account it plays on. The fields marked with
    /// StatsAttribute are the Users columns made in LFSSQL.StartUp.
    /// </summary>
    public class clsConnection
    {
        public byte UniqueID;
        public string PlayerName;

        [Stats("username")]
        public string Username;
        [Stats("cash")]
        public int Cash;
        [Stats("goods")]
        public int OwnedGoods;
        [Stats("distance")]
        public int TotalDistance;
        [Stats("joindate")]
        public int JoinDate;
        [Stats("lastlotto")]
        public int LastLotto;
        [Stats("totaltime")]
        public int TotalTime;
        [Stats("officertime")]
        public int OfficerTime;
    }
}
