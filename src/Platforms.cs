/// <summary>The device family the game runs on (LocalSave.Platform_Type).</summary>
public enum Platforms { Steam, Mobile_Android, Mobile_IPhone, Xbox, PlayStation, Nintendo }
