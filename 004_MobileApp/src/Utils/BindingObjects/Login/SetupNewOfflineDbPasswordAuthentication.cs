/*
 * Step for choosing a new offline database password. Edits to NewPassword or its repetition rerun
 * CheckForError, which sets ValidationError to a resource key and reports to the owner through a
 * callback whether the step can proceed. Quality is set from outside and gates acceptance at a
 * score of 20. Four lazily created commands toggle whether each password field is shown in clear
 * text.
 */
namespace MobileApp.Utils.BindingObjects.Login
{
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using Annotations;
	using Interfaces;
	using VelrivikApi.Internals.AuthFlow.Data;
	using Resources;

	public class SetupNewOfflineDbPasswordAuthentication : FillableAuthentication, ISetupNewPasswordAuthentication, INotifyPropertyChanged
	{
		private readonly Action<bool> _setCanProceedAction;
		private int _quality;
		private string _newPassword = "";
		private string _newPasswordRepetition = "";
		private bool _newPasswordShown;
		private bool _newPasswordRepetitionShown;
		private string? _validationError;
		private DelegateCommand? _revealNewPasswordCommand;
		private DelegateCommand? _hideNewPasswordCommand;
		private DelegateCommand? _revealNewPasswordRepetitionCommand;
		private DelegateCommand? _hideNewPasswordRepetitionCommand;

		public SetupNewOfflineDbPasswordAuthentication(Action<bool> setCanProceedAction)
		{
			_setCanProceedAction = setCanProceedAction;
			AuthType = "SetupNewOfflineDbPasswordRequirement";
			Name = AppResources.Login_SetupNewOfflineDbPasswordRequirement_Name;

			// Runs once at construction; because NewPassword starts empty, the owner is told right
			// away that the step cannot proceed.
			CheckForError();
		}

		public int Quality
		{
			get => _quality;
			// Only raises a notification and does not rerun CheckForError, so a new Quality is
			// taken into account on the next password edit.
			set
			{
				_quality = value;
				OnPropertyChanged(nameof(Quality));
			}
		}
		public string NewPassword
		{
			get => _newPassword;
			set
			{
				_newPassword = value;
				OnPropertyChanged(nameof(NewPassword));
				CheckForError();
			}
		}
		public string NewPasswordRepetition
		{
			get => _newPasswordRepetition;
			set
			{
				_newPasswordRepetition = value;
				OnPropertyChanged(nameof(NewPasswordRepetition));
				CheckForError();
			}
		}
		/// <summary>
		/// Set true by the reveal command and false by the hide command.
		/// </summary>
		public bool NewPasswordShown
		{
			get => _newPasswordShown;
			set
			{
				_newPasswordShown = value;
				OnPropertyChanged(nameof(NewPasswordShown));
			}
		}
		public bool NewPasswordRepetitionShown
		{
			get => _newPasswordRepetitionShown;
			set
			{
				_newPasswordRepetitionShown = value;
				OnPropertyChanged(nameof(NewPasswordRepetitionShown));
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

		public event PropertyChangedEventHandler? PropertyChanged;

		private void CheckForError()
		{
			ValidationError = null;

			// The first failure wins: an empty or whitespace password, then a Quality below 20,
			// then a mismatch. Example: Quality 25 with matching entries clears the error, while
			// Quality 19 reports PasswordQualityNotReached even if both entries match.
			if (string.IsNullOrWhiteSpace(NewPassword))
			{
				ValidationError = "PasswordMustNotBeEmpty";
			}
			else if (Quality < 20)
			{
				ValidationError = "PasswordQualityNotReached";
			}
			else if (NewPassword != NewPasswordRepetition)
			{
				ValidationError = "PasswordDiffersConfirmation";
			}

			bool canProceed = ValidationError == null;
			_setCanProceedAction.Invoke(canProceed);
		}

		private void RevealNewPassword()
		{
			NewPasswordShown = true;
		}

		private void RevealNewPasswordRepetition()
		{
			NewPasswordRepetitionShown = true;
		}
		private void HideNewPassword()
		{
			NewPasswordShown = false;
		}

		private void HideNewPasswordRepetition()
		{
			NewPasswordRepetitionShown = false;
		}

		/// <summary>
		/// Each command is created on first read and reused after that.
		/// </summary>
		public DelegateCommand RevealNewPasswordCommand => _revealNewPasswordCommand ??= new DelegateCommand(RevealNewPassword);
		public DelegateCommand HideNewPasswordCommand => _hideNewPasswordCommand ??= new DelegateCommand(HideNewPassword);

		public DelegateCommand RevealNewPasswordRepetitionCommand => _revealNewPasswordRepetitionCommand ??= new DelegateCommand(RevealNewPasswordRepetition);
		public DelegateCommand HideNewPasswordRepetitionCommand => _hideNewPasswordRepetitionCommand ??= new DelegateCommand(HideNewPasswordRepetition);
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
