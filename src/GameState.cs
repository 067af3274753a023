/// <summary>
/// Game-wide enums for friend relations, room visibility, game modes, title unlock conditions, turn
/// phases and overall game flow states.
/// </summary>
public enum FRIEND_LIST_STATUS{ NO_RELATION, SENT_REQUEST, RECEIVED_REQUEST, MUTUAL_FRIENDS}
public enum ROOM_TYPES{PUBLIC, PRIVATE, FRIENDS_ONLY}
public enum GAME_TYPE{STANDARD, TAKEOVER}
/// <summary>
/// Mirrors GAME_TYPE but adds ANY as a first option.
/// </summary>
public enum TITLE_GAME_TYPE{ANY, STANDARD, TAKEOVER}

public enum TITLE_UNLOCK_TYPE{ALWAYS_UNLOCKED, REACH_LEVEL, PLAY_GAMES, WIN_GAMES, CAST_ANY_SPELL, CAST_SPECIFIC_SPELL,
	SUMMON_ANY_HERO, USE_ANY_HERO, SUMMON_SPECIFIC_HERO, USE_SPECIFIC_HERO, FLIP_ANY_HERO, FLIP_SPECIFIC_HERO}
public enum Phases {DRAW_PHASE, TRIAL_PHASE, HERO_PHASE}

/// <summary>
/// Stage members repeat the Phases steps, plus a seal stage.
/// </summary>
public enum GameState{ Start, InLobby, InRoom, GameStart, MyTurn, NotMyTurn, GameEnd, DrawCards,
	TrialStage, TrialCards, HeroStage, SealStage};
