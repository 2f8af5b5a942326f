/*
 * Two disposable guards around an Spf connection: one takes it offline on disposal, the other
 * turns off automatic online and forces it online on creation, then restores automatic online on
 * disposal. Each swallows SpfDllException from these calls.
 */
using System;

namespace JalleRel.IO.Spf
{
    public class SpfAutoOffline : IDisposable
    {
        private Spf _spf;

        public SpfAutoOffline(Spf spf)
        {
            _spf = spf;
        }
        public virtual void Dispose()
        {
            try
            {
                _spf.Offline();
            }
            catch (SpfDllException)
            {
                // ignore any problems
            }
        }
    }

    public class SpfManualOnline : IDisposable
    {
        private Spf _spf;

        public SpfManualOnline(Spf spf)
        {
            _spf = spf;
            Enabled = true;
        }
        public void Dispose()
        {
            Enabled = false;
        }

        public bool Enabled
        {
            set
            {
                try
                {
                    // AutoOnline is off while manual control is enabled, and switched back on when
                    // Enabled is set to false.
                    _spf.AutoOnline(!value);
                    if (value)
                    {
                        _spf.Online();
                    }
                }
                catch (SpfDllException)
                {
                    // ignore any problems
                }
            }
        }
    }
}
