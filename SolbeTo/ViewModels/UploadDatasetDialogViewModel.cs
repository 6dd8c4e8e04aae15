/*
 * Holds the options of an upload-dataset dialog and keeps them across runs through application
 * settings. The constructor fills the choice lists, restores saved values and applies defaults
 * where none are saved. SaveSettings writes the same values back in the same comma-separated form.
 * Several setters derive other properties: the public-data flag sets the title and the image rank,
 * the rank picks its label, and the chosen restriction text picks a PublishRestriction value.
 */
using SolbeTo.Internal;
using SolbeTo.Properties;
using TellaZo.DataLayer.Model;
using System;
using System.Collections.ObjectModel;

namespace SolbeTo.ViewModels
{
    public class UploadDatasetDialogViewModel : ValidatableModel
	{
		private string _pageTitle;

		public string PageTitle
		{
			get { return _pageTitle; }
			set { SetProperty(ref _pageTitle, value); }
		}

		private int _availableDays = 7;

		private string _maxImageRankLabel;

		public string MaxImageRankLabel
		{
			get { return _maxImageRankLabel; }
			set { SetProperty(ref _maxImageRankLabel, value); }
		}

		public bool Result { get; set; }

		public int AvailableDays
		{
			get { return _availableDays; }
			set { SetProperty(ref _availableDays, value); }
		}

		private bool _removeAfterDays = true;

		public bool RemoveAfterDays
		{
			get { return _removeAfterDays; }
			set { SetProperty(ref _removeAfterDays, value); }
		}

		private bool _showLegacyAppMessage;

		public bool ShowLegacyAppMessage
		{
			get { return _showLegacyAppMessage; }
			set { SetProperty(ref _showLegacyAppMessage, value); }
		}

		private bool _isPublicData;

		public bool IsPublicData
		{
			get { return _isPublicData; }
			set
			{
				SetProperty(ref _isPublicData, value);

				// Every assignment, even of an unchanged value, rewrites the title and resets
				// MaxImageRank to 3 for public data or 0 otherwise. This drops any rank chosen
				// earlier and also updates MaxImageRankLabel.
				PageTitle = value ? Properties.Resources.UploadPublicDatasetDialogTitle : Properties.Resources.UploadDatasetDialogTitle;

                MaxImageRank = value ? 3 : 0;
			}
		}

		private int _yearsEvents;

		public int YearsEvents
		{
			get { return _yearsEvents; }
			set { SetProperty(ref _yearsEvents, value); }
		}

		private string _eventStatus;

		public string EventStatus
		{
			get { return _eventStatus; }
			set { SetProperty(ref _eventStatus, value); }
		}

		/// <summary>
		/// Derived only by comparing EventStatus with the localized open-status text from the
		/// EventStatuses list.
		/// </summary>
		public bool OpenEventsOnly { get { return EventStatus == Properties.Resources.EventStatusOpen; } }

		private ObservableCollection<string> _eventStatuses;

		public ObservableCollection<string> EventStatuses
		{
			get { return _eventStatuses; }
			set { SetProperty(ref _eventStatuses, value); }
		}

		private string _gardenName;

		public string GardenName
		{
			get { return _gardenName; }
			set { SetProperty(ref _gardenName, value); }
		}

		private ObservableCollection<string> _publishRestrictions;

		public ObservableCollection<string> PublishRestrictions
		{
			get { return _publishRestrictions; }
			set { SetProperty(ref _publishRestrictions, value); }
		}

		private int _maxImageRank;
		
        public int MaxImageRank
		{
            get { return _maxImageRank; }
            set 
			{
                SetProperty(ref _maxImageRank, value);
                // A value of 0 selects the UploadDatasetMaxImageRankAll text, and any other value
                // selects UploadDatasetMaxImageRank.
                MaxImageRankLabel = value == 0 ? Properties.Resources.UploadDatasetMaxImageRankAll : Properties.Resources.UploadDatasetMaxImageRank;
            }
        }

		private PublishRestriction _restrictionFilter;

		public PublishRestriction RestrictionFilter
		{
			get { return _restrictionFilter; }
			set { SetProperty(ref _restrictionFilter, value); }
		}

		private string _restrictionFilterString;

