/*
 * Row view model for one stored container in a list. Setting Container runs UpdateProperties,
 * which recomputes the name, local timestamp, tag copy, expiry flags and quality level, and resets
 * the cached field-presence flags. The Has...Field properties answer lazily from the container's
 * items and keep the answer until the next UpdateProperties. Quality thresholds and the
 * expiring-soon window are fixed at construction and must be set before Container, because
 * UpdateProperties reads them. RefreshTagsInContainer writes the edited DataTags back into the
 * container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MobileApp.Resources;
using MobileApp.Utils.Enums;
using MobileApp.Utils.Extensions;
using MobileClientLayer.Data;
using OfflineAccessDataLayer.Database.JalrotorEntity;
using OfflineAccessDataLayer.Database.MtoEntity;
using OfflineAccessDataLayer.Sync;

namespace MobileApp.Utils.BindingObjects
{
	public class ContainerListBinding : BindableBase
	{
		private MtoContainer? _container;
		private UserInformation? _userInformation;
		private string? _containerName;
		private int _containerQualityLevel;
		private DateTime _containerTimeStamp;
		private bool _showMenu;
		private ContainerCommandCollection? _commands;
		/// <summary>
		/// Null means not yet computed. The Has...Field getters fill these on first read, and
		/// UpdateProperties sets them back to null.
		/// </summary>
		private bool? _hasUsernameField;
		private bool? _hasPasswordField;
		private bool? _hasUrlField;
		private bool? _hasOtpField;
		private SyncErrorRootContainer? _syncError;
		private ObservableCollection<JalrotorDataTag>? _dataTags;
		private bool _validTimeStampExpiringSoon;
		private bool _validTimeStampIsExpired;

		public MtoContainer? Container
		{
			get => _container;
			set
			{
				SetProperty(ref _container, value);
				UpdateProperties();
			}
		}
		public UserInformation? UserInformation {
			get => _userInformation;
			set => SetProperty(ref _userInformation, value);
		}
		public string? ContainerName
		{
			get => _containerName;
			set => SetProperty(ref _containerName, value);
		}
		public int ContainerQualityLevel
		{
			get => _containerQualityLevel;
			set => SetProperty(ref _containerQualityLevel, value);
		}
		public DateTime ContainerTimeStamp
		{
			get => _containerTimeStamp;
			set => SetProperty(ref _containerTimeStamp, value);
		}
		public bool ShowMenu
		{
			get => _showMenu;
			set => SetProperty(ref _showMenu, value);
		}
		public ContainerCommandCollection Commands
		{
			get => _commands!;
			set => SetProperty(ref _commands, value);
		}
		public bool HasUsernameField
		{
			get
			{
				// The ??= caches the result until UpdateProperties clears it, including false when
				// Container or Items is null.
				return _hasUsernameField ??= Container?.Items?.Any(i =>
					    i.ContainerItemType is MtoContainerItemType.Username or MtoContainerItemType.Email) ?? false;
			}
		}
		/// <summary>
		/// The value of the field that HasUsernameField finds, shown under the name in the list.
		/// </summary>
		public string? UserName => Container?.Items?.FirstOrDefault(i =>
			i.ContainerItemType is MtoContainerItemType.Username or MtoContainerItemType.Email)?.Value;

		public bool HasPasswordField
		{
			get
			{
				return _hasPasswordField ??= Container?.Items?.Any(i =>
					    i.ContainerItemType is MtoContainerItemType.Password or MtoContainerItemType.Passphrase) ?? false;
			}
		}

		/// <summary>
		/// UserInformation is dereferenced with !, so it has to be set before this property is
		/// read; the constructor sets it right after Container.
		/// </summary>
		public bool CanPasswordBeRevealed => HasPasswordField && UserInformation!.IsRestrictiveUser == false;

		public bool HasUrlField
		{
			get
			{
				return _hasUrlField ??= Container?.Items?.Any(i => i.ContainerItemType is MtoContainerItemType.Url) ??
				                        false;
			}
		}
		public bool HasOtpField
		{
			get
			{
				return _hasOtpField ??= Container?.Items?.Any(i => i.ContainerItemType is MtoContainerItemType.OneTimePassword) ??
				                        false;
			}
		}
		public string BaseContainerName => Container?.Info?.BaseContainerName ?? "\u200b";
		public int? QualityLevel1 { get; }
		public int? QualityLevel2 { get; }
		public int? ExpiringSoonDays { get; }

		public SyncErrorRootContainer? SyncError
		{
			get => _syncError;
			set
			{
				SetProperty(ref _syncError, value);
				OnPropertyChanged(nameof(HasSyncError));
			}
		}
		public bool HasSyncError => SyncError != null;
		public ObservableCollection<JalrotorDataTag>? DataTags
		{
			get => _dataTags;
			set => SetProperty(ref _dataTags, value);
		}

		public bool ValidTimeStampExpiringSoon
		{
			get => _validTimeStampExpiringSoon;
			set => SetProperty(ref _validTimeStampExpiringSoon, value);
		}

		public bool ValidTimeStampIsExpired
		{
			get => _validTimeStampIsExpired;
			set => SetProperty(ref _validTimeStampIsExpired, value);
		}

		/// <summary>
		/// The three thresholds are assigned before Container because the Container setter runs
		/// UpdateProperties, which uses QualityLevel1, QualityLevel2 and ExpiringSoonDays.
		/// </summary>
		public ContainerListBinding(MtoContainer container, int? qualityLevel1, int? qualityLevel2, int? expiringSoonDays, UserInformation userInformation)
		{
			QualityLevel1 = qualityLevel1;
			QualityLevel2 = qualityLevel2;
			ExpiringSoonDays = expiringSoonDays;
			Container = container;
			UserInformation = userInformation;
		}
		public void UpdateProperties()
		{
			// With no container only the name and quality level are reset; timestamps, tags,
			// expiry flags and cached field flags keep their previous values.
			if (Container == null)
			{
				ContainerName = null;
				ContainerQualityLevel = 0;
				return;
			}

			ContainerName = Container.DataName();
			ContainerTimeStamp = Container.TimeStampUtc.ToLocalTime();
			// A new collection is built from the container's list, so adding or removing tags here
			// does not change Container.DataTags until RefreshTagsInContainer runs.
			DataTags = new ObservableCollection<JalrotorDataTag>(Container.DataTags ?? new List<JalrotorDataTag>());

			if (string.IsNullOrWhiteSpace(ContainerName))
			{
				ContainerName = "Global.NoPasswordName".Instant();
			}

			var now = DateTime.Now;

			DateTime? localValidTimeStampUtc = Container.ValidTimeStampUtc?.ToLocalTime();
			// Without a valid timestamp, both expiry flags are cleared.
			if (localValidTimeStampUtc != null)
			{
				if (localValidTimeStampUtc < now)
				{
					ValidTimeStampExpiringSoon = false;
					ValidTimeStampIsExpired = true;
				}
				else
				{
					ValidTimeStampIsExpired = false;
					ValidTimeStampExpiringSoon = false;
					// Example: ExpiringSoonDays 7 and a valid timestamp 3 days ahead gives
					// TotalDays 3 < 7, so the expiring-soon flag is set. A timestamp 10 days ahead
					// leaves it false, and a null ExpiringSoonDays never sets it.
					if (ExpiringSoonDays != null && (localValidTimeStampUtc.Value - now).TotalDays <
					    ExpiringSoonDays)
					{
						ValidTimeStampExpiringSoon = true;
					}
				}
			}
			else
			{
				ValidTimeStampExpiringSoon = false;
				ValidTimeStampIsExpired = false;
			}
			LoadContainerQualityLevel();

			// Reset lazy loaded properties
			_hasUsernameField = default;
			_hasPasswordField = default;
			_hasUrlField = default;
			_hasOtpField = default;
			OnPropertyChanged(nameof(HasUsernameField));
			OnPropertyChanged(nameof(UserName));
			OnPropertyChanged(nameof(HasPasswordField));
			OnPropertyChanged(nameof(HasUrlField));
			OnPropertyChanged(nameof(HasOtpField));
		}

		/// <summary>
		/// Apply the latest changes in the tags to the container and vice versa
		/// </summary>
		public void RefreshTagsInContainer()
		{
			// Copies one way, from DataTags into the container's list. The list is cleared first,
			// so an empty or null DataTags leaves the container with no tags. Container must not
			// be null.
			if (Container!.DataTags == null)
			{
				Container.DataTags = new List<JalrotorDataTag>();
			}
			else
			{
				Container.DataTags.Clear();
			}

			if (DataTags == null || !DataTags.Any())
			{
				return;
			}

			Container.DataTags.AddRange(DataTags);
		}

		/// <summary>
		/// Maps ContainerQuality onto levels 0 to 3 using the two thresholds. Example with
		/// QualityLevel1 40 and QualityLevel2 80: quality 0 gives 0, 30 gives 1, 60 gives 2, and 80
		/// or 95 gives 3. If either threshold is missing the level is 0.
		/// </summary>
		private void LoadContainerQualityLevel()
		{
			if (Container!.ContainerQuality <= 0)
			{
				ContainerQualityLevel = 0;
				return;
			}

			if (!QualityLevel1.HasValue || !QualityLevel2.HasValue)
			{
				ContainerQualityLevel = 0;
				return;
			}

			if (Container.ContainerQuality <= QualityLevel1)
			{
				ContainerQualityLevel = 1;
				return;
			}

			if (Container.ContainerQuality > QualityLevel1 && Container.ContainerQuality < QualityLevel2)
			{
				ContainerQualityLevel = 2;
				return;
			}

			if (Container.ContainerQuality >= QualityLevel2)
			{
				ContainerQualityLevel = 3;
				return;
			}

			ContainerQualityLevel = 0;
		}
	}

	/// <summary>
	/// Commands a list row can invoke, each taking the row binding as its parameter; the row's
	/// Commands getter assumes this has been assigned.
	/// </summary>
	public class ContainerCommandCollection
	{
		public DelegateCommand<ContainerListBinding>? OpenPasswordCommand { get; set; }
		public DelegateCommand<ContainerListBinding>? CopyUsernameCommand { get; set; }
		public DelegateCommand<ContainerListBinding>? CopyPasswordCommand { get; set; }
		public DelegateCommand<ContainerListBinding>? CopyOtpCommand { get; set; }
		public DelegateCommand<ContainerListBinding>? OpenWebsiteCommand { get; set; }
		public DelegateCommand<ContainerListBinding>? CloseMenuCommand { get; set; }
	}
}
