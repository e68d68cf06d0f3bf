using System;

/// <summary>A row of pal_oSurfaceGridOptions: how the grid of a surface shows and edits its items.</summary>
[Serializable]
public class oSurfaceGridOptions
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceGridEditTypeId { get; set; }
    public bool isTabbed { get; set; }
    public bool showAggregate { get; set; }
    public bool showWizardStatus { get; set; }
    public bool allowEdit { get; set; }
    public int editAccessType { get; set; }
    public bool allowView { get; set; }
    public int viewAccessType { get; set; }
    public bool allowRemove { get; set; }
    public int removeAccessType { get; set; }
    public bool allowClone { get; set; }
    public int cloneAccessType { get; set; }
}
