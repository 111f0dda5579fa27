namespace SuDoKu
{
	/// <summary>
	/// SINGLE replays one step per undo or redo, and ALL replays a whole transaction.
	/// </summary>
	public enum UNDO_TRANS_TYPE
	{
		SINGLE = 0,
		ALL
	}

    public enum BTYPE
	{
		DS = 0,
		BM = 1,
		UNKNOWN
    }

    
    public enum CHECK_RES
	{
		GOK = 0,	// game ok
		GOVER,	// game is over BUT not entered correctly
		GERR	// game has an error or will have an error 
    }

	public delegate void SetControls(bool bEnabled, string msg);

}