		public string RestrictionFilterString
		{
			get { return _restrictionFilterString; }
			set
			{
				SetProperty(ref _restrictionFilterString, value);

				// Compares the value with the localized display texts in the list the constructor
				// builds. A string that matches none of them leaves RestrictionFilter unchanged.
				if (value == SolbeTo.Properties.Resources.PublishRestrictionsNone)
					RestrictionFilter = PublishRestriction.None;

				if (value == SolbeTo.Properties.Resources.PublishRestrictionsLocations)
					RestrictionFilter = PublishRestriction.Locations;

				if (value == SolbeTo.Properties.Resources.PublishRestrictionsTaxonAccessionItem)
					RestrictionFilter = PublishRestriction.TaxonAccessionItem;

				if (value == SolbeTo.Properties.Resources.PublishRestrictionsAll)
					RestrictionFilter = PublishRestriction.All;
			}
		}

		private ObservableCollection<string> _datasetVersions;

		public ObservableCollection<string> DatasetVersions
		{
			get { return _datasetVersions; }
			set { SetProperty(ref _datasetVersions, value); }
		}

		private string _datasetVersion;

		public string DatasetVersion
		{
			get { return _datasetVersion; }
			set { SetProperty(ref _datasetVersion, value); }
		}

		public UploadDatasetDialogViewModel()
		{
			// Any exception is swallowed, for example a malformed saved number in Convert.ToInt32
			// or a saved state with no comma. Every property after the failing step then keeps its
			// default, and DatasetVersions, assigned last, stays null.
			try
			{
				PublishRestrictions = new ObservableCollection<string>{ Properties.Resources.PublishRestrictionsNone,
				Properties.Resources.PublishRestrictionsLocations,
				Properties.Resources.PublishRestrictionsTaxonAccessionItem,
				Properties.Resources.PublishRestrictionsAll };

				// Goes through the string setter, so RestrictionFilter becomes
				// PublishRestriction.All as well.
				RestrictionFilterString = Properties.Resources.PublishRestrictionsAll;

				// Gives the label an initial text. Restoring MaxImageRank below overwrites it
				// through the rank setter.
				MaxImageRankLabel = Properties.Resources.UploadDatasetMaxImageRank;

				EventStatuses = new ObservableCollection<string>
				{
					Properties.Resources.EventStatusAll,
					Properties.Resources.EventStatusOpen
				};

				// The saved form is "days,flag". For example, "7,1" restores AvailableDays 7 and
				// RemoveAfterDays true, and any flag other than "1" reads as false. With nothing
				// saved, the field defaults of 7 days and removal on remain.
				string settings = Settings.Default.UploadDatasetDialogViewModelState;
				if (!string.IsNullOrEmpty(settings))
				{
					string[] settingsParts = settings.Split(',');
					this.AvailableDays = Convert.ToInt32(settingsParts[0]);
					this.RemoveAfterDays = settingsParts[1] == "1";
				}

				string settings2 = Settings.Default.UploadDatasetDialogViewModelState2;
				if (!string.IsNullOrEmpty(settings2))
				{
					// The saved form is "years,status". Only the text before the first comma
					// becomes EventStatus. With nothing saved, the defaults are open events and 3
					// years.
					string[] settingsParts = settings2.Split(',');
					YearsEvents = Convert.ToInt32(settingsParts[0]);
					EventStatus = settingsParts[1];
				}
				else
				{
					EventStatus = SolbeTo.Properties.Resources.EventStatusOpen;
					YearsEvents = 3;
				}

				// Runs after the lists and saved states are restored, and its setter replaces the
				// label set above.
				MaxImageRank = Properties.Settings.Default.MaxImageRank;

				DatasetVersions = new ObservableCollection<string>
				{
					Properties.Resources.DatasetVersionBoth,
					Properties.Resources.DatasetVersionSolrivo4,
					Properties.Resources.DatasetVersionSolrivo5
				};
			}
			catch
			{
			}
		}

		/// <summary>
		/// Builds the two comma-separated strings the constructor parses, stores the rank, and
		/// marks that saved settings exist. For example, AvailableDays 7 with removal on is stored
		/// as "7,1".
		/// </summary>
		public void SaveSettings()
		{
			SolbeTo.Properties.Settings.Default.HasUploadDatasetSettings = true;
			SolbeTo.Properties.Settings.Default.UploadDatasetDialogViewModelState = AvailableDays.ToString() + "," + (RemoveAfterDays ? (1).ToString() : (0).ToString());
			SolbeTo.Properties.Settings.Default.UploadDatasetDialogViewModelState2 = YearsEvents.ToString() + "," + EventStatus;
			Properties.Settings.Default.MaxImageRank = MaxImageRank;

			try
			{
				// A failed save is ignored. The values stay assigned on Settings.Default in memory
				// but are not written out.
				SolbeTo.Properties.Settings.Default.Save();
			}
			catch
			{
			}
		}
	}
}
