/*
 * Enumerates every network packet kind, covering connection, rooms, matchmaking, friends, news,
 * rewards, accounts, decks, save slots, Steam and Google Play. Members take sequential integer
 * values from zero in declaration order, so adding, removing or reordering one shifts the value of
 * every later member.
 */
using UnityEngine;

public enum PacketType{
	Connection, Message, Chat, GetInfo, NewRoom, RoomReady, PlayerJoinedRoom,
	FindFirstRoom, FindRoomByID, TimeCheck, TimeOut, PlayerLeftRoom, HostLeft, ReceiveGameData,
	StartRoom, GameStart, TimeCheckClient, setPlayerDataBaseId, GetNews, GetLastNewsUpdate, PushLocalNewsArticles, GetFriendsList,
	FindFriend, AddFriend, RemoveFriend, GetCloudSave, GetStoryFlag, PushStoryFlag, CheckVersion, CheckUsername, Heartbeat, ChangeRoomState,
	/// <summary>
	/// Removing these RESERVED entries would renumber every member declared after them.
	/// </summary>
	GetFriendInvites, InviteFriend, RESERVED_D, RESERVED_E, RespondToFriendInvite, Rematch, BootToMainMenu, UnlockedReward, ClaimReward, GetPendingRewards,
	GetEndOfGameStats, GetWhitelists, SaveDeck, SetActiveDeck, SignUp, SignIn, SignInWithEmail, Logout, GetUser, GetUsers, UpdateProfile,
	GetPackages, UpdatePassword, UpdateEmail, RecordGameEvent, UpdateGameInfo, GetManualFlags, AddManualFlag, PushSkinSettings, RESERVED_J, 
	
	/// <summary>
	/// Marker members; the four MTX entries get values strictly between _MTX_START and _MTX_END.
	/// </summary>
	_MTX_START,
	SteamInitMTX, SteamConfirmMTX,
	GooglePlayInitMTX, GooglePlayConfirmMTX,
	_MTX_END,

	SteamLinkUserAcount, SteamTransactionDone,
	SteamAcountStatusResponse,
	BindSteamToUser, CheckSteamBinding,

	playerWantsRematch, getSaveSlotList, makeNewSaveSlot, getSaveSlotData, pushSaveSlotData,
	GetPlayerStats, getMyPlayerInfo,
	PlayerIsTimingOut,
	AddBotToRoom,GetNumberOfOnlinePlayers,
}
