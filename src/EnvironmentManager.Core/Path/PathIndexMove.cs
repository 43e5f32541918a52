namespace EnvironmentManager.Core.Path;

/// <summary>A move of one PATH segment from one zero-based index to another.</summary>
public readonly record struct PathIndexMove(int FromIndex, int ToIndex)
{
    /// <summary>
    /// A move to the same index changes nothing; PathDragSession.Commit returns null for it.
    /// </summary>
    public bool IsNoOp => FromIndex == ToIndex;
}
