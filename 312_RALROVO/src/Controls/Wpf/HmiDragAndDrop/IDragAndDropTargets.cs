namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
    /// <summary>A view a drag hovering at its edge scrolls (<see cref="DelayedScroller"/>).</summary>
    public interface IDragAndDropScrollable
    {
    }

    /// <summary>A node a drag hovering over it expands or collapses (<see cref="DelayedExpander"/>).</summary>
    public interface IDragAndDropExpandable
    {
        bool IsExpanded { get; set; }
    }
}
