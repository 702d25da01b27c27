/*
 * Creation strategies a deployment spec can name, parsed by exact name.
 */
namespace TrackIt.Core.Licensing
{
    public enum InstanceCreationStrategyType
    {
        NotDefined,
        Singleton,
        NonSingleton
    }
}
