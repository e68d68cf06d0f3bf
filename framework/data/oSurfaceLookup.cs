using System;

/// <summary>A row of pal_oSurfaceLookup: an entry of a picklist category.</summary>
[Serializable]
public class oSurfaceLookup
{
    public int recId { get; set; }
    public int categoryId { get; set; }
    public string display { get; set; }
    public bool wantsReason { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}
