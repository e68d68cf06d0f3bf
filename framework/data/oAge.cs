using System;

/// <summary>An age worked out by utils.FormatAge (no table).</summary>
public class oAge
{
    public int years { get; set; }
}
