/*
 * Holds the upload options of an offline map for its dialog. The constructor restores the last
 * attribution from user settings, and Init supplies the collections and preselects one. IsValid
 * runs the model's validation and reports whether any errors remain, and SaveStateToSettings
 * writes only the attribution fields back.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using SolbeTo.Internal;
using SolbeTo.Properties;
using TellaZo.DataLayer.Model;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// Upload options of an offline map: its name, collection, attribution and audience. The
    /// attribution is saved to user settings and restored the next time the dialog opens.
    /// </summary>
    public class UploadMapDialogViewModel : ValidatableModel
    {
        private ObservableCollection<Collection> _collections;
        private Collection _selectedCollection;
        private string _mapName;
        private string _attributionName;
        private string _attributionNameExtended;
        private string _attributionUrl;
        /// <summary>
        /// New maps are public unless the user clears the choice.
        /// </summary>
        private bool _isPublic = true;

        public UploadMapDialogViewModel()
        {
            AttributionName = Settings.Default.UploadMapAttributionName;
            AttributionNameExtended = Settings.Default.UploadMapAttributionNameExtended;
            AttributionUrl = Settings.Default.UploadMapAttributionUrl;
        }

        /// <summary>
        /// The offline maps page treats false as a cancelled dialog and uploads nothing.
        /// </summary>
        public bool Result { get; set; }

        public ObservableCollection<Collection> Collections
        {
            get => _collections;
            set => SetProperty(ref _collections, value);
        }

        [Required]
        public Collection SelectedCollection
        {
            get => _selectedCollection;
            set => SetProperty(ref _selectedCollection, value);
        }

        [Required(AllowEmptyStrings = false)]
        public string MapName
        {
            get => _mapName;
            set => SetProperty(ref _mapName, value);
        }

        [Required(AllowEmptyStrings = false)]
        public string AttributionName
        {
            get => _attributionName;
            set => SetProperty(ref _attributionName, value);
        }

        public string AttributionNameExtended
        {
            get => _attributionNameExtended;
            set => SetProperty(ref _attributionNameExtended, value);
        }

        public string AttributionUrl
        {
            get => _attributionUrl;
            set => SetProperty(ref _attributionUrl, value);
        }

        public bool IsPublic
        {
            get => _isPublic;
            set => SetProperty(ref _isPublic, value);
        }

        /// <summary>
        /// Selects the collection last worked on, or the first one when it is not in the list.
        /// </summary>
        public void Init(ObservableCollection<Collection> collections, int lastSelectedCollectionId)
        {
            Collections = collections;
            // Example: with collections 3, 7 and 9 and a last id of 7, collection 7 is selected;
            // with a last id of 4, collection 3; with null collections, SelectedCollection stays
            // null, which its Required attribute marks as missing.
            SelectedCollection = collections?.FirstOrDefault(c => c.CollID == lastSelectedCollectionId) ??
                                 collections?.FirstOrDefault();
        }

        public bool IsValid()
        {
            Validate();
            return !HasErrors;
        }

        public void SaveStateToSettings()
        {
            // Only the attribution is kept; the name, collection and audience are not restored by
            // the constructor and are chosen anew on each upload.
            Settings.Default.UploadMapAttributionName = AttributionName;
            Settings.Default.UploadMapAttributionNameExtended = AttributionNameExtended;
            Settings.Default.UploadMapAttributionUrl = AttributionUrl;
            Settings.Default.Save();
        }
    }
}
