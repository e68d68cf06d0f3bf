using System;

/// <summary>A row of pal_oUser: a person who signs in to the site.</summary>
[Serializable]
public class oUser
{
    public int recId { get; set; }
    public string name { get; set; }
    public string surname { get; set; }
    public string email { get; set; }
    public string password { get; set; }
    public int userType { get; set; }
    public string customerCode { get; set; }
    public bool isSetup { get; set; }
    public bool isActive { get; set; }
}
