using System;

/// <summary>What a surface control hands to the next one it opens (no table).</summary>
[Serializable]
public class oSurfaceControlParcel
{
    public oSurface SurfaceApp { get; set; }
    public oSurfaceItem SurfaceAppItem { get; set; }
    public int ParentSurfaceId { get; set; }
    public int ParentSurfaceItemId { get; set; }
    public bool IsChildSurface { get; set; }
    public bool IsClone { get; set; }
}
