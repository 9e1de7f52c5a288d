using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CalvoLio.Utils
{
    /// <summary>
    /// Change notices are held back while SupressNotification is true; turning it off raises a
    /// single Reset if any change happened meanwhile.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        #region Members

        private bool _notificationSupressed = false;
        private bool _supressNotification = false;
        #endregion

        #region Properties

        public bool SupressNotification
        {
            get { return _supressNotification; }
            set
            {
                _supressNotification = value;
                if ((_supressNotification == false) && (_notificationSupressed == true))
                {
                    //when we flip back the notification supression thecollection changed event must be fired to notify listeners
                    OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    // Cleared only after the Reset, which passes through because suppression is
                    // already off.
                    _notificationSupressed = false;
                }
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (SupressNotification)
            {
                _notificationSupressed = true;
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }

        #endregion
    }
}
