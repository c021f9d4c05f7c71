using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MobileApp.Session;
using MobileApp.Utils;
using MobileApp.Utils.BindingObjects;
using MobileApp.Utils.Enums;
using MobileApp.Utils.Exception;
using MobileClientLayer.Helper.Mapper;
using VelrivikApi.Data;
using VelrivikApi.Managers;

namespace MobileApp.ViewModel
{
    /// <summary>
    /// The password generator: the generator options, a preview password that is made anew whenever an option
    /// changes, and its quality. Save hands the preview over, Close drops it.
    /// </summary>
    public class PasswordGeneratorViewModel : GeneratorOptions
    {
        private const string Consonants = "bcdfghjklmnprstvwxz";
        private const string Vowels = "aeiou";
        private static readonly Dictionary<char, char> Leetspeak = new Dictionary<char, char>
        {
            {'a', '4'}, {'e', '3'}, {'i', '1'}, {'o', '0'}, {'s', '5'}, {'t', '7'}
        };

        private string _password;

        public PasswordGeneratorViewModel()
        {
            // Every option change in GeneratorOptions makes a new preview and overwrites the
            // current one.
            SettingsChanged += (sender, args) => GenerateNewPassword();
        }

        public List<PasswordGenerationMode> AllPasswordGenerationModes { get; } =
            Enum.GetValues(typeof(PasswordGenerationMode)).Cast<PasswordGenerationMode>().ToList();

        public List<PasswordGeneratorSeparator> AllWordSeperators { get; } =
            Enum.GetValues(typeof(PasswordGeneratorSeparator)).Cast<PasswordGeneratorSeparator>().ToList();

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
                PasswordQuality = PasswordManager.GetPasswordStrengthStatic(value);
            }
        }

        /// <summary>
        /// True once the password was taken over with Save.
        /// </summary>
        public bool WasSaved { get; private set; }

        /// <summary>
        /// Raised by Save and Close.
        /// </summary>
        public event EventHandler CloseRequested;

        /// <summary>
        /// Loads the policies of the current session and makes the first password.
        /// </summary>
        public async Task Initialize()
        {
            try
            {
                var policies = await AppSession.GetCurrentSession().DataAccess.Operations.PolicyOperations.GetAllPolicies();
                // If loading fails, PolicyList keeps its earlier content. A password is still
                // generated below.
                PolicyList.Clear();
                foreach (var policy in policies)
                {
                    PolicyList.Add(policy);
                }
            }
            catch (Exception ex)
            {
                ExceptionNotificationHelper.ShowMessage(ex);
            }

            GenerateNewPassword();
        }

        private void GenerateNewPassword()
        {
            try
            {
                // A mode not listed here leaves Password unchanged.
                switch (GenerationMode)
                {
                    case PasswordGenerationMode.Custom:
                        // The custom options are a policy of their own: the chosen classes, no excluded characters,
                        // the chosen length.
                        Password = PasswordManager.GeneratePolicyPasswordStatic(new VelrivikPolicy
                        {
                            UpperCase = UseUppercase,
                            LowerCase = UseLowercase,
                            Numbers = UseNumbers,
                            SpecialChars = UseSpecialChars,
                            SpecialCharList = AllowedSpecialChars,
                            SimilarChars = AllowSimilarChars,
                            NotAllowedChars = ExcludedChars,
                            PasswordLenght = PassLengthCustom
                        });
                        break;
                    case PasswordGenerationMode.Phonetic:
                        Password = GeneratePhoneticPassword();
                        break;
                    case PasswordGenerationMode.Policy:
                        // Without a chosen policy there is nothing to generate from.
                        if (CreationPolicy == null)
                        {
                            Password = null;
                            return;
                        }

                        Password = PasswordManager.GeneratePolicyPasswordStatic(EntityToVelrivikApiMapper.MapPolicy(CreationPolicy),
                            new List<string> {AppSession.GetCurrentSession().DataAccess.UserProfile.UserName});
                        break;
                }
            }
            catch (Exception ex)
            {
                // After a failure the previous preview stays in place.
                ExceptionNotificationHelper.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Pronounceable words of SybillysCount syllables (consonant and vowel) joined by the separator until the
        /// length is reached; UpperCaseLetter starts every word with a capital instead of a separator.
        /// </summary>
        private string GeneratePhoneticPassword()
        {
            // UpperCaseLetter and any other value join the words with no separator. The capital
            // letter then marks each word start.
            var separator = WordSeparator == PasswordGeneratorSeparator.Space ? " " :
                WordSeparator == PasswordGeneratorSeparator.Hyphen ? "-" :
                WordSeparator == PasswordGeneratorSeparator.Underscore ? "_" : "";

            var builder = new StringBuilder();
            // The generator is disposed when the password is built.
            using (var random = RandomNumberGenerator.Create())
            {
                while (builder.Length < PassLengthPhonetic)
                {
                    if (builder.Length > 0)
                        builder.Append(separator);

                    var word = new StringBuilder();
                    // At least one syllable per word. With an empty separator, a zero count would
                    // otherwise add nothing and the loop would never end.
                    for (var i = 0; i < Math.Max(1, SybillysCount); i++)
                    {
                        word.Append(Consonants[Next(random, Consonants.Length)]).Append(Vowels[Next(random, Vowels.Length)]);
                    }

                    if (WordSeparator == PasswordGeneratorSeparator.UpperCaseLetter)
                        word[0] = char.ToUpperInvariant(word[0]);

                    builder.Append(word);
                }
            }

            // A length of zero gives an empty password. A negative length makes ToString throw,
            // and GenerateNewPassword reports that.
            var password = builder.ToString(0, PassLengthPhonetic);
            if (UseLeetspeak)
            {
                // Letters are lowercased before lookup, so 'A' becomes '4' as well. This runs
                // after the cut, so the length stays the same.
                password = new string(password.Select(c => Leetspeak.TryGetValue(char.ToLowerInvariant(c), out var leet) ? leet : c).ToArray());
            }

            return password;
        }

        private static int Next(RandomNumberGenerator random, int n)
        {
            var bytes = new byte[4];
            random.GetBytes(bytes);
            // n must be above zero. The result runs from 0 to n-1: a drawn value of 45 with n 19
            // gives 7.
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)n);
        }

        private void Save()
        {
            // WasSaved is set before the event, so listeners can read it.
            WasSaved = true;
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Close()
        {
            WasSaved = false;
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #region Commands

        private DelegateCommand _generateNewPasswordCommand;
        public DelegateCommand GenerateNewPasswordCommand => _generateNewPasswordCommand ?? (_generateNewPasswordCommand = new DelegateCommand(GenerateNewPassword));

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(Close));

        #endregion
    }
}
