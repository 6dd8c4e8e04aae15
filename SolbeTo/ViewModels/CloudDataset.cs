/*
 * Bindable entry describing one cloud-stored dataset. Only IsSelected raises change notification,
 * so a selection change updates the view, while the other auto-properties notify nothing when
 * changed.
 */
using Prism.Mvvm;

using System;

namespace SolbeTo.ViewModels
{
    public class CloudDataset : BindableBase
    {
#pragma warning disable 649
        private bool _isSelected;
#pragma warning restore 649

        public string DatasetDescription { get; set; }
        public string CollectionSite { get; set; }
        public string GardenUrl { get; set; }
        public string UploadedBy { get; set; }
        public DateTime? UploadedDate { get; set; }
        public string FileName { get; set; }
        public int CollectionId { get; set; }
        /// <summary>
        /// Unlike the nullable UploadedDate, an unset ValidUntilUtc reads as DateTime.MinValue.
        /// </summary>
        public DateTime ValidUntilUtc { get; set; }
        public bool IsPublicData { get; set; }
        public string Notes { get; set; }
        public string Group { get; set; }
        public string Version { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
    }
}
