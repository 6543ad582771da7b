/*
 * On load the form opens the database, hooks the static NCN and CNL events, connects, and asks the
 * host for every connection. Each IS_NCN becomes a clsConnection whose account SQLInfo.NewUser
 * fills in before it joins Connections; each IS_CNL finds its entry by UCID, saves it and drops
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LFS_External.InSim;
using LFS_External.InSim.Enums;
using LFS_External.InSim.Packets;

namespace LFS_External_Client
{
    /// <summary>
    /// Opens the accounts database and the InSim connection on load. Each connection to the host
    /// gets its account loaded, or created when new, and saved when it leaves.
    /// </summary>
    public partial class Form1 : Form
    {
        SQLInfo SQLInfo = new SQLInfo();
        InSimInterface InSim;
        List<clsConnection> Connections = new List<clsConnection>();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            if (!SQLInfo.StartUp())
            {
                lblStatus.Text = "MySQL connection failed";
                return;
            }
            try
            {
                SettingsReader settings = new SettingsReader();
                // Handlers go on before Connect, because Connect starts the receive thread and
                // replies may arrive at once.
                LFS_External.InSim.Events.NCN_Received += NCN;
                LFS_External.InSim.Events.CNL_Received += CNL;
                // ushort.Parse throws on a bad port, and the catch below shows that message as the
                // status.
                InSim = new InSimInterface(new ConnectionSettings(settings.GetIP(), ushort.Parse(settings.GetPort()), 0, 0, '\0', 0, settings.GetAdmin(), "LFS External"));
                InSim.Connect();
                // ReqI 1, since a request needs a non-zero ReqI; every IS_NCN, whether a reply or
                // a new arrival, goes through NCN alike.
                InSim.Send_TINY(Tiny.TINY_NCN, 1);
                lblStatus.Text = "Connected to " + settings.GetIP() + ":" + settings.GetPort();
            }
            catch (Exception ex)
            {
                lblStatus.Text = "InSim connection failed: " + ex.Message;
            }
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The InSim events are static, so the handlers are removed when the form goes.
            LFS_External.InSim.Events.NCN_Received -= NCN;
            LFS_External.InSim.Events.CNL_Received -= CNL;
        }

        private void NCN(IS_NCN NCN)
        {
            clsConnection c = new clsConnection();
            c.UniqueID = NCN.UCID;
            c.Username = NCN.UName;
            c.PlayerName = NCN.PName;
            // c is passed by ref, so Connections gets whatever object NewUser leaves in c.
            SQLInfo.NewUser(ref c, NCN.UName, true);
            Connections.Add(c);
        }

        private void CNL(IS_CNL CNL)
        {
            clsConnection c = Connections.Find(delegate(clsConnection x) { return x.UniqueID == CNL.UCID; });
            // No entry has this UCID, so there is nothing to save.
            if (c == null)
                return;
            SQLInfo.UpdateUser(c);
            Connections.Remove(c);
        }
    }
}
