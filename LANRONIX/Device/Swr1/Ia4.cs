/*
 * Reads an inverter's identity, software version and power class over the Spf service protocol,
 * and sets or clears one bit of its function-flag byte. Every method resolves the Spf and Inverter
 * instances from the container on each call and runs its protocol work inside
 * inverter.Transaction.WithRetry, so the class keeps no connection state of its own. Connect and
 * Disconnect each send one raw message, and EnablePf uses ReadEvuFunctionFlags and
 * WriteEvuFunctionFlags as a read-modify-write pair. Table errors that mean the data is absent
 * become NotSupportedException or a fallback to an older EEPROM layout.
 */
using System;
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
	internal class Ia4
	{
		private const byte _SPF_TABLE_EOLDATA = 2;
		private const byte _SPF_TABLE_VERSIONS = 7;
		private const byte _SPF_TABLE_CONTROLS = 75;
		private const ushort _SPF_TABLE_ERRORSTATE = 1025;
		private const byte _SPF_EEPROM_OLDEOLDATA = 32;
		private const ushort _SPF_EEPROM_EVU_FUNCTION_FLAGS = 765;
		/// <summary>
		/// Reads the single flag byte at EEPROM address 765 and casts it to the flags enum, keeping
		/// all eight bits whether the enum names them or not.
		/// </summary>
		public virtual Ia4EvuFunctionFlags ReadEvuFunctionFlags()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Strg, () => (Ia4EvuFunctionFlags)spf.ReadMemory<byte>(SpfMemoryPage.Eeprom, _SPF_EEPROM_EVU_FUNCTION_FLAGS));
		}

		private void WriteEvuFunctionFlags(Ia4EvuFunctionFlags flags)
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			inverter.Transaction.WithRetry(SpfController.Strg, delegate
			{
				spf.WriteMemory(SpfMemoryPage.Eeprom, _SPF_EEPROM_EVU_FUNCTION_FLAGS, (byte)flags);
			});
		}

		/// <summary>
		/// Reads the ushort at entry 1 of table 7. A device without that table gives
		/// NotSupportedException, and any other protocol error is rethrown unchanged.
		/// </summary>
		public ushort ReadSoftwareVersion()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Strg, delegate
			{
				try
				{
					return spf.ReadTable<ushort>(_SPF_TABLE_VERSIONS, (byte)1);
				}
				catch (SpfDllException ex)
				{
					if (ex.ResultCode == SpfResultCode.SpfInvalidRequest)
					{
						throw new NotSupportedException();
					}
					throw;
				}
			});
		}

		/// <summary>
		/// Takes the article number from the end-of-line record in table 2. If the device reports
		/// that table as missing or invalid, the number comes from the older record layout at
		/// EEPROM address 32 instead, and other errors propagate.
		/// </summary>
		public virtual uint ReadArticleNo()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Strg, delegate
			{
				try
				{
					return spf.ReadTable<EolData>(_SPF_TABLE_EOLDATA, (byte)1).GetArticleNo();
				}
				catch (SpfDllException ex)
				{
					if (ex.ResultCode == SpfResultCode.SpfInvalidRequest || ex.ResultCode == SpfResultCode.SpfMsgCannotBeProcessed)
					{
						return spf.ReadMemory<OldEolData>(SpfMemoryPage.Eeprom, _SPF_EEPROM_OLDEOLDATA).GetArticleNo();
					}
					throw;
				}
			});
		}

		/// <summary>
		/// Uses the same two-layout lookup as ReadArticleNo but returns the serial number.
		/// </summary>
		public virtual SerialNo ReadSerialNo()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Strg, delegate
			{
				try
				{
					return spf.ReadTable<EolData>(_SPF_TABLE_EOLDATA, (byte)1).GetSerialNo();
				}
				catch (SpfDllException ex)
				{
					if (ex.ResultCode == SpfResultCode.SpfInvalidRequest || ex.ResultCode == SpfResultCode.SpfMsgCannotBeProcessed)
					{
						return spf.ReadMemory<OldEolData>(SpfMemoryPage.Eeprom, _SPF_EEPROM_OLDEOLDATA).GetSerialNo();
					}
					throw;
				}
			});
		}

		/// <summary>
		/// Does a read-modify-write of bit 0 of the flag byte and writes the other seven bits back
		/// as they were read. For example, a stored 0x06 becomes 0x07 on enable, and 0x07 becomes
		/// 0x06 on disable.
		/// </summary>
		public virtual void EnablePf(bool enable = true)
		{
			Ia4EvuFunctionFlags flags = ReadEvuFunctionFlags();
			if (enable)
			{
				flags |= Ia4EvuFunctionFlags.MvPf;
			}
			else
			{
				flags &= ~Ia4EvuFunctionFlags.MvPf;
			}
			WriteEvuFunctionFlags(flags);
		}

		public virtual bool IsPfEnabled()
		{
			return ReadEvuFunctionFlags().HasFlag(Ia4EvuFunctionFlags.MvPf);
		}

		public virtual ushort ReadPowerId()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry<ushort>(SpfController.Strg, delegate
			{
				try
				{
					ushort powerId = spf.ReadTable<ushort>(_SPF_TABLE_VERSIONS, (byte)4);
					// Zero and 0xFFFF are treated as an unset power ID, so the article number
					// decides instead. An article number that is in neither list falls through,
					// and the raw 0 or 65535 is returned.
					if (powerId == 0 || powerId == ushort.MaxValue)
					{
						// ReadArticleNo runs its own WithRetry inside this delegate.
						uint articleNo = ReadArticleNo();
						switch (articleNo)
						{
						case 0x10007266u:
						case 0x10007267u:
						case 0x10007268u:
						case 0x10007269u:
						case 0x10017250u:
						case 0x10017251u:
						case 0x10018093u:
						case 0x10018094u:
						case 0x10020709u:
						case 0x10020710u:
						case 0x10020929u:
						case 0x10020930u:
							return 10100;
						case 0x10006901u:
						case 0x10006903u:
						case 0x10006911u:
						case 0x10006913u:
						case 0x10017252u:
						case 0x10017253u:
						case 0x10018095u:
						case 0x10018096u:
						case 0x10020711u:
						case 0x10020712u:
						case 0x10020931u:
						case 0x10020932u:
							return 8300;
						}
					}
					return powerId;
				}
				catch (SpfDllException ex)
				{
					if (ex.ResultCode == SpfResultCode.SpfInvalidRequest)
					{
						throw new NotSupportedException();
					}
					throw;
				}
			});
		}

		/// <summary>
		/// Sends a four-byte command-3 message whose last byte is 1, while Disconnect sends the
		/// same message with 0. Success means the first reply byte is 1, and an empty reply makes
		/// reply[0] throw IndexOutOfRangeException.
		/// </summary>
		public virtual bool Connect()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Strg, delegate
			{
				SpfMsg spfMsg = new SpfMsg(4);
				spfMsg.Command = 3;
				spfMsg[0] = _SPF_TABLE_CONTROLS;
				spfMsg[1] = 187;
				spfMsg[2] = 2;
				spfMsg[3] = 1;
				spf.TransmitMessage(spfMsg, out SpfMsg replyMsg);
				byte[] reply = new byte[replyMsg.Length];
				replyMsg.CopyTo(reply, 0);
				return reply[0] == 1;
			});
		}

		public virtual bool Disconnect()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Strg, delegate
			{
				SpfMsg spfMsg = new SpfMsg(4);
				spfMsg.Command = 3;
				spfMsg[0] = _SPF_TABLE_CONTROLS;
				spfMsg[1] = 187;
				spfMsg[2] = 2;
				spfMsg[3] = 0;
				spf.TransmitMessage(spfMsg, out SpfMsg replyMsg);
				byte[] reply = new byte[replyMsg.Length];
				replyMsg.CopyTo(reply, 0);
				return reply[0] == 1;
			});
		}

		/// <summary>
		/// Sends command 7 with the payload 4, 1, 0, 0, and reports success only when the reply
		/// starts with the same 4 and 1 that were sent.
		/// </summary>
		public virtual bool ResetErrorState()
		{
			Spf spf = ContainerProvider.Get().Resolve<Spf>();
			Inverter inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Strg, delegate
			{
				SpfMsg spfMsg = new SpfMsg(4);
				spfMsg.Command = 7;
				spfMsg[0] = 4;
				spfMsg[1] = 1;
				spfMsg[2] = 0;
				spfMsg[3] = 0;
				spf.TransmitMessage(spfMsg, out SpfMsg replyMsg);
				byte[] reply = new byte[replyMsg.Length];
				replyMsg.CopyTo(reply, 0);
				return reply[0] == 4 && reply[1] == 1;
			});
		}
	}
}
