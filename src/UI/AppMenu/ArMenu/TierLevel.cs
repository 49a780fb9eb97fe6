namespace UI.AppMenu.ArMenu {
	/// <summary>
	/// Ring of the AR menu; indexes the tier rotation clips.
	/// </summary>
	public enum TierLevel {
		TierLevel1 = 0,
		TierLevel2 = 1
	}
}
