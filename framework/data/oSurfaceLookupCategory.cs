using System;

/// <summary>A row of pal_oSurfaceLookupCategory: a picklist.</summary>
[Serializable]
public class oSurfaceLookupCategory
{
    public int recId { get; set; }
    public string lookupCategory { get; set; }
    public bool isActive { get; set; }
}
