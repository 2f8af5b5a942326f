using System;

namespace JalleRel.IO.Spf
{
    /// <summary>
    /// Result codes returned from SPF-API
    /// </summary>
    public enum SpfResultCode
    {
        Ok = 0,
        Undefined = 1,
        ComPortUnavailable = 2,
        ComPortNotOnline = 3,
        SendingNotPossible = 4,
        InvalidCommand = 5,
        TooManyDataBytes = 6,
        NoAnswer = 7,
        InvalidParameter = 8,
        InvalidFrame = 9,
        ChecksumError = 10,
        FormatDataMismatch = 11,
        RequiredMsgTooLong = 12,
        StringTooLong = 13,
        /// <summary>
        /// Codes from 30 upward report restrictions inside SPF commands rather than transport or
        /// hardware problems.
        /// </summary>
        SpfAddressNotAccessible = 30, // restrictions within SPF-commands (non-hardware-related)
        SpfCommandNotSupported = 31,
        SpfInvalidRequest = 32,
        SpfFlashEraseError = 33,
        SpfFlashProgramError = 34,
        SpfInvalidLogin = 35,
        SpfInvalidModeRequested = 36,
        SpfCannotChangeToMode = 37,
        SpfMemoryPageNotSupported = 38,
        SpfMsgCannotBeProcessed = 39, // other non hardware-related problem
        SpfLoginRequired = 40,
        SpfChecksumError = 41,
        SpfWrongDirection = 42,
        SpfBusAddressingError = 43,
        SpfCommandTooLong = 44,
        SpfResponseBufferOverflow = 45,
        SpfServiceIsBusy = 46,
        SpfServiceNotInitialized = 47,
        SpfWrongWriteDataSize = 48,
        SpfAddressIsWriteProtected = 49,
        /// <summary>
        /// Result code 50, returned by the library for a wrong ID in an OEM environment.
        /// </summary>
        OhNo = 50, // wrong ID in an OEM environment could lead to serious problems
    }

    /// <summary>
    /// Format of data exchanged with controller (serial in general)
    /// </summary>
    public enum SpfControllerDataFormat
    {
        /// <summary>
        /// Values 0 to 2 match TContrFormat, so a cast between the two keeps the meaning.
        /// </summary>
        Auto,               // determine endianess automatically
        LittleEndian,       // least significant byte first (Intel-style)
        BigEndian           // most significant byte first (Motorola-style)
    }

    /// <summary>
    /// Bus address type controlling the type of Addressing used
    /// </summary>
    public enum SpfBusAddressType
    {
        None = 0,
        OneByte = 1,
        TwoBytes = 2,
        /// <summary>
        /// Is 3 here while the native enum uses 4 for four bytes; the values of the two enums do
        /// not match one to one.
        /// </summary>
        FourBytes = 3,			// special value for SetBusAdr
    }

    /// <summary>
    /// Addressable controllers with fixed addresses (earlier U-cs)
    /// </summary>
    public enum SpfController
    {
        // all those UCS_ are defined in SPF, ZwrSpfInterface and ZwrUI
        Kb = 0,				// Kommunikationsbaustein von STARTER
        Strg = 1,			// STEUERGERAET
        Ens = 2,				// ENSG
        KbTcpIp = 3,			// KB with TCPIP-Interface
        Hss1 = 4,				// HSS1
        Hss2 = 5,				// HSS2
        Hss3 = 6,				// HSS3
        Dcs = 7,				// DCS
        /// <summary>
        /// Value 8 and value 40 exist only in this enum, not in TWR_uc, so they cannot be mapped to
        /// it.
        /// </summary>
        TC = 8,				// Titling Controller    /* 7 UC_DCS (0007H): Datacollecting - Device */
        ZwrCtrl = 10,		// Steuergeraet fuer Zwischenkreisumrichter
        ZwrPowerStage1 = 11,	// Leistungsteil 1 fuer Zwischenkreisumrichter
        ZwrPowerStage2 = 12,	// Leistungsteil 2 fuer Zwischenkreisumrichter
        ZwrPowerStage3 = 13,	// Leistungsteil 3 fuer Zwischenkreisumrichter
        ZwrPowerStage4 = 14,	// Leistungsteil 4 fuer Zwischenkreisumrichter
        ZwrPowerStage5 = 15,	// Leistungsteil 5 fuer Zwischenkreisumrichter
        ZwrPowerStage6 = 16,	// Leistungsteil 6 fuer Zwischenkreisumrichter
        ZwrPowerStage7 = 17,	// Leistungsteil 7 fuer Zwischenkreisumrichter
        ZwrPowerStage8 = 18,	// Leistungsteil 8 fuer Zwischenkreisumrichter
        ZwrPowerStageDefault = 19,	// unbestimmt, Leistungsteil fuer Zwischenkreisumrichter
        OpticalInterface = 20,
        ZwrIgak = 32,		// ZWR_IGAK
        EM = 40,				// Entwicklungsmuster
        ZwrKbUi = 245,		// internal KB for ZWR
        ZwrKbUiDev1 = 246,		// internal for relais_1	(Start/Stop-Button)
        ZwrKbUiDev2 = 247,		// internal for relais_2	(5x Siebensegmentanzeigen)
        ZwrKbUiDev3 = 248,		// internal for relais_3	(LEDs, ZWR-Ready-Relais)
        ZwrKbUiDev4 = 249,		// internal for relais_4	(LEDs, ZWR-Ready-Relais)
        KbVariantenbildungEu = 250,	// KB for LDG (GeraeteTyp-Creator)
        DeviceInFlashMode = 251,	// uC in download mode
        Broadcast = 255
    }

    /// <summary>
    /// Memory page used for access 
    /// </summary>
    public enum SpfMemoryPage
    {
        /// <summary>
        /// Page values use the top two bits of a byte, matching TspfPage.
        /// </summary>
        Eeprom = 0x00,       // non volatile memory
        Ram = 0x40,       // variable memory
        Rom = 0x80,       // will not be changed
        Io = 0xC0        // I/O page (CAN-mailbox only)
    }

    /// <summary>
    /// level of login used
    /// </summary>
    public enum SpfLoginLevel
    {
        /// <summary>
        /// Values match TWR_LoginLevel from 1 to 4, so casts between them keep the level.
        /// </summary>
        User = 1,
        Oem = 2,
        Manufacturing = 3,
        Development = 4
    }
}
