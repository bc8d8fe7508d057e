namespace leash.game.state
{
	/// <summary>
	/// Values are explicit, so unused slots keep their numbers and the other states keep theirs.
	/// </summary>
	public enum eStates
	{
		/// <summary>
		/// none is -1, so default(eStates) is performancetest, not none.
		/// </summary>
		none = -1,

		performancetest = 0,	// initial (and temp) state for running performance tests outside of the app
		title           = 1,    // game title and tutorial run etc.
		intro           = 2,    // "preload" and "not for resale"
		unused          = 3,	//was elevator
		unused2         = 4,	//was puzzle
		map             = 5,    // playground map
		puzzle          = 6,    // the puzzle board state
		unused5			= 7,	//was myladder
		chefshop		= 8,
		FacebookFriends = 9,	//Friends screen
		login			= 10,	//Login screen
		newfriendintro	= 11,   //New Friend Intro
		Sync			= 12,   //Sync Screen
		friends_stats_screen = 13,	//Friend Stats Screen
		unused3			= 14,	//was pushOffer
		unused4			= 15,	//was ageGate
		debug				= 16, //debug menu
		restarttransition	= 17, //special state to make sure two different scenes are unloaded when restarting an event
		OrangeThroneMap	= 18, //Orange throne map screen (Event Map State)
	}
}
