/*
 * Implements ICommand by forwarding Execute and CanExecute to delegates given at construction.
 * CanExecuteChanged subscriptions are handed to WPF's CommandManager.RequerySuggested, so bound
 * controls re-query CanExecute whenever WPF suggests a requery.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Client.Windows.Common
{
	public class RelayCommand : ICommand
	{
		#region Fields

		readonly Action<object> _execute;
		readonly Predicate<object> _canExecute;

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// With no predicate, CanExecute returns true for every parameter.
		/// </summary>
		public RelayCommand(Action<object> execute) : this (execute, null /* no execution check for this command*/)
		{
		}

		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			// A missing execute delegate is rejected at construction, so Execute never has to
			// check it.
			if (execute == null)
				throw new ArgumentNullException("execute");

			_execute = execute;
			_canExecute = canExecute;
		}
		#endregion // Constructors

		#region ICommand Members

		[DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			return _canExecute == null ? true : _canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}

		#endregion // ICommand Members
	}
}
