/*
 * A CAN object model consumes CAN object messages, keeps them in an observable RecentMessages
 * collection and raises Skip. It indexes messages by integer id or by data object.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;
    using System.Collections.ObjectModel;

    public interface ICanObjModel : ICanObjMessageConsumer
    {
        #region Public Events

        event EventHandler<CanObjMessageEventArgs> Skip;

        #endregion

        #region Public Properties

        ObservableCollection<ICanObjMessage> RecentMessages { get; }

        ICanObjMessage this[int id] { get; }

        ICanObjMessage this[IDatObj datObj] { get; }

        #endregion
    }
}
