using System;

/// <summary>A page of the site at /pages/{name}: it shows the control of one module, or the surface app surfaceId names.</summary>
[Serializable]
public class oCanvas
{
    public int recId { get; set; }
    public string name { get; set; }
    public int moduleId { get; set; }
    public int surfaceId { get; set; }
    public bool isActive { get; set; }
}
