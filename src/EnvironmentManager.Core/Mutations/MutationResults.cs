using EnvironmentManager.Core.Models;

namespace EnvironmentManager.Core.Mutations;

/// <summary>Typed failure classes for the mutation layer. Every editor write path reports exactly one of these; nothing is collapsed into a
/// generic "failed" string.</summary>
public enum MutationFailureKind
{
    /// <summary>Backend refused transactionally; nothing was written (name or value rejection surfaces as this before any registry call).</summary>
    Validation,

    /// <summary>A backend constraint blocked the save (a competing Environment change or an already-existing target).</summary>
    Conflict,

    /// <summary>The operating system refused the write for a reason other than access rights.</summary>
    Rejected,

    /// <summary>Administrator rights are required for the requested scope and the process is running unelevated.</summary>
    AccessDenied,

    /// <summary>The authoritative read-back after a write did not match the written value.</summary>
    ReadBackMismatch,

    /// <summary>A named target (or a recreate source) no longer exists.</summary>
    TargetMissing,
}
