using System;
using System.Configuration;
using System.IO;
using System.Net;

/// <summary>
/// The medical-aid switch at the address in the setting mediSwitch. Its replies are lines of
/// pipe-separated fields whose first field is the record type (M member, P patient, RV validation, H, S, E).
/// </summary>
public class MediSwitch
{
    private readonly string address = ConfigurationManager.AppSettings["mediSwitch"];

    /// <summary>True when the switch answers.</summary>
    public bool isOnline()
    {
        try
        {
            Request("online");
            return true;
        }
        catch (WebException)
        {
            return false;
        }
    }

    /// <summary>The switch's reply on the member of the scheme (its destination code); a dependant code narrows it to that patient.</summary>
    public string MSVPatientDataSingle(string medicalAidCode, string memberNo, string dependantCode)
    {
        return Request("msv?scheme=" + Uri.EscapeDataString(medicalAidCode ?? "") + "&member=" + Uri.EscapeDataString(memberNo ?? "")
            + "&dependant=" + Uri.EscapeDataString(dependantCode ?? ""));
    }

    private string Request(string path)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address + path);
        request.Timeout = 10000;
        using (WebResponse response = request.GetResponse())
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            return reader.ReadToEnd();
    }
}
