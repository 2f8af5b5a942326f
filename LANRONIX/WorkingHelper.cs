/*
 * Shows a progress form during long work and updates it from any thread. Each setter stores its
 * value first, then uses a blocking Invoke on Program.MainForm so the form, which is created on
 * that thread and given this helper, can read the value through the getters. Program.MainForm must
 * exist, and disposing the helper closes the form.
 */
using System;

namespace LANRONIX
{
	internal class WorkingHelper : IDisposable
	{
		delegate void WorkingDelegate();

		private string _workingInfo = null;
		private float _workingProgress = 0f;
		private WorkingForm _workingForm = null;

		public WorkingHelper()
		{
			Program.MainForm.Invoke((WorkingDelegate)(() => _workingForm = WorkingForm.Create(this)));
		}

		public void SetWorkingInfo(string text)
		{
			_workingInfo = text;
			Program.MainForm.Invoke((WorkingDelegate)delegate()
			{
				_workingForm.UpdateInfo(); 
			});
		}

		public string GetWorkingInfo()
		{
			return _workingInfo;
		}

		public void SetWorkingProgress(float progress)
		{
			_workingProgress = progress;
			Program.MainForm.Invoke((WorkingDelegate)delegate()
			{
				_workingForm.UpdateProgress(); 
			});
		}

		public float GetWorkingProgress()
		{
			return _workingProgress;
		}

		public void Dispose()
		{
			Program.MainForm.Invoke((WorkingDelegate)delegate()
			{
				_workingForm.Dispose(); 
			});
			_workingForm = null;
		}
	}

}
