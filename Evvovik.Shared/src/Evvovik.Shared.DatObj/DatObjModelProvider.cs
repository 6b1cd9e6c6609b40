namespace Evvovik.Shared.DatObj
{
    /// <summary>
    /// Where modules look up the dental unit's data-object models. No part in this tree reads
    /// from it yet, so it has no members.
    /// </summary>
    public interface IDatObjModelProvider
    {
    }

    /// <summary>
    /// Where modules register the dental unit's data-object models. No part in this tree
    /// registers one yet, so it has no members.
    /// </summary>
    public interface IDatObjModelRegistrar
    {
    }

    /// <summary>
    /// One instance serves both sides (SharedModule registers it under both interfaces).
    /// </summary>
    public class DatObjModelProvider : IDatObjModelProvider, IDatObjModelRegistrar
    {
    }
}
