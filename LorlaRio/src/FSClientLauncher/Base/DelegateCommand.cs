using System;
using System.Windows.Input;

namespace LorlaRio.FSClientLauncher.Base
{
	public class DelegateCommand : ICommand
	{
		private readonly Action<object> execute;

		public DelegateCommand(Action<object> execute)
		{
			this.execute = execute;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => execute(parameter);
	}
}
