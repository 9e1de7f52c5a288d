using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CalvoLio.Utils
{
    /// <summary>
    /// Change notices are held back while SuppressNotification is true; turning it off raises a
    /// single Reset if any change happened meanwhile.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        #region Members

        private bool _notificationSuppressed = false;
        private bool _suppressNotification = false;
        #endregion

        #region Properties

        public bool SuppressNotification
        {
            get { return _suppressNotification; }
            set
            {
                _suppressNotification = value;
                if ((_suppressNotification == false) && (_notificationSuppressed == true))
                {
                    //when we flip back the notification supression thecollection changed event must be fired to notify listeners
                    OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    // Cleared only after the Reset, which passes through because suppression is
                    // already off.
                    _notificationSuppressed = false;
                }
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (SuppressNotification)
            {
                _notificationSuppressed = true;
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }

        #endregion
    }
}
