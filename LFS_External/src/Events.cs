/*
 * Publishes received packets to subscribers through static events, one event per packet type plus
 * a few that carry a single value or nothing. Code elsewhere in the same assembly calls the
 * matching internal CallEvent method with a packet, and that method passes it on to whatever
 * handlers are attached at that moment. Subscribers attach with += and detach with -= on the
 * public events. All subscriptions are static, so they are shared by the whole process rather than
 * by any one connection object. Every raise of an event reaches every handler attached to it at
 * that time.
 */
using System;
using System.Runtime.CompilerServices;
namespace LFS_External.InSim
{
	/// <summary>
	/// Because the class is static, it holds its event lists for the life of the process. A handler
	/// that points at an instance method keeps that instance reachable until it is removed with -=,
	/// so short-lived subscribers should detach when they are done.
	/// </summary>
	public static class Events
	{
		#region Delegates
		//Generic
		public delegate void VER_EventHandler(LFS_External.InSim.Packets.IS_VER VER);
		/// <summary>
		/// Each packet delegate takes one argument of its packet type. The matching CallEvent
		/// method passes that argument on exactly as received, and this class does not check or
		/// change it.
		/// </summary>
		public delegate void MCI_EventHandler(LFS_External.InSim.Packets.IS_MCI MCI);				      
		public delegate void NLP_EventHandler(LFS_External.InSim.Packets.IS_NLP NLP);
		public delegate void STA_EventHandler(LFS_External.InSim.Packets.IS_STA STA);
		public delegate void MSO_EventHandler(LFS_External.InSim.Packets.IS_MSO MSO);
		public delegate void III_EventHandler(LFS_External.InSim.Packets.IS_III III);
		public delegate void ISM_EventHandler(LFS_External.InSim.Packets.IS_ISM ISM);
		public delegate void VTN_EventHandler(LFS_External.InSim.Packets.IS_VTN VTN);
		public delegate void RST_EventHandler(LFS_External.InSim.Packets.IS_RST RST);
		public delegate void NCN_EventHandler(LFS_External.InSim.Packets.IS_NCN NCN);
		public delegate void CNL_EventHandler(LFS_External.InSim.Packets.IS_CNL CNL);
		public delegate void CPR_EventHandler(LFS_External.InSim.Packets.IS_CPR CPR);
		public delegate void NPL_EventHandler(LFS_External.InSim.Packets.IS_NPL NPL);
		public delegate void PLP_EventHandler(LFS_External.InSim.Packets.IS_PLP PLP);
		public delegate void PLL_EventHandler(LFS_External.InSim.Packets.IS_PLL PLL);
		public delegate void CRS_EventHandler(LFS_External.InSim.Packets.IS_CRS CRS);       
		public delegate void LAP_EventHandler(LFS_External.InSim.Packets.IS_LAP LAP);       
		public delegate void SPX_EventHandler(LFS_External.InSim.Packets.IS_SPX SPX);      
		public delegate void PIT_EventHandler(LFS_External.InSim.Packets.IS_PIT PIT);       
		public delegate void PSF_EventHandler(LFS_External.InSim.Packets.IS_PSF PSF); 
		public delegate void PLA_EventHandler(LFS_External.InSim.Packets.IS_PLA PLA);
		public delegate void CCH_EventHandler(LFS_External.InSim.Packets.IS_CCH CCH);
		public delegate void PEN_EventHandler(LFS_External.InSim.Packets.IS_PEN PEN);
		public delegate void TOC_EventHandler(LFS_External.InSim.Packets.IS_TOC TOC);
		public delegate void FLG_EventHandler(LFS_External.InSim.Packets.IS_FLG FLG);
		public delegate void PFL_EventHandler(LFS_External.InSim.Packets.IS_PFL PFL);
		public delegate void FIN_EventHandler(LFS_External.InSim.Packets.IS_FIN FIN);
		public delegate void RES_EventHandler(LFS_External.InSim.Packets.IS_RES RES);
		public delegate void REO_EventHandler(LFS_External.InSim.Packets.IS_REO REO);
		public delegate void AXI_EventHandler(LFS_External.InSim.Packets.IS_AXI AXI);
		public delegate void AXO_EventHandler(LFS_External.InSim.Packets.IS_AXO AXO);		      
		public delegate void BTC_EventHandler(LFS_External.InSim.Packets.IS_BTC BTC);
		public delegate void BTT_EventHandler(LFS_External.InSim.Packets.IS_BTT BTT); 
		public delegate void CPP_EventHandler(LFS_External.InSim.Packets.IS_CPP CPP);
		public delegate void BFN_EventHandler(LFS_External.InSim.Packets.IS_BFN BFN);
		/// <summary>
		/// These six delegates take no arguments, so their handlers learn only that the event fired
		/// and get no packet data from this class.
		/// </summary>
		public delegate void REPLY_EventHandler();
		public delegate void VTC_EventHandler();
		public delegate void MPE_EventHandler();
		public delegate void REN_EventHandler();
		public delegate void CLR_EventHandler();
		public delegate void AXC_EventHandler();
		/// <summary>
		/// The raw race time is passed as given, as an unsigned value. It cannot be negative, and
		/// the library does not convert or check it.
		/// </summary>
		public delegate void RTP_EventHandler(uint RaceTime);
		/// <summary>
		/// The action arrives as a bare byte, which may hold any value from 0 to 255. The
		/// library does not limit it to a defined set, so handlers should cope with values they don't
		/// expect.
		/// </summary>
		public delegate void VTA_EventHandler(byte Action);
		#endregion

