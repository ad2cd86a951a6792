/*
 * Tracks which station grid view is open as a stack, so closing a view returns to the one before
 * it. An empty stack reads as StationGrid. A lock flag is kept beside the stack.
 */
using System.Collections.Generic;

public static class GridStateInfo
{
    public enum GridState
    {
        StationGrid,
        HangareGrid,
        InfoGrid
    }

    private static readonly Stack<GridState> states = new Stack<GridState>();

    public static GridState state { get { return states.Count > 0 ? states.Peek() : GridState.StationGrid; } }
    public static bool isLocked { get; private set; }

    public static void SetState(GridState newState)
    {
        // Pushes even when the same state is already on top.
        states.Push(newState);
    }

    public static void SetPreviousState()
    {
        // On an empty stack this does nothing, and state stays StationGrid.
        if (states.Count > 0)
            states.Pop();
    }

    public static void ClearStack()
    {
        // Clearing also releases the lock.
        states.Clear();
        isLocked = false;
    }

    public static void LockState(bool locked)
    {
        // Only sets the flag; SetState and SetPreviousState do not read it.
        isLocked = locked;
    }
}
