/*
 * Keeps a bounded undo list and a redo stack of snapshots. Callers hand in the current state on
 * each call so it can be moved to the opposite side. Record must get the state from before the
 * operation.
 */
namespace PdfChokipeta.Models;

/// <summary>
/// 元に戻す／やり直し。操作の直前の状態を記録していく形にする。
/// </summary>
public sealed class UndoHistory<TSnapshot>
{
    private readonly int _capacity;
    private readonly LinkedList<TSnapshot> _undo = new();
    private readonly Stack<TSnapshot> _redo = new();

    public UndoHistory(int capacity = 100)
    {
        _capacity = capacity;
    }

    public bool CanUndo => _undo.Count > 0;

    public bool CanRedo => _redo.Count > 0;

    /// <summary>操作の直前の状態を記録する。やり直しの履歴は消える。</summary>
    public void Record(TSnapshot current)
    {
        _undo.AddLast(current);
        // When the capacity is exceeded, the oldest snapshot is dropped from the front, which is
        // why a linked list is used.
        if (_undo.Count > _capacity)
        {
            _undo.RemoveFirst();
        }
        // A new operation makes the redo entries meaningless, so they are discarded.
        _redo.Clear();
    }

    public bool TryUndo(TSnapshot current, out TSnapshot previous)
    {
        var node = _undo.Last;
        if (node == null)
        {
            previous = default;
            return false;
        }
        _undo.RemoveLast();
        // The state being left is pushed onto the redo stack, so that TryRedo can return it later.
        _redo.Push(current);
        previous = node.Value;
        return true;
    }

    public bool TryRedo(TSnapshot current, out TSnapshot next)
    {
        if (!_redo.TryPop(out next))
        {
            return false;
        }
        _undo.AddLast(current);
        return true;
    }

    public void Clear()
    {
        _undo.Clear();
        _redo.Clear();
    }
}
