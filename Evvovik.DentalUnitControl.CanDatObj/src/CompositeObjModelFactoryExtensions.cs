/*
 * Extension helpers that unpack an ObjDefinitionAttribute into the name, version and as-of date
 * that the factory's own CreateCompositeObjModel takes, with a generic overload that casts the
 * result.
 */
using System;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public static class CompositeObjModelFactoryExtensions
    {
        public static ICompositeObjModel CreateCompositeObjModel(this ICompositeObjModelFactory factory, ObjDefinitionAttribute objDefinitionAttribute)
        {
            if (Equals(factory, null))
                throw new ArgumentNullException("factory");

            // A null attribute passes a null name, a null version and default(DateTime), so the
            // factory resolves a model from those empty criteria.
            return factory.CreateCompositeObjModel(objDefinitionAttribute?.Name, objDefinitionAttribute?.Version, objDefinitionAttribute?.AsOf ?? default(DateTime));
        }

        public static T CreateCompositeObjModel<T>(this ICompositeObjModelFactory factory, ObjDefinitionAttribute objDefinitionAttribute) where T : ICompositeObjModel
        {
            // The direct cast throws InvalidCastException when the factory returns a model that is
            // not a T.
            return (T)factory.CreateCompositeObjModel(objDefinitionAttribute);
        }
    }
}
