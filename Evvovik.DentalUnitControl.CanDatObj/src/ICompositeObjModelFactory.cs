/*
 * The factory exposes its ObjDefinitionAttribute entries as a read-only observable collection. It
 * creates a composite model from a name, an optional version and an optional time. IPluginFinder
 * maps an array of paths to an array of strings.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Version = System.Version;
    using System;
    using System.Collections.ObjectModel;

    internal interface IPluginFinder
    {
        #region Public Methods and Operators

        string[] Scan(string[] paths);

        #endregion
    }

    public interface ICompositeObjModelFactory
    {
        #region Public Properties

        ReadOnlyObservableCollection<ObjDefinitionAttribute> Items { get; }

        #endregion

        #region Public Methods and Operators

        ICompositeObjModel CreateCompositeObjModel(string name, Version version = null, DateTime asOf = default(DateTime));

        #endregion
    }
}
