using System;

/// <summary>A row of pal_oSurface: a surface app (a form with its fields, items and grid).</summary>
[Serializable]
public class oSurface
{
    public int recId { get; set; }
    public string name { get; set; }
    public string surface { get; set; }
    public int columnCount { get; set; }
    public bool isDisableRequired { get; set; }
    public bool isModal { get; set; }
    public bool isWizzard { get; set; }
    public bool linkUser { get; set; }
    public int surfaceActionId { get; set; }
    public bool isActive { get; set; }
}
