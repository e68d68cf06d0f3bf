using System;

/// <summary>A row of pal_oPermission: the page (app-relative path, e.g. ~/Admin_Users.aspx) that users of the userType may open.</summary>
[Serializable]
public class oPermission
{
    public int recId { get; set; }
    public string pagePath { get; set; }
    public int userType { get; set; }
    public bool isActive { get; set; }
}
