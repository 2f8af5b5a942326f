/*
 * Reads a controller's EEPROM over the link into a 512-byte buffer and wraps it in the class for
 * its layout version. The 402, 408 and 414 readers also fetch EOL data through Avr once the memory
 * read is done. Each reader resolves its services from the container and walks the buffer block by
 * block with the same per-block retry handling. A block that runs out of tries throws, and then no
 * object is returned. ReadCapFlags4 instead reads a single word through the controller's
 * transaction helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
    /// <summary>
    /// Reads the whole controller memory for each layout version in 32-byte blocks. Each block gets
    /// up to five tries; busy or no answer waits 100 ms, and a missing controller or permission
    /// leads to a reselect or login before the next try. A fifth failed try throws.
    /// </summary>
    class AvrEepromHelper
    {
        #region Read

        /// <summary>
        /// Layout 3 reads in 17 pieces: 15 blocks of 32 bytes cover 0–479, a 31-byte read covers
        /// 480–510, and a single-byte read covers 511.
        /// </summary>
        public AvrEeprom3 ReadEeprom3()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();

            // The buffer starts zero-filled; every byte is overwritten by a read, except possibly
            // 511.
            byte[] eeprom = new byte[512];

            for (int i = 0; i < 17; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    try
                    {
                        if (i < 15)
                        {
                            // Block i starts at device address i × 32 and lands at the same index
                            // in the buffer: i = 3 reads 96–127.
                            var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, (UInt16)(i * 32), 32);
                            tmp.CopyTo(eeprom, (i * 32));
                        }
                        else if (i == 15)
                        {
                            var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, 480, 31);
                            tmp.CopyTo(eeprom, (i * 32));
                        }
                        else if (i == 16)
                        {
                            // Address 511 may be inaccessible. That one result code leaves the
                            // last byte at 0 and counts as success; any other code is rethrown to
                            // the retry handler below.
                            try
                            {
                                var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, 511, 1);
                                tmp.CopyTo(eeprom, 511);
                            }
                            catch (SpfDllException ex)
                            {
                                if (ex.ResultCode == SpfResultCode.SpfAddressNotAccessible)
                                {
                                    eeprom[511] = 0;
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    catch (SpfDllException ex)
                    {
                        // A retry reads the same block again from its start address; a failed read
                        // copies nothing into the buffer.
                        switch (ex.ResultCode)
                        {
                            case SpfResultCode.SpfServiceIsBusy:
                            case SpfResultCode.NoAnswer:
                                System.Threading.Thread.Sleep(100);
                                if (j == 4)
                                {
                                    throw new SpfCommunicationException(ex);
                                }
                                break;
                            // Reselect and login attempts also use up the five tries, so repeated
                            // loss of the controller ends in an exception on the fifth.
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            default:
                                throw new SpfCommunicationException(ex);
                        }
                        if (j == 4)
                            throw new SpfCommunicationException(ex);
                        continue;
                    }

                    // A successful read breaks out to the next block.
                    break;

                }
            }

            // Only a fully read buffer gets here, because a block that runs out of tries throws.
            return new AvrEeprom3(eeprom);
        }

        /// <summary>
        /// Layout 4 reads 16 whole blocks, 0x000–0x1FF, with no special case for the last byte.
        /// </summary>
        public AvrEeprom4 ReadEeprom4()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();

            byte[] eeprom = new byte[512];

            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    try
                    {
                        var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, (UInt16)(i * 32), 32);
                        tmp.CopyTo(eeprom, (i * 32));
                    }
                    catch (SpfDllException ex)
                    {
                        switch (ex.ResultCode)
                        {
                            case SpfResultCode.SpfServiceIsBusy:
                            case SpfResultCode.NoAnswer:
                                System.Threading.Thread.Sleep(100);
                                if (j == 4)
                                {
                                    throw new SpfCommunicationException(ex);
                                }
                                break;
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            default:
                                throw new SpfCommunicationException(ex);
                        }
                        if (j == 4)
                            throw new SpfCommunicationException(ex);
                        continue;
                    }

                    break;

                }
            }
            return new AvrEeprom4(eeprom);
        }

        /// <summary>
        /// Reads the word at 0x50; retrying and reconnecting are left to Transaction.WithRetry, not
        /// to the loop used by the block readers.
        /// </summary>
        public UInt16 ReadCapFlags4()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();

            return inverter.Transaction.WithRetry(SpfController.Ens, () =>
            {
                return spf.ReadMemory<UInt16>(SpfMemoryPage.Eeprom, (UInt16)0x0050);
            });
        }

        /// <summary>
        /// Same 16-block read as ReadEeprom4; Avr reads the EOL data only after all 16 blocks have
        /// succeeded.
        /// </summary>
        public AvrEeprom402 ReadEeprom402()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();
            var avr = ContainerProvider.Get().Resolve<Avr>();

            byte[] eeprom = new byte[512];

            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    try
                    {
                        var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, (UInt16)(i * 32), 32);
                        tmp.CopyTo(eeprom, (i * 32));
                    }
                    catch (SpfDllException ex)
                    {
                        switch (ex.ResultCode)
                        {
                            case SpfResultCode.SpfServiceIsBusy:
                            case SpfResultCode.NoAnswer:
                                System.Threading.Thread.Sleep(100);
                                if (j == 4)
                                {
                                    throw new SpfCommunicationException(ex);
                                }
                                break;
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            default:
                                throw new SpfCommunicationException(ex);
                        }
                        if (j == 4)
                            throw new SpfCommunicationException(ex);
                        continue;
                    }

                    break;

                }
            }
            return new AvrEeprom402(eeprom, avr.ReadEolData());
        }

        /// <summary>
        /// Fills exactly the 512 bytes that AvrEeprom408's packed struct expects, then pairs them
        /// with EOL data read through Avr.
        /// </summary>
        public AvrEeprom408 ReadEeprom408()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();
            var avr = ContainerProvider.Get().Resolve<Avr>();

            byte[] eeprom = new byte[512];

            // This loop repeats the other readers' loop line for line, so any change to the retry
            // policy must be made in each reader.
            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    try
                    {
                        var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, (UInt16)(i * 32), 32);
                        tmp.CopyTo(eeprom, (i * 32));
                    }
                    catch (SpfDllException ex)
                    {
                        switch (ex.ResultCode)
                        {
                            case SpfResultCode.SpfServiceIsBusy:
                            case SpfResultCode.NoAnswer:
                                System.Threading.Thread.Sleep(100);
                                if (j == 4)
                                {
                                    throw new SpfCommunicationException(ex);
                                }
                                break;
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            default:
                                throw new SpfCommunicationException(ex);
                        }
                        if (j == 4)
                            throw new SpfCommunicationException(ex);
                        continue;
                    }

                    break;

                }
            }
            // The public constructor turns these bytes into the struct and keeps the stored
            // checksum as read, so CheckEeprom can then test it.
            return new AvrEeprom408(eeprom, avr.ReadEolData());
        }

        /// <summary>
        /// Same read as ReadEeprom408, for layout 414.
        /// </summary>
        public AvrEeprom414 ReadEeprom414()
        {
            var spf = ContainerProvider.Get().Resolve<Spf>();
            var inverter = ContainerProvider.Get().Resolve<Inverter>();
            var avr = ContainerProvider.Get().Resolve<Avr>();

            byte[] eeprom = new byte[512];

            for (int i = 0; i < 16; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    try
                    {
                        var tmp = spf.ReadMemory(SpfMemoryPage.Eeprom, (UInt16)(i * 32), 32);
                        tmp.CopyTo(eeprom, (i * 32));
                    }
                    catch (SpfDllException ex)
                    {
                        switch (ex.ResultCode)
                        {
                            case SpfResultCode.SpfServiceIsBusy:
                            case SpfResultCode.NoAnswer:
                                System.Threading.Thread.Sleep(100);
                                if (j == 4)
                                {
                                    throw new SpfCommunicationException(ex);
                                }
                                break;
                            case SpfResultCode.ComPortNotOnline:
                                inverter.Select(SpfController.Ens);
                                break;
                            case SpfResultCode.SpfLoginRequired:
                                if (!inverter.Login(SpfController.Ens))
                                    throw new SpfCommunicationException("avr: no login possible");
                                break;
                            default:
                                throw new SpfCommunicationException(ex);
                        }
                        if (j == 4)
                            throw new SpfCommunicationException(ex);
                        continue;
                    }

                    break;

                }
            }
            // Paired with EOL data, as for layouts 402 and 408.
            return new AvrEeprom414(eeprom, avr.ReadEolData());
        }

        #endregion
    }
}
