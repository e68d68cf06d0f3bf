using System;

/// <summary>A row of pal_oSurfaceItemCode: a range of item codes (prefix + number) issued to a user; lastUsed is the last number taken.</summary>
[Serializable]
public class oSurfaceItemCode
{
    public int recId { get; set; }
    public int userId { get; set; }
    public string prefix { get; set; }
    public int startNumber { get; set; }
    public int endNumber { get; set; }
    public int lastUsed { get; set; }
    public string status { get; set; }
}
