using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace JalleRel.IO.Spf
{
    /// <summary>
    /// Handles the transaction
    /// </summary>
    public class SpfTransaction
    {
        private readonly Spf _spf;
        /// <summary>
        /// Called before every attempt to select the controller. It runs on retries too, not only
        /// on the first attempt.
        /// </summary>
        private readonly Action<SpfController> _selectAction;
        private readonly Action _noAnswerAction;
        private readonly Action<SpfController> _notOnlineAction;
        private readonly Action<SpfController> _loginRequiredAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpfTransaction"/> class
        /// </summary>
        /// <param name="spf">Spf communication handler</param>
        /// <param name="selectAction">Controller selection handler.</param>
        /// <param name="noAnswerAction">No answer handler.</param>
        /// <param name="notOnlineAction">Not online handler.</param>
        /// <param name="loginRequiredAction">Login required handler.</param>
        /// <remarks>v1.7.6.3392</remarks>
        public SpfTransaction(Spf spf, byte maxRetries, Action<SpfController> selectAction, Action noAnswerAction, Action<SpfController> notOnlineAction, Action<SpfController> loginRequiredAction)
        {
            _spf = spf;
            // MaxRetries counts total attempts. A value of 0 runs none and goes straight to the
            // failed handler with an empty list.
            MaxRetries = maxRetries;
            _selectAction = selectAction;
            _noAnswerAction = noAnswerAction;
            _notOnlineAction = notOnlineAction;
            _loginRequiredAction = loginRequiredAction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpfTransaction"/> class
        /// </summary>
        /// <param name="spf">Spf communication handler</param>
        /// <param name="selectAction">Controller selection handler.</param>
        /// <param name="noAnswerAction">No answer handler.</param>
        /// <param name="notOnlineAction">Not online handler.</param>
        /// <param name="loginRequiredAction">Login required handler.</param>
        public SpfTransaction(Spf spf, Action<SpfController> selectAction, Action noAnswerAction, Action<SpfController> notOnlineAction, Action<SpfController> loginRequiredAction)
            : this(spf, 5, selectAction, noAnswerAction, notOnlineAction, loginRequiredAction)
        {
        }

        /// <summary>
        /// Number of retries before failing
        /// </summary>
        public byte MaxRetries { get; set; }

        /// <summary>
        /// Executes the predefined function 'MaxRetries' time(s)
        /// </summary>
        /// <exception cref="SpfCommunicationException">Combination of all communication errors if max retries was reached</exception>
        public void WithRetry(SpfController controller, Action transaction)
        {
            // A void transaction is wrapped as a Func returning true so that all overloads share
            // one retry loop.
            WithRetry(controller, () =>
            {
                transaction();
                return true;
            });
        }

		/// <summary>
		/// Executes the predefined function 'MaxRetries' time(s)
		/// </summary>
		/// <param name="controller">SPF controller.</param>
		/// <param name="transaction">Transaction.</param>
		/// <param name="failedHandler">This function is called if the transaction was unsuccessful (respectively each transaction threw an exception).</param>
		public void WithRetry(SpfController controller, Action transaction, Action<IEnumerable<SpfDllException>> failedHandler)
		{
			WithRetry(controller, () =>
			{
				transaction();
				return true;
			}, e =>
			{
				failedHandler(e);
				// The return value is discarded. It exists only to satisfy the Func shape.
				return true;
			});
		}

		/// <summary>
		/// Executes the predefined function 'MaxRetries' time(s)
		/// </summary>
		/// <typeparam name="T">Transaction return type</typeparam>
		/// <exception cref="SpfCommunicationException">Combination of all communication errors if max retries was reached</exception>
		public T WithRetry<T>(SpfController controller, Func<T> transaction)
		{
			return WithRetry(controller, transaction, e =>
			{
				// With no failed handler given, running out of retries throws, carrying every
				// collected error.
				throw new SpfCommunicationException("SpfTransaction: Max retries reached", e);
			});
		}

		/// <summary>
		/// Executes the predefined function 'MaxRetries' time(s)
		/// </summary>
		/// <typeparam name="T">Type of the transaction return type.</typeparam>
		/// <param name="controller">Spf controller.</param>
		/// <param name="transaction">Transaction.</param>
		/// <param name="failedHandler">This function is called if the transaction was unsuccessful (respectively each transaction threw an exception).</param>
		public T WithRetry<T>(SpfController controller, Func<T> transaction, Func<IEnumerable<SpfDllException>, T> failedHandler)
		{
			List<SpfDllException> exceptions = new List<SpfDllException>();
			for (int i = 0; i < MaxRetries; i++)
			{
				try
				{
					// The selection call sits inside the try, so its own SpfDllException is
					// counted and handled like a transaction failure.
					_selectAction(controller);
					return transaction();
				}
				catch (SpfDllException e)
				{
					exceptions.Add(e);
					// Only these four codes trigger a recovery and a retry. Any other driver code
					// stops at once.
					switch (e.ResultCode)
					{
						case SpfResultCode.NoAnswer:
							_noAnswerAction();
							break;
						case SpfResultCode.ComPortNotOnline:
							_notOnlineAction(controller);
							break;
						case SpfResultCode.SpfLoginRequired:
							_loginRequiredAction(controller);
							break;
						// A size mismatch is retried with the same recovery as a missing answer,
						// since a reply that is too short is likely incomplete.
						case SpfResultCode.FormatDataMismatch:
							_noAnswerAction();
							break;
						default:
							// This wraps only the current error. Errors from earlier attempts are
							// dropped.
							throw new SpfCommunicationException(e);
					}
				}
			}
			// Failed
			return failedHandler(exceptions);
		}
    }
}
