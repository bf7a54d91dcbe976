using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace CardManager.Views.OnBoarding
{
    /// <summary>
    /// A plain view model base for data read from JSON (FAQViewModel); a data contract itself so
    /// its subclasses can be read by DataContractJsonSerializer.
    /// </summary>
    [DataContract]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
