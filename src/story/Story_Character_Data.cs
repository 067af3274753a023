/*
 * Builds a lookup of per-character display data from a CSV sheet, keyed by the tag in the first
 * column, and answers name and layout queries from it. CreateData runs over the sheet once to fill
 * the dictionary. The getters take that dictionary and a tag, and return blank data for a tag not
 * found.
 */
using System.Collections.Generic;
using System.Globalization;
namespace story
{
    //Only the tags follow the dictionary keys, which are the string values from the first column of the sheet. Tags, not names.
    public static class Story_Character_Data
    {
        /// <summary>
        /// One sheet row: the display name in four languages plus a scale factor and a horizontal
        /// offset.
        /// </summary>
        public struct charData
        {
            public string nameEN, nameCHT, nameCHS, nameJP;
            public float scaleFactor;
            public float xOffset;
        }

        //sets dictionary, specifly
        public static Dictionary<string, charData> CreateData(Csv data)
        {
            Dictionary<string, charData> dictionaryData = new Dictionary<string, charData>();
            // Each row uses column 0 for the tag, 1 for scaleFactor, 2 for xOffset, and 3 to 6 for
            // names in EN, CHT, CHS and JP order. Numbers are parsed with en-US culture, so "1.5"
            // reads the same on any system locale, and a bad number throws.
            for (int i = 1; i < data.NRow; i++) //Starting at 1 assumes that row 0 contains field titles.
            {
                charData charData = new charData();
                charData.scaleFactor = float.Parse(data[i, 1],new CultureInfo("en-US"));
                charData.xOffset = float.Parse(data[i, 2],new CultureInfo("en-US"));
                charData.nameEN = data[i, 3];
                charData.nameCHT = data[i, 4];
                charData.nameCHS = data[i, 5];
                charData.nameJP = data[i, 6];
                // Add throws on a repeated tag, so each tag may appear only once in the sheet.
                dictionaryData.Add(data[i, 0], charData);
            }
            return dictionaryData;
        }

        public static charData Get_Character_Data(Dictionary<string, charData> dictionaryData, string charTag) //dictionaryData
        {
            charData charData;
            if (dictionaryData.ContainsKey(charTag))
            {
                charData = dictionaryData[charTag];
            }
            else
            {
                // An unknown tag gets empty names and a zero scale and offset instead of an
                // exception.
                charData = new charData();
                charData.nameEN = "";
                charData.nameCHT = "";
                charData.nameCHS = "";
                charData.nameJP = "";
                charData.scaleFactor = 0f;
                charData.xOffset = 0f;
            }
            return charData;
        }

        public static string Get_Localisd_Name(Dictionary<string, charData> dictionaryData, string charTag, int locale) //dictionaryData
        {
            // Locale 0 gives English, 1 CHT and 2 CHS; 3 and any other number fall back to
            // English, so nameJP is never returned here.
            switch (locale)
            {
                case 0:
                    return Get_Character_Data(dictionaryData, charTag).nameEN;
                case 1:
                    return Get_Character_Data(dictionaryData, charTag).nameCHT;
                case 2:
                    return Get_Character_Data(dictionaryData, charTag).nameCHS;
                    //leaving JP the same
                default:
                    return Get_Character_Data(dictionaryData, charTag).nameEN;
            }
        }
    }
}
