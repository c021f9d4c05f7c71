/*
 * Biometric setup step. After a successful fingerprint scan it generates a random password and
 * stores it in EncryptedPassword, encrypted by the native fingerprint service under the database
 * name.
 */
using System.Threading.Tasks;
using AppUtils.Extensions;
using MobileApp.Interfaces;
using MobileApp.NativeFeatures;
using MobileApp.Resources;
using MobileApp.Utils.Extensions;
using Plugin.Fingerprint.Abstractions;
using VelrivikApi.Data;
using VelrivikApi.Internals.AuthFlow.Data;
using VelrivikApi.Managers;
using Xamarin.Forms;

namespace MobileApp.Utils.BindingObjects.Login
{
	public class SetupBiometricAuthentication : FillableAuthentication, ISetupNewPasswordAuthentication
	{
		private readonly string _databaseName;
		public string NewPassword { get; set; }
		public byte[] EncryptedPassword { get; set; }

		public SetupBiometricAuthentication(string databaseName)
		{
			_databaseName = databaseName;
			AuthType = "SetupBiometricAuthenticationRequirement";
		}

		private void GenerateRandomPassword()
		{
			// The password is 32 characters with all four categories required and no minimum
			// quality score.
			var policy = new VelrivikPolicy
			{
				LowerCase = true,
				UpperCase = true,
				SpecialChars = true,
				Numbers = true,
				MinimumPasswordQuality = 0,
				PasswordLenght = 32,
				RequiredCategories = 4,
				SpecialCharList = "!§$%\"&=#_-*+.,:;()[]{}<>"
			};
			NewPassword = PasswordManager.GeneratePolicyPasswordStatic(policy);
		}

		public async Task<bool> SetupBiometricAuth()
		{
			var fingerprintService = DependencyService.Get<NativeFeatures.IFingerprint>();

			var result = await fingerprintService.Authenticate("Settings.Fingerprint.AddScan".Instant());
			// Any status other than success returns false before a password is generated, leaving
			// NewPassword and EncryptedPassword unchanged.
			if (result.Status != FingerprintAuthenticationResultStatus.Succeeded)
			{
				return false;
			}

			GenerateRandomPassword();
			// NewPassword stays set alongside its encrypted form, and both are left on the object
			// for the caller.
			EncryptedPassword = fingerprintService.EncryptPassword(_databaseName, NewPassword!.GetBytes());
			return true;
		}
	}
}
