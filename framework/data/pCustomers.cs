using System;

/// <summary>The licence server's answer about a licence key: the customer the key is licensed to (none when refused).</summary>
[Serializable]
public class pCustomers
{
    public string customerCode { get; set; }
}
