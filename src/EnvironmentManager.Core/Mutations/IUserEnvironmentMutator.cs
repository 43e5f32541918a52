namespace EnvironmentManager.Core.Mutations;

/// <summary>Writes user-scope environment variables.</summary>
public interface IUserEnvironmentMutator : IEnvironmentVariableMutator
{
}
