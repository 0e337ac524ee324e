/*
 * Runs the account sign-in UI: it builds one model per sign-in page, tries a stored-credential
 * login on first start, and otherwise shows the page container and picks its first page. Every
 * page model points at the same SharedModel, so the email, password and IsRequesting spinner flag
 * carry across pages, and each page action is wired to a callback here. The callbacks call the
 * account service, choose the next page from the result or the response code, and send failures to
 * SendResponseExceptionToUI or SendMultipleStringExceptionToUI. StartLoginProcess must run before
 * any callback, because the callbacks dereference models that only InitializeModels creates.
 * ClearAuth drops those models on the LoggedIn and Registered messages and re-arms
 * StartLoginProcess so it can build them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using Passwarden.App.Helpers;
using Flurl.Http;
using GalaSoft.MvvmLight.Ioc;
using RpcClient.Rpc;
using Flurl;
using UAM_WPF;
using UAM_WPF.Helpers;
using Passwarden.App.Styles;
using UAM_WPF.Models;
using MetroLog;
using System.Windows;
using RpcClient.Rpc.DataObjects;
using System.Windows.Media;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace Passwarden.App.AppServices
{
	/// <summary>
	/// Registered as IAuthService; its public members start the flow and run the account
	/// registration variants, and most other members are callbacks handed to the page models.
	/// </summary>
	public class AuthService : IAuthService
	{
		/// <summary>
		/// Resolved from the default log manager on each access rather than cached in a field.
		/// </summary>
		private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<AuthService>();

		/// <summary>
		/// Built in InitializeModels, but ClearAuth does not null these two, so they stay until the
		/// next InitializeModels replaces them.
		/// </summary>
		private OneTimePasswordModel OneTimePasswordModel { get; set; }
		private OneTimePasswordConfimationPage OneTimePasswordConfimationPage { get; set; }

		private IMessenger messenger;
		private AccountService accountService;
		private IShellNavigationService shellNavService;
		private IThemeService themeService;
		private IMailingService mailingService;
		private ISettings settings;
		protected readonly IRpcServiceLocalizer localizer;

		public string LastUAMOpenedPage => UAMPageModel.GetOpenedContentType;

		/// <summary>
		/// Only the first AutoLogin call tries the stored credentials, and AutoLogin clears this
		/// flag before that attempt, so every later call goes straight to the page container.
		/// </summary>
		private bool isAppStartLogin = true; // flag to stop auto-relogin when user exit UAM by choice

		/// <summary>
		/// Stores the services and subscribes to messages; the page models are not created here but
		/// in StartLoginProcess.
		/// </summary>
		public AuthService(AccountService accountService, IShellNavigationService shellNavigationService, IMessenger messenger, IThemeService themeService, IMailingService mailingService, ISettings settings, IRpcServiceLocalizer localizer)
		{
			this.accountService = accountService;
			this.shellNavService = shellNavigationService;
			this.themeService = themeService;
			this.mailingService = mailingService;
			this.settings = settings;
			this.messenger = messenger;
			this.localizer = localizer;

			// Keeps the open container's light or dark theme in step with the app theme.
			this.messenger.Subscribe(AppMessages.ThemeChanged, this, OnThemeChanged);
			// A finished login or registration tears down the sign-in models through ClearAuth.
			this.messenger.Subscribe(AppMessages.LoggedIn, this, ClearAuth);
			this.messenger.Subscribe(AppMessages.Registered, this, ClearAuth);
			// The back button lives in a shared window style, so its Loaded event is received
			// through a static event rather than from a page model.
			Styles.WindowStyle.BackButtonLoaded += WindowStyle_BackButtonLoaded;
		}

		/// <summary>
		/// Remembers the latest back button and hands it to the container model if one exists. A
		/// click resets the stored start page to the login page, so DefineStartUAMPage opens
		/// LoginPage next time.
		/// </summary>
		private void WindowStyle_BackButtonLoaded(object sender, RoutedEventArgs e)
		{
			var button = sender as System.Windows.Controls.Button;

			// Each button gets the click handler once, so repeated Loaded events do not stack
			// handlers that each reset the stored page.
			if (button != null && button != backButton)
			{
				button.Click += (s, a) =>
				{
					settings.Set<string>("LastUAMOpenedPage", "UAM_WPF.LoginPage", true, false);
				};
			}
			// Cached so that a UAMPageModel built later in InitializeModels starts with this
			// button.
			backButton = button;

			if (UAMPageModel != null && UAMPageModel.BackButton != backButton)
			{
				UAMPageModel.BackButton = backButton;
			}
		}

		private UAMPageModel UAMPageModel;
		private UAMSharedModel SharedModel;
		private OnBoardingModel OnBoardingModel;
		private LoginModel LoginModel;
		private RegModel RegModel;
		private RegConfirmationModel RegConfirmationModel;
		private SocialRegModel SocialRegModel;
		private TFAModel TFAModel;
		private RecoveryModel RecoveryModel;
		private System.Windows.Controls.Button backButton;
		private string loaderPath;

		/// <summary>
		/// Set by StartLoginProcess and cleared by ClearAuth, so the models are built once per
		/// sign-in session.
		/// </summary>
		private bool isUAMLoaded;
		/// <summary>
		/// Filled by RegisterFacebookAccountAsync when the social registration comes back
		/// unconfirmed.
		/// </summary>
		public IResponseLogin ResponseWaitForConfirm;

		/// <summary>
		/// Repeated calls return at once until ClearAuth resets isUAMLoaded. The models must exist
		/// before AutoLogin, because AutoLogin navigates with UAMPageModel.
		/// </summary>
		public async Task StartLoginProcess()
		{
			if (isUAMLoaded)
			{
				return;
			}
			isUAMLoaded = true;

			InitializeModels();
			await AutoLogin();
		}

		private void InitializeModels()
		{
			// The email is pre-filled from the last value saved under "LastUAMEmail", or empty if
			// none is saved.
			SharedModel = new UAMSharedModel()
			{
				Email = settings.Get<string>("LastUAMEmail", string.Empty, true, false),

				CreateSupportMailFunc = CreateSupportMailCallback,
			};
			// Each EmailChanged event raises this captured counter for 500 ms, so it stays above
			// zero while any change is less than half a second old.
			int emailSaveDebounce = 0;
			SharedModel.EmailChanged += async () =>
			{
				emailSaveDebounce++;

				await Task.Delay(500);

				emailSaveDebounce--;
			};

			// DefineStartUAMPage runs once the container has loaded and chooses its first page.
			// The theme is mapped from the app theme just as OnThemeChanged maps it later.
			UAMPageModel = new UAMPageModel()
			{
				Shared = SharedModel,
				BackButton = backButton,
				LoaderPath = loaderPath,

				Theme = themeService.Theme == Theme.Dark
					? UAMTheme.Dark
					: UAMTheme.Light,

				PageLoadedAction = DefineStartUAMPage,
			};

			// Both onboarding exits save IsUAMOnBoardingShown before they navigate, so the flag is
			// set whichever way the user leaves.
			OnBoardingModel = new OnBoardingModel()
			{
				Shared = SharedModel,

				ItemsSource = new List<OnBoardingItem>
				{
					new OnBoardingItem
					{
						// Each icon is looked up by key in the application resources and cast; a
						// resource of another type throws here and stops InitializeModels.
						Icon = (DrawingImage)App.Current.Resources["UAMOnBoardingDevicesIcon"],
						Text = "EMA_ONBOARDING_ALL_DEVICES".GetLocalizedString(),
					},
					new OnBoardingItem
					{
						Icon = (DrawingImage)App.Current.Resources["UAMOnBoardingAutofillIcon"],
						Text = "EMA_ONBOARDING_AUTOFILL".GetLocalizedString(),
					},
					new OnBoardingItem
					{
						Icon = (DrawingImage)App.Current.Resources["UAMOnBoardingSharePasswordsIcon"],
						Text = "EMA_ONBOARDING_FAMILY".GetLocalizedString(),
					},
					new OnBoardingItem
					{
						Icon = (DrawingImage)App.Current.Resources["UAMOnBoardingDuressIcon"],
						Text = "EMA_ONBOARDING_DURESS".GetLocalizedString(),
					},
					new OnBoardingItem
					{
						Icon = (DrawingImage)App.Current.Resources["UAMOnBoardingMonoDefenceIcon"],
						Text = "EMA_ONBOARDING_MONODEFENSE".GetLocalizedString(),
					}
				},

				NavigateToLoginAction = () =>
				{
					settings.Set("IsUAMOnBoardingShown", true, true, false);
					NavigateToLoginCallback();
				},

				NavigateToCreateAccountAction = () =>
				{
					settings.Set("IsUAMOnBoardingShown", true, true, false);
					NavigateToCreateAccountCallback();
				},
			};
			// StartFunc is the email-first step: CheckUserStatus asks the server about the typed
			// email and picks the next page.
			LoginModel = new LoginModel()
			{
				Shared = SharedModel,

				LoginFunc = LoginCallback,
				SocialLoginFunc = SocialLoginCallback,
				NavigateToPassRecoveryAction = NavigateToPassRecoveryCallback,
				NavigateToCreateAccountAction = NavigateToCreateAccountCallback,
				LoginWithoutPasswordFunc = LoginWithoutPasswordCallback,
				StartFunc = CheckUserStatus,
				NavigateToBackAction = NavigateToBackCallback,
			};
			RegModel = new RegModel()
			{
				Shared = SharedModel,

				CreateAccountFunc = CreateAccountCallback,
				SocialLoginFunc = SocialLoginCallback,
				NavigateToLoginAction = NavigateToLoginCallback,
				NavigateToBackAction = NavigateToBackCallback,
			};
			// The BackInfo on this model, and on the TFA and recovery models, points back to
			// LoginPage with the shared LoginModel.
			RegConfirmationModel = new RegConfirmationModel()
			{
				Shared = SharedModel,

				VerificateEmailFunc = VerificateEmailCallback,
				UnloadedAction = RegConfirmationPageUnloadedCallback,
				ResendEmailApproveFunc = ResendEmailApproveCallback,

				BackInfo = new BackInfo
				{
					ContentType = typeof(LoginPage),
					Param = LoginModel,
				},
			};
			SocialRegModel = new SocialRegModel()
			{
				Shared = SharedModel,

				ConfirmSocialRegFunc = ConfirmSocialRegCallback,
				NavigateToBackAction = NavigateToBackCallback,
			};
			TFAModel = new TFAModel()
			{
				Shared = SharedModel,

				ResendTFAEmailCodeFunc = ResendTFAEmailCodeCallback,
				SubmitTFAKeyFunc = SubmitTFAKeyCallback,

				BackInfo = new BackInfo
				{
					ContentType = typeof(LoginPage),
					Param = LoginModel,
				},
			};
			RecoveryModel = new RecoveryModel()
			{
				Shared = SharedModel,

				PassRecoveryFunc = PassRecoveryCallback,
				NavigateToLoginAction = NavigateToLoginCallback,
				NavigateToCreateAccountAction = NavigateToCreateAccountCallback,

				BackInfo = new BackInfo
				{
					ContentType = typeof(LoginPage),
					Param = LoginModel,
				},
			};
			// It shares RegConfirmationPageUnloadedCallback with the email confirmation page, so
			// leaving either page stops the wait for account confirmation. The page starts in its
			// Intro state.
			OneTimePasswordModel = new OneTimePasswordModel()
			{
				Shared = SharedModel,

				VerificateEmailFunc = VerificateOneTimePasswordCallback,
				UnloadedAction = RegConfirmationPageUnloadedCallback,
				ResendEmailApproveFunc = ResendOneTimePasswordCallback,
				RegConfirmationPageState = RegConfPageState.Intro,
				NavigateToBackAction = NavigateToBackCallback,
			};
			// One page instance is kept and reused by every navigation to the one-time password
			// confirmation page.
			OneTimePasswordConfimationPage = new OneTimePasswordConfimationPage()
			{
				Model = OneTimePasswordModel
			};
			// This must come after RegModel and SocialRegModel exist, because InitializeTerms
			// assigns its parsed terms to both of them.
			InitializeTerms();
		}

		/// <summary>
		/// Drops the social login data cached in the account service; the null-conditional skips
		/// the call when there is no account service.
		/// </summary>
		private void OnNavigatedToLoginPage()
		{
			accountService?.ClearSocialCache();
		}

		/// <summary>
		/// Does nothing once ClearAuth has nulled the container; a rebuilt container reads the
		/// current theme in InitializeModels instead.
		/// </summary>
		private void OnThemeChanged()
		{
			if (UAMPageModel != null)
			{
				UAMPageModel.Theme =
					themeService.Theme == Theme.Dark ? UAMTheme.Dark : UAMTheme.Light;
			}
		}

		/// <summary>
		/// The result starts as InternetError, so without stored login data the container is shown.
		/// With stored data the login is retried for as long as the user presses Retry after each
		/// InternetError. Example: the first attempt returns InternetError, the user presses Retry,
		/// and the second returns Success; the loop ends and nothing is navigated here.
		/// </summary>
		private async Task AutoLogin()
		{
			if (isAppStartLogin)
			{
				isAppStartLogin = false;

				try
				{
					AutologinStatus res = AutologinStatus.InternetError;
					if (accountService.IsLoginStoredDataExist())
					{
						bool isUnconfirmedUser = false;
						while (true)
						{
							// Each pass makes a new auto-login attempt; only InternetError leads
							// to the retry dialog.
							res = await accountService.AutoLoginAsync(false, default);

							// An unconfirmed account ends the loop without a retry prompt; it can
							// restart the background confirmation wait below.
							if (res == AutologinStatus.UnconfirmedUser)
							{
								isUnconfirmedUser = true;
								break;
							}

							if (res != AutologinStatus.InternetError)
							{
								break;
							}

							var retryDialog = new SimpleUserDialog("WAITING_CONNECTION".GetLocalizedString(), "CHECK_INTERNET_CONNECTION".GetLocalizedString(), "RETRY".GetLocalizedString(), "CANCEL".GetLocalizedString());
							await retryDialog.ShowAsync();
							// Any answer other than the left positive button, such as Cancel, ends
							// the loop with InternetError still set, which shows the container.
							if (retryDialog.ResultObject != SimpleDialogResult.button1LeftPositive)
							{
								break;
							}
						}

						// The confirmation wait restarts only if the user last left the app on the
						// email confirmation page, which DefineStartUAMPage will reopen.
						if (isUnconfirmedUser && settings.Get<string>("LastUAMOpenedPage", "", true, false) == "UAM_WPF.RegConfirmationPage")
						{
							// Runs in the background with the last logged user and no password;
							// its task is discarded, so a failure inside it is not seen here.
							_ = Task.Run(() => this.accountService.StartWaitForconfirmAccount(accountService.GetLastLoggedUser(), null, false));
						}
					}

					// Success and OfflineMode leave navigation to whatever handles a completed
					// login; every other status opens the sign-in pages.
					if (res != AutologinStatus.Success && res != AutologinStatus.OfflineMode)
					{
						shellNavService.Navigate<UAM_WPF.UAMPageContainer>(UAMPageModel);
					}
				}
				catch (Exception ex)
				{
					Logger.Error("AutoLogin failed", ex);
					// Any failure during auto-login still opens the sign-in pages, so the user is
					// never left without a screen.
					shellNavService.Navigate<UAM_WPF.UAMPageContainer>(UAMPageModel);
				}

			}
			else
			{
				shellNavService.Navigate<UAM_WPF.UAMPageContainer>(UAMPageModel);
			}
		}

		private void DefineStartUAMPage()
		{
			// Prefixing "" turns a missing setting into an empty string, which the switch sends to
			// the default LoginPage.
			string lastOpenedPage = "" + settings.Get<string>("LastUAMOpenedPage", null, true, false);

			switch (lastOpenedPage)
			{
				case "UAM_WPF.RegistrationPage":
					UAMPageModel.Navigate<RegistrationPage>(RegModel);
					break;
				case "UAM_WPF.OnBoardingPage":
					UAMPageModel.Navigate<OnBoardingPage>(OnBoardingModel);
					break;
				// The confirmation page is restored only while stored login data still exist;
				// otherwise the user lands on LoginPage.
				case "UAM_WPF.RegConfirmationPage" when this.accountService.IsLoginStoredDataExist():
					UAMPageModel.Navigate<RegConfirmationPage>(RegConfirmationModel);
					break;
				default:
					UAMPageModel.Navigate<LoginPage>(LoginModel);
					break;
			}
		}

		/// <summary>
		/// Signs in through Google or Facebook. The password is cleared first, because
		/// SubmitTFAKeyCallback and ResendTFAEmailCodeCallback treat an empty password as the
		/// social flow. A ResponseException from the login or its TFA step is caught inside the
		/// branch and handled after it; other exceptions reach the outer handlers.
		/// </summary>
		private async Task SocialLoginCallback(SocialLoginType socialLoginType)
		{
			try
			{
				SharedModel.IsRequesting = true;
				SharedModel.Password = null;

				IResponseLogin response = null;

				if (socialLoginType == SocialLoginType.Google)
				{
					ResponseException responseExpT = null;
					try
					{
						response = await accountService.LoginGoogleAsync(UAMPageModel);

						// TFA passes the cached social login as the email, and DefineTFALogin
						// stores it for the code resend.
						if (response != null && response.TFARequired)
						{
							await this.DefineTFALogin(response as ResponseLoginTFA, isTFAFromSocial: true, email: accountService.SocialDataCache);
						}
					}
					catch (ResponseException e)
					{
						responseExpT = e;
					}
					if (responseExpT is ResponseException e2)
					{
						// Code 403 leads to the social registration confirmation page for Google.
						// Code 21 is dropped without any message, and every other code is shown.
						if (e2.ResponseCode == 403)
						{
							SocialRegModel.SocialLoginRegNeeded = SocialLoginRegNeeded.Google;
							UAMPageModel.Navigate<SocialRegConfirmationPage>(SocialRegModel);
						}
						else if (e2.ResponseCode != 21)
						{
							await SendResponseExceptionToUI(e2);
						}
					}
				}
				else if (socialLoginType == SocialLoginType.Facebook)
				{
					ResponseException responseExpT = null;
					try
					{
						var facebookResponse = await accountService.LoginFacebookAsync(SharedModel);
						response = facebookResponse;

						if (response != null && response.TFARequired)
						{
							await this.DefineTFALogin(response as ResponseLoginTFA, isTFAFromSocial: true, email: accountService.SocialDataCache);
						}
					}
					catch (ResponseException e)
					{
						responseExpT = e;
					}
					if (responseExpT is ResponseException e2)
					{
						if (e2.ResponseCode == 403)
						{
							// For Facebook, a 403 whose description is "NeedEmail" picks the
							// variant that also asks the user for an email address.
							SocialRegModel.SocialLoginRegNeeded = e2.CustomErrorDesc == "NeedEmail" ? SocialLoginRegNeeded.FacebookWithEmail : SocialLoginRegNeeded.Facebook;
							SocialRegModel.IsEmailNeeded = e2.CustomErrorDesc == "NeedEmail";
							UAMPageModel.Navigate<SocialRegConfirmationPage>(SocialRegModel);
						}
						else if (e2.ResponseCode == 311)
						{
							SharedModel.Email = accountService.Login;
							UAMPageModel.Navigate<RegConfirmationPage>(RegConfirmationModel);
							UAMPageModel.ClearNavigation();
							SharedModel.IsRequesting = false;
						}
						else if (e2.ResponseCode != 21)
						{
							await SendResponseExceptionToUI(e2);
						}
					}
				}
				// Reached on every branch that did not throw; failures clear the flag inside the
				// Send...ToUI helpers instead.
				SharedModel.IsRequesting = false;
			}
			catch (ResponseException ex)
			{
				await SendResponseExceptionToUI(ex);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
			finally
			{
				// SharedModel can be null here if ClearAuth ran during an await, which a LoggedIn
				// or Registered message triggers.
				if (SharedModel != null)
				{
					SharedModel.PreventKSLoaderAnimation = false;
				}
			}
		}

		/// <summary>
		/// Finishes a social sign-up after the server asked for one. The email is checked only in
		/// the Facebook-with-email case, and before the spinner starts, so a bad address shows
		/// dialog item 9301 without a pending request.
		/// </summary>
		private async Task ConfirmSocialRegCallback()
		{
			try
			{
				if (SocialRegModel.SocialLoginRegNeeded == SocialLoginRegNeeded.FacebookWithEmail && !ValidationHelper.IsEmailValid(SocialRegModel.Email))
				{
					throw new DialogException(new List<DialogExcetpionItem>
					{
						new DialogExcetpionItem(9301, null),
					});
				}
				SharedModel.IsRequesting = true;

				if (SocialRegModel.SocialLoginRegNeeded == SocialLoginRegNeeded.FacebookWithEmail)
				{
					await accountService.RegisterFacebookAccountAsync(SocialRegModel.Email, true, SocialRegModel.IsWantToReceiveMail);
				}
				else if (SocialRegModel.SocialLoginRegNeeded == SocialLoginRegNeeded.Facebook)
				{
					await accountService.RegisterFacebookAccountAsync(true, SocialRegModel.IsWantToReceiveMail);
				}
				else if (SocialRegModel.SocialLoginRegNeeded == SocialLoginRegNeeded.Google)
				{
					await accountService.RegisterGoogleAccountAsync(true, SocialRegModel.IsWantToReceiveMail);
				}

				// After registration the user goes to the one-time password confirmation page,
				// which is where NavigateToRegConfirmationPage leads.
				NavigateToRegConfirmationPage();
				if (SharedModel != null)
				{
					SharedModel.IsRequesting = false;
				}
			}
			catch (ResponseException responseException)
			{
				// As in SocialLoginCallback, code 311 sends the user to the email confirmation
				// page with the account's login filled in.
				if (responseException.ResponseCode == 311)
				{
					SharedModel.Email = accountService.Login;
					UAMPageModel.Navigate<RegConfirmationPage>(RegConfirmationModel);
					UAMPageModel.ClearNavigation();
					SharedModel.IsRequesting = false;
				}
				else
				{
					await SendResponseExceptionToUI(responseException);
				}
			}
			catch (DialogException dException)
			{
				await SendMultipleStringExceptionToUI(dException.ExcetpionItems);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		/// <summary>
		/// UAM/Login action
		/// </summary>
		private async Task LoginCallback()
		{
			try
			{
				SharedModel.IsRequesting = true;

				var response = await accountService.LoginAsync(SharedModel.Email, SharedModel.Password, LoginModel.IsRememberMe);

				if (response != null && response.TFARequired)
				{
					await this.DefineTFALogin(response as ResponseLoginTFA);
				}

				SharedModel.IsRequesting = false;
			}
			catch (ResponseException resException)
			{
				// Code 361 is handled the same way as 311: the user is taken to the confirmation
				// page.
				if (resException.ResponseCode == 311 || resException.ResponseCode == 361)
				{
					// 311 -> Login is not confirmed
					NavigateToRegConfirmationPage();
					// The background wait is given the typed email and password, so it can confirm
					// the account without more input.
					_ = Task.Run(() => this.accountService.StartWaitForconfirmAccount(SharedModel.Email, SharedModel.Password, true));
					SharedModel.IsRequesting = false;
				}
				else if (resException.ResponseCode == 303)
				{
					// Code 303 is replaced by the localized attempts-limit text with the email
					// filled in.
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcLoginAttemptsLimitReached".GetUAMLocalizedString(SharedModel.Email),
							303,
							(string)null)
					);
				}
				else
				{
					// Other server errors show in a dialog whose item carries the response code.
					await SendResponseExceptionToUI(resException, resException.ResponseCode);
				}
			}
			catch (Passwarden.App.Helpers.ValidationException validationException)
			{
				await SendStringExceptionToUI(validationException.Message);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		/// <summary>
		/// Takes a second-factor code and retries the login. A non-empty password means the
		/// password flow; an empty one, left by SocialLoginCallback, means the social flow.
		/// GoogleAuthenticator is sent as type 10, and other types as their enum value. If the
		/// response still wants TFA, this throws a 604 or 607 ResponseException, which the catch
		/// below shows inline and clears the input.
		/// </summary>
		private async Task SubmitTFAKeyCallback(string key)
		{
			try
			{
				SharedModel.IsRequesting = true;

				IResponseLogin response = null;

				if (!string.IsNullOrEmpty(LoginModel.Shared.Password))
				{
					response = await accountService.LoginAsync(SharedModel.Email, LoginModel.Shared.Password, LoginModel.IsRememberMe,
					(TFAModel.TFATypeItem.TFAType == TFAType.GoogleAuthenticator) ? 10 : ((int)TFAModel.TFATypeItem.TFAType), key);
				}
				else
				{
					response = await accountService.LoginSocialWithTFAAsync((TFAModel.TFATypeItem.TFAType == TFAType.GoogleAuthenticator) ? 10 : ((int)TFAModel.TFATypeItem.TFAType), key);
				}

				if (response != null)
				{
					var responseLoginTFA = response as ResponseLoginTFA;
					// Still needing TFA means the code was refused: with AttemptsLeft set it
					// counts as a plain invalid code, and without it the current method is locked.
					if (responseLoginTFA.TFARequired)
					{
						if (responseLoginTFA.AttemptsLeft.HasValue)
						{
							throw new ResponseException("S_EMA_INVALID_CODE".GetUAMLocalizedString(), 604, string.Empty);
						}
						else
						{
							// block tfa type
							TFAModel.TFATypeItem.IsActive = false;
							// The lock time comes from the status entry for the current type:
							// Info2 for SMS, Info3 for Email, otherwise Info10. Example: SMS with
							// Info2.ActivatedIn 3600 marks the item inactive with SecondsInBlock
							// 3600 before the 607 message.
							TFAModel.TFATypeItem.SecondsInBlock = TFAModel.TFATypeItem.TFAType == TFAType.SMS
								? responseLoginTFA.TFAStatus.Info2.ActivatedIn
								: TFAModel.TFATypeItem.TFAType == TFAType.Email
									? responseLoginTFA.TFAStatus.Info3.ActivatedIn
									: responseLoginTFA.TFAStatus.Info10.ActivatedIn;
							throw new ResponseException("S_EMA_ACCOUNT_BLOCKED_TO_1_HOUR".GetUAMLocalizedString(), 607, string.Empty);
						}
					}
				}


				if (SharedModel != null)
				{
					SharedModel.IsRequesting = false;
				}
			}
			catch (ResponseException e)
			{
				// Every branch shows the message inline, not in a dialog, and clears the typed
				// code. Code 606 becomes the localized invalid-code text.
				if (e.ResponseCode == 606)
				{
					await SendResponseExceptionToUI(
						new ResponseException("S_EMA_INVALID_CODE".GetUAMLocalizedString(), 606, e), showInDialog: false, clearInput: true);
				}
				else if (e.ResponseCode == 611)
				{
					// expired 2fa token -> try to resend email token
					await ResendTFAEmailCodeCallback();
					await SendResponseExceptionToUI(
						new ResponseException("S_EXPIRED_2FA_TOKEN".GetUAMLocalizedString(), 611, e), showInDialog: false, clearInput: true);
				}
				else
				{
					await SendResponseExceptionToUI(e, showInDialog: false, clearInput: true);
				}
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		/// <summary>
		/// User tap 'resend' key for TFA
		/// </summary>
		private async Task ResendTFAEmailCodeCallback()
		{
			try
			{
				await accountService.SendTFAMailOneMoreTime(string.IsNullOrEmpty(LoginModel.Shared.Password) ? SocialRegModel.Email : SharedModel.Email);
			}
			catch (ResponseException responseException)
			{
				// Code 608 turns off resending, and the block length in seconds is read from the
				// inner exception's message; if there is no inner exception, it is 0.
				if (responseException.ResponseCode == 608)
				{
					// block resend functionality
					TFAModel.IsResendMailsLeft = false;
					TFAModel.SecondsInResendMailBlock = int.Parse(responseException.InnerException?.Message ?? "0");
				}
				await SendResponseExceptionToUI(responseException, showInDialog: false);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		/// <summary>
		/// Registers with the email and the code saved on the one-time password model;
		/// VerificateOneTimePasswordCallback stores that code when the user enters it.
		/// </summary>
		private async Task CreateAccountCallback()
		{
			try
			{
				SharedModel.IsRequesting = true;

				await accountService.RegisterFastAccountAsync(OneTimePasswordModel.Shared.Email, OneTimePasswordModel.VerificationCode, true, RegModel.IsWantToReceiveMail);

				NavigateToRegConfirmationPage();
				SharedModel.IsRequesting = false;
				SharedModel.IsRequesting = false;
			}
			catch (ResponseException responseException)
			{
				await SendResponseExceptionToUI(responseException);
			}
			catch (Passwarden.App.Helpers.ValidationException validationException)
			{
				// A validation failure keeps its own code as the dialog item code.
				await SendStringExceptionToUI(validationException.Message, validationException.Code);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetLocalizedString());
			}
		}

		public async Task CreateGuestAccountAsync()
		{

		}

		/// <summary>
		/// Confirms the account with the emailed key. A false result becomes a plain Exception,
		/// which the last catch turns into the ConnectionError page state. Facebook sign-ups finish
		/// from the stored login response, and password sign-ups log in with the remembered
		/// password and stop the background wait. A non-empty social cache in any context other
		/// than Facebook does nothing more here.
		/// </summary>
		private async Task VerificateEmailCallback(string code)
		{
			try
			{
				SharedModel.IsRequesting = true;

				if (!await accountService.ConfirmAccountWithKey(code, SharedModel.Email))
				{
					throw new Exception();
				}

				if (!string.IsNullOrEmpty(accountService.SocialDataCache))
				{
					if (accountService.SocialContext == SocialContext.FacebookContext)
					{
						await accountService.ProcessLoginResponse(accountService.ResponseWaitForConfirm, true);
						SharedModel.IsRequesting = false;
						return;
					}
				}
				else
				{
					RegModel.IsWantToReceiveMail = false;
					SharedModel.IsRequesting = false;
					await accountService.LoginAsync(SharedModel.Email, SharedModel.Password, true);
					accountService.StopWaitForconfirmAccount();
				}
			}
			catch (ResponseException resException)
			{
				// Code 307 is shown as the localized invalid-code message with code 606.
				if (resException.ResponseCode == 307)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"S_EMA_INVALID_CODE".GetUAMLocalizedString(),
							606,
							resException),
						showInDialog: false, clearInput: true);
					return;
				}
				// Code 301 only clears the spinner, without a message; every other code is shown
				// inline and clears the input.
				if (resException.ResponseCode != 301)
				{
					await SendResponseExceptionToUI(resException, showInDialog: false, clearInput: true);
				}
				else
				{
					SharedModel.IsRequesting = false;
				}
			}
			catch (Exception)
			{
				RegConfirmationModel.RegConfPageState = RegConfPageState.ConnectionError;
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		/// <summary>
		/// Any failure while stopping the wait is swallowed, so unloading the page never throws.
		/// </summary>
		private void RegConfirmationPageUnloadedCallback()
		{
			try
			{
				accountService.StopWaitForconfirmAccount();
			}
			catch (Exception)
			{
			}
		}

		private async Task ResendEmailApproveCallback()
		{
			try
			{
				await accountService.ResendConfirmationMail(SharedModel.Email);
			}
			catch (ResponseException resException)
			{
				// Codes 608 and 361 both turn off resending for the number of seconds given in the
				// inner exception's message, or 0 if there is none, and switch the page to its
				// ConnectionError state.
				if (resException.ResponseCode == 608
					|| resException.ResponseCode == 361)
				{
					RegConfirmationModel.IsResendMailsLeft = false;
					RegConfirmationModel.SecondsInResendMailBlock = int.Parse(resException.InnerException?.Message ?? "0");
					RegConfirmationModel.RegConfPageState = RegConfPageState.ConnectionError;
				}
				await SendResponseExceptionToUI(resException, showInDialog: false);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		/// <summary>
		/// Sends the recovery email. The email is checked before the spinner starts, and success
		/// switches the recovery page to its Success state.
		/// </summary>
		private async Task PassRecoveryCallback()
		{
			try
			{
				if (!ValidationHelper.IsEmailValid(SharedModel.Email))
				{
					throw new DialogException(new List<DialogExcetpionItem>
					{
						new DialogExcetpionItem(9301, null),
					});
				}
				SharedModel.IsRequesting = true;

				await accountService.SendRecoverMail(SharedModel.Email);

				RecoveryModel.RecoveryPageState = RecoveryPageState.Success;
				SharedModel.IsRequesting = false;
			}
			catch (ResponseException resException)
			{
				await SendResponseExceptionToUI(resException);
			}
			catch (DialogException dException)
			{
				await SendMultipleStringExceptionToUI(dException.ExcetpionItems);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		private async Task CreateSupportMailCallback()
		{
			await mailingService.SendSupportMail();
		}

		private void NavigateToPassRecoveryCallback()
		{
			UAMPageModel.Navigate<PasswordRecoveryPage>(RecoveryModel);
		}

		/// <summary>
		/// The page name is ignored; every back action from these models returns to the login page.
		/// </summary>
		private void NavigateToBackCallback(string backPageName)
		{
			NavigateToLoginCallback();
		}

		/// <summary>
		/// Every caller of this method lands on the one-time password confirmation page with its
		/// model.
		/// </summary>
		public void NavigateToRegConfirmationPage()
		{
			UAMPageModel.Navigate<OneTimePasswordConfimationPage>(OneTimePasswordModel);
		}

		/// <summary>
		/// Builds one message from the exception: title and description on two lines, otherwise
		/// whichever one is set, otherwise the exception's Message. It shows the message in a
		/// dialog when asked, and always passes it to the page's inline error callback, with
		/// clearInput telling the page to empty its input. Nothing is shown once ClearAuth has
		/// nulled the models, and any failure here is only logged with dumps of the exception and
		/// both models.
		/// </summary>
		private async Task SendResponseExceptionToUI(ResponseException e, bool showInDialog = true, bool clearInput = false, int code = -1)
		{
			try
			{
				if (SharedModel != null && UAMPageModel != null)
				{
					SharedModel.IsRequesting = false;
					string error = "";
					if (!string.IsNullOrEmpty(e.CustomErrorTitle) && !string.IsNullOrEmpty(e.CustomErrorDesc))
					{
						error = e.CustomErrorTitle + "\n" + e.CustomErrorDesc;
					}
					else if (!string.IsNullOrEmpty(e.CustomErrorTitle))
					{
						error = e.CustomErrorTitle;
					}
					else if (!string.IsNullOrEmpty(e.CustomErrorDesc))
					{
						// Here the title is empty, so the result is just the description.
						error = e.CustomErrorTitle + e.CustomErrorDesc;
					}
					else
					{
						error = e.Message;
					}

					if (showInDialog)
					{
						// A server lockout text is turned into the localized one. Example:
						// "…Please try again in 15 minutes." is left as "15 " after both
						// replacements; Int32.TryParse allows the trailing space, so the localized
						// text receives "15".
						if (error.Contains("You input the wrong password several times in a row. Please try again in ") &&
							Int32.TryParse(error.Replace("You input the wrong password several times in a row. Please try again in ", "").Replace("minutes.", ""), out int minutes))
						{
							error = this.localizer.GetLocalizedWithArg("S_WRONG_PASSWORD_IMPUT_LIMIT", minutes.ToString());
						}

						await UAMPageModel?.ShowDialogExceptionCallback(new List<DialogExcetpionItem>
					{
						new DialogExcetpionItem(code, error),
					});
					}

					SharedModel.ShowPageExceptionCallback?.Invoke(error, clearInput);
				}
			}
			catch (Exception ex)
			{
				Logger.Error("SendResponseExceptionToUI fucked up", ex);
				Logger.Info("ResponseException\n" + LoggingSettings.GetLogFor(e));
				Logger.Info("SharedModel\n" + LoggingSettings.GetLogFor(SharedModel));
				Logger.Info("UAMPageModel\n" + LoggingSettings.GetLogFor(UAMPageModel));
			}
		}

		/// <summary>
		/// Shows the exception in a dialog whose item carries the given code instead of -1.
		/// </summary>
		private async Task SendResponseExceptionToUI(ResponseException e, int code)
		{
			await SendResponseExceptionToUI(e, showInDialog: true, clearInput: false, code: code);
		}

		/// <summary>
		/// Wraps a single message as a one-item list; the default code -1 marks an item with no
		/// server code.
		/// </summary>
		private async Task SendStringExceptionToUI(string message, int code = -1)
		{
			await SendMultipleStringExceptionToUI(new List<DialogExcetpionItem>
			{
				new DialogExcetpionItem(code, message),
			});
		}

		/// <summary>
		/// Clears the spinner and shows every item in one dialog; nothing is shown after ClearAuth.
		/// </summary>
		private async Task SendMultipleStringExceptionToUI(List<DialogExcetpionItem> exceptions)
		{
			try
			{
				if (SharedModel != null && UAMPageModel != null)
				{
					SharedModel.IsRequesting = false;
					await UAMPageModel?.ShowDialogExceptionCallback(exceptions);
				}
			}
			catch (Exception ex)
			{
				Logger.Error("SendMultipleStringExceptionToUI fucked up", ex);
				Logger.Info("SharedModel\n" + LoggingSettings.GetLogFor(SharedModel));
				Logger.Info("UAMPageModel\n" + LoggingSettings.GetLogFor(UAMPageModel));
			}
		}

		/// <summary>
		/// Sets up the TFA page from the server's status. When every method is locked, it offers
		/// the method with the shortest remaining lock; otherwise it starts with the type the
		/// server asked for and lists the other enabled methods. It also saves the social email for
		/// resends, clears the spinner and, for email TFA, sends the first code.
		/// </summary>
		private async Task DefineTFALogin(ResponseLoginTFA responseLoginTFA, bool isTFAFromSocial = false, string email = null)
		{
			// if all TFA type methods are blocked -> get tfa type with the shortest blocked time
			bool isTfaNeededAndAllMethodBlocks = responseLoginTFA.TFAStatus.Info2?.IsActive == false
				&& responseLoginTFA.TFAStatus.Info3?.IsActive == false
				&& responseLoginTFA.TFAStatus.Info10?.IsActive == false;

			// A null status entry makes its comparison false, so this branch needs all three
			// entries present and inactive.
			if (isTfaNeededAndAllMethodBlocks)
			{
				var tfaBlockedList = new List<TFAInfo>();

				if (responseLoginTFA.TFAStatus.Info2 != null && responseLoginTFA.TFAStatus.Info2.IsEnabled)
				{
					tfaBlockedList.Add(responseLoginTFA.TFAStatus.Info2);
				}

				if (responseLoginTFA.TFAStatus.Info3 != null && responseLoginTFA.TFAStatus.Info3.IsEnabled)
				{
					tfaBlockedList.Add(responseLoginTFA.TFAStatus.Info3);
				}

				// Info10 joins the list even if it is not enabled, so the list is never empty.
				tfaBlockedList.Add(responseLoginTFA.TFAStatus.Info10);

				// Sorting descending and taking the last item picks the shortest lock. Example:
				// SMS 1800, Email 600 and authenticator 3600 sort to 3600, 1800, 600, so Email is
				// chosen with SecondsInBlock 600.
				var selectedTFAInfo = tfaBlockedList.OrderByDescending(cur => cur.ActivatedIn).Last();
				var tfaType = TFAType.GoogleAuthenticator;
				if (selectedTFAInfo == responseLoginTFA.TFAStatus.Info2)
				{
					tfaType = TFAType.SMS;
				}
				else if (selectedTFAInfo == responseLoginTFA.TFAStatus.Info3)
				{
					tfaType = TFAType.Email;
				}

				TFAModel.IsResendMailsLeft = true; // enabled for email resend;
				TFAModel.TFATypeItem = new TFATypeItem()
				{
					TFAModel = TFAModel,
					TFAType = tfaType,
					SecondsInBlock = selectedTFAInfo.ActivatedIn
				};
				// block tfa type
				TFAModel.TFATypeItem.IsActive = false;
				TFAModel.TryTFATypeOptions.Clear();
				TFAModel.NotActiveTFATypeOptions.Clear();
			}
			else
			{
				TFAModel.IsResendMailsLeft = true; // enabled for email resend;

				TFAModel.TFATypeItem = new TFATypeItem()
				{
					TFAModel = TFAModel,
					TFAType = (TFAType)responseLoginTFA.TFAType,
				};
				TFAModel.TFATypeItem.IsActive = true;

				TFAModel.TryTFATypeOptions.Clear();
				TFAModel.NotActiveTFATypeOptions.Clear();

				// Other enabled methods are offered; active ones go to the try list, blocked ones to
				// the not-active list.
				if ((responseLoginTFA.TFAStatus.Info2?.IsEnabled ?? false) && TFAModel.TFATypeItem.TFAType != TFAType.SMS)
				{
					AddTFATypeOption(new TFATypeItem
					{
						TFAModel = TFAModel,
						TFAType = TFAType.SMS,
						SecondsInBlock = responseLoginTFA.TFAStatus.Info2.ActivatedIn,
						IsActive = responseLoginTFA.TFAStatus.Info2.IsActive,
					});
				}

				if ((responseLoginTFA.TFAStatus.Info3?.IsEnabled ?? false) && TFAModel.TFATypeItem.TFAType != TFAType.Email)
				{
					AddTFATypeOption(new TFATypeItem
					{
						TFAModel = TFAModel,
						TFAType = TFAType.Email,
						SecondsInBlock = responseLoginTFA.TFAStatus.Info3.ActivatedIn,
						IsActive = responseLoginTFA.TFAStatus.Info3.IsActive,
					});
				}

				if ((responseLoginTFA.TFAStatus.Info10?.IsEnabled ?? false) && TFAModel.TFATypeItem.TFAType != TFAType.GoogleAuthenticator)
				{
					AddTFATypeOption(new TFATypeItem
					{
						TFAModel = TFAModel,
						TFAType = TFAType.GoogleAuthenticator,
						SecondsInBlock = responseLoginTFA.TFAStatus.Info10.ActivatedIn,
						IsActive = responseLoginTFA.TFAStatus.Info10.IsActive,
					});
				}
			}

			if (isTFAFromSocial)
			{
				SocialRegModel.Email = email;
			}

			// The password is restored after navigating, so SubmitTFAKeyCallback still branches on
			// the value it had before the TFA page opened.
			var pass = LoginModel.Shared.Password;
			UAMPageModel.Navigate<TFAPage>(TFAModel);
			LoginModel.Shared.Password = pass;

			SharedModel.IsRequesting = false;

			// The first email code is sent at once and the resend button stays off for 15 seconds.
			// Callers that await this method, such as LoginCallback, resume only after that delay,
			// but the spinner is already off.
			if (TFAModel.TFATypeItem.TFAType == TFAType.Email)
			{
				TFAModel.IsResendMailEnabled = false;
				await ResendTFAEmailCodeCallback();
				await Task.Delay(15 * 1000);
				TFAModel.IsResendMailEnabled = true;
			}

			// With every method locked, the lock message is shown inline once the page is ready.
			if (isTfaNeededAndAllMethodBlocks)
			{
				await SendResponseExceptionToUI(
						new ResponseException("S_EMA_ACCOUNT_BLOCKED_TO_1_HOUR".GetUAMLocalizedString(), 611, (string)null), showInDialog: false);
			}
		}

		/// <summary>
		/// Active methods are offered as alternatives to try; locked ones go to the not-active list
		/// with their lock time.
		/// </summary>
		private void AddTFATypeOption(TFATypeItem item)
		{
			if (item.IsActive)
			{
				TFAModel.TryTFATypeOptions.Add(item);
			}
			else
			{
				TFAModel.NotActiveTFATypeOptions.Add(item);
			}
		}

		/// <summary>
		/// Splits the localized consent text at anchor tags into plain and link pieces. Example:
		/// 'agree to &lt;a href="KEY_POLICY_LINK"&gt;&lt;font
		/// color="#00aaff"&gt;Terms&lt;/font&gt;&lt;/a&gt;.' splits into "agree to ", a piece from
		/// which the key KEY_POLICY_LINK and the text "Terms" are taken, and ".". Any parse error
		/// keeps the items collected so far.
		/// </summary>
		private void InitializeTerms()
		{
			string termsTextLocalized = "S_EMA_BY_CONTINUING_YOU_AGREE".GetUAMLocalizedString();

			// Maps a link key to its fixed policy address; an unknown key gives a null link.
			Uri DefineLink(string linkKey)
			{
				Uri result = null;
				switch (linkKey)
				{
					case "KEY_AGE_CERT_LINK":
						result = new Uri("https://www.vendor.example/age-certification");
						break;
					case "KEY_POLICY_LINK":
						result = new Uri("https://www.vendor.example/eua");
						break;
					case "KEY_PRIVACY_LINK":
						result = new Uri("https://www.vendor.example/privacy-policy");
						break;
					case "KEY_DATA_USAGE_LINK":
						result = new Uri("https://www.vendor.example/passwarden/data-usage-regulations");
						break;
				}
				return result;
			}

			List<PolicyItemBase> termItems = new List<PolicyItemBase>();
			try
			{
				string[] hrefs = termsTextLocalized.Split(new string[] { "<a href=", "</a>" }, StringSplitOptions.RemoveEmptyEntries);

				for (int i = 0; i < hrefs.Length; i++)
				{
					// startIndex points just past the opening colored font tag, and endIndex at
					// the last closing font tag.
					int startIndex = hrefs[i].IndexOf("<font color=\"#00aaff\">", StringComparison.OrdinalIgnoreCase) + "<font color=\"#00aaff\">".Length;
					int endIndex = hrefs[i].LastIndexOf("</font>", StringComparison.Ordinal);

					if (startIndex != -1 && endIndex != -1 && endIndex > startIndex)
					{
						// The link key is the first double-quoted value in the piece, with its
						// quotes trimmed.
						string linkKey = Regex.Matches(hrefs[i], "\".*?\"")[0].Value.Trim('"');

						termItems.Add(new PolicyItem()
						{
							Text = hrefs[i].Substring(startIndex, endIndex - startIndex),
							Link = DefineLink(linkKey)
						});
					}
					else
					{
						termItems.Add(new PolicyItemBase()
						{
							Text = hrefs[i],
						});
					}
				}
			}
			catch (Exception)
			{
			}

			// Both models share the same list instance.
			SocialRegModel.Terms = termItems;
			RegModel.Terms = termItems;
		}

		/// <summary>
		/// Runs on LoggedIn and Registered. It drops every sign-in model, clears the container's
		/// navigation, re-arms StartLoginProcess and saves the login page as the next start page.
		/// </summary>
		private void ClearAuth()
		{
			this.SharedModel = null;
			this.LoginModel = null;
			this.RegModel = null;
			this.RegConfirmationModel = null;
			this.RecoveryModel = null;
			this.TFAModel = null;
			this.SocialRegModel = null;
			this.OnBoardingModel = null;

			UAMPageModel?.ClearNavigation();
			this.UAMPageModel = null;

			this.isUAMLoaded = false;

			settings.Set<string>("LastUAMOpenedPage", "UAM_WPF.LoginPage", true, false);
		}

		private void NavigateToCreateAccountCallback()
		{
			UAMPageModel.Navigate<RegistrationPage>(RegModel);
			UAMPageModel.ClearNavigation();
		}

		private void NavigateToLoginCallback()
		{
			UAMPageModel.Navigate<LoginPage>(LoginModel);
			settings.Set("LastUAMOpenedPage", 1, true, false);
		}

		/// <summary>
		/// Asks the server to email a one-time code for the typed address, then opens the code
		/// entry page. Codes 303, 361, 615 and 323 are replaced by localized messages, and other
		/// codes are shown with their own code.
		/// </summary>
		private async Task LoginWithoutPasswordCallback()
		{
			try
			{
				SharedModel.IsRequesting = true;

				await accountService.LoginWithoutPasswordAsync(SharedModel.Email);

				SharedModel.IsRequesting = false;

				UAMPageModel.Navigate<OneTimePasswordConfimationPage>(OneTimePasswordModel);
			}
			catch (ResponseException responseException)
			{
				if (responseException.ResponseCode == 303)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcLoginAttemptsLimitReached".GetUAMLocalizedString(SharedModel.Email),
							303,
							(string)null)
					);
				}
				else if (responseException.ResponseCode == 361)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"S_TOO_MUCH_MAIL".GetUAMLocalizedString(),
							361,
							(string)null));
				}
				else if (responseException.ResponseCode == 615)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcFastLogin2FAError".GetLocalizedString(),
							615,
							(string)null));
				}
				else if (responseException.ResponseCode == 323)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcFastLoginSocialError".GetLocalizedString(),
							323,
							(string)null));
				}
				else
				{
					await SendResponseExceptionToUI(responseException, responseException.ResponseCode);
				}
			}
			catch (Passwarden.App.Helpers.ValidationException validationException)
			{
				await SendStringExceptionToUI(validationException.Message);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetLocalizedString());
			}
		}

		/// <summary>
		/// The server status for the typed email picks the next page: 1 opens registration, 2 opens
		/// the password page, and any other value opens the one-time code page.
		/// </summary>
		private async Task CheckUserStatus()
		{
			ResponseUserInfo.ResponseUserStatus response = null;

			try
			{
				SharedModel.IsRequesting = true;

				response = await accountService.CheckUserStatusAsync(SharedModel.Email);

				if (response.Status == 1)
				{
					UAMPageModel.Navigate<RegistrationPage>(RegModel);
				}
				else if (response.Status == 2)
				{
					UAMPageModel.Navigate<PasswordConfirmPage>(LoginModel);
				}
				else
				{
					UAMPageModel.Navigate<OneTimePasswordConfimationPage>(OneTimePasswordModel);
				}
				SharedModel.IsRequesting = false;
			}
			catch (ResponseException responseException)
			{
				if (responseException.ResponseCode == 303)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcLoginAttemptsLimitReached".GetUAMLocalizedString(SharedModel.Email),
							303,
							(string)null)
					);
				}
				else if (responseException.ResponseCode == 615)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcFastLogin2FAError".GetLocalizedString(),
							615,
							(string)null));
				}
				else if (responseException.ResponseCode == 323)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcFastLoginSocialError".GetLocalizedString(),
							323,
							(string)null));
				}
				else if (responseException.ResponseCode == 361)
				{
					// Code 361 still opens the code page, with the too-many-mails message shown
					// above it.
					UAMPageModel.Navigate<OneTimePasswordConfimationPage>(OneTimePasswordModel);
					await SendResponseExceptionToUI(
						new ResponseException(
							"S_TOO_MUCH_MAIL".GetUAMLocalizedString(),
							361,
							(string)null));
				}
				else
				{
					await SendResponseExceptionToUI(responseException, responseException.ResponseCode);
				}
			}
			catch (Passwarden.App.Helpers.ValidationException validationException)
			{
				await SendStringExceptionToUI(validationException.Message);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetLocalizedString());
			}
		}

		/// <summary>
		/// Resolves the RPC service from the container on each call. Sending Registered makes this
		/// instance run ClearAuth, and the confirmation wait is then started in the background with
		/// the new credentials.
		/// </summary>
		public async Task RegisterAccountAsync(string login, string password, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
		{
			var rpcService = SimpleIoc.Default.GetInstance<IRpcService>();

			await rpcService.RegisterAccountAsync(login, password, null, null, null, null, isAgreeTermsConditions, doReceiveEmails, token);

			this.settings.CurrentUser = login;
			messenger.SendEx(AppMessages.Registered);
			messenger.SendEx(AppMessages.Registered);
			_ = Task.Run(async () => await accountService.StartWaitForconfirmAccount(login, password, true));
		}

		/// <summary>
		/// The same as RegisterAccountAsync, but the fast variant starts no confirmation wait.
		/// </summary>
		public async Task RegisterFastAccountAsync(string login, string password, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
		{
			var rpcService = SimpleIoc.Default.GetInstance<IRpcService>();

			await rpcService.RegisterFastAccountAsync(login, password, null, null, null, null, isAgreeTermsConditions, doReceiveEmails, token);

			this.settings.CurrentUser = login;
			messenger.SendEx(AppMessages.Registered);
		}

		/// <summary>
		/// Uses the social login and auth parameters cached by an earlier Google sign-in attempt.
		/// Because of ConfigureAwait(false), the code after the RPC call may continue on a
		/// thread-pool thread.
		/// </summary>
		public async Task RegisterGoogleAccountAsync(bool doReceiveEmails, CancellationToken token = default)
		{
			var rpcService = SimpleIoc.Default.GetInstance<IRpcService>();
			var params1 = accountService.AuthParamsCache;
			var login = accountService.SocialDataCache;
			accountService.SocialServiceCache = "googleplus";
			var soclogargs = new SocialLoginArgs {Login = login, Service = "googleplus", Params = params1};

			var loginResponse = await rpcService.SocialRegisterAsync(soclogargs, doReceiveEmails, token).ConfigureAwait(false);
			messenger.SendEx(AppMessages.Registered, login);
			await accountService.ProcessLoginResponse(loginResponse, true);
		}

		/// <summary>
		/// A non-empty login replaces the cached social login before the shared Facebook path runs.
		/// </summary>
		public async Task RegisterFacebookAccountAsync(string login, bool doReceiveEmails, CancellationToken token = default)
		{
			if (!string.IsNullOrEmpty(login))
			{
				accountService.SocialDataCache = login;
			}

			await RegisterFacebookAccountAsync(doReceiveEmails, token);
		}

		/// <summary>
		/// Throws unless both the cached auth parameters and the social login are present. An
		/// unconfirmed result is kept in ResponseWaitForConfirm before the login response is
		/// processed.
		/// </summary>
		public async Task RegisterFacebookAccountAsync(bool doReceiveEmails, CancellationToken token = default)
		{
			var rpcService = SimpleIoc.Default.GetInstance<IRpcService>();
			var params1 = accountService.AuthParamsCache;
			var login = accountService.SocialDataCache;

			if (string.IsNullOrEmpty(params1) || string.IsNullOrEmpty(login))
			{
				throw new Exception("Cannot load params");
			}
			accountService.SocialServiceCache = "facebook";
			var soclogargs = new SocialLoginArgs { Login = login, Service = "facebook", Params = params1 };

			var loginResponse = await rpcService.SocialRegisterAsync(soclogargs, doReceiveEmails, token).ConfigureAwait(false);
			if (!loginResponse.Confirmed)
			{
				this.ResponseWaitForConfirm = loginResponse;
			}
			messenger.SendEx(AppMessages.Registered);
			await accountService.ProcessLoginResponse(loginResponse, true);
		}

		/// <summary>
		/// The entered code is stored as the shared password and as the model's VerificationCode,
		/// which CreateAccountCallback reads later. A non-empty password makes SubmitTFAKeyCallback
		/// use the password path with this code.
		/// </summary>
		private async Task VerificateOneTimePasswordCallback(string code)
		{
			IResponseLogin response = null;

			try
			{
				SharedModel.IsRequesting = true;
				SharedModel.Password = code;

				OneTimePasswordModel.VerificationCode = code;
				response = await accountService.ConfirmOneTimePassword(code, SharedModel.Email);

				if (response != null && response.TFARequired)
				{
					SharedModel.IsOneTime = true;
					await this.DefineTFALogin(response as ResponseLoginTFA);
				}
			}
			catch (ResponseException resException)
			{
				if (resException.ResponseCode == 303)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcLoginAttemptsLimitReached".GetUAMLocalizedString(SharedModel.Email),
							303,
							(string)null),
						showInDialog: false, clearInput: true);
				}
				else if (resException.ResponseCode == 307 || resException.ResponseCode == 302)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"S_EMA_INVALID_CODE".GetUAMLocalizedString(),
							307,
							resException),
						showInDialog: false, clearInput: true);

				}
				else if (resException.ResponseCode == 385)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							resException.Message,
							385,
							resException),
						showInDialog: false, clearInput: true);

				}
				else
				{
					await SendResponseExceptionToUI(resException, resException.ResponseCode);
				}
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}

		/// <summary>
		/// Requests a new one-time code for the same email without leaving the page. The error
		/// mapping matches LoginWithoutPasswordCallback, except that code 385 shows the server's
		/// own message inline.
		/// </summary>
		private async Task ResendOneTimePasswordCallback()
		{
			try
			{
				SharedModel.IsRequesting = true;

				await accountService.LoginWithoutPasswordAsync(SharedModel.Email);

				SharedModel.IsRequesting = false;
			}
			catch (ResponseException responseException)
			{
				if (responseException.ResponseCode == 303)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcLoginAttemptsLimitReached".GetUAMLocalizedString(SharedModel.Email),
							303,
							(string)null)
					);
				}
				else if (responseException.ResponseCode == 361)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"S_TOO_MUCH_MAIL".GetUAMLocalizedString(),
							361,
							(string)null));
				}
				else if (responseException.ResponseCode == 615)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcFastLogin2FAError".GetUAMLocalizedString(),
							615,
							(string)null));
				}
				else if (responseException.ResponseCode == 323)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							"RpcFastLoginSocialError".GetUAMLocalizedString(),
							323,
							(string)null));
				}
				else if (responseException.ResponseCode == 385)
				{
					await SendResponseExceptionToUI(
						new ResponseException(
							responseException.Message,
							385,
							responseException), 
						showInDialog: false, clearInput: true);

				}
				else
				{
					await SendResponseExceptionToUI(responseException, responseException.ResponseCode);
				}
			}
			catch (Passwarden.App.Helpers.ValidationException validationException)
			{
				await SendStringExceptionToUI(validationException.Message);
			}
			catch (Exception)
			{
				await SendStringExceptionToUI("RpcGeneralServerError".GetUAMLocalizedString());
			}
		}
	}
}
