/*
 * Holds one row of the dataset list, with a collection's site, upload details and expiry, plus an
 * IsSelected flag. Only IsSelected raises change notifications; the other properties are plain
 * auto-properties.
 */
using System;
using Prism.Mvvm;

namespace IrisAppMan.ViewModels
{
    public class CloudDataset : BindableBase
    {
        private bool _isSelected;
        public string DatasetDescription { get; set; }
        public string CollectionSite { get; set; }
        public string GardenUrl { get; set; }
        public string UploadedBy { get; set; }
        public DateTime? UploadedDate { get; set; }
        public string FileName { get; set; }
        public int CollectionId { get; set; }
        public DateTime ValidUntilUtc { get; set; }
        public bool IsPublicData { get; set; }

        public bool IsSelected
        {
            get => this._isSelected;
            set => this.SetProperty(ref this._isSelected, value);
        }
    }
}
