/*
 * Shows the required fields of a multi-factor authentication request in a popup and reports the
 * user's choice through a confirm event and a cancel event; ForceClose and the discard command
 * both take the cancel path.
 */
using System;
using System.Collections.Generic;
using MobileApp.Interfaces;
using MobileApp.Utils;
using VelrivikApi.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileApp.Page.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiFactorAuthPopup : Xamarin.Forms.ContentView, IPopupContent
	{
		private DelegateCommand _discardChangesCommand;
		private readonly VelrivikMultiFactorAuthenticationRequest _mfaRequest;

		public MultiFactorAuthPopup(VelrivikMultiFactorAuthenticationRequest mfaRequest)
		{
			// The XAML bindings resolve against this view's own properties.
			BindingContext = this;
			_mfaRequest = mfaRequest;
			InitializeComponent();

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				GridColumn.Width = new GridLength(450);
			}
		}

		public IReadOnlyCollection<VelrivikMultiFactorAuthenticationField> RequestFields => _mfaRequest?.RequiredFields;

		/// <summary>
		/// Each field reserves 300 units of height, so two fields give 600, and a null request
		/// gives 0.
		/// </summary>
		public double ListHeightRequest => (RequestFields?.Count ?? 0) * 300;

		public event EventHandler ConfirmButtonEventHandler;

		public event EventHandler CancelButtonEventHandler;

		public void ForceClose() => this.CancelButton_Clicked(this, EventArgs.Empty);

		private void ConfirmButton_Clicked(object sender, EventArgs e) => this.ConfirmButtonEventHandler?.Invoke(this, e);

		private void CancelButton_Clicked(object sender, EventArgs e) => this.CancelButtonEventHandler?.Invoke(this, e);

		/// <summary>
		/// The command is created on first access and then cached; cancel subscribers get this
		/// popup as sender but null event args.
		/// </summary>
		public DelegateCommand DiscardChangesCommand => this._discardChangesCommand ?? (this._discardChangesCommand = new DelegateCommand((() =>
		{
			this.CancelButton_Clicked(null,null);
		}),null));
	}
}
