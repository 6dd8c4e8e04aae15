/*
 * Holds one image as a change-aware entity. Each public property keeps its value in a private
 * field of the same type and passes that field by ref to SetProperty, so every write through a
 * property goes through that one base method. Code that writes a field directly skips SetProperty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TellaZo.DataLayer2.Utils;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A picture of a taxon, accession or item (table Image). Setters go through SetProperty, so
    /// edits raise PropertyChanged and mark the image changed. ImageFull is left out of listings.
    /// </summary>
    public class Image : NotifiedEntityBase
    {
        private int _imageID;
        private int? _objectID;
        private int? _itemID;
        private int _taxonID;
        private string _imageType;
        private int? _statusType;
        private byte[] _imageFull;
        private byte[] _imageThumb;
        private string _origin;
        private string _provider;
        private int _imageSizePix;
        private int _imageSizeByte;
        private StringDate _imageDate;
        private string _comment;
        private string _regInit;
        private DateTime _regDate;
        private string _modInit;
        private DateTime _modDate;
        private UpdateKind? _updateKind;
        private int? _briefcaseID;

        /// <summary>
        /// ImageID is the entity key. ObjectID and ItemID are nullable, so an image may be linked
        /// only through TaxonID.
        /// </summary>
        [Key]
        public int ImageID { get => _imageID; set => SetProperty(ref _imageID, value); }

        public int? ObjectID { get => _objectID; set => SetProperty(ref _objectID, value); }
        public int? ItemID { get => _itemID; set => SetProperty(ref _itemID, value); }
        public int TaxonID { get => _taxonID; set => SetProperty(ref _taxonID, value); }
        public string ImageType { get => _imageType; set => SetProperty(ref _imageType, value); }

        /// <summary>
        /// The image's rank; briefcases take images up to a maximum rank.
        /// </summary>
        public int? StatusType { get => _statusType; set => SetProperty(ref _statusType, value); }

        /// <summary>
        /// Changing bytes inside the array held here calls no setter, so SetProperty never sees
        /// that change; assign a new array to have it seen.
        /// </summary>
        public byte[] ImageFull { get => _imageFull; set => SetProperty(ref _imageFull, value); }
        public byte[] ImageThumb { get => _imageThumb; set => SetProperty(ref _imageThumb, value); }
        public string Origin { get => _origin; set => SetProperty(ref _origin, value); }
        public string Provider { get => _provider; set => SetProperty(ref _provider, value); }
        public int ImageSizePix { get => _imageSizePix; set => SetProperty(ref _imageSizePix, value); }
        public int ImageSizeByte { get => _imageSizeByte; set => SetProperty(ref _imageSizeByte, value); }
        /// <summary>
        /// Assigning a new StringDate goes through SetProperty. Editing DateString on the
        /// StringDate already held does not, and only that object's own IsChanged then shows the
        /// edit.
        /// </summary>
        public StringDate ImageDate { get => _imageDate; set => SetProperty(ref _imageDate, value); }
        public string Comment { get => _comment; set => SetProperty(ref _comment, value); }
        public string RegInit { get => _regInit; set => SetProperty(ref _regInit, value); }
        public DateTime RegDate { get => _regDate; set => SetProperty(ref _regDate, value); }
        public string ModInit { get => _modInit; set => SetProperty(ref _modInit, value); }
        public DateTime ModDate { get => _modDate; set => SetProperty(ref _modDate, value); }

        /// <summary>
        /// UpdateKind and BriefcaseID exist in handheld files only; both stay null when unset.
        /// </summary>
        public UpdateKind? UpdateKind { get => _updateKind; set => SetProperty(ref _updateKind, value); }
        public int? BriefcaseID { get => _briefcaseID; set => SetProperty(ref _briefcaseID, value); }
    }
}
