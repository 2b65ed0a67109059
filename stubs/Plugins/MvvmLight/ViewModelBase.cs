// Stand-in for GalaSoft.MvvmLight.ViewModelBase (MvvmLightLibs, not served here): Set<T> raising PropertyChanged on change.
using System.Runtime.CompilerServices;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : ObservableObject
    {
        // broadcast would go to MvvmLight's Messenger, which nothing here listens to.
        protected bool Set<T>(ref T field, T newValue = default, bool broadcast = false, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }

            field = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
