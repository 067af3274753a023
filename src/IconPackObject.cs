/*
 * ScriptableObject asset listing icon image references, a text id and an unlock key.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "IconPackDefinition", menuName = "GameData/IconPackDefinition")]
public class IconPackObject : ScriptableObject
{
    public string[] iconImageRef;
    public int text_ID;
    public string UnlockKey;
}
