/*
 * Bindable wrapper around a change-password authentication step. The new password lives in the
 * wrapped object and its repetition lives here. Every edit reruns CheckForError, which sets a
 * resource-key error and tells the owner through a callback whether the step can proceed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VelrivikApi.Internals.AuthFlow.Data;

namespace MobileApp.Utils.BindingObjects.Login
{
	public class BindableChangePasswordAuthentication : FillableAuthentication, INotifyPropertyChanged
	{
		public readonly FillableChangePasswordAuthentication FillableChangePasswordAuthentication;
		private readonly Action<bool> _setCanProceedAction;
		private string? _newPasswordRepetition;
		private string? _validationError;

		public string? NewPassword
		{
			get => FillableChangePasswordAuthentication.NewPassword;
			set
			{
				FillableChangePasswordAuthentication.NewPassword = value;
				OnPropertyChanged(nameof(NewPassword));
				CheckForError();
			}
		}
		public string? NewPasswordRepetition
		{
			get => _newPasswordRepetition;
			set
			{
				_newPasswordRepetition = value;
				OnPropertyChanged(nameof(NewPasswordRepetition));
				CheckForError();
			}
		}
		public string? ValidationError
		{
			get => _validationError;
			set
			{
				_validationError = value;
				OnPropertyChanged(nameof(ValidationError));
			}
		}
		/// <summary>
		/// Stored only; nothing in this class reads them.
		/// </summary>
		public int QualityLevel1 { get; set; }
		public int QualityLevel2 { get; set; }

		public BindableChangePasswordAuthentication(FillableChangePasswordAuthentication fillableChangePasswordAuthentication, Action<bool> setCanProceedAction)
		{
			_setCanProceedAction = setCanProceedAction;
			FillableChangePasswordAuthentication = fillableChangePasswordAuthentication;
			CheckForError();
		}

		/// <summary>
		/// Checks run in order and only the first failure is reported: the wrapped object's policy
		/// check, then an empty or whitespace password, then a mismatch with the repetition. The
		/// callback is invoked on every check, including the one in the constructor.
		/// </summary>
		public void CheckForError()
		{
			ValidationError = null;

			if (!FillableChangePasswordAuthentication.CheckPolicy().IsValid)
			{
				ValidationError = "PolicyCheckTitle";
			}
			else if (string.IsNullOrWhiteSpace(NewPassword))
			{
				ValidationError = "PasswordMustNotBeEmpty";
			}
			else if (NewPassword != NewPasswordRepetition)
			{
				ValidationError = "PasswordDiffersConfirmation";
			}

			bool canProceed = ValidationError == null;
			_setCanProceedAction.Invoke(canProceed);
		}

		public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
	}
}
