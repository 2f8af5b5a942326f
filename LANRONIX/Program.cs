/*
 * Starts the wizard application. It hooks global crash and exit handlers, loads the settings and
 * applies a fixed German culture to the thread and to each resource class. It then fills a
 * LightCore container with singletons and runs the main form. Both crash handlers log the
 * exception chain through WriteErrorLog to the desktop, show a localized message, save the
 * settings and exit; a normal exit also saves the settings. The container must be published before
 * the main form is created, because the handlers resolve Settings from it.
 */
using JalleRel.IO.Spf;
using LANRONIX.Device;
using LANRONIX.Device.Swr1;
using LANRONIX.Tools;
using LANRONIX.Wizard;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using LightCore;
using LightCore.Lifecycle;

using Evravan.Industrie.LightCore;

namespace LANRONIX
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung. 
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.DoEvents();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            Application.ThreadException += ApplicationThreadException;
            Application.ApplicationExit += ApplicationApplicationExit;

            // Get settings
            Settings settings = Settings.Load();
            // Whatever language was stored is replaced by de-DE and written back to the settings
            // on every start.
            settings.Language = "de-DE";
            settings.Save();

            // Create culture info
            CultureInfo culture;
            try 
	        {	        
                culture = new CultureInfo(settings.Language);
	        }
	        catch (ArgumentException)
	        {
                // An unrecognized culture name throws ArgumentException, and en-GB is used
                // instead.
                culture = new CultureInfo("en-GB");    
	        }

            // Set the culture info
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // Each strongly typed resource class keeps its own culture, so all of them get the
            // same one; a class left at null would look strings up by the thread's UI culture.
            Localization.Culture = culture;
            DoWorkLocalization.Culture = culture;

            UpdateReportLocalization.Culture = culture;

            // Initialize the container
            var builder = new ContainerBuilder();
            // Every registration defaults to a singleton lifecycle, so one Settings, WizardLogic,
            // Inverter and so on is shared for the whole run.
            builder.DefaultControlledBy<SingletonLifecycle>();

            builder.Register<Settings>(settings);
            builder.Register<WizardLogic>();
            builder.Register<DoWork>();

            // These two instances are created once and returned by the factories below, so every
            // resolve yields the same object.
            Ia4 ia4 = new Ia4();
            Avr avr = new Avr();

            builder.Register<Spf>();
            builder.Register<Inverter>();
            builder.Register<Mmi>();
            // The factory resolves the Inverter on each request; for a central inverter it throws
            // NotSupportedException instead of returning an instance, and the Avr factory does the
            // same.
            builder.Register<Ia4>((c) =>
            {
                if (!c.Resolve<Inverter>().IsCentralInverter)
                {
                    return ia4;
                }
                throw new NotSupportedException();
            });
            builder.Register<Avr>((c) =>
            {
                if (!c.Resolve<Inverter>().IsCentralInverter)
                {
                    return avr;
                }
                throw new NotSupportedException();
            });
            builder.Register<AvrEepromHelper>();

            // The container is published globally before the form is created, because ProtocolStep
            // and the exception and exit handlers obtain Settings through ContainerProvider.Get().
            ContainerProvider.Set(builder.Build());
            MainForm = new MainForm();
            Application.Run(MainForm);
        }

        /// <summary>
        /// Builds the path CommonDocuments\CompanyName\ProductName and creates the folder on first
        /// access, so callers can write into it at once.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                string path = Path.Combine(
                    NativeMethods.GetSpecialFolder(NativeMethods.SpecialFolders.CommonDocuments),
                    Application.CompanyName, Application.ProductName);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        public static MainForm MainForm { get; private set; }

        /// <summary>
        /// Writes an internal program/fatal error to a temporary file log
        /// </summary>
        /// <param name="ex">Exception object</param>
        /// <param name="folder">logging folder. If null GetTempPath is used</param>
        internal static void WriteErrorLog(Exception ex, string folder = null)
        {
            // A null exception is replaced by an empty one, so an entry is still written.
            if (ex == null)
            {
                ex = new Exception();
            }

            if (folder == null)
            {
                folder = Path.GetTempPath();   
            }

            // Recursion comes first: the DLL exceptions of an SpfCommunicationException, then the
            // inner exception. The causes therefore appear before the outer exception; for A
            // wrapping B wrapping C, the entries are C, B, A.
            if (ex is SpfCommunicationException)
            {
                var scex = (SpfCommunicationException)ex;
                // Extract all inner dll exceptions
                foreach (var dllException in scex.SpfDllExceptions)
                {
                    WriteErrorLog(dllException, folder);
                }
            }

            if (ex.InnerException != null)
            {
                WriteErrorLog(ex.InnerException, folder);
            }

            ExceptionInformation ei = new ExceptionInformation(ex);

            try
            {
                // Appends to ProductName.log in UTF-8: a line with the timestamp and message, then
                // the ExceptionInformation text, then a blank line.
                var path = Path.Combine(folder, Application.ProductName + ".log");

                using (var stream = new StreamWriter(path, true, System.Text.Encoding.UTF8))
                {
                    stream.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "[{0:yyyy-MM-dd HH:mm:ss.fff}] {1}", DateTime.Now, ex.Message));

                    stream.WriteLine(ei.ToString());

                    stream.WriteLine("");
                    stream.Flush();
                }
            }
            catch (Exception)
            {
                // No need to handle
            }
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Crash logs go to the desktop instead of the temp folder; if the object is not an
            // Exception, the message text is left empty.
            Program.WriteErrorLog(e.ExceptionObject as Exception, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            MessageBoxEx.Show(MainForm, string.Format(CultureInfo.CurrentCulture, Localization.ProgramUnknownException,
                e.ExceptionObject is Exception ? (e.ExceptionObject as Exception).Message : ""), Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Settings are saved before Application.Exit, so they persist after a crash.
            ContainerProvider.Get().Resolve<Settings>().Save();
            Application.Exit();
        }

        internal static void ApplicationThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Program.WriteErrorLog(e.Exception, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            MessageBoxEx.Show(MainForm, string.Format(CultureInfo.CurrentCulture, Localization.ProgramUnknownException, e.Exception.Message),
                Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Error);

            ContainerProvider.Get().Resolve<Settings>().Save();
            Application.Exit();
        }

        internal static void ApplicationApplicationExit(object sender, EventArgs e)
        {
            ContainerProvider.Get().Resolve<Settings>().Save();
        }
    }
}
