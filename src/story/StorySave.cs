/*
 * Keeps story flags and bookmarks for three save slots in static memory; each slot has a
 * persistent flag dictionary, a game flag dictionary, a bookmark and a save counter. Loading
 * starts in TryLoad. It asks the server for the slot ID list and, if no list has arrived three
 * seconds later, builds three empty offline slots instead. A non-empty ID list goes to
 * GetSaveSLotListReturn, which requests each slot's data, and each reply is parsed by
 * SaveSlotLoadReturn. The getters and setters work on the slot chosen by the shared slot field.
 * SaveSlot turns a slot into a pipe-delimited string and pushes it to the server when online.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using story;
using System.Text;

namespace story
{
    public static class StorySave
    {
        public const int slotCount = 3;
        /// <summary>
        /// Index of the active slot, used by every getter and setter that takes no slot argument;
        /// UpdateSlot sets it and ClearData resets it to 0.
        /// </summary>
        public static int slot;
        /// <summary>
        /// Server IDs of the slots, one per slot; entries stay null in offline mode. A null array
        /// means nothing is loaded yet, and TryLoad, Init, PushBookmarkData and BuildSaveString all
        /// test for that first.
        /// </summary>
        public static string[] slotIDs;
        /// <summary>
        /// Per-slot flag dictionaries, indexed like slotIDs and written as the third block of the
        /// save string; ResetSceneFlags leaves these alone, while ResetAllFlags empties them.
        /// </summary>
        private static Dictionary<string, Flag>[] PersistentFlags;
        /// <summary>
        /// Per-slot flag dictionaries written as the fourth block of the save string;
        /// ResetSceneFlags empties the active slot's entry.
        /// </summary>
        private static Dictionary<string, Flag>[] GameFlags;
        /// <summary>
        /// One bookmark per slot, written as the second block of the save string.
        /// </summary>
        private static BookmarkData[] bookmarks;
        public static string currentSubChapter;
        /// <summary>
        /// Per-slot count of save strings built, which SaveSlotLoadReturn compares against the
        /// count stored on the server to decide whether the local copy is newer.
        /// </summary>
        private static int[] saveIncrementors;
        /// <summary>
        /// Set only when the server sends a non-empty slot ID list; SaveSlot pushes to the server
        /// only while this is true.
        /// </summary>
        private static bool online = false;
        /// <summary>
        /// Set when the server returns a non-empty ID list, after which LoadFromStorage returns
        /// without building offline slots.
        /// </summary>
        private static bool slotIDReceivedByServer;

        /// <summary>
        /// Playback position for a slot, serialised as six comma-separated fields in the order
        /// subChapterName, bookmarkPos, audioTrack, audioPos, timeString, skipDecisionLock.
        /// </summary>
        [System.Serializable]
        public struct BookmarkData
        {
            public string subChapterName;
            public int bookmarkPos;
            public bool skipDecisionLock;
            public string audioTrack;
            public float audioPos;
            public string timeString;
        }

        /// <summary>
        /// Set by the first TryLoad call that finds slot IDs present, so later calls skip the
        /// outstanding-reply check; ClearData clears it.
        /// </summary>
        private static bool hasLoaded;

        //This just loads the save data at game start
        public static void Init()
        {
            // A load is only started while slotIDs is null, so calling this again after the IDs
            // exist does nothing.
            if (slotIDs == null)
            {
                TryLoad();
            }
        }

        #region Saving/Bookmarks

        /// <summary>
        /// Updates the global slot variable
        /// </summary>
        /// <param name="newSlotPos"></param>
        public static void UpdateSlot(int newSlotPos)
        {
            slot = newSlotPos;

            // Listeners of UpdateSlot receive the index as a string; slot 2, for example, is sent
            // as "2".
            EventManager.TriggerEvent("UpdateSlot",slot.ToString());
        }

        #endregion

        #region SaveFunctionality

        /// <summary>
        /// These are used to set a flag to true or with an int value, mainly in persistent memory
        /// </summary>
        public static bool UnlockFlag(string key)
        {
            // The flag is created as unlocked with value 0 only when the key is new. An existing
            // flag is left unchanged and the call returns false, so the return value tells whether
            // this call created it.
            TryLoad();

            if (!GameFlags[slot].TryGetValue(key, out Flag store))
            {
                store = new Flag
                {
                    unlocked = true,
                    value = 0
                };

                GameFlags[slot].Add(key, store);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Creates the flag with the given unlocked state and value 0 when the key is new; if the
        /// key exists, its state is not overwritten and false is returned.
        /// </summary>
        public static bool UnlockFlag(string key, bool value)
        {
            TryLoad();

            // Flag is a class, so a missing key leaves store null, and the next check uses that as
            // the absence test.
            GameFlags[slot].TryGetValue(key, out Flag store);

            if (store == null)
            {
                store = new Flag
                {                 
                    unlocked = value,
                };

                GameFlags[slot].Add(key, store);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Creates the flag with the given value and unlocked left false, so GetFlagBool still
        /// reports false for it; existing keys are not changed.
        /// </summary>
        public static bool UnlockFlag(string key, int value)
        {
            TryLoad();

            Debug.LogWarning("UnlockCalled " + key);

            GameFlags[slot].TryGetValue(key, out Flag store);

            if (store == null)
            {
                Debug.LogWarning("Creating flag " + key);
                store = new Flag
                {               
                    value = value
                };

                GameFlags[slot].Add(key, store);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Persistent counterpart of UnlockFlag(key): adds an unlocked flag with value 0 to the
        /// active slot's persistent dictionary only when the key is absent.
        /// </summary>
        public static bool UnlockPersistent(string key)
        {
            TryLoad();

            PersistentFlags[slot].TryGetValue(key, out Flag store);

            if (store == null)
            {
                store = new Flag
                {                    
                    unlocked = true
                };

                PersistentFlags[slot].Add(key, store);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Adds a persistent flag with the given unlocked state only when the key is absent;
        /// otherwise returns false and changes nothing.
        /// </summary>
        public static bool UnlockPersistent(string key, bool value)
        {
            TryLoad();

            PersistentFlags[slot].TryGetValue(key, out Flag store);

            if (store == null)
            {
                store = new Flag
                {      
                    unlocked = value,
                };

                PersistentFlags[slot].Add(key, store);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Adds a persistent flag with the given value and unlocked false only when the key is
        /// absent.
        /// </summary>
        public static bool UnlockPersistent(string key, int value)
        {
            TryLoad();

            PersistentFlags[slot].TryGetValue(key, out Flag store);

            if (store == null)
            {
                store = new Flag
                {                   
                    value = value
                };

                PersistentFlags[slot].Add(key, store);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Empties only the active slot's game flags and does not save; persistent flags and the
        /// bookmark stay as they are.
        /// </summary>
        public static void ResetSceneFlags()
        {
            TryLoad();
            GameFlags[slot] = new Dictionary<string, Flag>();
        }
        /// <summary>
        /// Wipes every kind of data for the given slot, not the active one, and saves the empty
        /// slot at once through SaveSlot, which also raises that slot's save counter.
        /// </summary>
        public static void ResetAllFlags(int thisSlot)
        {
            TryLoad();
            PersistentFlags[thisSlot] = new Dictionary<string, Flag>();
            GameFlags[thisSlot] = new Dictionary<string, Flag>();
            // A default bookmark has null strings and zero numbers; StringBuilder appends a null
            // string as nothing, so these become empty fields in the save string.
            bookmarks[thisSlot] = new BookmarkData();
            SaveSlot(thisSlot);
        }

        #endregion

        #region GetFlags/Data

        //flag getter functions:

        /// <summary>
        /// Checks in current save to see if a flag key is unlocked
        /// </summary>
        public static bool GetFlagBool(string key)
        {
            // A key that exists but holds unlocked false, such as one made by UnlockFlag(key,
            // int), reads as false, the same as a missing key.
            TryLoad();

            if (GameFlags[slot].ContainsKey(key) && GameFlags[slot][key].unlocked == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks for a value in the current save, returns -100 if it doesn't exist
        /// </summary>
        public static int GetFlagValue(string key)
        {
            // Because missing keys return -100, a flag that really holds -100 cannot be told apart
            // from an absent one; GetFlagExists separates the two cases.
            TryLoad();

            if (GameFlags[slot].ContainsKey(key))
            {
                return GameFlags[slot][key].value;
            }
            else
            {
                return -100;
            }
        }
        /// <summary>
        /// Returns true if a key exists in the current game save (key doesn't have to be unlocked)
        /// </summary>
        public static bool GetFlagExists(string key)
        {
            TryLoad();

            if (GameFlags[slot].ContainsKey(key))
            {
                return true;
            }
            else
            {
                return false;            
            }        
        }
        public static bool GetFlagExistsAllSaves(string key)
        {
            // Scans the game flags of every slot, not only the active one, and stops at the first
            // slot that has the key.
            TryLoad();

            for (int i = 0; i < slotIDs.Length; i++)
            {
                if (GameFlags[i].ContainsKey(key))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns true if a key is in the persistent dict for the current slot and is unlocked
        /// </summary>
        public static bool GetPersistentBool(string key)
        {
            // Applies the same rule as GetFlagBool to the active slot's persistent dictionary.
            TryLoad();

            if (PersistentFlags[slot].ContainsKey(key) && PersistentFlags[slot][key].unlocked == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks for a key in the persistent dict for the current slot and returns its value, or -1 if it does not exist
        /// </summary>
        public static int GetPersistentValue(string key)
        {
            // A missing key gives -1 here but -100 in GetFlagValue, so callers must compare
            // against the sentinel of the getter they used.
            TryLoad();

            if (PersistentFlags[slot].ContainsKey(key))
            {
                return PersistentFlags[slot][key].value;
            }
            else
            {
                return -1; //Because you can't have negative scores
            }
        }
        /// <summary>
        /// Returns true if a key exists in the current dictionary for the persistent flags, does not have to
        /// be unlocked
        /// </summary>
        public static bool GetPersistentExists(string key)
        {
            TryLoad();

            if (PersistentFlags[slot].ContainsKey(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool GetPersistentExistsAllSaves(string key)
        {
            // Checks the persistent flags of every slot and returns true at the first match.
            TryLoad();

            for (int i = 0; i < slotIDs.Length; i++)
            {
                if (PersistentFlags[i].ContainsKey(key))
                {
                    return true;
                }
            }

            return false;
        }
        public static List<int> GetPersistentValueAllSaves(string key)
        {
            TryLoad();

            // Holds the key's value from each slot that has it, in slot order. Slots without the
            // key add nothing, so list positions do not map to slot numbers. For example, if only
            // slots 0 and 2 hold the key, with 5 and 9, the result is [5, 9].
            List<int> retList = new List<int>();

            for (int i = 0; i < slotIDs.Length; i++)
            {
                if (PersistentFlags[i].ContainsKey(key))
                {
                    retList.Add(PersistentFlags[i][key].value);
                }
            }

            return retList;
        }

        #endregion

        #region IncrementAndDecreasefunctions

        /// <summary>
        /// These are used in prenthesis arguments in the script to be a numerical check against a duh duh duh duh 
        /// flag value. It also alters the value of that flag. Used for carrying variablees
        /// </summary>
        /// 
        /// These happen only if the flag is there, if they are not, it does not create a containner
        public static bool IncrimentFlag(string key)
        {
            // Only the value changes; the unlocked state is left as it was, so a flag created
            // locked stays locked while it counts.
            TryLoad();

            GameFlags[slot].TryGetValue(key, out Flag store);

            if (store != null)
            {
                GameFlags[slot][key].value++;
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool DecrementFlag(string key)
        {
            // There is no lower bound, so decrementing a counter at 0 gives -1.
            TryLoad();

            GameFlags[slot].TryGetValue(key, out Flag store);

            if (store != null)
            {
                GameFlags[slot][key].value--;
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool IncrimentPersistent(string key)
        {
            // Like IncrimentFlag, this only changes a persistent flag that already exists.
            TryLoad();

            PersistentFlags[slot].TryGetValue(key, out Flag store);

            if (store != null)
            {
                PersistentFlags[slot][key].value++;
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool DecrementPersistence(string key)
        {
            // A persistent counter taken from 0 to -1 reads the same through GetPersistentValue as
            // a missing key, because -1 is that getter's not-found value.
            TryLoad();

            PersistentFlags[slot].TryGetValue(key, out Flag store);

            if (store != null)
            {
                PersistentFlags[slot][key].value--;
                return true;
            }
            else
            {
                return false;
            }
        }
        //These functions take in an unlocked flag, turn it into an int flag and assign it that value
        public static bool SetFlagValue(string key, int value)
        {
            // Unlike SetPersistent, a missing key is first created through UnlockFlag(key). The
            // flag therefore ends up unlocked with the given value, and the call always returns
            // true.
            TryLoad();

            GameFlags[slot].TryGetValue(key, out Flag store);

            if (store == null)
            {
                UnlockFlag(key);
            }

            GameFlags[slot][key].value = value;

            return true;
        }
        public static bool SetPersistent(string key, int value)
        {
            // Only an existing persistent flag is updated; for a missing key nothing is created
            // and false is returned, so UnlockPersistent has to run first.
            TryLoad();

            PersistentFlags[slot].TryGetValue(key, out Flag store);

            if (store != null)
            {
                PersistentFlags[slot][key].value = value;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region DeleteFlags

        /// <summary>
        /// Funcrtions used to remove flags from thd dictionaries
        /// </summary>
        public static bool DeleteFlag(string key)
        {
            TryLoad();

            // The return value reports whether a key was actually removed.
            if (GameFlags[slot].ContainsKey(key))
            {
                GameFlags[slot].Remove(key);
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool DeletePersistent(string key)
        {
            TryLoad();

            if (PersistentFlags[slot].ContainsKey(key))
            {
                PersistentFlags[slot].Remove(key);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region GetDataTypes
        //This one just returns the arrays of the dictionaries in memory to make it easier to save data about
        //AND IDENTIFY the scene being saved
        public static string[] GetPersistentFlagsInMemory()
        {
            // ToArray copies the keys, so later changes to the dictionary do not alter the
            // returned array.
            TryLoad();

            return PersistentFlags[slot].Keys.ToArray();
        }
        public static string[] GetGameFlagsInMemory()
        {
            TryLoad();

            return GameFlags[slot].Keys.ToArray();
        }
//These are getters to pull various save data, the optional loadSlot just lets you check a different save
        public static Dictionary<string, Flag> GetPersistentSave(int loadSlot)
        {
            TryLoad();

            // Returns the stored dictionary itself rather than a copy, so edits made by the caller
            // change the slot's data and are included in the next SaveSlot.
            return PersistentFlags[loadSlot];
        }
        public static Dictionary<string, Flag> GetPersistentSave()
        {
            return GetPersistentSave(slot);
        }
        public static Dictionary<string, Flag> GetGameSaveFlags(int loadSlot)
        {
            TryLoad();

            // Like GetPersistentSave, this returns the live dictionary for the given slot.
            return GameFlags[loadSlot];
        }
        public static Dictionary<string, Flag> GetGameSaveFlags()
        {

            return GetGameSaveFlags(slot);
        }
        public static void SetGameSaveFlags(Dictionary<string, Flag> keys)
        {
            TryLoad();

            // Stores the caller's dictionary object itself, so later edits made through the
            // caller's reference change the save as well.
            GameFlags[slot] = keys;
        }
        public static void SetPersistentFlags(Dictionary<string, Flag> keys)
        {
            TryLoad();

            PersistentFlags[slot] = keys;
        }
        public static BookmarkData GetBookmarkData(int slotPos)
        {
            // A slot index past the end gets a default bookmark with null strings and zero numbers
            // instead of an exception.
            if (slotPos < slotIDs.Length)
            {
                return bookmarks[slotPos];
            }
            else
            {
                Debug.LogWarning("Bookmark data could not be found in memory for slot: " + slotPos);
                return new BookmarkData();
            }
        }

        public static void PushBookmarkData(int slotPos, BookmarkData newData)
        {
            // Before loading, the bookmark is not queued: loading is started, the call returns,
            // and the caller has to push again later.
            if (slotIDs == null)
            {
                Debug.LogError("Unable to save and push bookmark data, save slot hasn't loaded.");
                TryLoad();
                return;
            }

            if (slotPos < slotIDs.Length)
            {
                // Stored and saved immediately, which also raises that slot's save counter by one.
                bookmarks[slotPos] = newData;
                SaveSlot(slotPos);
            }
            else
            {
                Debug.LogError("Unable to save and push bookmark data, save slot doesn't exist.");
            }
        }

        public static bool TryLoad()
        {
            // With no slot IDs, this asks the server for the list and schedules LoadFromStorage
            // after 3 seconds. If the list has arrived by then, LoadFromStorage returns at once;
            // otherwise offline slots are built. Returning false tells the caller nothing is
            // loaded yet.
            if (slotIDs == null)
            {
                PacketMaker.me.makePacket(PacketType.getSaveSlotList, "");
                LeanTween.delayedCall(3f,LoadFromStorage);
                return false;
            }

            // After the first successful load, each later call raises both events again; since
            // nearly every getter and setter calls TryLoad, listeners hear them on each flag
            // access.
            if (hasLoaded)
            {
                EventManager.TriggerEvent("StorySaveLoaded");
                EventManager.TriggerEvent("SaveLoadedFromServer");
                return true;

            }

            EventManager.TriggerEvent("StorySaveLoaded");

            // On the first loaded call, SaveLoadedFromServer fires here only when no server
            // replies are outstanding. Offline, LoadCount was never set and stays 0, so it fires;
            // with replies pending, it is left to SaveSlotLoadReturn.
            if (LoadCount <= 0)
            {
                EventManager.TriggerEvent("SaveLoadedFromServer");
            }

            hasLoaded = true;
            return true;
        }

        public static void GetSaveSLotListReturn(string serverIds)
        {
            Debug.Log("save slot list recieved: " + serverIds);
            // An empty list means the player has no slots yet. Three creation requests are sent
            // and slotIDs stays null, so slotIDReceivedByServer remains false and the delayed
            // LoadFromStorage can still build offline slots.
            if (string.IsNullOrEmpty(serverIds))
            {
                for (int i = 0; i < 3; i++)
                {
                    PacketMaker.me.makePacket(PacketType.makeNewSaveSlot, "");
                }
                EventManager.TriggerEvent("NewStorySave");
                return;
            }
            slotIDReceivedByServer = true;

            //Do the UUID string parsing
            slotIDs = serverIds.Split('|');

            online = true;


            // IDs are separated by '|', so "a|b|c" gives three entries and their data is
            // requested. With fewer than three, no slot data is requested here, and CheckSlotCount
            // can request the missing slots.
            if (slotIDs.Length >= 3)
            {
                LoadSlotsFromServer();
            }
        }

        public static void CheckSlotCount()
        {
            if (online &&  slotIDs != null)
            {
                // Requests only the shortfall: with one ID on hand, for example, two
                // makeNewSaveSlot requests go out. StorySlotsOK is raised only when at least three
                // IDs exist.
                if (slotIDs.Length < 3)
                {
                    Debug.LogError("Fewer slots than expected, making new ones.");

                    for (int i = slotIDs.Length; i < 3; i++)
                    {
                        PacketMaker.me.makePacket(PacketType.makeNewSaveSlot, "");                    
                    }

                }
                else
                {
                    EventManager.TriggerEvent("StorySlotsOK");
                }
            }
        }

        //Functions for loading, requesting and handing back save data when online
        public static void LoadFromStorage()
        {
            // A server ID list that arrived during the delay takes precedence; the offline slots
            // below are built only when none was received.
            if (slotIDReceivedByServer)
            {
                return;
            }

            online = false;
            Debug.LogError("Story Save offline.");

            // Offline slots get null IDs, empty dictionaries and default bookmarks, and online
            // stays false, so SaveSlot does not push them.
            slotIDs = new string[3];

            PersistentFlags = new Dictionary<string, Flag>[slotIDs.Length];
            GameFlags = new Dictionary<string, Flag>[slotIDs.Length];
            bookmarks = new BookmarkData[slotIDs.Length];
            saveIncrementors = new int[slotIDs.Length];

            for (int i = 0; i < slotIDs.Length; i++)
            {
                //New containners for the data to be loaded into, a lot of the code use PersistentFlags[slot].ContainsKey,
                //Going null would screw this up, so a blank containner is saver to avoid any null exceptions
                PersistentFlags[i] = new Dictionary<string, Flag>();
                GameFlags[i] = new Dictionary<string, Flag>();
                bookmarks[i] = new BookmarkData();
            }
        }

        /// <summary>
        /// Number of slot data replies still expected. LoadSlotsFromServer sets it and
        /// SaveSlotLoadReturn counts it down; TryLoad and SaveSlotLoadReturn read it to decide when
        /// SaveLoadedFromServer fires.
        /// </summary>
        static int LoadCount;

        public static void LoadSlotsFromServer()
        {
            if (slotIDs == null)
            {
                Debug.LogError("Save slot IDs haven't been loaded but you're trying to load the save slots from the server.");
                return;
            }

            // One reply is expected per slot ID, and SaveSlotLoadReturn counts this down by one
            // each time.
            LoadCount = slotIDs.Length;

            for (int i = 0; i < slotIDs.Length; i++)
            {
                Debug.LogWarning("Loading save with slot ID from server: " + slotIDs[i]);

                PacketMaker.me.makePacket(PacketType.getSaveSlotData, slotIDs[i]);
            }
        }

        public static void SaveSlotLoadReturn(string saveData)
        {

            Debug.Log("save data recieved: " + saveData);

            // Counted before any early return, so an empty, unmatched or outdated reply still
            // reduces the outstanding count. Only a reply parsed to the end can raise
            // SaveLoadedFromServer.
            LoadCount--;

            if (string.IsNullOrEmpty(saveData))
            {
                Debug.LogError("Fetched a save slot this player doesn't seem to have.");
                return;
            }

            if (slotIDs == null)
            {
                TryLoad();
                return;
            }

            //New containners for the data to be loaded into, a lot of the code use PersistentFlags[slot].ContainsKey,
            //Going null would screw this up, so a blank containner is saver to avoid any null exceptions
            if (PersistentFlags == null)
            {
                PersistentFlags = new Dictionary<string, Flag>[slotIDs.Length];
                GameFlags = new Dictionary<string, Flag>[slotIDs.Length];
                bookmarks = new BookmarkData[slotIDs.Length];
                saveIncrementors = new int[slotIDs.Length];

                for (int i = 0; i < slotIDs.Length; i++)
                {
                    PersistentFlags[i] = new Dictionary<string, Flag>();
                    GameFlags[i] = new Dictionary<string, Flag>();
                    bookmarks[i] = new BookmarkData();
                }
            }



            //Parse out the the flags in each of the save data parts

            string[] saveDataParts = saveData.Split('|');

            // Block 0 is matched against the known slot IDs to find which slot this reply fills;
            // an ID not in the list leaves index at -1 and the reply is dropped.
            int index = -1;
            for (int i = 0; i < slotIDs.Length; i++)
            {
                if (saveDataParts[0] == slotIDs[i])
                {
                    index = i;
                }
            }

            if (index == -1)
            {
                Debug.LogError("Fetched a save slot this player doesn't seem to have");
                return;
            }

            // Block 4 is the server's save count, and a count that fails to parse reads as 0. If
            // this client has built more saves for the slot, for example local 5 against server 3,
            // the local copy is kept and pushed again through SaveSlot, which sends 6.
            int.TryParse(saveDataParts[4], NumberStyles.Integer, new CultureInfo("en-US"), out int serverCount);
            if (saveIncrementors[index] > serverCount)
            {
                SaveSlot(index);
                return;
            }

            if (saveDataParts[1] != "")
            {
                // Bookmark fields follow the order BuildSaveString writes them. The sixth field is
                // optional, so a five-field bookmark loads with skipDecisionLock false.
                string[] bookmarkParts = saveDataParts[1].Split(',');
                BookmarkData newBookmark = new BookmarkData();

                newBookmark.subChapterName = bookmarkParts[0];

                // Parsed with the current culture; a value that does not parse leaves bookmarkPos
                // at 0.
                int.TryParse(bookmarkParts[1],out int bmPos);
                newBookmark.bookmarkPos = bmPos;

                newBookmark.audioTrack = bookmarkParts[2];

                // Parsed with en-US culture to match how BuildSaveString writes audioPos, so
                // "12.5" reads as 12.5 on any system locale; a failed parse leaves 0.
                float.TryParse(bookmarkParts[3], NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out float newAudio);

                newBookmark.audioPos = newAudio; 
                newBookmark.timeString = bookmarkParts[4];

                newBookmark.skipDecisionLock = false;

                if (bookmarkParts.Length > 5)
                {
                    // bool.Parse accepts the "True" or "False" text that bool.ToString writes,
                    // ignoring case, and throws on anything else.
                    newBookmark.skipDecisionLock = bool.Parse(bookmarkParts[5]);
                }

                bookmarks[index] = newBookmark;
            }
            else
            {
                bookmarks[index] = new BookmarkData();
            }

            Dictionary<string, Flag> tempPersistent = new Dictionary<string, Flag>();

            if (saveDataParts[2] != "")
            {
                // Flags are stored as flat key, unlocked, value triplets. For example,
                // "intro,True,0,score,False,4" yields intro (unlocked, 0) and score (locked, 4).
                // The body advances i twice and the for step once per triplet.
                string[] persistentKeys = saveDataParts[2].Split(',');

                for (int i = 0; i < persistentKeys.Length; i++)
                {
                    Flag tempFlag = new Flag();

                    string key = persistentKeys[i];
                    i++;
                    // A triplet that is cut short stops parsing with a warning, and the flags read
                    // before it are kept.
                    if (i >= persistentKeys.Length)
                    {
                        Debug.LogWarning("Save loading broken prematurely. Could be missing a story flag.");
                        break;
                    }
                    string unlocked = persistentKeys[i];
                    i++;
                    if (i >= persistentKeys.Length)
                    {
                        Debug.LogWarning("Save loading broken prematurely. Could be missing a story flag.");
                        break;
                    }
                    string value = persistentKeys[i];


                    tempFlag.unlocked = bool.Parse(unlocked);
                    // An unparsable unlocked or value field throws here and abandons the rest of
                    // the reply; a key seen twice throws in Add.
                    tempFlag.value = int.Parse(value, new CultureInfo("en-US"));

                    tempPersistent.Add(key, tempFlag);
                }


            }

            // Replaces the slot's persistent flags wholesale with what the server sent, so keys
            // held only locally are dropped.
            PersistentFlags[index] = tempPersistent;

            Dictionary<string, Flag> tempGame = new Dictionary<string, Flag>();

            // Game flags use the same triplet format and the same stopping rules as the persistent
            // block above.
            if (saveDataParts[3] != "")
            {
                Debug.LogWarning(saveDataParts[3]);
                string[] gameKeys = saveDataParts[3].Split(',');

                for (int i = 0; i < gameKeys.Length; i++)
                {



                    Flag tempFlag = new Flag();

                    string key = gameKeys[i];
                    i++;
                    if (i >= gameKeys.Length)
                    {
                        Debug.LogWarning("Save loading broken prematurely. Could be missing a story flag.");
                        break;
                    }
                    string unlocked = gameKeys[i];
                    i++;
                    if (i >= gameKeys.Length)
                    {
                        Debug.LogWarning("Save loading broken prematurely. Could be missing a story flag.");
                        break;
                    }
                    string value = gameKeys[i];


                    tempFlag.unlocked = bool.Parse(unlocked);
                    tempFlag.value = int.Parse(value, new CultureInfo("en-US"));

                    tempGame.Add(key, tempFlag);
                }


            }

            GameFlags[index] = tempGame;

            // Adopts the server's save count so the next BuildSaveString continues from it; server
            // 3, for example, makes the next save 4.
            if (saveDataParts[4] != "")
            {
                saveIncrementors[index] = int.Parse(saveDataParts[4], new CultureInfo("en-US"));
            }
            else
            {
                saveIncrementors[index] = 0;
            }

            // Only a reply that gets this far with LoadCount at zero raises SaveLoadedFromServer.
            if (LoadCount <= 0)
            {
                Debug.Log("Story Save Loaded");
                EventManager.TriggerEvent("SaveLoadedFromServer");
            }
        }
        public static void SaveSlot(int slot)
        {
            // The slot parameter hides the static slot field, so any slot can be saved without
            // switching the active one.
            string newSave = BuildSaveString(slot);

            //It won't be online when offline
            if (online)
            {
                PacketMaker.me.makePacket(PacketType.pushSaveSlotData, newSave);
            }

            SaveSlotLocally(newSave);
        }
        private static string BuildSaveString(int slot)
        {
            // Returns null when nothing is loaded or the slot index is beyond the ID list.
            if (slotIDs == null)
            {
                Debug.LogError("Trying to generate a story save slot string before the save data has been loaded.");
                return null;
            }

            if (slotIDs.Length <= slot)
            {
                Debug.LogError("Trying to generate a story save slot string for a slot value that doesn't exist yet. Slot: " + slot);
                return null;
            }

            //The format of this data is 5 data blocks, deliniated by |s
            //1st block is the save name/number (name is ignored)
            //2nd block is bookmark data
            //3rd block is the persistent flags (saved per slot)
            //4th block is the game flags (saved per slot)
            //5th is the save data incriementor, which just checks to make sure an instance of the game isn't out of sync when it saves becore loading the
            //saves from the server (fix for inconsistent saving/loading after restore)
            StringBuilder sb = new StringBuilder();

            sb.Append(slotIDs[slot]);
            sb.Append("|");

            // subChapterName, audioTrack and timeString must not contain ',' or '|', since those
            // characters separate fields and blocks when the string is parsed back.
            sb.Append(bookmarks[slot].subChapterName);
            sb.Append(",");
            sb.Append(bookmarks[slot].bookmarkPos.ToString());
            sb.Append(",");
            sb.Append(bookmarks[slot].audioTrack);
            sb.Append(",");
            // en-US culture writes audioPos with a period, so 12.5 becomes "12.5", which the
            // loader parses back with the same culture.
            sb.Append(bookmarks[slot].audioPos.ToString(new CultureInfo("en-US")));
            sb.Append(",");
            sb.Append(bookmarks[slot].timeString);
            sb.Append(",");
            sb.Append(bookmarks[slot].skipDecisionLock.ToString());
            sb.Append('|');

            // Each flag adds its key, unlocked state and value, each followed by a comma.
            foreach (KeyValuePair<string, Flag> flag in PersistentFlags[slot])
            {
                sb.Append(flag.Key);
                sb.Append(",");

                sb.Append(flag.Value.unlocked.ToString());
                sb.Append(",");

                sb.Append(flag.Value.value.ToString());
                sb.Append(",");
            }

            // Drops the trailing comma, so two flags give "a,True,0,b,False,3". With no flags,
            // nothing is removed and the block stays empty, which the loader checks for.
            if (PersistentFlags[slot].Count > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            sb.Append('|');

            foreach (KeyValuePair<string, Flag> flag in GameFlags[slot])
            {
                sb.Append(flag.Key);
                sb.Append(",");

                sb.Append(flag.Value.unlocked.ToString());
                sb.Append(",");

                sb.Append(flag.Value.value.ToString());
                sb.Append(",");
            }

            if (GameFlags[slot].Count > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            sb.Append('|');

            // Every build raises the slot's counter before writing it, so a slot at 4 is saved as
            // 5; SaveSlotLoadReturn compares this count with the server copy.
            saveIncrementors[slot] += 1;
            sb.Append(saveIncrementors[slot].ToString());

            return sb.ToString();
        }

        private static void SaveSlotLocally(string saveString)
        {
            // Only writes the save string to the log.
            Debug.Log("Saving story save slot to storage: " + saveString);
        }

        #endregion
        public static void WriteFile()
        {
            // Saves the active slot through SaveSlot, which also raises its save counter.
            SaveSlot(slot);
        }
        /// <summary>
        /// This function is used when replays are selected from the menu and loading starts, it clears all the data of the previous loaded save, then downloads data from the server thats been updated when you exit the mini game and reloads the 
        /// save files - just makes it so you don't have to reload the game to see flags read correctly
        /// </summary>
        public static void ClearData()
        {
            slot = 0;
            // A null slotIDs makes the next TryLoad request the slot list again; online,
            // slotIDReceivedByServer and LoadCount keep their current values.
            slotIDs = null;
            PersistentFlags = null;
            GameFlags = null;
            bookmarks = null;
            currentSubChapter = null;
            saveIncrementors = null;
            hasLoaded = false;
        }
    }
}
