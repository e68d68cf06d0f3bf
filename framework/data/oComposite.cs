using System;

/// <summary>A row of pal_oComposite: a composite of canvases a surface field can show.</summary>
[Serializable]
public class oComposite
{
    public int recId { get; set; }
    public string composite { get; set; }
    public int canvasId { get; set; }
    public bool isActive { get; set; }
}
