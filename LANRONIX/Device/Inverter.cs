/*
 * The inverter on the service bus. It opens the link the connection page chose, addresses one of
 * its controllers by bus address and controller number, and logs in to it with the password from
 * the settings that fits the controller. Transaction runs the device classes' protocol work with
 * retries: no answer waits, a lost selection selects the controller again, and a required login
 * logs in before the next try.
 */
using System;
using System.Threading;
using JalleRel.IO.Spf;
using LANRONIX.Device.Swr1;
using LANRONIX.Wizard;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Device
{
	class Inverter
	{
		// The port, where one is needed, is given with the host name ("localhost:2222").
		const uint _TCP_PORT = 0;
		const int _SERIAL_BAUD_RATE = 19200;
		const int _TIME_OUT = 1000;

		private readonly Spf _spf;
		private byte _busAddress;

		public Inverter()
		{
			_spf = ContainerProvider.Get().Resolve<Spf>();
			Transaction = new SpfTransaction(_spf, Select, () => Thread.Sleep(100), Select, controller => Login(controller));
		}

		public SpfTransaction Transaction { get; private set; }

		/// <summary>
		/// A central inverter (with a ZWR) has no IA4 and no AVR; the container refuses both then.
		/// </summary>
		public bool IsCentralInverter { get; private set; }

		public void OpenTcp(string hostName, byte busAddress)
		{
			Open(() => _spf.SetTcpIp(hostName, _TCP_PORT, _TIME_OUT), busAddress);
		}

		public void OpenSerial(byte comPort, byte busAddress)
		{
			Open(() => _spf.SetComPort(comPort, _SERIAL_BAUD_RATE, _TIME_OUT), busAddress);
		}

		private void Open(Action setPort, byte busAddress)
		{
			try
			{
				setPort();
				_spf.AutoOnline(true);
			}
			catch (SpfDllException ex)
			{
				throw new SpfCommunicationException(ex);
			}
			_busAddress = busAddress;
			IsCentralInverter = ContainerProvider.Get().Resolve<Mmi>().ReadHardwareFeatures().HasFlag(MmiHardwareFeatures.Zwr);
		}

		public void Select(SpfController controller)
		{
			_spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { _busAddress, (byte)controller });
		}

		/// <summary>
		/// The AVR takes the ENS password, the other controllers the utility's password for the
		/// chosen grid level.
		/// </summary>
		public bool Login(SpfController controller)
		{
			var settings = ContainerProvider.Get().Resolve<Settings>();
			string password = settings.EnsPassword;
			if (controller != SpfController.Ens)
			{
				password = ContainerProvider.Get().Resolve<WizardLogic>().Data.Grid == Grid.LowVoltage ? settings.EvuLvPassword : settings.EvuPassword;
			}
			try
			{
				Select(controller);
				_spf.Login(password);
				return true;
			}
			catch (SpfDllException)
			{
				return false;
			}
		}

		/// <summary>
		/// A login without a password leaves the controller's login level.
		/// </summary>
		public void Logout(SpfController controller)
		{
			Transaction.WithRetry(controller, () => _spf.Login(null));
		}
	}
}
