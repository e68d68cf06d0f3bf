using System;

/// <summary>A row of pal_oImageMap: an image map marked for a surface item.</summary>
[Serializable]
public class oImageMap
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public bool isActive { get; set; }
}
