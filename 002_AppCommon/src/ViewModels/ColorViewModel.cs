using System.Windows.Media;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// View model of an RGB color that can be two way bound 
	/// to a WPF Color Picker control
	/// </summary>
	public class ColorViewModel : ObservableObject
	{
		#region Private properties
		private byte red = 0;
		private byte green = 0;
		private byte blue = 0;
		/// <summary>
		/// All channels start at zero, so a new instance is fully transparent black until Alpha is
		/// set.
		/// </summary>
		private byte alpha = 0;
		#endregion

		#region Public properties
		public byte Red
		{
			get { return red; }
			set
			{
				// Notifying only on a real change keeps two-way bindings from echoing the same
				// value back and forth.
				if (value != red)
				{
					red = value;
					SignalPropertyChanged("Red");
				}
			}
		}

		public byte Green
		{
			get { return green; }
			set
			{
				if (value != green)
				{
					green = value;
					SignalPropertyChanged("Green");
				}
			}
		}

		public byte Blue
		{
			get { return blue; }
			set
			{
				if (value != blue)
				{
					blue = value;
					SignalPropertyChanged("Blue");
				}
			}
		}

		public byte Alpha
		{
			get { return alpha; }
			set
			{
				if (value != alpha)
				{
					alpha = value;
					SignalPropertyChanged("Alpha");
				}
			}
		}
		#endregion
	}
}
