/*
 * Wraps an RpcVault for the UI. It mirrors the vault's name and permission into bindable
 * properties and builds its page lazily. It keeps the Users list in step with the vault's partners
 * and counts records from the sync service cache. Handlers are created once in the constructor,
 * attached whenever RpcVault or Users is assigned, and detached by Clear. The vault event handlers
 * apply their changes on the UI dispatcher.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using RecordType = RpcClientExtended.DataObjects.RecordType;

namespace Passwarden.App.Models
{
	public class Vault : PropertyChangedBase
	{
		#region Fields

		private static SyncService syncService;

		private string name;
		private string owner;
		private AccessType accessType;
		private UserControl vaultPage;

		/// <summary>
		/// Stored delegates so that the same instances can be unsubscribed; a fresh lambda would
		/// not match.
		/// </summary>
		private Action onRpcVaultNameUpdated;
		private Action onRpcVaultPermissionUpdated;
		private RpcVault rpcVault;

		private NotifyCollectionChangedEventHandler usersCollectionChanged;
		private ObservableCollection<User> users;

		private static ExternalNavigationViewModel externalNavigationViewModel;
		private static IThemeService themeService;

		#endregion Fields

		#region Properties

		/// <summary>
		/// The first assignment, while name is still null, only stores the value. Later assignments
		/// also update the vault option name keyed by VaultUUID. NameChanged fires on every
		/// assignment.
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				bool isUpdated = false;

				if(name!=null)
				{
					isUpdated = true;
				}

				Set(ref name, value, nameof(Name));

				if(isUpdated)
				{
					RecordTypeHelper.UpdateVaultOptionName(name, VaultUUID);
				}

				NameChanged?.Invoke();
			}
		}

		public string Owner
		{
			get => owner;
			set => Set(ref owner, value, nameof(Owner));
		}

		public AccessType AccessType { get => accessType; set => Set(ref accessType, value, nameof(AccessType)); }

		/// <summary>
		/// Built on first read, as the all-vaults page or as a per-vault page bound to this vault.
		/// Clear sets it to null, so the next read builds a new one.
		/// </summary>
		public UserControl VaultPage
		{
			get
			{
				if (vaultPage == null)
				{
					VaultPage = IsAllVault ? new AllVaultsPage { DataContext = new AllVaultsViewModel() } : new VaultPage() { DataContext = new VaultViewModel(this) };
				}

				return vaultPage;
			}
			set => vaultPage = value;
		}

		public RpcVault RpcVault
		{
			get => rpcVault;
			// Moves both handlers from the previous vault to the new one. The value must not be
			// null, since it is dereferenced for subscription.
			set
			{
				if(rpcVault!=null)
				{
					rpcVault.NameUpdated -= onRpcVaultNameUpdated;
					rpcVault.PermissionUpdated -= onRpcVaultPermissionUpdated;
				}

				rpcVault = value;
				rpcVault.NameUpdated += onRpcVaultNameUpdated;
				rpcVault.PermissionUpdated += onRpcVaultPermissionUpdated;
			}
		}

		public string VaultUUID { get => RpcVault?.VaultUUID; }

		public System.Action NameChanged;

		public bool IsDefault => RpcVault?.IsPersonal ?? false;

		public bool IsAllVault { get; set; }
		public InternalNavigationVaultItem SelfInternalItem { get; set; }
		public ExternalNavigationVaultItem SelfExternalItem { get; set; }

		public ObservableCollection<User> PendingActions { get; set; }

		/// <summary>
		/// The change handler is attached only when IsDefault is false at the moment of assignment,
		/// which includes the case where RpcVault is not yet set.
		/// </summary>
		public ObservableCollection<User> Users
		{
			get => users;

			set
			{
				if (users != null)
				{
					users.CollectionChanged -= usersCollectionChanged;
				}

				users = value;

				if (users != null && !IsDefault)
				{
					users.CollectionChanged += usersCollectionChanged;
				}
			}
		}

		#endregion Properties

		#region Constructors

		static Vault()
		{
			syncService = SimpleIoc.Default.GetInstance<SyncService>();
			externalNavigationViewModel = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
			themeService = SimpleIoc.Default.GetInstance<IThemeService>();
		}

		public Vault()
		{
			onRpcVaultNameUpdated = async () =>
			{
				await DispatcherHelper.RunAsync(() =>
				{
					Name = rpcVault?.Name;

				}).Task.ConfigureAwait(false);
			};

			onRpcVaultPermissionUpdated = async () =>
			{
				await DispatcherHelper.RunAsync(() =>
				{
					// A missing vault yields mask 0 before it is turned into an access type.
					AccessType = PermissionMaskHelper.GetAccessTypeFromMask(rpcVault?.PermissiomMask ?? default(ulong));
				});
			};

			usersCollectionChanged = (sender, e) =>
			{
				//Vault Shared icon on the right side on External Panel
				string themeSuffix = "";
				// The "Light" suffix applies only when this vault is the selected one in the
				// external panel and the theme is Light. For example, selected with Light theme
				// and 3 partners gives "VaultSharedSideIconLight".
				if (SelfExternalItem != null && externalNavigationViewModel.VaultsItem.SelectedVault.Equals(SelfExternalItem) && themeService.Theme == Theme.Light)
				{
					themeSuffix = "Light";
				}

				if (RpcVault.Partners.Length > 1)
				{
					if (SelfExternalItem != null)
					{
						SelfExternalItem.SideIconKey = $"VaultSharedSideIcon{themeSuffix}";
					}
				}
				else
				{
					if (SelfExternalItem != null)
					{
						SelfExternalItem.SideIconKey = $"VaultSideIcon{themeSuffix}";
					}
				}
			};
		}
		#endregion Constructors

		/// <summary>
		/// First removes confirmed users whose invite ID is no longer among the partner IDs. Then
		/// each partner below mask 2047 whose email matches a user replaces that user with a new
		/// User, which moves the entry to the end. A partner at or above 2047 sets Owner. A null
		/// Users returns early, and any exception is swallowed.
		/// </summary>
		public void UpdateUsersListFromPartners()
		{
			try
			{
				var removeColl = Users?
					.Where(i => i.InviteStatusId == InviteStatus.Confirmed)
					.Select(j => j.UserInviteID)
					.Except(RpcVault.Partners.Select(z => z.Id))
					.ToList();

				if (removeColl == null)
				{
					return;
				}

				foreach (var ou in removeColl)
				{
					Users.Remove(Users.FirstOrDefault(i => i.UserInviteID == ou));
				}

				foreach (var partner in RpcVault.Partners)
				{
					if (partner.PermissionMask < 2047)
					{
						var item = Users.FirstOrDefault(i => i.Email == partner.Username);
						if (item != null)
						{
							Users.Remove(item);
							Users.Add(new User(partner));
						}
					}
					else
					{
						Owner = partner.Username;
					}
				}
			}
			catch { }
		}

		public int GetCounter(CategoryType categoryType)
		{
			try
			{
				// Returns 0 when the cache is empty or the vault's Removed value is 2.
				if (syncService.syncedTypes.Count == 0 || RpcVault.Removed == 2)
				{
					return 0;
				}

				// Looked up by UUID: every regenerate keys syncedTypes with new vault objects.
				List<RecordType> records = syncService.syncedTypes.First(i => i.Key.VaultUUID == RpcVault.VaultUUID).Value;

				if (categoryType == CategoryType.AllItems)
				{
					// Records whose RpcRecord is null are not counted, since null never equals 0.
					return records.Where(cur => cur.RpcRecord?.Removed == 0).Count();
				}

				// Other categories compare the enum's numeric value with each record's CategoryID.
				ulong categoryID = (ulong)categoryType;
				return records.Where(cur => cur.CategoryID == categoryID && cur.RpcRecord?.Removed == 0).Count();
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Counts non-removed records across all categories. A missing cache entry, or any
		/// exception, yields 0.
		/// </summary>
		public int GetRecordsCounter()
		{
			try
			{
				if (syncService.syncedTypes.Count == 0 || RpcVault.Removed == 2)
				{
					return 0;
				}

				KeyValuePair<RpcVault, List<RecordType>> currentVault = syncService.syncedTypes.First(i => i.Key.VaultUUID == rpcVault.VaultUUID);

				return currentVault.Value.Where(a => a.RpcRecord.Removed == 0).Count();
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Requires rpcVault and users to be set, since both are dereferenced while detaching the
		/// handlers.
		/// </summary>
		public override void Clear()
		{
			SelfInternalItem?.Clear();
			SelfExternalItem?.Clear();
			rpcVault.NameUpdated -= onRpcVaultNameUpdated;
			rpcVault.PermissionUpdated -= onRpcVaultPermissionUpdated;
			users.CollectionChanged -= usersCollectionChanged;
			NameChanged = null;
			VaultPage = null;
		}
	}
}
