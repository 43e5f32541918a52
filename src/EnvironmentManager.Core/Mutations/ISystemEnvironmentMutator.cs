namespace EnvironmentManager.Core.Mutations;

/// <summary>Writes system-scope environment variables; needs the administrator editor.</summary>
public interface ISystemEnvironmentMutator : IEnvironmentVariableMutator
{
}
