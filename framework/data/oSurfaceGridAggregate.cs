using System;

/// <summary>A row of pal_oSurfaceGridAggregate: a field of a surface whose grid shows a total.</summary>
[Serializable]
public class oSurfaceGridAggregate
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceFieldId { get; set; }
}
