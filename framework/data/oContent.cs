using System;

/// <summary>A content page: its title, its HTML, the link it is read at and its place in lists.</summary>
[Serializable]
public class oContent
{
    public int recId { get; set; }
    public string title { get; set; }
    public string contentHTML { get; set; }
    public string link { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}
