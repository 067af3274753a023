/*
 * Turns card types, energy and spell elements with their variations, seal numbers and heroes into
 * asset key strings, then loads the matching sprites, GameObjects and hero data through
 * Addressables or Resources. Each Get_*_File method builds a key. Its paired async loader passes
 * that key to Get_Graphic or a similar method, which records the Addressables handle in
 * assetsLoaded so Release_Assets can release it later. Two coroutines preload in batches.
 * Cache_Trial_Images builds its keys with the same file methods and fills imageCache and
 * objectCache. Load_Core_Assets fills the private coreObjects map that Get_Core_Object reads, so
 * Get_Core_Object returns null until that coroutine has run. Clear_Trial_Cache resets the trial
 * guard, empties imageCache and releases the recorded handles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

/// <summary>
/// Everything here is static, so the caches, flags and recorded handles are shared by every caller.
/// Nothing here belongs to an instance.
/// </summary>
public static class Resource_Master
{
    /// <summary>
    /// Underlying values count up from 0 in declaration order. Cache_Trial_Images passes every
    /// member through Get_Card_File, so a new member needs a case there or it produces an empty
    /// key.
    /// </summary>
    public enum CardType
    {
        energy,
        spell,
        heroGod,
        heroDevil,
        backside,
        identityGod,
        identityDevil
    }

    /// <summary>
    /// Values start at 1, so default(EnergyElement), which is 0, matches no case in the element
    /// switches and gives an empty file name. Spell IDs use these same numbers as their first digit
    /// (a blue spell is 1x). Energy IDs use the value plus four (a blue energy card is 5x).
    /// </summary>
    public enum EnergyElement
    {
        blue = 1,
        red = 2,
        yellow = 3,
        green = 4
    }

    /// <summary>
    /// A null photo means the picture is a bundled asset named by photoString, loaded synchronously
    /// from Resources. Otherwise the stored photo is turned into a sprite by SavableTexture.
    /// </summary>
    public static Sprite GetNewsPhoto(News_Article article)
    {
        if (article.photo == null)
            return Resources.Load<Sprite>(article.photoString);
        else
            return SavableTexture.GetSprite(article.photo);
    }

    /// <summary>
    /// Builds the Addressables key as "Energy_&lt;Colour&gt;_&lt;variation&gt;"; for example (red,
    /// 2) gives "Energy_Red_2". The variation is appended without a range check. An element value
    /// outside 1 to 4 falls through every case and returns an empty string.
    /// </summary>
    public static string Get_Energy_File(EnergyElement element, int variation)
    {
        string texString = "";

        switch (element)
        {
            case EnergyElement.blue:
                texString += "Energy_Blue_" + variation;
                break;

            case EnergyElement.red:
                texString += "Energy_Red_" + variation;
                break;

            case EnergyElement.yellow:
                texString += "Energy_Yellow_" + variation;
                break;

            case EnergyElement.green:
                texString += "Energy_Green_" + variation;
                break;
            
        }

        return texString;
    }

    /// <summary>
    /// Loads through Get_Graphic, so the handle joins assetsLoaded. imageCache is not consulted.
    /// </summary>
    public static async Task<Sprite> Get_Energy_Graphic(EnergyElement element, int variation)
    {
        return await Get_Graphic(Get_Energy_File(element, variation));
    }

    /// <summary>
    /// Decodes a two-digit energy card ID. The first digit picks the element (5 blue, 6 red, 7
    /// yellow, 8 green) and the second digit is the variation, so 63 gives "Energy_Red_3". Digits
    /// after the second are ignored, so 512 gives "Energy_Blue_1". A one-digit ID throws when
    /// idString[1] is read.
    /// </summary>
    public static string Get_Energy_File(int cardID)
    {
        string idString = cardID.ToString();

        // Blue is preset here and also reused as the fallback in the default branch.
        EnergyElement element = EnergyElement.blue;

        // Any other first character, including a spell ID's 1 to 4 or a leading minus sign, logs a
        // warning and falls back to blue instead of failing.
        switch (idString[0])
        {
            case '5':
                element = EnergyElement.blue;
                break;

            case '6':
                element = EnergyElement.red;
                break;

            case '7':
                element = EnergyElement.yellow;
                break;

            case '8':
                element = EnergyElement.green;
                break;

            default:
                Debug.LogWarning("Incorrect energy graphic ID passed: " + idString);
                element = EnergyElement.blue;
                break;
        }

        // The second character of the decimal string becomes its digit value, so 63 yields
        // variation 3 and 70 yields variation 0.
        return Resource_Master.Get_Energy_File(element, (int)char.GetNumericValue(idString[1]));
    }

    public static async Task<Sprite> Get_Energy_Graphic(int cardID)
    {
        return await Get_Graphic(Get_Energy_File(cardID));
    }

    /// <summary>
    /// Same scheme as the element overload of Get_Energy_File with a "Spell_" prefix, so (green, 4)
    /// gives "Spell_Green_4". An element outside 1 to 4 gives an empty string.
    /// </summary>
    public static string Get_Spell_File(EnergyElement element, int variation)
    {
        string texString = "";

        switch (element)
        {
            case EnergyElement.blue:
                texString += "Spell_Blue_" + variation;
                break;

            case EnergyElement.red:
                texString += "Spell_Red_" + variation;
                break;

            case EnergyElement.yellow:
                texString += "Spell_Yellow_" + variation;
                break;

            case EnergyElement.green:
                texString += "Spell_Green_" + variation;
                break;
        }

        return texString;
    }

    /// <summary>
    /// Goes through Get_Graphic like the other single loaders, recording a new handle on every
    /// call.
    /// </summary>
    public static async Task<Sprite> Get_Spell_Graphic(EnergyElement element, int variation)
    {
        return await Get_Graphic(Get_Spell_File(element, variation));
    }

    /// <summary>
    /// Spell IDs use first digits 1 to 4, which line up with the EnergyElement values, and the
    /// second digit as the variation, so 25 decodes to "Spell_Red_5". Like the energy version, this
    /// needs at least two characters.
    /// </summary>
    public static string Get_Spell_File(int cardID)
    {
        string idString = cardID.ToString();

        EnergyElement element = EnergyElement.blue;

        // An unknown first digit, such as an energy ID passed here by mistake, logs a warning and
        // falls back to blue.
        switch (idString[0])
        {
            case '1':
                element = EnergyElement.blue;
                break;

            case '2':
                element = EnergyElement.red;
                break;

            case '3':
                element = EnergyElement.yellow;
                break;

            case '4':
                element = EnergyElement.green;
                break;

            default:
                Debug.LogWarning("Incorrect spell graphic ID passed: " + idString);
                element = EnergyElement.blue;
                break;
        }

        return Resource_Master.Get_Spell_File(element, (int)char.GetNumericValue(idString[1]));
    }

    public static async Task<Sprite> Get_Spell_Graphic(int cardID)
    {
        return await Get_Graphic(Get_Spell_File(cardID));
    }

    /// <summary>
    /// Energy, spell and heroGod all map to "Gold_Border", so three CardType values share one key.
    /// Only heroDevil, backside and the two identity types have keys of their own.
    /// </summary>
    public static string Get_Card_File(CardType type)
    {
        string texString = "";

        switch (type)
        {
            case CardType.energy:
                texString += "Gold_Border";
                break;

            case CardType.spell:
                texString += "Gold_Border";
                break;

            case CardType.heroGod:
                texString += "Gold_Border";
                break;

            case CardType.heroDevil:
                texString += "Devil_Border";
                break;

            case CardType.backside:
                texString += "CardBack";
                break;
           
            case CardType.identityGod:
                texString += "Identity_Card_God";
                break;

            case CardType.identityDevil:
                texString += "Identity_Card_Devil";
                break;

        }

        return texString;
    }

    /// <summary>
    /// Each call starts a fresh Addressables load for the border key and records its handle, even
    /// when the same key is requested repeatedly.
    /// </summary>
    public static async Task<Sprite> Get_Card_Border(CardType type)
    {
        return await Get_Graphic(Get_Card_File(type));
    }

    /// <summary>
    /// Starts an Addressables sprite load and records the handle in assetsLoaded before awaiting
    /// it, so Release_Assets can release it later even if the caller drops the sprite. Every call
    /// adds a new handle, even for a key already loaded or already in imageCache.
    /// </summary>
    public static async Task<Sprite> Get_Graphic(string profileRef)
    {
        AsyncOperationHandle op = Addressables.LoadAssetAsync<Sprite>(profileRef);
        assetsLoaded.Add(op);

        // await binds before as: the untyped handle's Task yields an object, which is then cast,
        // so a result that is not a Sprite comes back as null.
        return await op.Task as Sprite;
    }

    /// <summary>
    /// Only variations 1 to 5 append their digit; any other value leaves the bare "Seal_" prefix. A
    /// false side appends "_Back", so (3, false) gives "Seal_3_Back" and (3, true) gives "Seal_3".
    /// </summary>
    public static string Get_Seal_File(int variation, bool side)
    {
        string sealString = "Seal_";

        switch (variation)
        {
            case (1):
                sealString += "1";
                break;

            case (2):
                sealString += "2";
                break;

            case (3):
                sealString += "3";
                break;

            case (4):
                sealString += "4";
                break;

            case (5):
                sealString += "5";
                break;

        }

        if (!side)
            sealString += "_Back";

        return sealString;
    }

    public static async Task<Sprite> Get_Seal_Graphic(int variation, bool side)
    {
        return await Get_Graphic(Get_Seal_File(variation, side));
    }

    /// <summary>
    /// Maps a hero and a 1-based variation to a path under "HeroArtwork/". Odd variations pick the
    /// art ending in G or God and even ones the matching D or Devil art, so variations pair up as
    /// (1,2), (3,4), (5,6) and (7,8). Base heroes use 1 and 2 for story art and 3 and 4 for plain
    /// God/Devil art. EX heroes repeat their 1 and 2 keys at 3 and 4. An unlisted hero or variation
    /// returns just "HeroArtwork/".
    /// </summary>
    public static string Get_Hero_File(MainMenuHeroScoll.Heroes hero, int variation)
    {
        string heroString = "";

        switch (hero)
        {
            // The artwork spelling "MakariHari" differs from Get_Hero_Name's "BASE_MAKARI-HARI",
            // so one string cannot be derived from the other.
            case MainMenuHeroScoll.Heroes.base_makari:
                switch (variation)
                {
                    case 1:
                        heroString += "Base_MakariHari_Story_G";
                        break;

                    case 2:
                        heroString += "Base_MakariHari_Story_D";
                        break;

                    case 3:
                        heroString += "Base_MakariHari_God";
                        break;

                    case 4:
                        heroString += "Base_MakariHari_Devil";
                        break;

                    case 5:
                        heroString += "Base_MakariHari_Date_G";
                        break;

                    case 6:
                        heroString += "Base_MakariHari_Date_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.base_mukaki:
                switch (variation)
                {
                    case 1:
                        heroString += "Base_Mukaki_Story_G";
                        break;

                    case 2:
                        heroString += "Base_Mukaki_Story_D";
                        break;

                    case 3:
                        heroString += "Base_Mukaki_God";
                        break;

                    case 4:
                        heroString += "Base_Mukaki_Devil";
                        break;

                    case 5:
                        heroString += "Base_Mukaki_Delinquent_G";
                        break;

                    case 6:
                        heroString += "Base_Mukaki_Delinquent_D";
                        break;
                }
                break;
            
            case MainMenuHeroScoll.Heroes.base_herclaus:
                switch (variation)
                {
                    case 1:
                        heroString += "Base_Herclaus_Story_G";
                        break;

                    case 2:
                        heroString += "Base_Herclaus_Story_D";
                        break;

                    case 3:
                        heroString += "Base_Herclaus_God";
                        break;

                    case 4:
                        heroString += "Base_Herclaus_Devil";
                        break;

                    case 5:
                        heroString += "Base_Herclaus_Luchador_G";
                        break;

                    case 6:
                        heroString += "Base_Herclaus_Luchador_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.base_cerkles:
                switch (variation)
                {
                    case 1:
                        heroString += "Base_Cerkles_Story_G";
                        break;

                    case 2:
                        heroString += "Base_Cerkles_Story_D";
                        break;

                    case 3:
                        heroString += "Base_Cerkles_God";
                        break;

                    case 4:
                        heroString += "Base_Cerkles_Devil";
                        break;

                    case 5:
                        heroString += "Base_Cerkles_Apothecary_God";
                        break;

                    case 6:
                        heroString += "Base_Cerkles_Apothecary_Devil";
                        break;
                }
                break;

            // This is the only hero with variations 7 and 8. Cache_Trial_Images reaches them when
            // a variant index of 3 is requested for this hero.
            case MainMenuHeroScoll.Heroes.base_krokos:
                switch (variation)
                {
                    case 1:
                        heroString += "Base_Krokos_Story_G";
                        break;

                    case 2:
                        heroString += "Base_Krokos_Story_D";
                        break;

                    case 3:
                        heroString += "Base_Krokos_God";
                        break;

                    case 4:
                        heroString += "Base_Krokos_Devil";
                        break;

                    case 5:
                        heroString += "Base_Krokos_Entranced_G";
                        break;

                    case 6:
                        heroString += "Base_Krokos_Entranced_D";
                        break;

                    case 7:
                        heroString += "Base_Krokos_Snow_G";
                        break;

                    case 8:
                        heroString += "Base_Krokos_Snow_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.base_zermes:
                switch (variation)
                {
                    case 1:
                        heroString += "Base_Zermes_Story_G";
                        break;

                    case 2:
                        heroString += "Base_Zermes_Story_D";
                        break;

                    case 3:
                        heroString += "Base_Zermes_God";
                        break;

                    case 4:
                        heroString += "Base_Zermes_Devil";
                        break;

                    case 5:
                        heroString += "Base_Zermes_Alt_God";
                        break;

                    case 6:
                        heroString += "Base_Zermes_Alt_Devil";
                        break;
                }
                break;

            // For EX heroes, variations 3 and 4 produce the same keys as 1 and 2, so callers
            // asking for either pair load the same sprites.
            case MainMenuHeroScoll.Heroes.EXI_kyros:
                switch (variation)
                {
                    case 1:
                        heroString += "EXI_Kyros_G";
                        break;

                    case 2:
                        heroString += "EXI_Kyros_D";
                        break;

                    case 3:
                        heroString += "EXI_Kyros_G";
                        break;

                    case 4:
                        heroString += "EXI_Kyros_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXI_drusus:
                switch (variation)
                {
                    case 1:
                        heroString += "EXI_Drusus_G";
                        break;

                    case 2:
                        heroString += "EXI_Drusus_D";
                        break;

                    case 3:
                        heroString += "EXI_Drusus_G";
                        break;

                    case 4:
                        heroString += "EXI_Drusus_D";
                        break;
                }
                break;

            // Besides the repeated pair, this hero has extra art at 5 and 6, as do sulpicius,
            // linhu, likulau and yanshuchi among the EX heroes.
            case MainMenuHeroScoll.Heroes.EXI_varius:
                switch (variation)
                {
                    case 1:
                        heroString += "EXI_Varius_G";
                        break;

                    case 2:
                        heroString += "EXI_Varius_D";
                        break;

                    case 3:
                        heroString += "EXI_Varius_G";
                        break;

                    case 4:
                        heroString += "EXI_Varius_D";
                        break;

                    case 5:
                        heroString += "EXI_Varius_Control_G";
                        break;

                    case 6:
                        heroString += "EXI_Varius_Control_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXI_regulus:
                 switch (variation)
                {
                    case 1:
                        heroString += "EXI_Regulus_G";
                        break;

                    case 2:
                        heroString += "EXI_Regulus_D";
                        break;

                    case 3:
                        heroString += "EXI_Regulus_G";
                        break;

                    case 4:
                        heroString += "EXI_Regulus_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXI_timaios:
                switch (variation)
                {
                    case 1:
                        heroString += "EXI_Timaios_G";
                        break;

                    case 2:
                        heroString += "EXI_Timaios_D";
                        break;

                    case 3:
                        heroString += "EXI_Timaios_G";
                        break;

                    case 4:
                        heroString += "EXI_Timaios_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXI_sulpicius:
                switch (variation)
                {
                    case 1:
                        heroString += "EXI_Sulpicius_G";
                        break;

                    case 2:
                        heroString += "EXI_Sulpicius_D";
                        break;

                    case 3:
                        heroString += "EXI_Sulpicius_G";
                        break;

                    case 4:
                        heroString += "EXI_Sulpicius_D";
                        break;

                    case 5:
                        heroString += "EXI_Sulpicius_Captain_G";
                        break;

                    case 6:
                        heroString += "EXI_Sulpicius_Captain_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXII_gaios:
                switch (variation)
                {
                    case 1:
                        heroString += "EXII_Gaios_God";
                        break;

                    case 2:
                        heroString += "EXII_Gaios_Devil";
                        break;

                    case 3:
                        heroString += "EXII_Gaios_God";
                        break;

                    case 4:
                        heroString += "EXII_Gaios_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXII_nikos:
                 switch (variation)
                {
                    case 1:
                        heroString += "EXII_Nikos_God";
                        break;

                    case 2:
                        heroString += "EXII_Nikos_Devil";
                        break;

                    case 3:
                        heroString += "EXII_Nikos_God";
                        break;

                    case 4:
                        heroString += "EXII_Nikos_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXII_alkaios:
                switch (variation)
                {
                    case 1:
                        heroString += "EXII_Alkaios_God";
                        break;

                    case 2:
                        heroString += "EXII_Alkaios_Devil";
                        break;

                    case 3:
                        heroString += "EXII_Alkaios_God";
                        break;

                    case 4:
                        heroString += "EXII_Alkaios_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXII_caelius:
                switch (variation)
                {
                    case 1:
                        heroString += "EXII_Caelius_God";
                        break;

                    case 2:
                        heroString += "EXII_Caelius_Devil";
                        break;

                    case 3:
                        heroString += "EXII_Caelius_God";
                        break;

                    case 4:
                        heroString += "EXII_Caelius_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXII_lysander:
                switch (variation)
                {
                    case 1:
                        heroString += "EXII_Lysander_God";
                        break;

                    case 2:
                        heroString += "EXII_Lysander_Devil";
                        break;

                    case 3:
                        heroString += "EXII_Lysander_God";
                        break;

                    case 4:
                        heroString += "EXII_Lysander_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXII_aristotle:
                switch (variation)
                {
                    case 1:
                        heroString += "EXII_Aristotle_God";
                        break;

                    case 2:
                        heroString += "EXII_Aristotle_Devil";
                        break;

                    case 3:
                        heroString += "EXII_Aristotle_God";
                        break;

                    case 4:
                        heroString += "EXII_Aristotle_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIII_alexios:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIII_Alexios_God";
                        break;

                    case 2:
                        heroString += "EXIII_Alexios_Devil";
                        break;

                    case 3:
                        heroString += "EXIII_Alexios_God";
                        break;

                    case 4:
                        heroString += "EXIII_Alexios_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIII_amicus:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIII_Amicus_God";
                        break;

                    case 2:
                        heroString += "EXIII_Amicus_Devil";
                        break;

                    case 3:
                        heroString += "EXIII_Amicus_God";
                        break;

                    case 4:
                        heroString += "EXIII_Amicus_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIII_cassius:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIII_Cassius_God";
                        break;

                    case 2:
                        heroString += "EXIII_Cassius_Devil";
                        break;

                    case 3:
                        heroString += "EXIII_Cassius_God";
                        break;

                    case 4:
                        heroString += "EXIII_Cassius_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIII_cato:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIII_Cato_God";
                        break;

                    case 2:
                        heroString += "EXIII_Cato_Devil";
                        break;

                    case 3:
                        heroString += "EXIII_Cato_God";
                        break;

                    case 4:
                        heroString += "EXIII_Cato_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIII_monitor:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIII_Monitor_God";
                        break;

                    case 2:
                        heroString += "EXIII_Monitor_Devil";
                        break;

                    case 3:
                        heroString += "EXIII_Monitor_God";
                        break;

                    case 4:
                        heroString += "EXIII_Monitor_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIII_neferu:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIII_Neferu_God";
                        break;

                    case 2:
                        heroString += "EXIII_Neferu_Devil";
                        break;

                    case 3:
                        heroString += "EXIII_Neferu_God";
                        break;

                    case 4:
                        heroString += "EXIII_Neferu_Devil";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIV_akro:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIV_Akro_G";
                        break;

                    case 2:
                        heroString += "EXIV_Akro_D";
                        break;

                    case 3:
                        heroString += "EXIV_Akro_G";
                        break;

                    case 4:
                        heroString += "EXIV_Akro_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIV_linhu:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIV_LinHu_G";
                        break;

                    case 2:
                        heroString += "EXIV_LinHu_D";
                        break;

                    case 3:
                        heroString += "EXIV_LinHu_G";
                        break;

                    case 4:
                        heroString += "EXIV_LinHu_D";
                        break;

                    case 5:
                        heroString += "EXIV_LinHu_beach_G";
                        break;

                    case 6:
                        heroString += "EXIV_LinHu_beach_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIV_veeph:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIV_Veeph_G";
                        break;

                    case 2:
                        heroString += "EXIV_Veeph_D";
                        break;

                    case 3:
                        heroString += "EXIV_Veeph_G";
                        break;

                    case 4:
                        heroString += "EXIV_Veeph_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIV_bramir:
                switch (variation)
                {
                    case 1:
                        heroString += "EXIV_Bramir_G";
                        break;

                    case 2:
                        heroString += "EXIV_Bramir_D";
                        break;

                    case 3:
                        heroString += "EXIV_Bramir_G";
                        break;

                    case 4:
                        heroString += "EXIV_Bramir_D";
                        break;
                }
                break;

            // The beach keys at 5 and 6 write the name in lowercase, unlike the keys for
            // variations 1 to 4.
            case MainMenuHeroScoll.Heroes.EXIV_likulau:
                 switch (variation)
                {
                    case 1:
                        heroString += "EXIV_Likulau_G";
                        break;

                    case 2:
                        heroString += "EXIV_Likulau_D";
                        break;

                    case 3:
                        heroString += "EXIV_Likulau_G";
                        break;

                    case 4:
                        heroString += "EXIV_Likulau_D";
                        break;

                    case 5:
                        heroString += "EXIV_likulau_beach_G";
                        break;

                    case 6:
                        heroString += "EXIV_likulau_beach_D";
                        break;
                }
                break;

            case MainMenuHeroScoll.Heroes.EXIV_yanshuchi:
                 switch (variation)
                {
                    case 1:
                        heroString += "EXIV_YanShuChi_G";
                        break;

                    case 2:
                        heroString += "EXIV_YanShuChi_D";
                        break;

                    case 3:
                        heroString += "EXIV_YanShuChi_G";
                        break;

                    case 4:
                        heroString += "EXIV_YanShuChi_D";
                        break;

                    case 5:
                        heroString += "EXIV_YanShuChi_beach_G";
                        break;

                    case 6:
                        heroString += "EXIV_YanShuChi_beach_D";
                        break;
                }
                break;
        }

        // The prefix is added even when no case matched, so an unknown hero or variation still
        // yields a non-empty key that just names the folder.
        return "HeroArtwork/" + heroString;
    }

    /// <summary>
    /// Hero art goes through Get_Graphic, so these handles also end up in assetsLoaded until
    /// Release_Assets runs.
    /// </summary>
    public static async Task<Sprite> Get_Hero_Sprite(MainMenuHeroScoll.Heroes hero, int variation)
    {
        return await Get_Graphic(Get_Hero_File(hero, variation));
    }

    /// <summary>
    /// Loads the hero's data object synchronously from Resources under "HeroData/", using the
    /// upper-case name from Get_Hero_Name; for example EXI_kyros loads "HeroData/EXI_KYROS". An
    /// unmapped hero loads the BASE_MUKAKI data.
    /// </summary>
    public static ExpansionPackObject Get_Hero_Data(MainMenuHeroScoll.Heroes hero)
    {
        return Resources.Load<ExpansionPackObject>("HeroData/" + Get_Hero_Name(hero));
    }

    /// <summary>
    /// Returns the upper-case identifier used for the HeroData path. Every hero that Get_Hero_File
    /// handles has a case here, and the default falls back to "BASE_MUKAKI" rather than an empty
    /// string.
    /// </summary>
    public static string Get_Hero_Name(MainMenuHeroScoll.Heroes hero)
    {
        string heroString = "";
        switch (hero)
        {
            case MainMenuHeroScoll.Heroes.base_mukaki:
                heroString += "BASE_MUKAKI";
                break;

            case MainMenuHeroScoll.Heroes.base_makari:
                heroString += "BASE_MAKARI-HARI";
                break;

            case MainMenuHeroScoll.Heroes.base_cerkles:
                heroString += "BASE_CERKLES";
                break;

            case MainMenuHeroScoll.Heroes.base_herclaus:
                heroString += "BASE_HERCLAUS";
                break;

            case MainMenuHeroScoll.Heroes.base_zermes:
                heroString += "BASE_ZERMES";
                break;

            case MainMenuHeroScoll.Heroes.base_krokos:
                heroString += "BASE_KROKOS";
                break;

            case MainMenuHeroScoll.Heroes.EXI_kyros:
                heroString += "EXI_KYROS";
                break;

            case MainMenuHeroScoll.Heroes.EXI_drusus:
                heroString += "EXI_DRUSUS";
                break;

            case MainMenuHeroScoll.Heroes.EXI_varius:
                heroString += "EXI_VARIUS";
                break;

            case MainMenuHeroScoll.Heroes.EXI_regulus:
                heroString += "EXI_REGULUS";
                break;

            case MainMenuHeroScoll.Heroes.EXI_timaios:
                heroString += "EXI_TIMAIOS";
                break;

            case MainMenuHeroScoll.Heroes.EXI_sulpicius:
                heroString += "EXI_SULPICIUS";
                break;

            case MainMenuHeroScoll.Heroes.EXII_gaios:
                heroString += "EXII_GAIOS";
                break;

            case MainMenuHeroScoll.Heroes.EXII_nikos:
                heroString += "EXII_NIKOS";
                break;

            case MainMenuHeroScoll.Heroes.EXII_aristotle:
                heroString += "EXII_ARISTOTLE";
                break;

            case MainMenuHeroScoll.Heroes.EXII_alkaios:
                heroString += "EXII_ALKAIOS";
                break;

            case MainMenuHeroScoll.Heroes.EXII_caelius:
                heroString += "EXII_CAELIUS";
                break;

            case MainMenuHeroScoll.Heroes.EXII_lysander:
                heroString += "EXII_LYSANDER";
                break;

            case MainMenuHeroScoll.Heroes.EXIII_cato:
                heroString += "EXIII_CATO";
                break;

            case MainMenuHeroScoll.Heroes.EXIII_amicus:
                heroString += "EXIII_AMICUS";
                break;

            case MainMenuHeroScoll.Heroes.EXIII_cassius:
                heroString += "EXIII_CASSIUS";
                break;

            case MainMenuHeroScoll.Heroes.EXIII_neferu:
                heroString += "EXIII_NEFERU";
                break;

            case MainMenuHeroScoll.Heroes.EXIII_monitor:
                heroString += "EXIII_MONITOR";
                break;

            case MainMenuHeroScoll.Heroes.EXIII_alexios:
                heroString += "EXIII_ALEXIOS";
                break;

            case MainMenuHeroScoll.Heroes.EXIV_akro:
                heroString += "EXIV_AKRO";
                break;

            case MainMenuHeroScoll.Heroes.EXIV_veeph:
                heroString += "EXIV_VEEPH";
                break;

            case MainMenuHeroScoll.Heroes.EXIV_bramir:
                heroString += "EXIV_BRAMIR";
                break;

            case MainMenuHeroScoll.Heroes.EXIV_linhu:
                heroString += "EXIV_LINHU";
                break;

            case MainMenuHeroScoll.Heroes.EXIV_likulau:
                heroString += "EXIV_LIKULAU";
                break;

            case MainMenuHeroScoll.Heroes.EXIV_yanshuchi:
                heroString += "EXIV_YANSHUCHI";
                break;

            default:
                heroString += "BASE_MUKAKI";
                break;
        }

        return heroString;
    }

    /// <summary>
    /// Follows the Get_Graphic pattern for GameObject assets: the handle is recorded in
    /// assetsLoaded first, and a result of another type is cast to null.
    /// </summary>
    public static async Task<GameObject> Get_GameObject(string address)
    {
        AsyncOperationHandle op = Addressables.LoadAssetAsync<GameObject>(address);
        assetsLoaded.Add(op);

        return await op.Task as GameObject;
    }

    /// <summary>
    /// The callback runs right after the load has started and before its result is awaited, so it
    /// does not mean the object is ready; only the returned task signals that. A null callback is
    /// skipped.
    /// </summary>
    public static async Task<GameObject> Get_GameObject(string address, System.Action callback)
    {
        Task<GameObject> task = Get_GameObject(address);

        if (callback != null)
            callback();

        return await task;
    }

    /// <summary>
    /// Reads only from coreObjects, which Load_Core_Assets fills. Before that coroutine finishes,
    /// or for an address it does not load, this logs an error and returns null. Keys are the
    /// primary keys of the loaded locations.
    /// </summary>
    public static GameObject Get_Core_Object(string address)
    {
        if (coreObjects.ContainsKey(address))
        {
            return coreObjects[address];
        }
        else
        {
            Debug.LogError("Tried to load a core object that doesn't exist. " + address);
            return null;
        }
    }

    /// <summary>
    /// Set when Cache_Trial_Images starts and reset only by Clear_Trial_Cache. While it is true, a
    /// new caching request returns at once.
    /// </summary>
    public static bool trialCaching = false;
    /// <summary>
    /// Reset to 0 when trial caching starts; nothing in this class changes it afterwards.
    /// </summary>
    public static float cachePercent = 0;

    /// <summary>
    /// Sprites stored by Cache_Trial_Images under each location's primary key. The first sprite
    /// stored for a key stays until Clear_Trial_Cache empties the map.
    /// </summary>
    public static Dictionary<string, Sprite> imageCache = new Dictionary<string, Sprite>();
    /// <summary>
    /// Trial menu GameObjects stored by Cache_Trial_Images. Clear_Trial_Cache does not empty this
    /// map.
    /// </summary>
    public static Dictionary<string, GameObject> objectCache = new Dictionary<string, GameObject>();
    /// <summary>
    /// Handles from Get_Graphic and Get_GameObject, waiting for Release_Assets. The batch loads in
    /// the two coroutines are not added here.
    /// </summary>
    public static List<AsyncOperationHandle> assetsLoaded = new List<AsyncOperationHandle>();

    /// <summary>
    /// Coroutine that preloads every sprite a trial needs, then the trial menu screens. It builds
    /// all keys with the same file methods the single loaders use, resolves them to Sprite
    /// locations, loads every found location as one group and copies the results into imageCache.
    /// It then repeats the process for the menu GameObjects into objectCache and finally runs the
    /// callback. heroVars maps a hero enum value to a list of 0-based variant indices; null means a
    /// default pair for every hero.
    /// </summary>
    public static IEnumerator Cache_Trial_Images(Dictionary<int, List<int>> heroVars, System.Action callback)
    {
        // A call while the flag is set runs the callback at once without loading anything, even if
        // an earlier run has not finished yet.
        if (trialCaching)
        {
            if (callback != null) callback();
            yield break;
        }

        trialCaching = true;
        cachePercent = 0;

        // keys holds sprite keys and UIkeys holds menu addresses. They are resolved separately
        // because each location lookup below is filtered to one asset type.
        List<string> keys = new List<string>();
        List<string> UIkeys = new List<string>();

        // Adds the key for every CardType. Because energy, spell and heroGod all yield
        // "Gold_Border", that key appears three times in the list.
        foreach (CardType type in System.Enum.GetValues(typeof(CardType)))
        {
            keys.Add(Get_Card_File(type));
        }

        // The tens digit is the element code and the units digit the variation 1 to 5. IDs 11 to
        // 45 are spells and 51 to 85 are energy cards, forty IDs in all.
        int[] cardIDArray = { 11, 12, 13, 14, 15, 21, 22, 23, 24, 25, 31, 32, 33, 34, 35, 41, 42, 43, 44, 45,
                         51, 52, 53, 54, 55, 61, 62, 63, 64, 65, 71, 72, 73, 74, 75, 81, 82, 83, 84, 85 };

        foreach (int i in cardIDArray)
        {
            // Any ID above 50 is decoded as energy, so 51 becomes "Energy_Blue_1", while 45 goes
            // the other way and becomes "Spell_Green_5".
            if (i > 50)
            {
                keys.Add(Get_Energy_File(i));
            }
            else
            {
                keys.Add(Get_Spell_File(i));
            }
        }

        // Front and back keys for seals 1 to 5, ten keys in all.
        for (int i = 1; i < 6; i++)
        {
            keys.Add(Get_Seal_File(i, true));
            keys.Add(Get_Seal_File(i, false));
        }

        if (heroVars != null)
        {
            foreach (var key in heroVars.Keys)
            {
                foreach (int variant in heroVars[key])
                {
                    // Turns a 0-based variant index into its pair of 1-based variations, even
                    // (devil side) first. Variant 0 gives 2 then 1, variant 1 gives 4 then 3, and
                    // variant 3 gives 8 then 7.
                    int j = variant;
                    j += 1;
                    j *= 2;

                    // The dictionary key is cast back to the hero enum, so it must be a valid
                    // MainMenuHeroScoll.Heroes value; anything else produces the bare
                    // "HeroArtwork/" key.
                    keys.Add(Get_Hero_File((MainMenuHeroScoll.Heroes)key, j));
                    j -= 1;
                    keys.Add(Get_Hero_File((MainMenuHeroScoll.Heroes)key, j));
                }
            }
        }
        else
        {
            // Without heroVars, every hero whose enum value is below 6 gets variations 1 and 2,
            // and every other hero gets 3 and 4.
            foreach (int i in System.Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)))
            {
                if (i < 6)
                {
                    Debug.Log("Adding hero default" + Get_Hero_File((MainMenuHeroScoll.Heroes)i, 1));
                    keys.Add(Get_Hero_File((MainMenuHeroScoll.Heroes)i, 1));
                    keys.Add(Get_Hero_File((MainMenuHeroScoll.Heroes)i, 2));
                }
                else
                {
                    Debug.Log("Adding hero " + Get_Hero_File((MainMenuHeroScoll.Heroes)i, 3));
                    keys.Add(Get_Hero_File((MainMenuHeroScoll.Heroes)i, 3));
                    keys.Add(Get_Hero_File((MainMenuHeroScoll.Heroes)i, 4));
                }
            }
        }

        //UI screens
        foreach (int i in System.Enum.GetValues(typeof(UI_Trial_Manager.Trial_Menus)))
        {
            // One address per trial menu value, collected now and loaded as GameObjects in the
            // second phase.
            UIkeys.Add(UI_Trial_Manager.Get_Trial_Menu_Address((UI_Trial_Manager.Trial_Menus)i));
        }

        Dictionary<string, AsyncOperationHandle<Sprite>> operationDictionary = new Dictionary<string, AsyncOperationHandle<Sprite>>();
        // Union merge returns locations matching any of the keys, limited to Sprite assets. A key
        // with no sprite location gets no load operation below.
        AsyncOperationHandle<IList<IResourceLocation>> locations = Addressables.LoadResourceLocationsAsync(keys, Addressables.MergeMode.Union, typeof(Sprite));
        // Yielding the handle suspends the coroutine until the location lookup has completed.
        yield return locations;

        // Capacity follows the number of sprite locations found, which need not equal keys.Count.
        List<AsyncOperationHandle> opList = new List<AsyncOperationHandle>(locations.Result.Count);

        foreach (IResourceLocation location in locations.Result)
        {
            AsyncOperationHandle<Sprite> loadOperation = Addressables.LoadAssetAsync<Sprite>(location);
            // Each closure captures its own location because a foreach variable is fresh on each
            // iteration. Every completed load is recorded under its location's primary key.
            loadOperation.Completed += (obj) => operationDictionary.Add(location.PrimaryKey, obj);
            opList.Add(loadOperation);
        }

        // Waits for all sprite loads in opList as one group before the collected results are read.
        yield return Addressables.ResourceManager.CreateGenericGroupOperation(opList, true);
        foreach (var kvp in operationDictionary)
        {
            // A key already cached from an earlier run keeps its existing sprite, and the new
            // result is ignored.
            if (!imageCache.ContainsKey(kvp.Key))
            {
                Debug.Log(kvp.Key + " = " + kvp.Value.Result.name);
                imageCache.Add(kvp.Key, kvp.Value.Result);
            }
        }

        Debug.Log("Trial Images Loaded");

        Dictionary<string, AsyncOperationHandle<GameObject>> operationDictionaryUI = new Dictionary<string, AsyncOperationHandle<GameObject>>();
        // Second phase: the menu addresses are resolved to GameObject locations, then loaded and
        // stored the same way, into objectCache.
        AsyncOperationHandle<IList<IResourceLocation>> UILocations = Addressables.LoadResourceLocationsAsync(UIkeys, Addressables.MergeMode.Union, typeof(GameObject));
        yield return UILocations;

        Debug.Log("Location return");

        // A fresh list sized to the number of menu locations found.
        opList = new List<AsyncOperationHandle>(UILocations.Result.Count);

        foreach (IResourceLocation location in UILocations.Result)
        {
            AsyncOperationHandle<GameObject> loadOperation = Addressables.LoadAssetAsync<GameObject>(location);
            loadOperation.Completed += (obj) => operationDictionaryUI.Add(location.PrimaryKey, obj);
            opList.Add(loadOperation);
        }

        yield return Addressables.ResourceManager.CreateGenericGroupOperation(opList, true);

        Debug.Log("load ops return");
        foreach (var kvp in operationDictionaryUI)
        {
            // As with the sprites, an existing objectCache entry is kept and the newly loaded
            // object is not stored.
            if (!objectCache.ContainsKey(kvp.Key))
            {
                Debug.Log(kvp.Key + " = " + kvp.Value.Result.name);
                objectCache.Add(kvp.Key, kvp.Value.Result);
            }
        }

        Debug.Log("Trial UI Loaded");

        // Runs only after both phases have finished. trialCaching stays true afterwards until
        // Clear_Trial_Cache resets it.
        if (callback != null) callback();
    }

    /// <summary>
    /// Private store for Load_Core_Assets results. Nothing in this class removes entries, so they
    /// survive Clear_Trial_Cache and Release_Assets.
    /// </summary>
    static Dictionary<string, GameObject> coreObjects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Coroutine that resolves four fixed addresses to GameObject locations, loads them as one
    /// group, stores each result in coreObjects by primary key, then fires "CoreLoaded". After
    /// that, Get_Core_Object can return them. An address with no GameObject location is skipped,
    /// and a later Get_Core_Object call for it logs an error.
    /// </summary>
    public static IEnumerator Load_Core_Assets()
    {
        List<string> keys = new List<string>();
        List<Task<GameObject>> tasks = new List<Task<GameObject>>();

        Dictionary<string, AsyncOperationHandle<GameObject>> operationDictionary = new Dictionary<string, AsyncOperationHandle<GameObject>>();


        // These addresses are the strings that callers later pass to Get_Core_Object.
        keys.Add("LoadingCanvas");
        keys.Add("ShopPanelSingle");
        keys.Add("ShopPanelDouble");
        keys.Add("UI_Notice_Article");

        // Only GameObject locations are returned, matching any of the four addresses.
        AsyncOperationHandle<IList<IResourceLocation>> locations = Addressables.LoadResourceLocationsAsync(keys, Addressables.MergeMode.Union, typeof(GameObject));
        yield return locations;

        List<AsyncOperationHandle> opList = new List<AsyncOperationHandle>(locations.Result.Count);

        foreach (IResourceLocation location in locations.Result)
        {
            AsyncOperationHandle<GameObject> loadOperation = Addressables.LoadAssetAsync<GameObject>(location);
            // Same per-iteration capture as in the trial loader: each result is recorded under its
            // own location's primary key as it completes.
            loadOperation.Completed += (obj) => operationDictionary.Add(location.PrimaryKey, obj);
            opList.Add(loadOperation);
        }

        // Waits until all four core loads have finished before coreObjects is filled.
        yield return Addressables.ResourceManager.CreateGenericGroupOperation(opList, true);

        foreach (var kvp in operationDictionary)
        {
            // An entry already present from an earlier run is kept, so running this coroutine
            // again does not replace core objects.
            if (!coreObjects.ContainsKey(kvp.Key))
            {
                Debug.Log(kvp.Key + " = " + kvp.Value.Result.name);
                coreObjects.Add(kvp.Key, kvp.Value.Result);
            }
        }

        Debug.Log("Core Assets loaded.");

        // Raised only after coreObjects has been filled, so listeners can call Get_Core_Object
        // straight away.
        EventManager.TriggerEvent("CoreLoaded");
    }

    /// <summary>
    /// Resets the guard so Cache_Trial_Images can run again, drops the cached sprite references,
    /// asks Resources to unload unreferenced assets, then releases the handles recorded by the
    /// single loaders. objectCache, coreObjects and the batch-load handles are left as they are.
    /// </summary>
    public static void Clear_Trial_Cache()
    {
        Debug.Log("Clearing Trial Cache");
        trialCaching = false;
        imageCache.Clear();
        // Resources.UnloadUnusedAssets returns an AsyncOperation that is not waited on here, so
        // unloading may still be running when this method returns.
        Resources.UnloadUnusedAssets();
        
        Release_Assets();
    }

    /// <summary>
    /// Releases every handle recorded by Get_Graphic, Get_GameObject and their wrappers. Sprites
    /// and objects obtained through those calls may be unloaded once released, so callers should
    /// stop using them.
    /// </summary>
    public static void Release_Assets()
    {
        foreach (var op in assetsLoaded)
        {
            Addressables.Release(op);
        }

        // Clearing the list afterwards means a second call does not release the same handles
        // again.
        assetsLoaded.Clear();
    }
}
