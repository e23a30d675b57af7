/// <summary>
/// Shapes of the cloud script answer; the panel parses the function result into Functionresult,
/// whose public fields carry the opponent's id and replay text.
/// </summary>
public class Rootobject
{
    public string FunctionName { get; set; }
    public int Revision { get; set; }
    public Functionresult FunctionResult { get; set; }
}

public class Functionresult
{
    public string PlayFabId;
    public int DataVersion;
    public Data Data;
}

[System.Serializable]
public class Data
{
    public Myreplay MyReplay;
}

[System.Serializable]
public class Myreplay
{
    public string Value;
    public System.DateTime LastUpdated;
    public string Permission;
}
