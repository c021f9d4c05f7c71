/*
 * Holds the password generator's settings for data binding. Each setter stores the value without
 * comparing it to the old one and raises PropertyChanged. Setters for settings that affect
 * generation also raise the internal SettingsChanged event, so listeners can react to any option
 * change. PasswordQuality and MultiGeneratorCount raise only PropertyChanged, so writing them
 * never triggers SettingsChanged. Defaults are length 12 in both modes, all character classes on,
 * similar characters allowed, 3 for SybillysCount, an underscore separator and 10 for
 * MultiGeneratorCount.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MobileApp.Annotations;
using MobileApp.Utils.Enums;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace MobileApp.Utils.BindingObjects
{
	public class GeneratorOptions : INotifyPropertyChanged
	{
		private PasswordGenerationMode _generationMode;
		private int _passLengthCustom = 12;
		private int _passLengthPhonetic = 12;
		private bool _useUppercase = true;
		private bool _useLowercase = true;
		private bool _useNumbers = true;
		private bool _useSpecialChars = true;
		private bool _allowSimilarChars = true;
		/// <summary>
		/// Empty means no character is excluded by default.
		/// </summary>
		private string _excludedChars = "";
		private string _allowedSpecialChars = "!§$%\"&=#_-*+.,:;()[]{}<>";
		private int _sybillysCount = 3;
		private PasswordGeneratorSeparator _wordSeparator = PasswordGeneratorSeparator.Underscore;
		private bool _useLeetspeak;
		private int _passwordQuality;
		private MtoPolicy? _creationPolicy;
		private int _multiGeneratorCount = 10;

		public PasswordGenerationMode GenerationMode
		{
			get => _generationMode;
			set
			{
				_generationMode = value;
				// Here SettingsChanged fires before the property notifications, unlike the other
				// setters, so its handlers run before bindings are told of the new mode.
				SettingsChanged?.Invoke(this, EventArgs.Empty);
				OnPropertyChanged(nameof(GenerationMode));
				// These names are raised as strings so that bound properties with these names
				// re-read when the mode changes.
				OnPropertyChanged("CustomIsChecked");
				OnPropertyChanged("PhoneticIsChecked");
				OnPropertyChanged("PolicyIsChecked");
			}
		}
		public int PassLengthCustom
		{
			get => _passLengthCustom;
			set
			{
				_passLengthCustom = value;
				OnPropertyChanged(nameof(PassLengthCustom));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public int PassLengthPhonetic
		{
			get => _passLengthPhonetic;
			set
			{
				_passLengthPhonetic = value;
				OnPropertyChanged(nameof(PassLengthPhonetic));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public bool UseUppercase
		{
			get => _useUppercase;
			set
			{
				_useUppercase = value;
				OnPropertyChanged(nameof(UseUppercase));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public bool UseLowercase {
			get => _useLowercase;
			set
			{
				_useLowercase = value;
				OnPropertyChanged(nameof(UseLowercase));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public bool UseNumbers {
			get => _useNumbers;
			set
			{
				_useNumbers = value;
				OnPropertyChanged(nameof(UseNumbers));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public bool UseSpecialChars {
			get => _useSpecialChars;
			set
			{
				_useSpecialChars = value;
				OnPropertyChanged(nameof(UseSpecialChars));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public bool AllowSimilarChars {
			get => _allowSimilarChars;
			set
			{
				_allowSimilarChars = value;
				OnPropertyChanged(nameof(AllowSimilarChars));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public string ExcludedChars {
			get => _excludedChars;
			set
			{
				_excludedChars = value;
				OnPropertyChanged(nameof(ExcludedChars));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public string AllowedSpecialChars {
			get => _allowedSpecialChars;
			set
			{
				_allowedSpecialChars = value;
				OnPropertyChanged(nameof(AllowedSpecialChars));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public int SybillysCount {
			get => _sybillysCount;
			set
			{
				_sybillysCount = value;
				OnPropertyChanged(nameof(SybillysCount));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public PasswordGeneratorSeparator WordSeparator {
			get => _wordSeparator;
			set
			{
				_wordSeparator = value;
				OnPropertyChanged(nameof(WordSeparator));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		public bool UseLeetspeak {
			get => _useLeetspeak;
			set
			{
				_useLeetspeak = value;
				OnPropertyChanged(nameof(UseLeetspeak));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Does not raise SettingsChanged, so a handler of that event can set this without raising
		/// the event again.
		/// </summary>
		public int PasswordQuality {
			get => _passwordQuality;
			set
			{
				_passwordQuality = value;
				OnPropertyChanged(nameof(PasswordQuality));
			}
		}

		public int MultiGeneratorCount {
			get => _multiGeneratorCount;
			set
			{
				_multiGeneratorCount = value;
				OnPropertyChanged(nameof(MultiGeneratorCount));
			}
		}
		/// <summary>
		/// Read-only reference; callers fill or clear this collection in place, and bindings see
		/// those changes through its own collection notifications.
		/// </summary>
		public ObservableCollection<MtoPolicy> PolicyList { get; } = new();

		public MtoPolicy? CreationPolicy
		{
			get => _creationPolicy;
			set
			{
				_creationPolicy = value;
				OnPropertyChanged(nameof(CreationPolicy));
				SettingsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Internal, so only code in this assembly can subscribe, and it carries no detail of which
		/// setting changed.
		/// </summary>
		internal event EventHandler<EventArgs>? SettingsChanged;

		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the name only when no argument is given; the setters here
		/// always pass one explicitly.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
