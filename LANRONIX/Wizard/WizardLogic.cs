/*
 * Drives the wizard. WizardData carries what the steps gather and the report needs. WizardLogic
 * holds the fixed sequence of six steps and a one-based cursor into it.
 * WizardLogicStepValidateThread runs a step's Validate on a worker thread and passes the outcome
 * to a callback. WizardLogic resolves Settings from the LightCore container, so Settings must be
 * registered before the first wizard is created.
 */
using System;
using System.Collections.Generic;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.Tools;
using LANRONIX.Wizard.Steps;
using Evravan.Industrie.LightCore;

namespace LANRONIX.Wizard
{

	class WizardData
	{
		/// <summary>
		/// Netzbetreiber
		/// </summary>
		public Grid Grid { get; set; }

		/// <summary>
		/// Update-Lösung
		/// </summary>
		public UpdateSolution Solution { get; set; }

		/// <summary>
		/// Neue Obergrenze für Netzfrequenz
		/// </summary>
		public decimal NewFrequency { get; set; }

		/// <summary>
		/// Fehlermeldung bei negativer Leistungsanpassung über cos(phi) aktiv/inaktiv
		/// </summary>
		public bool Ia4IsPfEnabled { get; set; }

		/// <summary>
		/// Nennleistung der DEL
		/// </summary>
		public int Ia4PowerId { get; set; }        

		/// <summary>
		/// Version
		/// </summary>
		public ushort Ia4Version { get; set; }

		/// <summary>
		/// EvuFunctionFlags (<see cref="Ia4EvuFunctionFlags"/>)
		/// </summary>
		public Ia4EvuFunctionFlags Ia4EvuFunctionFlags { get; set; }

		public bool IsAvrAvailable { get; set; }

		/// <summary>
		/// CountryCodeFlags (<see cref="AvrCountryCode"/>)
		/// </summary>
		public AvrCountryCode AvrCountryCode { get; set; }

		/// <summary>
		/// Die Version der Landesschutzeinstellungen
		/// </summary>
		public byte AvrCountryVersion { get; set; }

		/// <summary>
		/// Settings-Container (<see cref="AvrEepromX"/>). Normalerweise ein von AvrEepromX abgeleiteter Typ, der ausgliest, was Avr-Klasse empfiehlt
		/// </summary>
		public AvrEepromX AvrEepromCurrent { get; set; }

		/// <summary>
		/// Letzter Settings-Container (<see cref="AvrEepromX"/>). Normalerweise ein von AvrEepromX abgeleiteter Typ, der den Stand im Flash abbildet
		/// </summary>
		public AvrEepromX AvrEepromOld { get; set; }

		/// <summary>
		/// MemoryLayout (<see cref="AvrMemoryLayout"/>)
		/// </summary>
		public AvrMemoryLayout AvrMemLayout { get; set; }

		/// <summary>
		/// FunctionFlags (<see cref="AvrFunctionFlags"/>)
		/// </summary>
		public AvrFunctionFlags AvrFunctionFlags { get; set; }

		/// <summary>
		/// Seriennummer des WR
		/// </summary>
		public SerialNo SerialNo { get; set; }

		/// <summary>
		/// Artikelnummer des WR
		/// </summary>
		public uint ArticleNo { get; set; }

		/// <summary>
		/// Name des WR im Netzwerk (IP-Adresse, COM-Name)
		/// </summary>
		public string InverterName { get; set; }


		public UtilityAddress AddressUtility { get; set; }

		public FitterAddress AddressFitter { get; set; }

		public StationAddress AddressStation { get; set; }

		/// <summary>
		/// Clears only the grid, solution, frequency, inverter name, power ID and AVR values. The
		/// Ia4 flags and version, IsAvrAvailable, SerialNo, ArticleNo and the three addresses keep
		/// their previous values.
		/// </summary>
		public void Reset()
		{
			Grid = Grid.Undefined;
			Solution = UpdateSolution.Undefined;
			NewFrequency = 0m;
			InverterName = string.Empty;
			Ia4PowerId = 0;
			AvrCountryCode = AvrCountryCode.Unknown;
			AvrCountryVersion = 0;
			AvrEepromCurrent = null;
			AvrEepromOld = null;
			AvrMemLayout = AvrMemoryLayout.Layout0;
			AvrFunctionFlags = AvrFunctionFlags.None;
		}
	}

