/*
 * Adds change notification for Percent: NotifyPropertyChange raises PropertyChanged with the given
 * name when there are subscribers.
 */
using System.ComponentModel;

namespace ConvertAudio {
	public partial class SingleConvertProgressItem : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChange( string propertyName ) {
			if( PropertyChanged != null)
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}
}
