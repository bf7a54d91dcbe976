namespace CardManager
{
	/// <summary>
	/// State of the entry.
	/// </summary>
	public enum FloatingLabelEntryState
	{
		/// <summary>
		/// Identifies an entry in a unknown state.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Identifies an entry in a neutral state.
		/// </summary>
		Neutral = 1,

		/// <summary>
		/// Identifies an entry in valid state.
		/// </summary>
		Valid = 2,

		/// <summary>
		/// Identifies an entry in warning state.
		/// </summary>
		Warning = 3,

		/// <summary>
		/// Identifies an entry in error state.
		/// </summary>
		Error = 4,

		/// <summary>
		/// Identifies an entry in hint state.
		/// </summary>
		Info = 5
	}
}
