/*
 * Tracks one drag of a PATH row, from arming to a commit or cancel. Arm starts a session in the
 * Armed phase at the origin index. BeginDragging or SetCurrentIndex moves it to Dragging. Commit
 * or Cancel returns it to Idle, after which further index updates throw and Commit returns null.
 */
namespace EnvironmentManager.Core.Path;

/// <summary>
/// A drag session over PATH rows. A cancelled drag, or one that ends where it
/// started, produces no move.
/// </summary>
public sealed class PathDragSession
{
    public enum Phase
    {
        Idle,
        Armed,
        Dragging,
    }

    /// <summary>
    /// The row is held as an opaque object. The current index starts at the origin, so committing
    /// straight away gives no move.
    /// </summary>
    private PathDragSession(object draggedRow, int originIndex)
    {
        DraggedRow = draggedRow ?? throw new ArgumentNullException(nameof(draggedRow));
        OriginIndex = originIndex;
        CurrentIndex = originIndex;
        Current = Phase.Armed;
    }

    public Phase Current { get; private set; }

    public object DraggedRow { get; }

    public int OriginIndex { get; }

    public int CurrentIndex { get; private set; }

    public bool IsActive => Current is Phase.Armed or Phase.Dragging;

    public static PathDragSession Arm(object draggedRow, int originIndex)
    {
        if (originIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(originIndex));
        }

        return new PathDragSession(draggedRow, originIndex);
    }

    public void BeginDragging()
    {
        if (Current == Phase.Idle)
        {
            throw new InvalidOperationException("Drag session is idle.");
        }

        Current = Phase.Dragging;
    }

    /// <summary>
    /// Only negative indices are rejected here; any upper bound is left to the code that applies
    /// the move.
    /// </summary>
    public void SetCurrentIndex(int index)
    {
        if (Current == Phase.Idle)
        {
            throw new InvalidOperationException("Drag session is idle.");
        }

        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        // Setting an index also promotes an Armed session to Dragging, even if BeginDragging was
        // never called.
        Current = Phase.Dragging;
        CurrentIndex = index;
    }

    public PathIndexMove? Commit()
    {
        if (!IsActive)
        {
            return null;
        }

        // For example, origin 2 and current 5 give the move (2, 5), while origin 3 and current 3
        // give null.
        var move = new PathIndexMove(OriginIndex, CurrentIndex);
        // Going Idle before returning means a second Commit returns null.
        Current = Phase.Idle;
        return move.IsNoOp ? null : move;
    }

    public void Cancel()
    {
        Current = Phase.Idle;
    }
}
