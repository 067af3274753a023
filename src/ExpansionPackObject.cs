/*
 * ScriptableObject asset describing an expansion pack for one hero. It holds string keys for the
 * pack, name, title, two descriptions and unlock, and lists of artist, name, image-position and
 * profile-picture references.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ExpansionPackDefinition", menuName = "GameData/ExpansionPackDefinition")]
public class ExpansionPackObject : ScriptableObject
{
    public MainMenuHeroScoll.Heroes hero;
    public string expansionPackKey;

    public List<string> artistReference;
    public List<string> nameReferences;
    public List<string> deckMenuImagePos;
    public List<string> profilePics;

    public string heroNameKey;
    public List<Vector3> mainMenuImagePos;
    public List<Vector2> abilityPopupPos;

    public string heroTitleKey;

    public string heroGodDescriptionKey;

    public string heroDevilDescriptionKey;

    public string UnlockKey;
}
