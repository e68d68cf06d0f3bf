using System;

/// <summary>A mail to send (no table).</summary>
[Serializable]
public class oEmail
{
    public string toAddress { get; set; }
    public string fromAddress { get; set; }
    public string bccAddress { get; set; }
    public string Body { get; set; }
}
