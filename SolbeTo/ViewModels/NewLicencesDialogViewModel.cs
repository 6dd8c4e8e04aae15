/*
 * Bindable state for a dialog that asks for new licences: Quantity starts at 2 and raises change
 * notifications, while Result is a plain property.
 */
using Prism.Mvvm;
using System;

namespace SolbeTo.ViewModels
{
    public class NewLicencesDialogViewModel : BindableBase
    {
        private int _quantity = 2;

        public NewLicencesDialogViewModel()
        {
        }

        public Boolean Result { get; set; }

        public int Quantity
        {
            get { return _quantity; }
            set
            {
                SetProperty(ref _quantity, value);
            }
        }
    }
}
