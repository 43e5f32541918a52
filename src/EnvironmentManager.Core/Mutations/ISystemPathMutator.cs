namespace EnvironmentManager.Core.Mutations;

/// <summary>Writes the system PATH; needs the administrator editor.</summary>
public interface ISystemPathMutator : IPathMutator
{
}
