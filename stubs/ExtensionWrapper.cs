// Stand-in for the unit's driver extension, which the program that uses the engine hands to TestEngine.
namespace ExtensionWrapper
{
    /// <summary>Base of the driver extension of a unit.</summary>
    public abstract class ExtensionWrapperBase
    {
    }
}
