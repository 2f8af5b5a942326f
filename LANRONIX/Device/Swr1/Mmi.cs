/*
 * The MMI, the inverter's communication unit (SpfController.Kb). It reports the hardware features
 * and shows the inverter's status. While the display status is off it sends no error checking
 * commands to the inverter and stores no errors, so a parameterization leaves no entries in the
 * error memory.
 */
using JalleRel.IO.Spf;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Device.Swr1
{
	class Mmi
	{
		const byte _SPF_RAM_DISPLAY_STATUS = 0x20;
		const ushort _SPF_TABLE_HARDWARE_FEATURES = 0x0410;

		public virtual MmiHardwareFeatures ReadHardwareFeatures()
		{
			var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
			return inverter.Transaction.WithRetry(SpfController.Kb, () => (MmiHardwareFeatures)spf.ReadTable<uint>(_SPF_TABLE_HARDWARE_FEATURES));
		}

		public virtual void DisableDisplayStatus()
		{
			WriteDisplayStatus(0);
		}

		public virtual void EnableDisplayStatus()
		{
			WriteDisplayStatus(1);
		}

		private void WriteDisplayStatus(byte status)
		{
			var spf = ContainerProvider.Get().Resolve<Spf>();
			var inverter = ContainerProvider.Get().Resolve<Inverter>();
			inverter.Transaction.WithRetry(SpfController.Kb, () => spf.WriteMemory(SpfMemoryPage.Ram, _SPF_RAM_DISPLAY_STATUS, status));
		}
	}
}
