using UnityEngine;

/// <summary>The build's version asset: initialValue.value is the build string, e.g. "1.2.3 dev".</summary>
[CreateAssetMenu(menuName = "System/Dev Build Num")]
public class DevBuildNum : DataUnit<CopyableString, string>
{
}
