/*
 * ParentData is a bindable holder for an icon and a name; each setter raises a property change
 * notification so bound views refresh.
 */
using OfflineAccessDataLayer.Database.JalrotorEntity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Controls
{
	public class ParentData : BindableObject
	{
		private ImageSource _typeIcon;
		private string _dataName;
		public ImageSource TypeIcon
		{
			get => _typeIcon;
            set 
			{
				_typeIcon = value;
				OnPropertyChanged(nameof(TypeIcon));
			}
		}

		public string DataName
        {
			get => _dataName;
            set 
			{
				_dataName = value;
				OnPropertyChanged(nameof(DataName));
			}
        }

	}

}
