/*
 * Declares the P/Invoke bindings to cspfdll.dll and the structs and enums whose layouts must match
 * it byte for byte. Create and CreateSL return opaque handles that the other imports take as
 * spfptr or slptr. SLAutoInit and SLSaveLogin need both handles. Every import uses cdecl and ANSI
 * strings, and most return an SpfResultCode.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;



namespace JalleRel.IO.Spf
{
    internal static class UnsafeSpf
    {
		/// <summary>
		/// Payload capacity of the message and table buffers; DataLen is a byte and can hold up to
		/// 255, so values above 251 describe more data than the buffer holds.
		/// </summary>
		public const int MAX_SPF_DATA = 251;
		public const int MAX_ERRSTR_SIZE = 50;

                          
		/// <summary>
		/// Example: a module address of 133 gives 133 &amp; 128 = 128, so the bit is set, and 133
		/// &amp; ~128 leaves 5.
		/// </summary>
		public const int SLAVEBIT = 128;
        // to check for Master/Slave
        // bit: int Baxx = BausteinAdr;
        //      if ((Baxx & SLAVEBIT) > 0)
        //              Baxx = (Baxx & (~SLAVEBIT))

		public const int MAXHOSTLEN = 40;


		#region THIS BELONGS TO SPF

		// **** GLOBAL TYPE DECLARATIONS ****

		// memory pages
		public enum TspfPage : int
		{
			/// <summary>
			/// These values equal SpfMemoryPage member for member and use only the top two bits of
			/// a byte, so a cast converts between the two enums.
			/// </summary>
			ePage_NVM = 0x00,       // non volatile memory
			ePage_RAM = 0x40,       // variable memory
			ePage_ROM = 0x80,       // will not be changed
			ePage_IO  = 0xC0        // I/O page (CAN-mailbox only)
		};

		/// <summary>
		/// Both fields are bytes, so Pack 8 adds no padding: DataLen at offset 0 and Data from 1,
		/// 252 bytes in all.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TspfData
		{
			public byte DataLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SPF_DATA)]
			public byte[] Data;
			/// <summary>
			/// A default-constructed struct leaves Data null, while an embedded ByValArray is
			/// marshaled at exactly SizeConst elements, so build instances here with all 251
			/// allocated.
			/// </summary>
			public static TspfData New()
			{
				return new TspfData
				{
					Data = new byte[MAX_SPF_DATA]
				};
			}
		};

		/// <summary>
		/// Cmd at offset 0, DataLen at 1, Data from 2, 253 bytes in all; build it with New so Data
		/// has its declared length.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TspfMsg
		{
			public byte Cmd;
			public byte DataLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SPF_DATA)]
			public byte[] Data;
			public static TspfMsg New()
			{
				return new TspfMsg
				{
					Data = new byte[MAX_SPF_DATA]
				};
			}
		};

		/// <summary>
		/// All byte fields, so no padding: Frametype at 0, BusAdr at 1 to 4, DataLen at 5, Data
		/// from 6, 257 bytes in all.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TspukiMsg
		{
			public byte Frametype;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] BusAdr;
			public byte DataLen;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_SPF_DATA)]
			public byte[] Data;
			public static TspukiMsg New()
			{
				return new TspukiMsg
				{
					BusAdr = new byte[4],
					Data = new byte[MAX_SPF_DATA]
				};
			}
		};

		#endregion



		#region SPF-Api deklarationen
        // **** SPF - FUNCTION DECLARATION ****
        /* Schnittstelle zu den Aufrufen der anderen Funktionen */
        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Create")]
        public static extern IntPtr Create();
        /// <summary>
        /// Destroy releases a handle obtained from Create; the IntPtr is opaque to managed code.
        /// </summary>
        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Destroy")]
        public static extern void Destroy(IntPtr spfptr);
        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateSL")]
        public static extern IntPtr CreateSL();
        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DestroySL")]
        public static extern void DestroySL(IntPtr slptr);
		/* Hilfsfunktionen */
        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetErrStr")]
        public static extern SpfResultCode GetErrStr(IntPtr spfptr, SpfResultCode err, StringBuilder str);
        /* KOMmunikations Verwaltungsfunktionen */
		public enum TPortTyp
		{
			eCOMport = 1,
			eTCPIPport = 2
		};

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TSettingsCOM
		{
            public int Baud;
            public int ComPort;
            public int RecTimeout;
        };
        // Port == 1 for COM1, 2 for COM2, +10 with USB , +100 virutell (serielle baudratenbegrenzung)
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TSettingsTCP
		{
			/// <summary>
			/// ByValTStr embeds MAXHOSTLEN + 1 = 41 characters inline, so at most 40 fit before the
			/// terminating zero and longer host strings are truncated.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXHOSTLEN + 1)]
			public string Host;
			public uint Port;
			public int RecTimeout;
			// Host should contain the host name or ip in forms like
			// "localhost:2222", 10.0.0.1:2223" or even "www.google.de:80"
			// but normally you would just use "localhost:2222"
			// recTimeout is used to automatically reconnect if the device is offline
        };
        /// <summary>
        /// Bound twice to the same native entry point; the overloads differ only in which settings
        /// struct is passed by reference next to portTyp.
        /// </summary>
        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetKomPort")]
		public static extern SpfResultCode SetKomPort(IntPtr spfptr, TPortTyp portTyp, ref TSettingsCOM settings);
		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetKomPort")]
        public static extern SpfResultCode SetKomPort(IntPtr spfptr, TPortTyp portTyp, ref TSettingsTCP settings);

		public enum TBusAdrType
		{
			eBA_NoAdr	= 0,
			eBA_1Byte	= 1,
			eBA_2Byte	= 2,
			eBA_4Byte	= 4
		};

		/// <summary>
		/// The address travels as a pointer to a byte array declared as four elements, the same
		/// size as BusAdr in TspukiMsg.
		/// </summary>
		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetBusAdr")]
		public static extern SpfResultCode SetBusAdr(IntPtr spfptr, TBusAdrType type,
                                                        [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] byte[] adr);

		public enum TContrFormat
		{
			/// <summary>
			/// Numbered 0 to 2 in the same order as SpfControllerDataFormat, so a cast maps one to
			/// the other.
			/// </summary>
			eCDF_Auto = 0,
			eCDF_LittleEndian = 1,
			eCDF_BigEndian = 2
		};

		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetContrDataFormat")]
		public static extern SpfResultCode SetContrDataFormat(IntPtr spfptr, TContrFormat dformat);
		#endregion



		#region ONLINE-BETRIEB
		/// <summary>
		/// The bool parameter has no MarshalAs, so it crosses as the default four-byte Win32 BOOL,
		/// unlike IsOnline's one-byte return.
		/// </summary>
		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AutoOnline")]
		public static extern SpfResultCode AutoOnline(IntPtr spfptr, bool autoOnlineOn);

		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Online")]
		public static extern SpfResultCode Online(IntPtr spfptr);

        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Offline")]
		public static extern SpfResultCode Offline(IntPtr spfptr);

		/// <summary>
		/// I1 reads the native return as a single byte, where nonzero means true.
		/// </summary>
		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "IsOnline")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool IsOnline(IntPtr spfptr);

		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Login")]
		public static extern SpfResultCode Login(IntPtr spfptr, string passwort);

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TSpfCaps
		{
			public byte capflgs;
			public byte version;
			public byte buff_sz;
			public byte maxbaud;
			public byte ptabsze;
			public byte addr_sz;
			public byte reserved;
		};

		/// <summary>
		/// Six ints fill offsets 0 to 23, Caps takes 24 to 30, and one padding byte aligns
		/// ContrFormat to 32, giving 36 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TInfos
		{
			public int Empfangen;			// empfangene Telegramme seit letztem Initialize
			public int CKSerrAnz;			// Anzahl von Checksummenfehlern samt letzten Initialize
			public int ErrFrame;			// Anzahl von empfangenen fehlerhaften Frames
			public int Verworfen;			// Anzahl von empfangenen aber z.B wg. falscher Busadresse verworfenen Frames
			public int BusMaster;           // MasterCounter
			public int BusSlave;			// SlaveCounter
			public TSpfCaps Caps;
			public TContrFormat ContrFormat;
		}

		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetInfo")]
		public static extern void GetInfo(IntPtr spfptr, ref TInfos info);



		/// <summary>
		/// The struct holds an array and so is not blittable; passed by ref, the marshaler copies
		/// it in and copies the native result back out.
		/// </summary>
		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SendRecMsg")]
		public static extern SpfResultCode SendRecMsg(IntPtr spfptr, ref TspfMsg msg);

		/// <summary>
		/// The four table imports take a ushort index and a TspfData by reference, so whatever the
		/// library writes into DataLen and Data is visible to the caller afterwards.
		/// </summary>
		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RdTable")]
		public static extern SpfResultCode RdTable(IntPtr spfptr, ushort index, ref TspfData msg);

		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "WrTable")]
		public static extern SpfResultCode WrTable(IntPtr spfptr, ushort index, ref TspfData msg);

		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RdWrTable")]
		public static extern SpfResultCode RdWrTable(IntPtr spfptr, ushort index, ref TspfData msg);

		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "WrRdTable")]
		public static extern SpfResultCode WrRdTable(IntPtr spfptr, ushort index, ref TspfData msg);
		#endregion ONLINE



		#region SLAVE-BETRIEB
		[DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SLAutoInit")]
		public static extern SpfResultCode SLAutoInit(IntPtr slptr, IntPtr spfptr);

		public enum TWR_uc
		{
			/// <summary>
			/// Values match SpfController for every member both enums share, so those convert by
			/// cast; SpfController also has TC = 8 and EM = 40, which have no member here.
			/// </summary>
			euc_KB = 0,					// Kommunikationsbaustein von STARTER
			euc_STRG = 1,					// STEUERGERAET
			euc_ENS = 2,					// ENSG
			euc_TCPIP = 3,					// KB mit TCP/IP-Schnittstelle
			euc_HSS1 = 4,					// HSS1
			euc_HSS2 = 5,					// HSS2
			euc_HSS3 = 6,					// HSS3
			euc_DCS = 7,                   // DCS
			euc_ZWR_CTRL = 10,				// Steuergeraet fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_1 = 11,		// Leistungsteil 1 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_2 = 12,		// Leistungsteil 2 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_3 = 13,		// Leistungsteil 3 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_4 = 14,		// Leistungsteil 4 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_5 = 15,		// Leistungsteil 5 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_6 = 16,		// Leistungsteil 6 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_7 = 17,		// Leistungsteil 7 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_8 = 18,		// Leistungsteil 8 fuer Zwischenkreisumrichter
			euc_ZWR_PWR_STAGE_DEF = 19,		// unbestimmt, Leistungsteil fuer Zwischenkreisumrichter
			euc_OPTICAL = 20,
			euc_ZWR_IGAK = 32,				// ZWR_IGAK
			euc_ZWR_KB_UI = 245,				// internal KB for ZWR
			euc_ZWR_KB_UI_DEV_1 = 246,			// internal for relais_1
			euc_ZWR_KB_UI_DEV_2 = 247,			// internal for relais_2
			euc_ZWR_KB_UI_DEV_3 = 248,			// internal for relais_3
			euc_ZWR_KB_UI_DEV_4 = 249,			// internal for relais_4
			euc_KB_VARIANTENBILDUNG_EU = 250,	// KB for LDG (order creator)
			euc_DEV_IN_FLASH_MODE = 251,		// uC in download mode
			euc_BROADCAST = 255
        };
        [DllImport("cspfdll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SLSaveLogin")]
		public static extern SpfResultCode SLSaveLogin(IntPtr slptr, IntPtr spfptr, TWR_uc uc, TWR_LoginLevel ll,
                                                        [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] byte[] adr);

		public enum TWR_LoginLevel
		{
			/// <summary>
			/// Numbered 1 to 4 exactly as SpfLoginLevel, so a cast maps between them.
			/// </summary>
			eLL_LEVEL_USR = 1,
			eLL_LEVEL_OEM = 2,
			eLL_LEVEL_MFC = 3,
			eLL_LEVEL_DEV = 4
		};
		#endregion SLAVE



        #region PROTOKOLL-UMSETZUNG
        public enum TValueFormat
		{
			/// <summary>
			/// Integer codes pair unsigned before signed at widths 8, 16 and 32, so an even code
			/// below 6 is unsigned; float, double and str follow as 6, 7 and 8.
			/// </summary>
			eFORMAT_u08 = 0,
			eFORMAT_s08 = 1,
			eFORMAT_u16 = 2,
			eFORMAT_s16 = 3,
			eFORMAT_u32 = 4,
			eFORMAT_s32 = 5,
			eFORMAT_float = 6,
			eFORMAT_double = 7,
			eFORMAT_str = 8,
        };
		#endregion PROTOKOLL

	}
}
