using System;

/// <summary>A row of pal_oAccessUsers in the second data source (setting alternateDataSource): the users of the access system.</summary>
[Serializable]
public class oAccessUsers
{
    public string userEmailAddress { get; set; }
    public string userFirstname { get; set; }
    public string userLastname { get; set; }
    public bool isActive { get; set; }
    public bool isPurged { get; set; }
}