	class WizardLogic
	{
		#region private members

		readonly WizardData _data = new WizardData();

		List<WizardLogicStep> _steps;
		/// <summary>
		/// One-based: 1 is the disclaimer step and 6 is the last step, and CurrentStep subtracts
		/// one to index the list.
		/// </summary>
		int _currentStepNumber = 1;

		#endregion

		#region construction

		public WizardLogic()
		{
			// an dieser Stelle wird hereinkompiliert, welche Schritte in welcher Reihenfolge hintereinander ausgeführt werden
			_steps = new List<WizardLogicStep>
			{
				new DisclaimerStep(this),
				new ConnectionStep(this),
				new DataStep(this),
				new UpdateStep(this),
				new ProtocolStep(this),
				new LastStep(this)
			};

			Recovery = false;

			Data.Reset();
			// Addresses are copied from Settings only here. Restart does not copy them again, so
			// whatever Data holds at that point carries into the next run.
			var settings = ContainerProvider.Get().Resolve<Settings>();
			Data.AddressFitter = settings.FitterAddress;
			Data.AddressUtility = settings.UtilityAddress;
			Data.AddressStation = settings.StationAddress;
		}

		#endregion

		#region public members

		public WizardData Data
		{
			get { return _data; }
		}

		#endregion

		#region public functions

		public WizardLogicStep CurrentStep
		{
			get { return _steps[_currentStepNumber - 1]; }
		}

		[System.Diagnostics.Contracts.ContractInvariantMethod]
		void ObjectInvariant()
		{

		}

		/// <summary>
		/// There is no lower bound. Calling this on the first step makes _currentStepNumber 0, and
		/// CurrentStep then throws, so callers must not go back from step 1.
		/// </summary>
		public void GotoPrevious()
		{
			_currentStepNumber--;
		}

		public bool GotoNext()
		{
			// For example, with six steps, 5 moves to 6 and returns true, while at 6 the cursor
			// stays and the method returns false.
			if (_currentStepNumber < _steps.Count)
			{
				_currentStepNumber++;
				return true;
			}
			return false;
		}

		public void GotoLast()
		{
			// Points CurrentStep at LastStep and skips any steps in between.
			_currentStepNumber = _steps.Count;
		}

		public void Restart()
		{
			// Creates fresh step objects, so no state held by the old steps survives a restart.
			Action resetAction = () =>
				{
					_steps = new List<WizardLogicStep>
					{
						new DisclaimerStep(this),
						new ConnectionStep(this),
						new DataStep(this),
						new UpdateStep(this),
						new ProtocolStep(this),
						new LastStep(this)
					};
					Recovery = false;

					_currentStepNumber = 1;
					Data.Reset();
				};

			// Invoke runs the reset on the main form's UI thread and blocks until it is done, so
			// Restart can be called from a worker thread. Without a main form the reset runs
			// directly.
			if (Program.MainForm != null)
				Program.MainForm.Invoke(resetAction);
			else
				resetAction();


		}

		#endregion

		#region public properties

		public bool Recovery { get; set; }

		#endregion
	}

	class WizardLogicStepValidateThread
	{
		#region construction

		public WizardLogicStepValidateThread(WizardLogicStep step, Action<bool> callback)
		{
			_step = step;
			_callback = callback;
		}

		#endregion

		#region public functions

		public void ThreadProc()
		{
			bool result = false;
			try
			{
				result = _step.Validate();
			}
			finally
			{
				// The finally block makes the callback fire, with false, even when Validate
				// throws, and the exception still leaves ThreadProc afterwards. The callback runs
				// on the worker thread, not on the UI thread.
				if (_callback != null)
					_callback(result);
			}
		}

		#endregion

		#region private members

		readonly Action<bool> _callback;
		readonly WizardLogicStep _step;

		#endregion
	}
}