		#region Events
		//Generic
		#region VER
		public static event VER_EventHandler VER_Received;
		/// <summary>
		/// Raises VER_Received when at least one handler is attached. An event with no subscribers
		/// holds null, so the check turns a raise with no listeners into a no-op instead of a
		/// throw. With handlers attached, they run one after another on the calling thread, in the
		/// order they were added, and this method returns only after the last one. If a handler
		/// throws, the later handlers are skipped and the exception reaches the caller.
		/// </summary>
		internal static void CallEventVER(LFS_External.InSim.Packets.IS_VER VER)
		{
			if (VER_Received != null) VER_Received(VER);
		}
		#endregion

		#region MCI
		/// <summary>
		/// Adding the same handler twice makes it run twice for each MCI packet. Using -= removes
		/// one of those copies, and removing a handler that was never added leaves the list
		/// unchanged.
		/// </summary>
		public static event MCI_EventHandler MCI_Received;
		internal static void CallEventMCI(LFS_External.InSim.Packets.IS_MCI MCI)
		{
			// Delegates are immutable, so a handler that adds or removes subscriptions while this
			// call runs changes only later raises, not the list being run now.
			if (MCI_Received != null) MCI_Received(MCI);
		}
		#endregion

		#region NLP
		public static event NLP_EventHandler NLP_Received;
		internal static void CallEventNLP(LFS_External.InSim.Packets.IS_NLP NLP)
		{
			if (NLP_Received != null) NLP_Received(NLP);
		}
		#endregion
	
		#region STA
		public static event STA_EventHandler STA_Received;
		internal static void CallEventSTA(LFS_External.InSim.Packets.IS_STA STA)
		{
			if (STA_Received != null) STA_Received(STA);
		}
		#endregion

		#region MSO
		public static event MSO_EventHandler MSO_Received;
		internal static void CallEventMSO(LFS_External.InSim.Packets.IS_MSO MSO)
		{
			if (MSO_Received != null) MSO_Received(MSO);
		}
		#endregion

		#region III
		public static event III_EventHandler III_Received;
		internal static void CallEventIII(LFS_External.InSim.Packets.IS_III III)
		{
			if (III_Received != null) III_Received(III);
		}
		#endregion

		#region ISM
		public static event ISM_EventHandler ISM_Received;
		internal static void CallEventISM(LFS_External.InSim.Packets.IS_ISM ISM)
		{
			if (ISM_Received != null) ISM_Received(ISM);
		}
		#endregion

		#region VTN
		public static event VTN_EventHandler VTN_Received;
		internal static void CallEventVTN(LFS_External.InSim.Packets.IS_VTN VTN)
		{
			if (VTN_Received != null) VTN_Received(VTN);
		}
		#endregion	

		#region RST
		public static event RST_EventHandler RST_Received;
		internal static void CallEventRST(LFS_External.InSim.Packets.IS_RST RST)
		{
			if (RST_Received != null) RST_Received(RST);
		}
		#endregion		

		#region NCN
		public static event NCN_EventHandler NCN_Received;
		/// <summary>
		/// Works as CallEventVER does. The null check and the call are the whole method, so any
		/// filtering on packet fields is left to the handlers.
		/// </summary>
		internal static void CallEventNCN(LFS_External.InSim.Packets.IS_NCN NCN)
		{
			if (NCN_Received != null) NCN_Received(NCN);
		}
		#endregion

		#region CNL
		public static event CNL_EventHandler CNL_Received;
		internal static void CallEventCNL(LFS_External.InSim.Packets.IS_CNL CNL)
		{
			if (CNL_Received != null) CNL_Received(CNL);
		}
		#endregion

