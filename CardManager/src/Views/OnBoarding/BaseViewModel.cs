using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace CardManager.Views.OnBoarding
{
    /// <summary>
    /// A plain observable base for the FAQ view model, which is read from JSON with a data
    /// contract serializer, so the base is a data contract too.
    /// </summary>
    [DataContract]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
