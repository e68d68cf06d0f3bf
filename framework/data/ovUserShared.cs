using System;

/// <summary>A row of the view pal_ovUserShared: what may be shown of a user to others.</summary>
[Serializable]
public class ovUserShared
{
    public int recId { get; set; }
    public string name { get; set; }
    public string email { get; set; }
    public string userDisplay { get; set; }
}