		#region CPR
		public static event CPR_EventHandler CPR_Received;
		internal static void CallEventCPR(LFS_External.InSim.Packets.IS_CPR CPR)
		{
			if (CPR_Received != null) CPR_Received(CPR);
		}
		#endregion

		#region NPL
		/// <summary>
		/// Handlers return void, so nothing flows back from subscribers to the caller of
		/// CallEventNPL; any reaction has to happen inside the handler itself.
		/// </summary>
		public static event NPL_EventHandler NPL_Received;
		internal static void CallEventNPL(LFS_External.InSim.Packets.IS_NPL NPL)
		{
			if (NPL_Received != null) NPL_Received(NPL);
		}
		#endregion

		#region PLP
		public static event PLP_EventHandler PLP_Received;
		internal static void CallEventPLP(LFS_External.InSim.Packets.IS_PLP PLP)
		{
			if (PLP_Received != null) PLP_Received(PLP);
		}
		#endregion

		#region PLL
		public static event PLL_EventHandler PLL_Received;
		internal static void CallEventPLL(LFS_External.InSim.Packets.IS_PLL PLL)
		{
			if (PLL_Received != null) PLL_Received(PLL);
		}
		#endregion

		#region CRS
		public static event CRS_EventHandler CRS_Received;
		internal static void CallEventCRS(LFS_External.InSim.Packets.IS_CRS CRS)
		{
			if (CRS_Received != null) CRS_Received(CRS);
		}
		#endregion

		#region LAP
		public static event LAP_EventHandler LAP_Received;
		internal static void CallEventLAP(LFS_External.InSim.Packets.IS_LAP LAP)
		{
			if (LAP_Received != null) LAP_Received(LAP);
		}
		#endregion

		#region SPX
		public static event SPX_EventHandler SPX_Received;
		internal static void CallEventSPX(LFS_External.InSim.Packets.IS_SPX SPX)
		{
			if (SPX_Received != null) SPX_Received(SPX);
		}
		#endregion

		#region PIT
		public static event PIT_EventHandler PIT_Received;
		internal static void CallEventPIT(LFS_External.InSim.Packets.IS_PIT PIT)
		{
			if (PIT_Received != null) PIT_Received(PIT);
		}
		#endregion

		#region PSF
		public static event PSF_EventHandler PSF_Received;
		internal static void CallEventPSF(LFS_External.InSim.Packets.IS_PSF PSF)
		{
			if (PSF_Received != null) PSF_Received(PSF);
		}
		#endregion

		#region PLA
		public static event PLA_EventHandler PLA_Received;
		internal static void CallEventPLA(LFS_External.InSim.Packets.IS_PLA PLA)
		{
			if (PLA_Received != null) PLA_Received(PLA);
		}
		#endregion

		#region CCH
		public static event CCH_EventHandler CCH_Received;
		internal static void CallEventCCH(LFS_External.InSim.Packets.IS_CCH CCH)
		{
			if (CCH_Received != null) CCH_Received(CCH);
		}
		#endregion

		#region PEN
		public static event PEN_EventHandler PEN_Received;
		internal static void CallEventPEN(LFS_External.InSim.Packets.IS_PEN PEN)
		{
			if (PEN_Received != null) PEN_Received(PEN);
		}
		#endregion

		#region TOC
		public static event TOC_EventHandler TOC_Received;
		/// <summary>
		/// Events for different packet types share no state here. Raising one never touches
		/// another, so the order in which packet types reach subscribers is set only by the code
		/// that calls these methods.
		/// </summary>
		internal static void CallEventTOC(LFS_External.InSim.Packets.IS_TOC TOC)
		{
			if (TOC_Received != null) TOC_Received(TOC);
		}
		#endregion

		#region FLG
		public static event FLG_EventHandler FLG_Received;
		internal static void CallEventFLG(LFS_External.InSim.Packets.IS_FLG FLG)
		{
			if (FLG_Received != null) FLG_Received(FLG);
		}
		#endregion		

		#region PFL
		public static event PFL_EventHandler PFL_Received;
		internal static void CallEventPFL(LFS_External.InSim.Packets.IS_PFL PFL)
		{
			if (PFL_Received != null) PFL_Received(PFL);
		}
		#endregion

		#region FIN
		public static event FIN_EventHandler FIN_Received;
		internal static void CallEventFIN(LFS_External.InSim.Packets.IS_FIN FIN)
		{
			if (FIN_Received != null) FIN_Received(FIN);
		}
		#endregion

