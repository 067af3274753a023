// Stand-in for the game's server: the packet kinds, numbered as the client's PacketType enum
// (src/PacketType.cs), whose position is the value on the wire. Keep the same order; add at the end.
namespace GameServer
{
    public enum PacketKind
    {
        Connection, Message, Chat, GetInfo, NewRoom, RoomReady, PlayerJoinedRoom,
        FindFirstRoom, FindRoomByID, TimeCheck, TimeOut, PlayerLeftRoom, HostLeft, ReceiveGameData,
        StartRoom, GameStart, TimeCheckClient, setPlayerDataBaseId, GetNews, GetLastNewsUpdate, PushLocalNewsArticles, GetFriendsList,
        FindFriend, AddFriend, RemoveFriend, GetCloudSave, GetStoryFlag, PushStoryFlag, CheckVersion, CheckUsername, Heartbeat, ChangeRoomState,
        GetFriendInvites, InviteFriend, RESERVED_D, RESERVED_E, RespondToFriendInvite, Rematch, BootToMainMenu, UnlockedReward, ClaimReward, GetPendingRewards,
        GetEndOfGameStats, GetWhitelists, SaveDeck, SetActiveDeck, SignUp, SignIn, SignInWithEmail, Logout, GetUser, GetUsers, UpdateProfile,
        GetPackages, UpdatePassword, UpdateEmail, RecordGameEvent, UpdateGameInfo, GetManualFlags, AddManualFlag, PushSkinSettings, RESERVED_J,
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
        AddBotToRoom, GetNumberOfOnlinePlayers,
    }
}
