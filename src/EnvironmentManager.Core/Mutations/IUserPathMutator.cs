namespace EnvironmentManager.Core.Mutations;

/// <summary>Writes the user PATH.</summary>
public interface IUserPathMutator : IPathMutator
{
}
