using Prism.Mvvm;

namespace SolbeTo.Comparison
{
    /// <summary>
    /// One field of a changed record as the records database (current) or the upload (new) holds it.
    /// A revert rewrites Value in place, so the value grids follow.
    /// </summary>
    public class PendingChangeValue : BindableBase
    {
        private string _value;
        private bool _isChanged;
        private bool _isError;

        /// <summary>
        /// The field as the records database names it; current and new values pair on it.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The column of the upload file that holds the field.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// The value as the upload file's column would store it; Value is its display text.
        /// </summary>
        public object RawValue { get; set; }

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public bool IsChanged
        {
            get => _isChanged;
            set => SetProperty(ref _isChanged, value);
        }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }
    }
}
