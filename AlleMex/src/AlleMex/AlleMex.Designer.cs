namespace AlleMex
{
    public enum SrvType
    {
        TW_SERVER,
        TW_TEST,
    }; // SERVER <-> TEST

    public enum VerType
    {
        None = 0,
        Classic,
        HD,
    }; // CLASSIC <-> HD

    public enum StartType
    {
        Normal = 0,
        IR,
        Beta,
        Editor,
    }; // NORMAL <-> IR <-> BETA <-> EDITOR

    public enum LoginType
    {
        None = 0,
        FB,
        Molo,
        MoloWeb,
        Guest,
        Instant,
        OldAccount,
        Google,
    };

    public enum CheckResult
    {
        Update,
        Pass,
        FileNotFound,
    };

    public enum UpdateResult
    {
        Success,
        Fail,
    };
}
