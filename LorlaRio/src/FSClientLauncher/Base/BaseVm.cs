using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorlaRio.FSClientLauncher.Base
{
	public abstract class BaseVm : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sets the field and raises PropertyChanged for the calling property; false if the value was unchanged.
		/// </summary>
		protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			FirePropertyChanged(propertyName);
			return true;
		}

		protected void FirePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
