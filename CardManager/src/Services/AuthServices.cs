/*
 * Gates the app behind biometric authentication and manages the lock page that covers it after a
 * failed check. ValidateOrLockApp runs the prompt through BiometricAuthenticateAsync. That method
 * keeps IsAuthenticating raised while the prompt is open, so a call arriving meanwhile returns
 * false instead of prompting again. After a failure, Android pushes the lock page at once, while
 * iOS only sets ShouldModalPageDisplay and leaves the push to the resume handler registered in the
 * constructor. IsModalPageDisplayed records that the page is up so a later success can pop it, and
 * ToggleAutoLockAsync flips the stored setting only after a confirmation and a passing prompt.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager.Dependencies;
using CardManager.Extensions;
using CardManager.Standard.Resx;
using CardManager.Views;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace CardManager.Services
{
	/// <summary>
	/// This class handles authentication services such as showing the authentication / lock page
	/// </summary>
	public class AuthServices
	{
		private int validateOrLockCount = 0;

		#region Properties

		/// <summary>
		/// Shared instance
		/// </summary>
		private static readonly Lazy<AuthServices> lazy = new Lazy<AuthServices>(() => new AuthServices());
		public static AuthServices Instance
		{
			get { return lazy.Value; }
		}

		/// <summary>
		/// If we are currently authenticating show the device login hides our lockPages
		/// </summary>
		public static bool IsAuthenticating { get; set; }

		/// <summary>
		/// This tells the app to check for a biometricAuth each OnResume event
		/// </summary>
		public static bool ShouldBiometricAuthOnResume { get; set; }

		public static bool ShouldModalPageDisplay { get; set; }
		
		public static bool IsModalPageDisplayed { get; set; }


		#endregion

		public AuthServices()
		{
			// The subscription lasts as long as the shared instance. Android returns early because
			// its lock page is pushed directly in ValidateOrLockApp.
			Xamarin.Forms.MessagingCenter.Subscribe<object, bool>(this, global::Config.CardManager.Constants.AppResumed, (sender, isResumed) =>
			{
				if(Device.RuntimePlatform == Device.Android)
				{
					return;
				}
				if (isResumed && ShouldModalPageDisplay && !IsModalPageDisplayed)
				{
					// The flag is set before the unawaited push starts, so a second resume message
					// arriving while the page opens fails the check and does not push another lock
					// page.
					IsModalPageDisplayed = true;

					_ = AppExtensions.PopToOrCreateAsync<LockPage>();
				}
			});
		}

		public async Task<bool> BiometricAuthenticateAsync()
		{
			IsAuthenticating = true;
			var result = await _BiometricAuthenticateAsync();
			IsAuthenticating = false;
			return result;
		}

		private async Task<bool> _BiometricAuthenticateAsync()
		{
			// Missing hardware or enrollment ends with an error alert and false, so callers handle
			// it like a failed attempt.
			var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);
			if (!isAvailable)
			{
				await UserDialogs.Instance.AlertAsync(AppResources.BiometricUnavailable, AppResources.Error, AppResources.Ok);
				return false;
			}

			// AllowAlternativeAuthentication lets the user fall back to the device's other unlock
			// method, offered under FallbackTitle.
			var cfg = new AuthenticationRequestConfiguration
				(AppResources.BiometricAutoLock, AppResources.BiometricAutoLockDesc)
			{
				CancelTitle = AppResources.Cancel,
				FallbackTitle = AppResources.BiometricTryAlternate,
				AllowAlternativeAuthentication = true,
				ConfirmationRequired = false
			};
			var result = await CrossFingerprint.Current.AuthenticateAsync(cfg);
			if (result.Authenticated)
			{
				return true;
			}
			return false;
		}


		public async Task ToggleAutoLockAsync()
		{
			// Both directions need a confirmation and a successful prompt; cancelling or failing
			// either step leaves the stored setting as it was.
			if (AppSecureStorage.Instance.IsBioMetricAuthEnabled)
			{
				var result = await UserDialogs.Instance.ConfirmAsync(AppResources.BiometricAuthDisable, AppResources.BiometricAutoLock, AppResources.Continue, AppResources.Cancel);
				if (!result)
				{
					return;
				}
				var authResult = await BiometricAuthenticateAsync();
				if (!authResult) return;

				AppSecureStorage.Instance.IsBioMetricAuthEnabled = false;
			}
			else
			{
				var result = await UserDialogs.Instance.ConfirmAsync(AppResources.BiometricAuthEnable, AppResources.BiometricAutoLock, AppResources.Continue, AppResources.Cancel);
				if (!result)
				{
					return;
				}
				var authResult = await BiometricAuthenticateAsync();
				if (!authResult) return;

				AppSecureStorage.Instance.IsBioMetricAuthEnabled = true;
			}
		}


		public async Task<bool> ValidateOrLockApp()
		{
			
			var dep = DependencyService.Get<IBlurBackground>();
			// Returns false while a prompt is already open, and true without any prompt when
			// biometric locking is off.
			if (IsAuthenticating)
			{
				return false;
			}

			validateOrLockCount++;

			if (AppSecureStorage.Instance.IsBioMetricAuthEnabled)
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					// Shows the blurred background over the app while the Android prompt is up; it
					// is hidden again on success or after the lock page is pushed.
					dep.ShowBluredBackground(Color.FromHex("#1c313a"), 1f);
				}
				var isAuthenticated = await BiometricAuthenticateAsync();
				if (!isAuthenticated)
				{
					if (Device.RuntimePlatform == Device.iOS)
					{
						// iOS defers the lock page: the AppResumed handler in the constructor
						// pushes it on the next resume.
						ShouldModalPageDisplay = true;
					}
					else // Device.RuntimePlatform == Device.Android
					{
						await AppExtensions.PopToOrCreateAsync<LockPage>();
						dep.HideBlurredBackground();
						IsModalPageDisplayed = true;
					}
				}
				else if (isAuthenticated)
				{
					// True when a lock page from an earlier failure is on top; it is popped and
					// the flag cleared.
					if (IsModalPageDisplayed)
					{
						await AppExtensions.PopModalAsync();
						IsModalPageDisplayed = false;
					}

					// reloads the shell data in case they added an account
					if (AppExtensions.IsLastPage(Xamarin.Forms.Shell.Current.Navigation))
					{
						// The theme is switched to the other value and back, so it ends unchanged
						// but still passes through a change.
						if (Xamarin.Forms.Application.Current.UserAppTheme == OSAppTheme.Dark)
						{
							Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Light;
							Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Dark;
						}
						else
						{
							Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Dark;
							Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Light;
						}
					}

					ShouldModalPageDisplay = false;

					if (Device.RuntimePlatform == Device.Android)
					{
						dep.HideBlurredBackground();
					}
				}
				return isAuthenticated;
			}
			

			return true;
		}
	}
}
