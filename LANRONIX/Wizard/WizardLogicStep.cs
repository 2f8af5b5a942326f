/*
 * Base class for the logic of one wizard step. It holds the enable state of the Next, Previous and
 * Cancel buttons and the caption of the Next button, and raises a separate event for each change
 * so the hosting wizard can refresh its buttons. Derived steps set these values through protected
 * setters, supply their panel and implement Validate. OnEnter and OnLeave bracket the time a step
 * is shown, and ValidateAsync runs the check on its own thread and hands the outcome to a
 * callback.
 */
using System;
using System.Threading;

namespace LANRONIX.Wizard
{
    /// <summary>
    /// Basisklasse für die Logik eines Wizard-Schritts.
    /// </summary>
    internal abstract class WizardLogicStep
    {
        /// <summary>
        /// Zeigt an, ob der "Weiter"-Schalter aktiviert werden kann.
        /// </summary>
        private bool _allowNext;

        /// <summary>
        /// Raised whenever TitleNext is set, and also on every OnEnter, so a host can read the
        /// caption again when the step becomes current.
        /// </summary>
        public event EventHandler TitleNextChanged;

        /// <summary>
        /// Raised on every assignment to AllowNext, even when the value is unchanged, so handlers
        /// should read AllowNext again.
        /// </summary>
        public event EventHandler AllowNextChanged;

        public event EventHandler AllowPreviousChanged;

        public event EventHandler AllowCancelChanged;

        /// <summary>
        /// Enter and Leave are raised only by OnEnter and OnLeave.
        /// </summary>
        public event EventHandler Enter;

        public event EventHandler Leave;

        /// <summary>
        /// Titel des "Weiter"-Schalters des Wizards.
        /// </summary>
        private string _titleNext = Localization.WizardLogicStepButtonNext;

        /// <summary>
        /// Zeigt an, ob der "Zurück"-Schalter aktiviert werden kann.
        /// </summary>
        private bool _allowPrevious = true;

        /// <summary>
        /// Zeigt an, ob der "Abbrechen"-Schalter aktiviert werden kann.
        /// </summary>
        private bool _allowCancel = true;

        /// <summary>
        /// Erstellt einen neuen Wizard-Logik-Schritt.
        /// </summary>
        protected WizardLogicStep(WizardLogic logic)
        {
            WizardLogic = logic;
        }

        /// <summary>
        /// Liefert die Referenz auf die übergeordnete Logikinstanz.
        /// </summary>
        protected WizardLogic WizardLogic { get; private set; }

        #region Events

        /// <summary>
        /// Löst das <see cref="TitleNextChanged"/> Ereignis aus.
        /// </summary>
        protected void OnTitleNextChanged()
        {
            // Passes this step as the sender, so a host that listens to several steps can tell
            // which one changed.
            if (TitleNextChanged != null)
                TitleNextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Löst das <see cref="AllowNextChanged"/> Ereignis aus.
        /// </summary>
        protected void OnAllowNextChanged()
        {
            if (AllowNextChanged != null)
                AllowNextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Löst das <see cref="AllowPreviousChanged"/> Ereignis aus.
        /// </summary>
        protected void OnAllowPreviousChanged()
        {
            if (AllowPreviousChanged != null)
                AllowPreviousChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Löst das <see cref="AllowCancelChanged"/> Ereignis aus.
        /// </summary>
        protected void OnAllowCancelChanged()
        {
            if (AllowCancelChanged != null)
                AllowCancelChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Liefert die Oberfläche zu diesem Logikschritt.
        /// </summary>
        public WizardPanel Panel { get; protected set; }

        /// <summary>
        /// Liefert einen Wert, welcher angibt, ob der "Weiter"-Schalter aktiviert ist.
        /// </summary>
        public bool AllowNext
        {
            get { return _allowNext; }
            // The setter stores the value before it raises the event, so the getter already
            // returns the new value inside the handler.
            protected set
            {
                _allowNext = value;
                OnAllowNextChanged();
            }
        }

        /// <summary>
        /// Liefert einen Wert, welcher angibt, ob der "Zurück"-Schalter aktiviert ist.
        /// </summary>
        public bool AllowPrevious
        {
            get { return _allowPrevious; }
            protected set
            {
                _allowPrevious = value;
                OnAllowPreviousChanged();
            }
        }

        /// <summary>
        /// Liefert einen Wert, welcher angibt, ob der "Abbrechen"-Schalter aktiviert ist.
        /// </summary>
        public bool AllowCancel
        {
            get { return _allowCancel; }
            protected set
            {
                _allowCancel = value;
                OnAllowCancelChanged();
            }
        }

        /// <summary>
        /// Liefert den Titel des "Weiter"-Schalters.
        /// </summary>
        public string TitleNext
        {
            get { return _titleNext; }
            protected set
            {
                _titleNext = value;
                OnTitleNextChanged();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prüft die in diesem Schritt eingegebenen Daten asynchron.
        /// </summary>
        /// <param name="callback">
        /// Methode, die nach Validierung aufgerufen wird.
        /// </param>
        public void ValidateAsync(Action<bool> callback)
        {
            // The worker object carries this step and the callback over to the new thread.
            WizardLogicStepValidateThread worker = new WizardLogicStepValidateThread(this, callback);

            // Thread starten

            Thread thread = new Thread(worker.ThreadProc);
            // Naming the thread after the concrete step type tells the validation threads of
            // different steps apart in a debugger.
            thread.Name = string.Format("Validate-Thread [{0}]", GetType().Name);
            // As a background thread, it does not keep the process alive if the wizard closes
            // while validation is still running.
            thread.IsBackground = true;
            // Copies the caller's culture and UI culture, because on this framework a new thread
            // does not inherit them; localized texts and number formats then match the user
            // interface.
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.Start();
        }

        /// <summary>
        /// Überprüft die in diesem Schritt eingegebenen Daten.
        /// </summary>
        public abstract bool Validate();

        /// <summary>
        /// Solldie Oberfläche des Schritts zum Wizard hinzugefügt werden.
        /// </summary>
        public virtual void OnEnter()
        {
            // Copying the delegate to a local keeps the null check and the call on the same list,
            // even if a handler is removed in between.
            EventHandler handler = Enter;

            if (handler != null)
                handler(this, EventArgs.Empty);

            // Announces the current caption again even if it has not changed, because the host may
            // still be showing the caption of the previous step.
            OnTitleNextChanged();
        }

        /// <summary>
        /// Soll die Oberfläche des Schritts aus dem Wizard entfernt werden.
        /// </summary>
        public void OnLeave()
        {
            // Unlike OnEnter, this method is not virtual and raises no caption event.
            EventHandler handler = Leave;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