		#region RES
		/// <summary>
		/// All RES handlers receive the one argument passed in. If the packet type is a class, a
		/// handler that changes its fields changes what the handlers after it see.
		/// </summary>
		public static event RES_EventHandler RES_Received;
		internal static void CallEventRES(LFS_External.InSim.Packets.IS_RES RES)
		{
			if (RES_Received != null) RES_Received(RES);
		}
		#endregion

		#region REO
		public static event REO_EventHandler REO_Received;
		internal static void CallEventREO(LFS_External.InSim.Packets.IS_REO REO)
		{
			if (REO_Received != null) REO_Received(REO);
		}
		#endregion

		#region AXI
		public static event AXI_EventHandler AXI_Received;
		internal static void CallEventAXI(LFS_External.InSim.Packets.IS_AXI AXI)
		{
			if (AXI_Received != null) AXI_Received(AXI);
		}
		#endregion

		#region AXO
		public static event AXO_EventHandler AXO_Received;
		internal static void CallEventAXO(LFS_External.InSim.Packets.IS_AXO AXO)
		{
			if (AXO_Received != null) AXO_Received(AXO);
		}
		#endregion

		#region BTC
		public static event BTC_EventHandler BTC_Received;
		internal static void CallEventBTC(LFS_External.InSim.Packets.IS_BTC BTC)
		{
			if (BTC_Received != null) BTC_Received(BTC);
		}
		#endregion

		#region BTT
		public static event BTT_EventHandler BTT_Received;
		internal static void CallEventBTT(LFS_External.InSim.Packets.IS_BTT BTT)
		{
			if (BTT_Received != null) BTT_Received(BTT);
		}
		#endregion

		#region CPP
		public static event CPP_EventHandler CPP_Received;
		internal static void CallEventCPP(LFS_External.InSim.Packets.IS_CPP CPP)
		{
			if (CPP_Received != null) CPP_Received(CPP);
		}
		#endregion

		#region BFN
		public static event BFN_EventHandler BFN_Received;
		internal static void CallEventBFN(LFS_External.InSim.Packets.IS_BFN BFN)
		{
			if (BFN_Received != null) BFN_Received(BFN);
		}
		#endregion

		#region REPLY
		public static event REPLY_EventHandler REPLY_Received;
		/// <summary>
		/// Unlike the packet methods, this takes no arguments, so a handler that needs context
		/// about why it fired must track that itself.
		/// </summary>
		internal static void CallEventREPLY()
		{
			if (REPLY_Received != null) REPLY_Received();
		}
		#endregion

		#region VTC
		/// <summary>
		/// Every event in this class follows the same three-part shape. Adding a new one means a
		/// delegate, a public event, and an internal CallEvent method that checks for null before
		/// invoking.
		/// </summary>
		public static event VTC_EventHandler VTC_Received;
		internal static void CallEventVTC()
		{
			if (VTC_Received != null) VTC_Received();
		}
		#endregion

		#region MPE
		public static event MPE_EventHandler MPE_Received;
		internal static void CallEventMPE()
		{			
			if (MPE_Received != null) MPE_Received();
		}
		#endregion

		#region REN
		public static event REN_EventHandler REN_Received;
		internal static void CallEventREN()
		{			
			if (REN_Received != null) REN_Received();
		}
		#endregion

		#region CLR
		public static event CLR_EventHandler CLR_Received;
		internal static void CallEventCLR()
		{		
			if (CLR_Received != null) CLR_Received();
		}
		#endregion

		#region AXC
		public static event AXC_EventHandler AXC_Received;
		internal static void CallEventAXC()
		{
			if (AXC_Received != null) AXC_Received();
		}
		#endregion

		#region RTP
		public static event RTP_EventHandler RTP_Received;
		/// <summary>
		/// Unlike the packet events, RTP passes a single uint straight through, so handlers receive
		/// the number itself rather than a packet object.
		/// </summary>
		internal static void CallEventRTP(uint RaceTime)
		{			
			if (RTP_Received != null) RTP_Received(RaceTime);		
		}
		#endregion

		#region VTA
		public static event VTA_EventHandler VTA_Received;
		/// <summary>
		/// As with the other CallEvent methods, nothing here is queued. If VTA_Received has no
		/// handler when this runs, the action is dropped, and a handler added afterward never sees
		/// it.
		/// </summary>
		internal static void CallEventVTA(byte Action)
		{		
			if (VTA_Received != null) VTA_Received(Action);		
		}
		#endregion
		#endregion
	}
}
