using System;
using System.Windows.Controls;

namespace EncryptFiles
{
	/// <summary>The first panel: drop, paste or open the files to encrypt, or a .pboxz to decrypt.</summary>
	public partial class DropPanel : UserControl
	{
		public event Action OnOpenButtonPressed;

		public DropPanel()
		{
			InitializeComponent();
		}

		private void onOpenButtonClick()
		{
			OnOpenButtonPressed?.Invoke();
		}
	}
}
