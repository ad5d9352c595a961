/*
 * Contract for a command-line option that exposes only its name.
 */
namespace OmapSign
{
    public interface ICommandLineOption
    {
        string Name { get; }
    }
}
