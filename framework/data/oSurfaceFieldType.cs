using System;

/// <summary>A row of pal_oSurfaceFieldType: the field types offered (recId = pNums.FieldType).</summary>
[Serializable]
public class oSurfaceFieldType
{
    public int recId { get; set; }
    public string surfaceFieldType { get; set; }
    public bool isActive { get; set; }
}
