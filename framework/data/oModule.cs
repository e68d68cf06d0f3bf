using System;

/// <summary>A module of the site: its name, its control (a path under ~/controls/) and the object it handles.</summary>
[Serializable]
public class oModule
{
    public int recId { get; set; }
    public string module { get; set; }
    public string control { get; set; }
    public string objectName { get; set; }
    public bool isActive { get; set; }
}
