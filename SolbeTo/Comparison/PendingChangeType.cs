using System;
using Prism.Mvvm;
using SolbeTo.Services;
using static SolbeTo.Properties.Resources;

namespace SolbeTo.Comparison
{
    /// <summary>
    /// One changed record of a handheld upload: its row in the upload file (FilePath, RecordType,
    /// Id) and the upload it came from.
    /// </summary>
    public class PendingChangeType : BindableBase
    {
        private bool _isSelected = true;

        public int Id { get; set; }

        /// <summary>
        /// Resources.Accession, Material, Image, Checklist, Assessment or an entry of the last two.
        /// </summary>
        public string RecordType { get; set; }

        /// <summary>
        /// The accession or item number the user knows the record by; an event's name.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Resources.New or Resources.Update.
        /// </summary>
        public string Update { get; set; }

        public int CollectionId { get; set; }

        public string SentBy { get; set; }

        public DateTime SentOn { get; set; }

        public string FilePath { get; set; }

        public UploadRecord Record { get; set; }

        public bool IsProcessed { get; set; }

        public bool IsMissing { get; set; }

        public string MissingMessage { get; set; }

        public string Status => IsMissing ? Missing : IsProcessed ? Processed : Ready;

        public bool IsImage { get; set; }

        public byte[] ImageBytes { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
