using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// Keeps the most recent message of each CAN object it defines. RecentMessages holds one entry
    /// per object from the start (Data null until a payload is known); a processed message
    /// replaces the entry of its object, which CompositeObjModel observes.
    /// </summary>
    public abstract class CanObjModelBase : ICanObjModel
    {
        protected CanObjModelBase(params ICanObj[] objects)
        {
            RecentMessages = new ObservableCollection<ICanObjMessage>(objects.Select(item => (ICanObjMessage)new CanObjMessage(item, null, null)));
        }

        /// <summary>
        /// Raised for a message whose CAN object this model does not define.
        /// </summary>
        public event EventHandler<CanObjMessageEventArgs> Skip;

        protected virtual void OnSkip(CanObjMessageEventArgs e)
        {
            var handler = Skip;
            if (handler != null)
                handler(this, e);
        }

        public ObservableCollection<ICanObjMessage> RecentMessages { get; private set; }

        public ICanObjMessage this[int id]
        {
            get { return RecentMessages.FirstOrDefault(item => item.Object.Id == id); }
        }

        public ICanObjMessage this[IDatObj datObj]
        {
            get { return RecentMessages.FirstOrDefault(item => !ReferenceEquals(item.Object.Objects, null) && item.Object.Objects.Contains(datObj)); }
        }

        public void HandleCanObjMessage(object sender, CanObjMessageEventArgs e)
        {
            ProcessCanObjMessage(e.Message);
        }

        public void ProcessCanObjMessage(ICanObjMessage message)
        {
            var recent = ReferenceEquals(message, null) || ReferenceEquals(message.Object, null) ? null : this[message.Object.Id];
            if (ReferenceEquals(recent, null))
            {
                OnSkip(new CanObjMessageEventArgs(message));
                return;
            }
            RecentMessages[RecentMessages.IndexOf(recent)] = message;
        }
    }
}
